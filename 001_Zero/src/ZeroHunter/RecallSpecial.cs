/*
 * Tracks where enemies were hit by a Zero body and later pulls those marks back in. On the server,
 * hits recorded through Capture become anchors, each pinned to its victim and expiring after a set
 * time. FixedUpdate and Capture rebroadcast the anchors through Publish, which also updates the
 * stack buffs on victims. Activation, local or sent from a client through RecallRequestMessage,
 * takes a copy of every anchor and clears the live list. It then either traces a damaging line
 * from each mark back to the body or applies a burst and a burn to each victim. Clients only
 * mirror the counts and points they receive, which feed the skill's readiness check and its icon
 * counter.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
namespace ZeroHunter
{
    public sealed class ZeroRecall : MonoBehaviour
    {
        public const int Capacity = 10;
        public const float Lifetime = 15f;
        public const float DamageCoefficient = 1.5f;
        public const float Proc = 0.5f;
        public const float HealFraction = 0.1f;
        /// <summary>
        /// A hit mark pinned to one victim. Local is the hit point in the victim's own space, so
        /// the mark moves with the victim. Last keeps the final world position once the transform
        /// is gone.
        /// </summary>
        CharacterBody body; sealed class Anchor
        {
            public Transform Target; public HealthComponent Health; public Vector3 Local, Last; public float Until; public bool Crit;
            public bool Valid => Target && Target.gameObject.activeInHierarchy && Health && Health.alive && Until > Time.time;
            /// <summary>
            /// Reading Position also refreshes Last while the target exists, so a mark on a
            /// destroyed victim still returns the last place it was seen.
            /// </summary>
            public Vector3 Position { get { if (Target) Last = Target.TransformPoint(Local); return Last; } }
        }
        /// <summary>
        /// Anchors are held only on the server. Clients rely on remoteTargets instead: one network
        /// id per anchor, in the same order as the points sent with them.
        /// </summary>
        readonly List<Anchor> anchors = new List<Anchor>(); Vector3[] remote = new Vector3[0];
        NetworkInstanceId[] remoteTargets = new NetworkInstanceId[0]; float nextSync; static GameObject burstEffect;
        /// <summary>
        /// Stack count this instance last wrote for each victim. SyncDebuffs uses it to find
        /// victims that dropped out of the anchor list and withdraw this instance's share from
        /// them.
        /// </summary>
        readonly Dictionary<CharacterBody, int> applied = new Dictionary<CharacterBody, int>();
        /// <summary>
        /// The server counts anchors that are still valid. A client counts received ids whose
        /// bodies still resolve, are active and are alive, so its value can fall before the next
        /// update arrives.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                if (NetworkServer.active) foreach (var anchor in anchors) { if (anchor.Valid) count++; }
                else foreach (var target in remoteTargets) { if (LiveRemoteTarget(target)) count++; }
                return count;
            }
        }
        static CharacterBody LiveRemoteTarget(NetworkInstanceId id)
        {
            var found = id != NetworkInstanceId.Invalid ? Util.FindNetworkObject(id) : null;
            var body = found ? found.GetComponent<CharacterBody>() : null;
            return body && body.gameObject.activeInHierarchy && body.healthComponent && body.healthComponent.alive ? body : null;
        }
        void Awake() { body = GetComponent<CharacterBody>(); }
        bool Burning => body && body.skillLocator && body.skillLocator.special && body.skillLocator.special.skillDef && body.skillLocator.special.skillDef.skillName == "ZERO_HUNT";
        bool Equipped => body && body.skillLocator && body.skillLocator.special && body.skillLocator.special.skillDef && (body.skillLocator.special.skillDef.skillName == "ZERO_SPECIAL" || body.skillLocator.special.skillDef.skillName == "ZERO_HUNT");
        /// <summary>
        /// Hits that are part of a proc chain and damage-over-time ticks never create anchors.
        /// Neither do hits from the special skill itself, hits on dead victims or hits on the
        /// attacker's own team, so recalled damage cannot mark new targets.
        /// </summary>
        public void Capture(DamageReport report)
        {
            if (report.damageInfo.procChainMask.mask != 0 || report.damageInfo.dotIndex != DotController.DotIndex.None) return;
            if (!NetworkServer.active || !Equipped || report.damageInfo.damageType.damageSource == DamageSource.Special ||
                !report.victimBody || !report.victimBody.healthComponent || !report.victimBody.healthComponent.alive ||
                report.attackerTeamIndex == report.victimTeamIndex) return;
            Prune();
            var target = report.victimBody.transform;
            Vector3 pos = report.damageInfo.position;
            // A near-zero hit position is taken as unset, and the victim's core position is used
            // instead.
            if (pos.sqrMagnitude < .001f) pos = report.victimBody.corePosition;
            int stack = 0, first = -1;
            // Each victim holds at most Capacity anchors. When an 11th hit lands on a victim that
            // already has 10, the oldest anchor on that victim, found first in list order, is
            // dropped, leaving 10.
            for (int i = 0; i < anchors.Count; i++) if (anchors[i].Target == target) { stack++; if (first < 0) first = i; }
            if (stack >= Capacity) anchors.RemoveAt(first);
            anchors.Add(new Anchor { Target = target, Health = report.victimBody.healthComponent, Local = target.InverseTransformPoint(pos),
                Last = pos, Until = Time.time + Lifetime, Crit = report.damageInfo.crit });
            Publish(false);
        }
        void Prune()
        {
            for (int i = anchors.Count - 1; i >= 0; i--) if (!anchors[i].Valid) anchors.RemoveAt(i);
        }
        void FixedUpdate()
        {
            // Only the server owns anchors. Expired or invalid anchors are pruned on every tick,
            // and unequipping the skill drops all of them.
            if (!NetworkServer.active) return; int before = anchors.Count; Prune();
            if (!Equipped && anchors.Count > 0) anchors.Clear();
            // Publishes whenever the count changed. While anchors exist it also publishes every
            // 0.12 seconds, because the victims move and clients need fresh positions.
            if (before != anchors.Count || anchors.Count > 0 && Time.time >= nextSync) { nextSync = Time.time + .12f; Publish(false); }
        }
        Vector3[] Points()
        {
            Vector3[] points = new Vector3[anchors.Count];
            for (int i = 0; i < points.Length; i++) points[i] = anchors[i].Position; return points;
        }
        NetworkInstanceId[] Targets()
        {
            var targets = new NetworkInstanceId[anchors.Count];
            for (int i = 0; i < targets.Length; i++)
            {
                var identity = anchors[i].Target ? anchors[i].Target.GetComponent<NetworkIdentity>() : null;
                targets[i] = identity ? identity.netId : NetworkInstanceId.Invalid;
            }
            return targets;
        }
        /// <summary>
        /// Result is capped at Capacity. On a client it counts matching entries in the received id
        /// list, so the body must have a valid network id.
        /// </summary>
        public int CountOn(CharacterBody target)
        {
            if (!target || !target.gameObject.activeInHierarchy || !target.healthComponent || !target.healthComponent.alive) return 0;
            int count = 0;
            if (NetworkServer.active) { foreach (var anchor in anchors) if (anchor.Target == target.transform && anchor.Valid) count++; }
            else { var identity = target.GetComponent<NetworkIdentity>(); if (identity && identity.netId != NetworkInstanceId.Invalid)
                foreach (var id in remoteTargets) if (id == identity.netId) count++; }
            return Mathf.Min(Capacity, count);
        }
        /// <summary>
        /// Uses the first local user whose body has this component. If none has one, it falls back
        /// to the sum of the shadow and fire stack buffs on the target, which the server keeps in
        /// line with the anchors.
        /// </summary>
        public static int VisibleCount(CharacterBody target)
        {
            foreach (var user in LocalUserManager.readOnlyLocalUsersList)
            {
                var body = user.cachedBody;
                var recall = body ? body.GetComponent<ZeroRecall>() : null;
                if (recall) return recall.CountOn(target);
            }
            return target ? target.GetBuffCount(ZeroFeedback.ShadowStacks) + (ZeroFeedback.FireStacks ? target.GetBuffCount(ZeroFeedback.FireStacks) : 0) : 0;
        }
        /// <summary>
        /// SyncDebuffs runs before the points are built. Receive runs locally so a host sees the
        /// result without a message. The message reaches clients only when this body has a valid
        /// network id.
        /// </summary>
        void Publish(bool returning)
        {
            SyncDebuffs();
            var identity = GetComponent<NetworkIdentity>(); var points = Points();
            Receive(points, returning);
            if (identity && identity.netId != NetworkInstanceId.Invalid)
                new RecallViewMessage { BodyId = identity.netId, Points = points, Targets = Targets(), Returning = returning }.Send(R2API.Networking.NetworkDestination.Clients);
        }
        /// <summary>
        /// On a client this only sends a request, and the server runs Activate with the same flags.
        /// </summary>
        public void Request(bool ambush, bool burn = false)
        {
            if (NetworkServer.active) Activate(ambush, burn);
            else { var identity = GetComponent<NetworkIdentity>(); if (identity) new RecallRequestMessage { BodyId = identity.netId, Ambush = ambush, Burn = burn }.Send(R2API.Networking.NetworkDestination.Server); }
        }
        public static event Action<CharacterBody, int> OnActivated;
        /// <summary>
        /// Stores anchors per victim from the latest activation. PulledFrom reports them for 10
        /// seconds after PulledAt and returns 0 after that. For example, three anchors on one
        /// victim give Pulled[victim] = 3.
        /// </summary>
        public static readonly Dictionary<HealthComponent, int> Pulled = new Dictionary<HealthComponent, int>();
        public static float PulledAt = -99;
        public static int PulledFrom(HealthComponent victim) => victim && Time.time - PulledAt < 10 && Pulled.TryGetValue(victim, out int stacks) ? stacks : 0;
        public void Activate(bool ambush, bool burn = false)
        {
            if (!NetworkServer.active || !Equipped) return; Prune(); if (anchors.Count == 0) return;
            // The anchors are copied before the list is cleared, so their positions and crit flags
            // stay readable after the clients have been told the list is empty.
            var captured = anchors.ToArray(); OnActivated?.Invoke(body, captured.Length); Pulled.Clear(); PulledAt = Time.time;
            foreach (var anchor in captured) if (anchor.Health) { Pulled.TryGetValue(anchor.Health, out int pulled); Pulled[anchor.Health] = pulled + 1; }
            if (burn) { anchors.Clear(); Publish(false); Burn(captured, ambush); }
            else
            {
                // The first publish sends the current points with returning set, which spawns
                // return bolts. The second sends the empty list so that counts and stack buffs
                // drop to zero.
                Publish(true); anchors.Clear(); Publish(false);
                foreach (var anchor in captured) Strike(anchor.Position, body.corePosition, anchor.Crit, ambush);
            }
        }
        /// <summary>
        /// Stacks are merged per victim rather than per anchor. A victim takes one hit scaled by
        /// its stack count, and that hit crits if any of its anchors was a crit. For example, 3
        /// stacks give an effect scale of 1.2 + 0.75 = 1.95 and a burn lasting 2.5 + 1.5 = 4
        /// seconds.
        /// </summary>
        void Burn(Anchor[] captured, bool ambush)
        {
            var counts = new Dictionary<HealthComponent, int>(); var crits = new Dictionary<HealthComponent, bool>(); var origins = new Dictionary<HealthComponent, Vector3>();
            foreach (var anchor in captured)
            {
                // Victims that are already dead or gone are skipped, so they get no burst, no
                // damage and no burn.
                if (!anchor.Health || !anchor.Health.alive) continue;
                counts.TryGetValue(anchor.Health, out int old); counts[anchor.Health] = old + 1;
                crits.TryGetValue(anchor.Health, out bool crit); crits[anchor.Health] = crit || anchor.Crit;
                origins[anchor.Health] = anchor.Health.body ? anchor.Health.body.corePosition : anchor.Position;
            }
            if (!burstEffect) burstEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFX");
            foreach (var pair in counts)
            {
                var victim = pair.Key; int stacks = pair.Value; var origin = origins[victim];
                if (burstEffect) EffectManager.SpawnEffect(burstEffect, new EffectData { origin = origin,
                    scale = 1.2f + .25f * stacks, color = new Color(1f, .45f, .12f) }, true);
                var damage = new DamageInfo { attacker = gameObject, inflictor = gameObject,
                    damage = body.damage * (HunterBalance.HuntBurnBase + HunterBalance.HuntBurnPerStack * stacks), crit = crits[victim],
                    procCoefficient = 1f, position = origin, force = Vector3.zero,
                    damageColorIndex = DamageColorIndex.Default, damageType = new DamageTypeCombo { damageType = DamageType.Generic, damageSource = DamageSource.Special } };
                if (ambush) R2API.DamageAPI.AddModdedDamageType(damage, Plugin.AmbushDamage);
                // TakeDamage does not run on-hit or on-any-hit item effects. Calling them here
                // gives the burst a normal hit's procs.
                victim.TakeDamage(damage); GlobalEventManager.instance.OnHitEnemy(damage, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damage, victim.gameObject);
                // The burn is applied only if the victim survived the burst.
                if (victim.alive) DotController.InflictDot(victim.gameObject, gameObject, null, DotController.DotIndex.Burn, 2.5f + .5f * stacks, HunterBalance.HuntBurnDot * stacks);
            }
            Util.PlaySound("Play_item_proc_igniteOnKill", gameObject);
        }
        /// <summary>
        /// Sweeps the path from one mark back to the body. Each enemy in a 0.25 radius capsule
        /// along that path is hit at most once.
        /// </summary>
        void Strike(Vector3 start, Vector3 end, bool crit, bool ambush)
        {
            var delta = end - start; float distance = delta.magnitude; if (distance < .01f) return;
            Vector3 direction = delta / distance;
            // The path stops at the first world geometry, so enemies behind a wall that lies
            // between the mark and the body are not reached.
            if (Physics.Raycast(start, direction, out RaycastHit hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) end = hit.point;
            var hits = new HashSet<HealthComponent>();
            foreach (var collider in Physics.OverlapCapsule(start, end, .25f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                var hurtbox = collider.GetComponent<HurtBox>();
                if (!hurtbox || !hurtbox.healthComponent || hurtbox.healthComponent.gameObject == gameObject ||
                    hurtbox.teamIndex == body.teamComponent.teamIndex || !hurtbox.healthComponent.alive || !hits.Add(hurtbox.healthComponent)) continue;
                // An enemy inside the capsule is still skipped if world geometry blocks the
                // straight line from the mark to its hurtbox.
                if (Physics.Linecast(start, hurtbox.transform.position, out RaycastHit block, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                BulletAttack linkedAttack, returnAttack = new BulletAttack {
                    owner = gameObject, weapon = gameObject, origin = start, aimVector = direction, damage = body.damage * DamageCoefficient,
                    procCoefficient = .5f, isCrit = crit, falloffModel = BulletAttack.FalloffModel.None, damageType = new DamageTypeCombo { damageSource = DamageSource.Special }, stopperMask = LayerIndex.world.mask };
                linkedAttack = returnAttack; R2API.DamageAPI.AddModdedDamageType(linkedAttack, Plugin.RecallDamage); if (ambush) R2API.DamageAPI.AddModdedDamageType(linkedAttack, Plugin.AmbushDamage);
                var info = new BulletAttack.BulletHit { ray = new Ray(start, direction), point = collider.ClosestPoint(start), collider = collider,
                    hitHurtBox = hurtbox, hurtBox = hurtbox, entityObject = hurtbox.healthComponent.gameObject,
                    damageModifier = HurtBox.DamageModifier.Normal, surfaceNormal = -direction, distance = Vector3.Distance(start, hurtbox.transform.position) };
                // No bullet is fired. The attack's hit callback is invoked directly with a built
                // hit record, so damage, modded damage types and procs apply only to this one
                // hurtbox.
                linkedAttack.hitCallback(linkedAttack, ref info);
            }
        }
        public void ReceiveTargets(NetworkInstanceId[] targets) { remoteTargets = targets ?? new NetworkInstanceId[0]; }
        /// <summary>
        /// When returning is set the points only spawn visuals and leave the stored points
        /// unchanged.
        /// </summary>
        public void Receive(Vector3[] points, bool returning)
        {
            if (returning) foreach (var point in points) ZeroReturningBolt.Create(point, body ? body.corePosition : transform.position);
            else remote = points;
        }
        /// <summary>
        /// Shared by all instances. For each victim it stores how many anchors each instance holds,
        /// so several Zero players can mark the same enemy without overwriting each other.
        /// </summary>
        static readonly Dictionary<CharacterBody, Dictionary<ZeroRecall, int>> contributions = new Dictionary<CharacterBody, Dictionary<ZeroRecall, int>>();
        void SyncDebuffs()
        {
            if (!NetworkServer.active || !ZeroFeedback.ShadowStacks) return;
            var wanted = new Dictionary<CharacterBody, int>();
            foreach (var anchor in anchors)
            {
                var target = anchor.Target ? anchor.Target.GetComponent<CharacterBody>() : null;
                if (!target) continue;
                wanted.TryGetValue(target, out int stacks); wanted[target] = stacks + 1;
            }
            var bodies = new HashSet<CharacterBody>(applied.Keys);
            foreach (var pair in wanted) bodies.Add(pair.Key);
            foreach (var target in bodies)
            {
                if (!target) { contributions.Remove(target); continue; }
                if (!contributions.TryGetValue(target, out var sources)) contributions[target] = sources = new Dictionary<ZeroRecall, int>();
                wanted.TryGetValue(target, out int local);
                if (local > 0) sources[this] = local; else sources.Remove(this);
                // The buff shows the largest contribution, not the sum. If one instance holds 4 on
                // a victim and another holds 2, the victim shows 4.
                int stacks = 0; foreach (var source in sources) if (source.Key) stacks = Mathf.Max(stacks, source.Value);
                // The fire buff is used while the equipped special is ZERO_HUNT and that buff
                // exists. Otherwise the shadow buff is used, and the other buff is zeroed so only
                // one of them is ever shown.
                var secondary = Burning && ZeroFeedback.FireStacks ? ZeroFeedback.FireStacks : ZeroFeedback.ShadowStacks;
                var inactive = secondary == ZeroFeedback.ShadowStacks ? ZeroFeedback.FireStacks : ZeroFeedback.ShadowStacks;
                target.SetBuffCount(secondary.buffIndex, Mathf.Clamp(stacks, 0, Capacity));
                if (inactive) target.SetBuffCount(inactive.buffIndex, 0);
                if (sources.Count == 0) contributions.Remove(target);
            }
            applied.Clear(); foreach (var pair in wanted) applied[pair.Key] = pair.Value;
        }
        /// <summary>
        /// Clearing first makes SyncDebuffs withdraw this instance from every victim it had marked.
        /// </summary>
        void OnDestroy() { anchors.Clear(); SyncDebuffs(); }
    }
    public sealed class ZeroReturningBolt : MonoBehaviour
    {
        Vector3 start, end; float began, length;
        public static void Create(Vector3 from, Vector3 to)
        {
            var foe = new GameObject("ZeroReturningShadow"); ZeroGeometry.Bolt(foe.transform, false, true, true);
            foe.transform.localScale = Vector3.one * .7f; var bolt = foe.AddComponent<ZeroReturningBolt>();
            bolt.start = from; bolt.end = to; bolt.began = Time.time;
            // Travel time is the distance divided by 120, kept within 0.15 to 0.55 seconds. For
            // example, 30 units take 0.25 seconds and 6 units take 0.15 seconds.
            bolt.length = Mathf.Clamp(Vector3.Distance(from, to) / 120f, .15f, .55f);
            foe.transform.position = from; if ((to - from).sqrMagnitude > .001f) foe.transform.rotation = Quaternion.LookRotation(to - from);
        }
        void Update()
        {
            // Moves in a straight line from start to end at constant speed, based on time since
            // creation, and destroys itself once the end is reached.
            float t = (Time.time - began) / length; transform.position = Vector3.Lerp(start, end, t);
            if (t >= 1) Destroy(gameObject);
        }
    }
    public sealed class ZeroRecallSkillDef : SkillDef
    {
        /// <summary>
        /// The skill is ready only while at least one anchor is counted, on top of the base
        /// readiness rules.
        /// </summary>
        public override bool IsReady(GenericSkill skill) { var recall = skill.characterBody ? skill.characterBody.GetComponent<ZeroRecall>() : null; return recall && recall.Count > 0 && base.IsReady(skill); }
    }
    [HarmonyPatch(typeof(SkillIcon), "LateUpdate")] public static class ZeroRecallCounter
    {
        /// <summary>
        /// Runs after each icon's LateUpdate and replaces the stock text with the anchor count. The
        /// text shows only when a stock is available and at least one anchor exists.
        /// </summary>
        static void Postfix(SkillIcon __instance)
        {
            var skill = __instance.targetSkill;
            if (!skill || !skill.skillDef || (skill.skillDef.skillName != "ZERO_SPECIAL" && skill.skillDef.skillName != "ZERO_HUNT") || !Plugin.IsZero(skill.characterBody) || !__instance.stockText) return;
            var recall = skill.characterBody.GetComponent<ZeroRecall>(); __instance.stockText.gameObject.SetActive(skill.stock > 0 && recall && recall.Count > 0);
            if (recall) __instance.stockText.text = recall.Count.ToString();
        }
    }
    public sealed class RecallRequestMessage : INetMessage
    {
        public NetworkInstanceId BodyId; public bool Ambush, Burn;
        /// <summary>
        /// Fields are written and read in the same fixed order. Both sides must change together.
        /// </summary>
        public void Serialize(NetworkWriter w) { w.Write(BodyId); w.Write(Ambush); w.Write(Burn); }
        public void Deserialize(NetworkReader r) { BodyId = r.ReadNetworkId(); Ambush = r.ReadBoolean(); Burn = r.ReadBoolean(); }
        /// <summary>
        /// Only the server acts on this message.
        /// </summary>
        public void OnReceived() { if (!NetworkServer.active) return; var found = Util.FindNetworkObject(BodyId); var recall = found ? found.GetComponent<ZeroRecall>() : null; if (recall) recall.Activate(Ambush, Burn); }
    }
    public sealed class RecallViewMessage : INetMessage
    {
        public NetworkInstanceId BodyId; public bool Returning; public Vector3[] Points; public NetworkInstanceId[] Targets;
        /// <summary>
        /// Writes the count, then a point and id pair for each anchor. A missing id is written as
        /// Invalid so each pair stays aligned.
        /// </summary>
        public void Serialize(NetworkWriter w) { w.Write(BodyId); w.Write(Returning); w.Write(Points.Length); for (int i = 0; i < Points.Length; i++) { w.Write(Points[i]); w.Write(Targets != null && i < Targets.Length ? Targets[i] : NetworkInstanceId.Invalid); } }
        /// <summary>
        /// Rejects counts below 0 or above 16384 before allocating the arrays.
        /// </summary>
        public void Deserialize(NetworkReader r) { BodyId = r.ReadNetworkId(); Returning = r.ReadBoolean(); int count = r.ReadInt32(); if (count < 0 || count > 16384) throw new InvalidOperationException("Invalid recall point count"); Points = new Vector3[count]; Targets = new NetworkInstanceId[count]; for (int i = 0; i < count; i++) { Points[i] = r.ReadVector3(); Targets[i] = r.ReadNetworkId(); } }
        /// <summary>
        /// The server ignores the message because Publish has already applied it locally. A
        /// returning message leaves the target list unchanged, so counts stay until the empty list
        /// that follows it arrives.
        /// </summary>
        public void OnReceived() { if (NetworkServer.active) return; var found = Util.FindNetworkObject(BodyId); var recall = found ? found.GetComponent<ZeroRecall>() : null; if (recall) { if (!Returning) recall.ReceiveTargets(Targets); recall.Receive(Points, Returning); } }
    }
}
