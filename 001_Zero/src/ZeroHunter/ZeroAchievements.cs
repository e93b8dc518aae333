/*
 * Server-side achievement trackers for the Zero survivor. Each tracker subscribes to game events
 * in OnInstall, removes the same handlers in OnUninstall, and clears its per-run state when a run
 * starts. Most trackers ignore events unless ZeroUnlocks.MissionActive is set and the acting body
 * is this player's current body and passes Plugin.IsZero. A `granted` flag stops Grant from being
 * called twice in one run.
 */
using R2API;
using RoR2;
using RoR2.Achievements;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter;

/// <summary>
/// The last attribute argument makes ZeroAirRecallAchievement the server tracker that grants this
/// achievement. The achievement has no prerequisite and no lunar coin reward.
/// </summary>
[RegisterAchievement(ZeroUnlocks.GlideAchievement, ZeroUnlocks.GlideReward, null, 0U, typeof(ZeroAirRecallAchievement))]
public sealed class ZeroGlideAchievement : ZeroAchievement {
}
public sealed class ZeroAirRecallAchievement : BaseServerAchievement {
    bool granted;
    public override void OnInstall() {
        base.OnInstall();
        ZeroRecall.OnActivated += new Action<CharacterBody, int>(Activated);
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        // Removing a freshly constructed delegate works because delegates compare equal when their
        // target and method match.
        ZeroRecall.OnActivated -= new Action<CharacterBody, int>(Activated);
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) => granted = false;
    void Activated(CharacterBody body, int count) {
        // The condition is checked on each activation, not summed: one activation must report a
        // count of at least 100.
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(body) || !Plugin.IsZero(body) || count < 100)
			return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroBoltStormAchievement : BaseServerAchievement {
    /// <summary>
    /// Maps each victim to the times of qualifying hits, trimmed to a 3-second sliding window.
    /// </summary>
    Dictionary<CharacterBody,Queue<float>> hits = new ();
    bool granted;
    public override void OnInstall() {
        base.OnInstall();
        GlobalEventManager.onServerDamageDealt += ObserveBolts;
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        GlobalEventManager.onServerDamageDealt -= ObserveBolts;
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) {
        hits.Clear();
        granted = false;
    }
    void ObserveBolts(DamageReport r) {
        // Only direct, positive hits on an enemy are counted. Proc-chained damage, damage over
        // time and Special-sourced damage are excluded.
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(r.attackerBody) || !Plugin.IsZero(r.attackerBody) || r.damageInfo == null || r.damageInfo.rejected || r.damageDealt <= 0 || !r.victimBody || r.attackerTeamIndex == r.victimTeamIndex || r.damageInfo.procChainMask.mask != 0 || r.damageInfo.dotIndex != DotController.DotIndex.None || r.damageInfo.damageType.damageSource == DamageSource.Special)
            return;
        // Once more than 64 victims are tracked, entries whose body has been destroyed are
        // removed. The Unity null check on the key detects destroyed bodies. Keys are gathered
        // into a list first, because removing entries while enumerating the dictionary would
        // throw.
        if (hits.Count > 64) {
            List<CharacterBody> obsolete = [];
            foreach (KeyValuePair<CharacterBody, Queue<float>> item in hits)
				if (!item.Key) obsolete.Add(item.Key);
            foreach (CharacterBody body in obsolete) hits.Remove(body);
        }
        if (!hits.TryGetValue(r.victimBody, out Queue<float> bucket)) {
            bucket = [];
            hits[r.victimBody] = bucket;
        }
        float now = Time.time;
        bucket.Enqueue(now);
        while (bucket.Count > 0 && now - bucket.Peek() > 3) bucket.Dequeue();
        // The threshold applies to one victim at a time: 40 hits on the same target within 3
        // seconds grants the achievement. Hits spread across several targets never add up.
        if (bucket.Count < 40)
			return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroAirDistanceAchievement : BaseServerAchievement {
    /// <summary>
    /// `touched` records whether the tracked body has landed since tracking began. `landedAt` holds
    /// the time of the most recent grounded tick.
    /// </summary>
    CharacterBody tracked;
    Vector3 last;
    bool hasLast, granted, touched;
    float distance, landedAt = -1f;
    public override void OnInstall() {
        base.OnInstall();
        RoR2Application.onFixedUpdate += new Action(Tick);
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        RoR2Application.onFixedUpdate -= new Action(Tick);
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    /// <summary>
    /// `touched` is not cleared here. Setting `tracked` to null forces the body-change branch on
    /// the next tick, and that branch clears it.
    /// </summary>
    void Reset(Run _) {
        distance = 0;
        granted = false;
        hasLast = false;
        tracked = null;
    }
    void Tick() {
        if (granted || !ZeroUnlocks.MissionActive)
			return;
        CharacterBody body = GetCurrentBody();
        // An invalid, dead or vehicle-bound body breaks the current segment, so the next valid
        // position is not measured against a stale one.
        if (!body || !Plugin.IsZero(body) || !body.characterMotor || !body.characterMotor.enabled || !body.healthComponent || !body.healthComponent.alive || body.currentVehicle) {
            hasLast = false;
            return;
        }
        if (body != tracked) {
            tracked = body;
            hasLast = false;
            touched = false;
        }
        CharacterMotor motor = body.characterMotor;
        // Every grounded tick refreshes `landedAt` and breaks the segment, so only airborne
        // movement accumulates.
        if (motor.isGrounded) {
            touched = true;
            landedAt = Time.time;
            hasLast = false;
            return;
        }
        // Counting starts only after the body has landed once and then spent 0.15 seconds
        // airborne.
        if (!touched || Time.time - landedAt < 0.15f) {
            hasLast = false;
            return;
        }
        Vector3 position = body.transform.position;
        if (hasLast) {
            float moved = Vector3.Distance(position, last);
            // Sets a plausibility limit on movement per tick. At 20 m/s with a 0.02 s step,
            // allowed = 20 × 0.02 × 1.5 + 0.05 = 0.65. A larger jump, such as a teleport, is not
            // counted, but the new position still becomes `last`.
            float allowed = motor.velocity.magnitude * Time.fixedDeltaTime * 1.5f + 0.05f;
            if (moved <= allowed) distance += moved;
        }
        last = position;
        hasLast = true;
        // The total carries across landings and is only cleared when a new run starts.
        if (distance < 100000f) return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroBossFinisherAchievement : BaseServerAchievement {
    int kills;
    bool granted;
    public override void OnInstall() {
        base.OnInstall();
        GlobalEventManager.onCharacterDeathGlobal += Death;
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        GlobalEventManager.onCharacterDeathGlobal -= Death;
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) {
        kills = 0;
        granted = false;
    }
    void Death(DamageReport r) {
        // Because && binds tighter than ||, the final clause rejects a kill only when it is
        // neither Special-sourced nor burn damage over time.
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(r.attackerBody) || !Plugin.IsZero(r.attackerBody) || !r.victimBody || !r.victimBody.isBoss || r.attackerTeamIndex == r.victimTeamIndex || r.damageInfo == null || r.damageInfo.damageType.damageSource != DamageSource.Special && r.damageInfo.dotIndex != DotController.DotIndex.Burn)
            return;
        // The kill counts only if ZeroRecall.PulledFrom reports at least 10 for the victim's
        // health component.
        if (ZeroRecall.PulledFrom(r.victimBody.healthComponent) < 10) return;
        // The pre-increment means the fifth qualifying boss kill in a run grants the achievement.
        if (++kills < 5)
			return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroEliteAchievement : BaseServerAchievement {
    int kills;
    bool granted;
    public override void OnInstall() {
        base.OnInstall();
        GlobalEventManager.onCharacterDeathGlobal += Death;
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        GlobalEventManager.onCharacterDeathGlobal -= Death;
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) {
        kills = 0;
        granted = false;
    }
    void Death(DamageReport report) {
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(report.attackerBody) || !Plugin.IsZero(report.attackerBody) || !report.victimBody || !report.victimBody.isElite || report.attackerTeamIndex == report.victimTeamIndex)
			return;
        // Any elite enemy killed counts. No damage source is required, and ten kills in a run are
        // needed.
        if (++kills < 10) return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroDisengageAchievement : BaseServerAchievement {
    bool granted;
    public override void OnInstall() {
        base.OnInstall();
        GlobalEventManager.onCharacterDeathGlobal += Death;
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        GlobalEventManager.onCharacterDeathGlobal -= Death;
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) => granted = false;
    void Death(DamageReport r) {
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(r.attackerBody) || !Plugin.IsZero(r.attackerBody) || !r.victimBody || r.attackerTeamIndex == r.victimTeamIndex)
			return;
        ZeroController zero = r.attackerBody.GetComponent<ZeroController>();
        // Kills count only while the controller reports InDisengageAir.
        if (!zero || !zero.InDisengageAir) return;
        // The counter lives on the ZeroController component, not in this tracker, so Reset does
        // not clear it.
        zero.DisengageAirKills++;
        if (zero.DisengageAirKills < 5) return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroAmbushAchievement : BaseServerAchievement {
    bool granted;
    HashSet<long> phases = [];
    public override void OnInstall() {
        base.OnInstall();
        GlobalEventManager.onServerDamageDealt += Damage;
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        GlobalEventManager.onServerDamageDealt -= Damage;
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) {
        phases.Clear();
        granted = false;
    }
    void Damage(DamageReport report) {
        if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(report.attackerBody) || !Plugin.IsZero(report.attackerBody) || report.damageInfo == null || report.damageInfo.rejected || report.damageDealt <= 0 || !report.victimBody || report.attackerTeamIndex == report.victimTeamIndex || report.damageInfo.procChainMask.mask != 0 || report.damageInfo.dotIndex != DotController.DotIndex.None || !DamageAPI.HasModdedDamageType(report.damageInfo, Plugin.AmbushDamage))
            return;
        ZeroController zero = report.attackerBody.GetComponent<ZeroController>();
        if (!zero) return;
        // By default the hit belongs to the controller's current cloak sequence. A projectile that
        // carries metadata supplies its own sequence, read after Capture is called.
        int sequence = zero.CloakSequence;
        GameObject inflictor = report.damageInfo.inflictor;
        if (inflictor && inflictor.TryGetComponent(out ZeroProjectileMetadata metadata)) {
            metadata.Capture();
            sequence = metadata.AmbushSequence;
        }
        // Packs the body's instance ID into the high 32 bits and the sequence into the low 32
        // bits. The uint cast stops a negative sequence from sign-extending over the ID. For
        // example, ID 5 and sequence 3 give 0x0000000500000003.
        long phase = (long)report.attackerBody.GetInstanceID() << 32 | (uint)sequence;
        // A negative sequence is rejected before Add runs. A repeated phase returns false from
        // Add, so several hits within one cloak phase count once.
        if (sequence < 0 || !phases.Add(phase)) return;
        // Twenty distinct ambush phases in a run grant the achievement.
        if (phases.Count < 20)
			return;
        granted = true;
        Grant();
    }
}
public sealed class ZeroTeleporterAchievement : BaseServerAchievement {
    bool granted;
    HashSet<int> charged = [];
    public override void OnInstall() {
        base.OnInstall();
        TeleporterInteraction.onTeleporterChargedGlobal += new Action<TeleporterInteraction>(Charged);
        Run.onRunStartGlobal += new Action<Run>(Reset);
    }
    public override void OnUninstall() {
        TeleporterInteraction.onTeleporterChargedGlobal -= new Action<TeleporterInteraction>(Charged);
        Run.onRunStartGlobal -= new Action<Run>(Reset);
        base.OnUninstall();
    }
    void Reset(Run _) {
        charged.Clear();
        granted = false;
    }
    void Charged(TeleporterInteraction teleporter) {
        // The body is looked up at the moment the teleporter finishes charging, so the player need
        // not have dealt damage or been present earlier.
        CharacterBody body = GetCurrentBody();
        // Teleporters are identified by Unity instance ID, so charging the same teleporter again
        // does not count twice.
        if (granted || !ZeroUnlocks.MissionActive || !teleporter || !Plugin.IsZero(body) || !body.healthComponent || !body.healthComponent.alive || !charged.Add(teleporter.GetInstanceID()))
			return;
        // Three distinct teleporters charged in one run grant the achievement.
        if (charged.Count < 3) return;
        granted = true;
        Grant();
    }
}
