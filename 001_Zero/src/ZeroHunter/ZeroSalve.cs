using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Achievements;
using RoR2.Skills;
using UnityEngine;

namespace ZeroHunter
{
    // Salve: hold M2 to draw both crossbows, release to fire the volley.
    public sealed class ZeroDrawShot : BaseSkillState
    {
        private ZeroController control;
        private float drawTime;
        private bool ready;

        public override void OnEnter()
        {
            base.OnEnter();
            control = GetComponent<ZeroController>();
            // The draw time shrinks with attack speed, which is floored at 0.1.
            drawTime = ZeroApex.SalveDrawTime / Mathf.Max(0.1f, attackSpeedStat);
            // The motion is held until the release replaces it.
            if (control) control.Animate("Draw", 3600f, 0);
            characterBody.isSprinting = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.isSprinting = false;
            StartAimMode(2f, false);
            float progress = Mathf.Clamp01(fixedAge / drawTime);
            if (control) control.DrawProgress = progress;
            // Ready turns on once, at full draw, with the charge flash at both tips.
            if (progress >= 1f && !ready)
            {
                ready = true;
                if (control) control.DrawReady = true;
                ZeroFx.ChargeFull(characterBody);
            }
            if (isAuthority && !inputBank.skill2.down)
                outer.SetNextState(new ZeroReleaseShot { Charged = ready, Progress = progress });
        }

        public override void OnExit()
        {
            if (control)
            {
                control.DrawProgress = 0f;
                control.DrawReady = false;
                if (control.Motion == "Draw") control.Motion = "Idle";
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public sealed class ZeroReleaseShot : ZeroAttack
    {
        public bool Charged;
        public float Progress;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = 0.35f / Mathf.Max(0.1f, attackSpeedStat);
            control.Animate("Volley", duration, 0);
        }

        public override void FixedUpdate()
        {
            if (!fired && fixedAge >= duration * ZeroAnimations.VolleyFire)
            {
                fired = true;
                int count = ZeroApex.SalveBolts(Progress, Charged);
                // The bolts alternate hands and fan out 3° apart around the aim.
                for (int i = 0; i < count; i++)
                    Shoot(Plugin.Bolt, ZeroApex.SalveDamage, i % 2, DamageSource.Secondary, false, (i - (count - 1) * 0.5f) * 3f, 0f);
            }
            base.FixedUpdate();
        }
    }

    // The Salve icon brightens once the draw is ready.
    public sealed class ZeroSalveSkillDef : SkillDef
    {
        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            var control = skillSlot && skillSlot.characterBody ? skillSlot.characterBody.GetComponent<ZeroController>() : null;
            return control && control.DrawReady && ZeroApex.SalveReadyIcon ? ZeroApex.SalveReadyIcon : base.GetCurrentIcon(skillSlot);
        }
    }

    /// <summary>
    /// 20 critical hits from Zero's own skills within 10 s. Each bolt counts; item procs, damage
    /// over time and equipment do not.
    /// </summary>
    public sealed class ZeroSalveServerAchievement : BaseServerAchievement
    {
        readonly Queue<float> crits = new Queue<float>();
        bool granted;
        public override void OnInstall()
        {
            base.OnInstall();
            GlobalEventManager.onServerDamageDealt += Damage;
            Run.onRunStartGlobal += new Action<Run>(Reset);
        }
        public override void OnUninstall()
        {
            GlobalEventManager.onServerDamageDealt -= Damage;
            Run.onRunStartGlobal -= new Action<Run>(Reset);
            base.OnUninstall();
        }
        void Reset(Run _) { crits.Clear(); granted = false; }
        void Damage(DamageReport r)
        {
            if (granted || !ZeroUnlocks.MissionActive || !IsCurrentBody(r.attackerBody) || !Plugin.IsZero(r.attackerBody) || r.damageInfo == null || r.damageInfo.rejected || !r.damageInfo.crit || r.damageDealt <= 0 || !r.victimBody || r.attackerTeamIndex == r.victimTeamIndex || r.damageInfo.procChainMask.mask != 0 || r.damageInfo.dotIndex != DotController.DotIndex.None)
                return;
            var source = r.damageInfo.damageType.damageSource;
            var inflictor = r.damageInfo.inflictor;
            // Night and fire bolts may carry no source; they count by their projectile's name.
            bool bolt = source == DamageSource.NoneSpecified && inflictor && (inflictor.name.StartsWith("ZeroNightBolt") || inflictor.name.StartsWith("ZeroFireBolt"));
            if (!bolt && (source == DamageSource.NoneSpecified || source == DamageSource.Equipment)) return;
            float now = Time.time;
            crits.Enqueue(now);
            while (crits.Count > 0 && now - crits.Peek() > 10f) crits.Dequeue();
            if (crits.Count < 20) return;
            granted = true;
            Grant();
        }
    }
}
