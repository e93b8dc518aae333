using System;
using EntityStates;
using RoR2;
using RoR2.Achievements;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace ZeroHunter
{
    /// <summary>
    /// Wilde Jagd and the assets of the two late-unlock skills. The hunt is HunterKit's HuntBuff:
    /// while it lasts, bolts become fire bolts that ignite, and Zero runs faster.
    /// </summary>
    public static class ZeroApex
    {
        public const float Duration = 8f;
        public const float SalveDrawTime = 1f;
        public const float SalveDamage = 1.2f;
        public static BuffDef Buff;
        public static Sprite SalveIcon, ApexIcon;
        internal static Sprite SalveReadyIcon, ApexLitIcon;

        /// <summary>
        /// Two bolts below a third of the draw, one more per further third, and six when fully drawn.
        /// </summary>
        public static int SalveBolts(float progress, bool charged) => charged ? 6 : 2 + Mathf.Min(2, Mathf.FloorToInt(Mathf.Clamp01(progress) * 3f));

        public static string SalveText =>
            "Halte M2, um beide Armbrüste zu spannen (<style=cIsUtility>" + HunterBalance.N(SalveDrawTime) + " Sekunde</style>, skaliert mit Angriffstempo). Loslassen feuert eine <style=cIsDamage>Salve aus 2 bis 6 Bolzen</style> mit je <style=cIsDamage>" + HunterBalance.P(SalveDamage) + " Schaden</style>. Voll gespannt fliegen 6 Bolzen, die <style=cIsUtility>1 Sekunde betäuben</style>. Die Abklingzeit beginnt nach dem Schuss.";
        public static string ApexText =>
            "Entfessle für <style=cIsUtility>" + HunterBalance.N(Duration) + " Sekunden</style> die Wilde Jagd: Deine Bolzen brennen und <style=cIsDamage>entzünden</style> Gegner, und du erhältst <style=cIsUtility>+" + HunterBalance.P(HunterBalance.HuntSpeed) + " Bewegungstempo</style>. Die Abklingzeit beginnt, wenn die Jagd endet.";

        public static void RegisterAssets()
        {
            // The hunt buff is registered by HunterKit.RegisterBuff, which runs first.
            Buff = HunterKit.HuntBuff;
            SalveIcon = ZeroIcons.Recolor(1, 0.02f, 1f, 1.1f);
            SalveReadyIcon = ZeroIcons.Recolor(1, 0.08f, 0.6f, 1.6f);
            ApexIcon = ZeroIcons.Recolor(10, 0.97f, 1f, 1.1f);
            ApexLitIcon = ZeroIcons.Recolor(10, 0.05f, 0.8f, 1.6f);
        }

        public static void Attach(GameObject body) => body.AddComponent<ZeroApexAura>();
    }

    // Crimson smoke and sparks around the model while the hunt lasts.
    public sealed class ZeroApexAura : MonoBehaviour
    {
        private CharacterBody body;
        private ParticleSystem aura, sparks;

        private void Awake() => body = GetComponent<CharacterBody>();

        private void Update()
        {
            bool on = body && ZeroApex.Buff && body.HasBuff(ZeroApex.Buff);
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            // The emitters are built on the first hunt and kept on the model.
            if (on && !aura && model)
            {
                aura = ZeroFx.Attach(model, "ZeroApexAura", new Vector3(0f, 1f, 0f), ZeroFx.ApexAura);
                sparks = ZeroFx.Attach(model, "ZeroApexSparks", new Vector3(0f, 0.15f, 0f), ZeroFx.ApexSparks);
            }
            Toggle(aura, on);
            Toggle(sparks, on);
        }

        private static void Toggle(ParticleSystem ps, bool on)
        {
            if (!ps) return;
            if (on && !ps.isEmitting) ps.Play();
            else if (!on && ps.isEmitting) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    // Runs on the "HunterBuff" machine, so the hunt goes on while the weapon keeps firing.
    public sealed class ZeroApexState : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            ZeroFx.ApexAwaken(characterBody);
            Util.PlaySound("Play_item_proc_igniteOnKill", gameObject);
            if (NetworkServer.active)
            {
                characterBody.ClearTimedBuffs(ZeroApex.Buff);
                characterBody.AddTimedBuff(ZeroApex.Buff, ZeroApex.Duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= ZeroApex.Duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // The Wilde Jagd icon lights up while the hunt lasts.
    public sealed class ZeroApexSkillDef : SkillDef
    {
        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            var body = skillSlot ? skillSlot.characterBody : null;
            return body && ZeroApex.Buff && body.HasBuff(ZeroApex.Buff) && ZeroApex.ApexLitIcon ? ZeroApex.ApexLitIcon : base.GetCurrentIcon(skillSlot);
        }
    }

    /// <summary>
    /// From the teleporter's activation to the defeat of its boss group Zero takes no damage,
    /// deals skill damage only with Zwillingsbolzen and hits at least one boss with them. Item
    /// procs and damage over time are allowed; any other skill or equipment damage ends the try.
    /// </summary>
    public sealed class ZeroApexServerAchievement : BaseServerAchievement
    {
        bool granted, trying, hitBoss;
        public override void OnInstall()
        {
            base.OnInstall();
            TeleporterInteraction.onTeleporterBeginChargingGlobal += new Action<TeleporterInteraction>(Begin);
            BossGroup.onBossGroupDefeatedServer += new Action<BossGroup>(Defeated);
            GlobalEventManager.onServerDamageDealt += Damage;
            Run.onRunStartGlobal += new Action<Run>(Reset);
        }
        public override void OnUninstall()
        {
            TeleporterInteraction.onTeleporterBeginChargingGlobal -= new Action<TeleporterInteraction>(Begin);
            BossGroup.onBossGroupDefeatedServer -= new Action<BossGroup>(Defeated);
            GlobalEventManager.onServerDamageDealt -= Damage;
            Run.onRunStartGlobal -= new Action<Run>(Reset);
            base.OnUninstall();
        }
        void Reset(Run _) { granted = trying = hitBoss = false; }
        void Begin(TeleporterInteraction teleporter)
        {
            CharacterBody body = GetCurrentBody();
            trying = !granted && ZeroUnlocks.MissionActive && body && Plugin.IsZero(body);
            hitBoss = false;
        }
        void Damage(DamageReport r)
        {
            if (!trying || r.damageInfo == null || r.damageInfo.rejected || r.damageDealt <= 0) return;
            if (r.victimBody && IsCurrentBody(r.victimBody)) { trying = false; return; }
            if (!IsCurrentBody(r.attackerBody) || r.damageInfo.procChainMask.mask != 0 || r.damageInfo.dotIndex != DotController.DotIndex.None) return;
            var source = r.damageInfo.damageType.damageSource;
            if (source == DamageSource.Primary) { if (r.victimBody && r.victimBody.isBoss) hitBoss = true; }
            else if (source != DamageSource.NoneSpecified) trying = false;
        }
        void Defeated(BossGroup group)
        {
            var teleporter = TeleporterInteraction.instance;
            if (!trying || !teleporter || teleporter.bossGroup != group) return;
            trying = false;
            if (granted || !hitBoss || !ZeroUnlocks.MissionActive) return;
            granted = true;
            Grant();
        }
    }
}
