/*
 * Builds the hunter's projectile and buff content and runs two of its skill states. RegisterBuff
 * creates three non-stacking buffs and hooks Stats into stat recalculation, and Cleanup removes
 * that hook. BuildProjectiles clones the base bolts into piercing, storm and fire variants, and
 * Choose swaps a shot for its fire variant while the hunt buff is on the body. Piercing variants
 * lose their single-target impact and carry ZeroPiercingBolt instead, which sweeps each physics
 * step on the server and damages each enemy along the path once. Arrowstorm streams a fan of storm
 * bolts while M2 is held, and Disengage leaps backwards after a stunning blast at the take-off
 * point.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Reflection;
using UnityEngine;
namespace ZeroHunter
{
    public static class HunterKit
    {
        public static GameObject PiercingBolt, StormBolt, FireBolt, FireVolley, FireStorm;
        public static BuffDef HuntBuff, DiveHasteBuff, DiveDamageBuff;
        public static Material FireMaterial;
        /// <summary>
        /// Must run before Stats can add anything for these buffs and before Burning can return
        /// true, since both test the buff fields first.
        /// </summary>
        public static void RegisterBuff()
        {
            HuntBuff = ScriptableObject.CreateInstance<BuffDef>();
            HuntBuff.name = "ZeroWildHunt";
            HuntBuff.buffColor = Color.white;
            HuntBuff.iconSprite = ZeroFeedback.LoadStatus("WildHunt");
            HuntBuff.canStack = false;
            ContentAddition.AddBuffDef(HuntBuff);
            DiveHasteBuff = ScriptableObject.CreateInstance<BuffDef>();
            DiveHasteBuff.name = "ZeroDiveHaste";
            DiveHasteBuff.buffColor = Color.white;
            DiveHasteBuff.iconSprite = ZeroFeedback.LoadStatus("DiveHaste");
            DiveHasteBuff.canStack = false;
            ContentAddition.AddBuffDef(DiveHasteBuff);
            DiveDamageBuff = ScriptableObject.CreateInstance<BuffDef>();
            DiveDamageBuff.name = "ZeroAfterCloakDamage";
            DiveDamageBuff.buffColor = Color.white;
            DiveDamageBuff.iconSprite = ZeroFeedback.LoadStatus("ShadowBolt");
            DiveDamageBuff.canStack = false;
            ContentAddition.AddBuffDef(DiveDamageBuff);
            // Stats is added on each call, and Cleanup removes one subscription.
            RecalculateStatsAPI.GetStatCoefficients += Stats;
        }
        public static void Cleanup() => RecalculateStatsAPI.GetStatCoefficients -= Stats;
        /// <summary>
        /// Adds to the coefficients that stat recalculation sums. The hunt buff adds HuntSpeed (0.2
        /// at the default 20), dive haste adds 1 (+100 % movement) and the damage buff adds 0.25. A
        /// Zero body also gains 0.04 per Boldness stack, so 5 stacks add 0.2 damage.
        /// </summary>
        static void Stats(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (HuntBuff && body.HasBuff(HuntBuff)) args.moveSpeedMultAdd += HunterBalance.HuntSpeed;
            if (DiveHasteBuff && body.HasBuff(DiveHasteBuff)) args.moveSpeedMultAdd += 1;
            if (DiveDamageBuff && body.HasBuff(DiveDamageBuff)) args.damageMultAdd += .25f;
            if (Plugin.IsZero(body) && ZeroFeedback.Boldness) args.damageMultAdd += .04f * body.GetBuffCount(ZeroFeedback.Boldness);
        }
        /// <summary>
        /// False for a missing body, or before RegisterBuff has created HuntBuff.
        /// </summary>
        public static bool Burning(CharacterBody body) => body && HuntBuff && body.HasBuff(HuntBuff);
        /// <summary>
        /// Needs Plugin.Bolt and Plugin.VolleyBolt to exist. StormBolt must be built before
        /// FireStorm, which is cloned from it and so starts with its 0.4 proc coefficient and
        /// feedback ghost before Piercer replaces the ghost.
        /// </summary>
        public static void BuildProjectiles()
        {
            PiercingBolt = Piercer(Plugin.VolleyBolt, "ZeroPiercingBolt", .7f, false);
            // The plain storm bolt stays a normal projectile with its single-target impact. Only
            // its proc coefficient and look change.
            StormBolt = PrefabAPI.InstantiateClone(Plugin.Bolt, "ZeroStormBolt");
            StormBolt.GetComponent<ProjectileController>().procCoefficient = .4f;
            FeedbackGhost(StormBolt, false);
            ContentAddition.AddProjectile(StormBolt);
            FireBolt = Piercer(Plugin.Bolt, "ZeroFireBolt", 1, true);
            FireVolley = Piercer(Plugin.VolleyBolt, "ZeroFireVolley", .7f, true);
            FireStorm = Piercer(StormBolt, "ZeroFireStorm", .4f, true);
        }
        /// <summary>
        /// Clones source under a new prefab name and turns the clone into a bolt that passes
        /// through targets. proc sets the proc coefficient, and burning chooses the fire look over
        /// the plain feedback look.
        /// </summary>
        static GameObject Piercer(GameObject source, string name, float proc, bool burning)
        {
            var p = PrefabAPI.InstantiateClone(source, name);
            var impact = p.GetComponent<ProjectileSingleTargetImpact>();
            // With this component gone, contact is no longer handled by the single-target impact
            // logic; ZeroPiercingBolt deals the damage instead.
            if (impact) Object.DestroyImmediate(impact);
            // Trigger colliders let the bolt pass through bodies instead of colliding with them
            // physically.
            foreach (var col in p.GetComponents<Collider>()) col.isTrigger = true;
            p.AddComponent<ZeroPiercingBolt>();
            var c = p.GetComponent<ProjectileController>();
            c.procCoefficient = proc;
            if (!burning) FeedbackGhost(p, true);
            if (burning)
            {
                var ghost = PrefabAPI.CreateEmptyPrefab(name + "Ghost", false);
                ghost.AddComponent<ProjectileGhostController>();
                ZeroGeometry.Bolt(ghost.transform, false, false, true);
                ZeroFireVisual.Create(ghost.transform, true);
                c.ghostPrefab = ghost;
                // With the address cleared and the reflected reference set below, the controller's
                // address, direct prefab and asset-or-direct reference all name the new fire ghost
                // instead of the source's ghost.
                c.ghostPrefabAddress = null;
                RoR2.ContentManagement.AssetOrDirectReference<GameObject> asset = new RoR2.ContentManagement.AssetOrDirectReference<GameObject>();
                asset.directRef = ghost;
                // The field is set by reflection. If GetField finds no such field, SetValue is
                // called on null and throws.
                typeof(ProjectileController).GetField("ghostAssetOrDirectReference", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, asset);
            }
            ContentAddition.AddProjectile(p);
            return p;
        }
        /// <summary>
        /// Gives a projectile a generated bolt ghost with a ZeroBoltTrail. strong is passed both to
        /// the bolt shape and to the trail.
        /// </summary>
        static void FeedbackGhost(GameObject p, bool strong)
        {
            var ghost = PrefabAPI.CreateEmptyPrefab(p.name + "FeedbackGhost", false);
            ghost.AddComponent<ProjectileGhostController>();
            ZeroGeometry.Bolt(ghost.transform, strong, false, true);
            ghost.AddComponent<ZeroBoltTrail>().Strong = strong;
            var c = p.GetComponent<ProjectileController>();
            c.ghostPrefab = ghost;
            RoR2.ContentManagement.AssetOrDirectReference<GameObject> asset = new RoR2.ContentManagement.AssetOrDirectReference<GameObject>();
            asset.directRef = ghost;
            typeof(ProjectileController).GetField("ghostAssetOrDirectReference", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, asset);
        }
        /// <summary>
        /// Returns prefab unchanged unless the body burns. Otherwise both volley kinds map to
        /// FireVolley, the storm bolt maps to FireStorm, and anything else, Plugin.Bolt included,
        /// maps to FireBolt.
        /// </summary>
        public static GameObject Choose(GameObject prefab, CharacterBody body)
        {
            if (!Burning(body)) return prefab;
            if (prefab == Plugin.VolleyBolt || prefab == PiercingBolt) return FireVolley;
            if (prefab == StormBolt) return FireStorm;
            return FireBolt;
        }
    }
    /// <summary>
    /// Swept, server-side damage for piercing projectiles. Each physics step it checks the segment
    /// flown since the last step and hits each live enemy HealthComponent on it at most once.
    /// </summary>
    public sealed class ZeroPiercingBolt : MonoBehaviour
    {
        Vector3 previous;
        ProjectileController controller;
        ProjectileDamage damage;
        /// <summary>
        /// Health components this bolt has already damaged. A body with several hurt boxes, or one
        /// met again in a later step, takes only one hit.
        /// </summary>
        readonly System.Collections.Generic.HashSet<HealthComponent> victims = new System.Collections.Generic.HashSet<HealthComponent>();
        /// <summary>
        /// Set once a wall is reached, so any steps that run before Destroy takes effect do
        /// nothing.
        /// </summary>
        bool dead;
        void Awake()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            previous = transform.position;
            controller.onInitialized += Initialized;
        }
        /// <summary>
        /// Resets the sweep start when the controller initializes, so the first segment starts from
        /// that position and not from the one read in Awake.
        /// </summary>
        void Initialized(ProjectileController projectile) => previous = transform.position;
        void OnDestroy()
        {
            if (controller) controller.onInitialized -= Initialized;
        }
        /// <summary>
        /// Fixed buffers: a step reports at most 64 swept hits and 32 overlaps, and any further
        /// results are dropped.
        /// </summary>
        readonly RaycastHit[] hits = new RaycastHit[64];
        readonly Collider[] overlaps = new Collider[32];
        void FixedUpdate()
        {
            // Only the server deals damage, and clients do nothing here.
            if (!UnityEngine.Networking.NetworkServer.active || dead || !controller || !controller.owner || !damage) return;
            Vector3 frame = transform.position - previous;
            float length = frame.magnitude;
            // No motion means there is no segment to sweep, and previous is kept.
            if (length < .0001f) return;
            Vector3 direction = frame / length;
            float block = length;
            // The world raycast shortens the entity sweep, so enemies behind a wall are not hit.
            bool wall = Physics.Raycast(previous, direction, out RaycastHit terrain, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (wall) block = terrain.distance;
            // Catches hurt boxes that already overlap the start point. They are passed with
            // distance 0 and their closest point to it.
            int immediate = Physics.OverlapSphereNonAlloc(previous, .12f, overlaps, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < immediate; i++) Hit(overlaps[i], overlaps[i].ClosestPoint(previous), direction, 0);
            int count = Physics.SphereCastNonAlloc(previous, .12f, direction, hits, block, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // Insertion sort by distance, because the non-alloc cast does not return hits in
            // order, so hits land nearest first. For example, distances 3, 1, 2 become 1, 2, 3.
            for (int i = 1; i < count; i++)
            {
                RaycastHit h = hits[i]; int j = i - 1;
                while (j >= 0 && hits[j].distance > h.distance) { hits[j + 1] = hits[j]; j--; }
                hits[j + 1] = h;
            }
            for (int i = 0; i < count; i++) Hit(hits[i].collider, hits[i].point, direction, hits[i].distance);
            previous = transform.position;
            // Reaching a wall ends the bolt, but only after this step's hits have been dealt.
            if (wall) { dead = true; Destroy(gameObject); }
        }
        /// <summary>
        /// Skips colliders without a hurt box, missing or dead health, the owner, the owner's team
        /// and repeat victims. victims.Add runs last, so only a hit that passes every other test
        /// marks the victim.
        /// </summary>
        void Hit(Collider collider, Vector3 point, Vector3 direction, float distance)
        {
            var box = collider.GetComponent<HurtBox>();
            if (!box || !box.healthComponent || !box.healthComponent.alive || box.healthComponent.gameObject == controller.owner || box.teamIndex == controller.teamFilter.teamIndex || !victims.Add(box.healthComponent)) return;
            // Copies the projectile's damage, crit, damage type, proc data and colour into a
            // BulletAttack with no falloff, so damage does not drop with the distance flown.
            var attack = new BulletAttack { owner = controller.owner, weapon = gameObject, origin = previous, aimVector = direction, damage = damage.damage, procCoefficient = controller.procCoefficient, procChainMask = controller.procChainMask, isCrit = damage.crit, damageType = damage.damageType, damageColorIndex = damage.damageColorIndex, falloffModel = BulletAttack.FalloffModel.None };
            var hit = new BulletAttack.BulletHit { ray = new Ray(previous, direction), point = point, collider = collider, hitHurtBox = box, hurtBox = box, entityObject = box.healthComponent.gameObject, damageModifier = box.damageModifier, surfaceNormal = -direction, distance = distance };
            // Runs the attack's hit callback on a hand-built hit instead of tracing a bullet, so
            // only this one victim is damaged.
            attack.hitCallback(attack, ref hit);
        }
    }
    /// <summary>
    /// Streams storm bolts from alternating hands while M2 is held, up to StormDuration. Shots
    /// counts the bolts fired.
    /// </summary>
    public sealed class Arrowstorm : ZeroAttack
    {
        float nextShot; int sequence;
        public int Shots { get; private set; }
        public override void OnEnter()
        {
            base.OnEnter();
            duration = HunterBalance.StormDuration;
            control.Animate("Storm", duration);
            ZeroFx.StormStart(characterBody);
        }
        public override void FixedUpdate()
        {
            // A release only counts once the state is older than 0.06 s. After that, letting go of
            // M2 sends the authority back to the main state.
            if (isAuthority && fixedAge > .06f && !inputBank.skill2.down) { outer.SetNextStateToMain(); return; }
            characterBody.isSprinting = false;
            // Seconds between bolts, with attack speed floored at 0.1. A rate of 14 gives about
            // 0.071 s at attack speed 1 and about 0.036 s at attack speed 2.
            float interval = 1 / (HunterBalance.StormRate * Mathf.Max(.1f, characterBody.attackSpeed));
            int safety = 0;
            // Catch-up loop. nextShot starts at 0, so the first bolt leaves on the first step, and
            // a step fires at most four bolts. Since nextShot advances only per bolt, any backlog
            // carries into later steps.
            while (fixedAge < duration && fixedAge >= nextShot && safety++ < 4)
            {
                // Horizontal offset in [-0.5, 0.5) from a fractional sequence, scaled by the full
                // fan angle. At the default 40, sequence 0 gives -0.5 (-20 degrees) and sequence 1
                // gives about 0.118 (about 4.7 degrees).
                float radial = Mathf.Repeat(sequence * .618034f, 1f) - .5f;
                // Vertical offset within ±4 degrees, 8 in total: sequence 0 gives 0 and sequence 1
                // gives about 2.7.
                float vertical = Mathf.Sin(sequence * 2.399963f) * 4f;
                int hand = sequence++ % 2;
                Shoot(HunterKit.StormBolt, HunterBalance.StormDamage, hand, RoR2.DamageSource.Secondary, false, radial * HunterBalance.StormAngle, vertical);
                Shots++;
                nextShot += interval;
                // Each hand's firing animation lasts two intervals, but at least 0.06 s.
                control.HandStart[hand] = Time.time; control.HandDuration[hand] = Mathf.Max(.06f, interval * 2);
            }
            base.FixedUpdate();
        }
        public override void OnExit()
        {
            // Zeroing both hand durations stops the arms from keeping the firing pose.
            if (control) { control.Motion = "Idle"; control.HandDuration[0] = control.HandDuration[1] = 0; }
            ZeroFx.StormEnd(characterBody);
            base.OnExit();
        }
    }
    /// <summary>
    /// Leaps away from the aim direction after a stunning blast at the take-off point.
    /// </summary>
    public sealed class Disengage : BaseSkillState
    {
        const float Duration = .85f;
        float airControl;
        ZeroController control;
        Vector3 direction;
        /// <summary>
        /// Set by OnDeserialize. When true, the direction came over the network and OnEnter keeps
        /// it.
        /// </summary>
        bool received;
        public Vector3 Origin { get; private set; }
        public override void OnEnter()
        {
            base.OnEnter();
            control = GetComponent<ZeroController>();
            control.StartDive();
            control.BeginAttack();
            control.BeginDisengageAir();
            characterBody.isSprinting = false;
            Origin = characterBody.corePosition;
            airControl = characterMotor.airControl;
            characterMotor.airControl = 0;
            if (!received)
            {
                // Uses the horizontal opposite of the aim. If the flat part is too small to
                // normalize, as when aiming straight up or down, the character's backward facing
                // is used instead.
                direction = -Vector3.ProjectOnPlane(Plugin.Aim(characterBody).direction, Vector3.up).normalized;
                if (direction.sqrMagnitude < .01f) direction = -characterDirection.forward;
            }
            control.Animate("Disengage", Duration);
            Util.PlaySound("Play_bandit2_shift_enter", gameObject);
            if (control) control.CloakSoundStarted();
            if (isAuthority)
            {
                characterMotor.Motor.ForceUnground();
                // Horizontal speed is DisengageDistance / 0.85, so 12 m gives about 14.1 m/s.
                // Vertical speed is g * 0.85 / 2, which brings the body back to take-off height
                // after 0.85 s, so on level ground the leap covers about DisengageDistance.
                characterMotor.velocity = direction * (HunterBalance.DisengageDistance / Duration) + Vector3.up * (-Physics.gravity.y * Duration * .5f);
                // Only the authority fires the blast: DisengageDamage times damage, radius
                // DisengageRadius, no falloff, a 1 s stun and NearestHit line of sight, so walls
                // shield targets.
                var blast = new BlastAttack { attacker = gameObject, inflictor = gameObject, position = Origin, radius = HunterBalance.DisengageRadius, baseDamage = damageStat * HunterBalance.DisengageDamage, baseForce = 250, bonusForce = Vector3.up * 200, crit = RollCrit(), procCoefficient = 1, teamIndex = teamComponent.teamIndex, attackerFiltering = AttackerFiltering.NeverHitSelf, falloffModel = BlastAttack.FalloffModel.None, losType = BlastAttack.LoSType.NearestHit, damageType = new DamageTypeCombo { damageType = DamageType.Stun1s, damageSource = DamageSource.Utility } };
                R2API.DamageAPI.AddModdedDamageType(blast, Plugin.DisengageDamage);
                blast.Fire();
            }
            // The burst visual is created on every instance that runs the state, not only on the
            // authority.
            ZeroBurst.Create(Origin, HunterBalance.DisengageRadius);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ends at 0.85 s or on landing. Landing only counts after 0.18 s, which gives the body
            // time to leave the ground first.
            if (isAuthority && (fixedAge >= Duration || (fixedAge > .18f && characterMotor.isGrounded))) outer.SetNextStateToMain();
        }
        public override void OnExit()
        {
            // Restores the air control saved on entry, and air control then stays off until the
            // body collides with something.
            if (characterMotor) { characterMotor.airControl = airControl; characterMotor.disableAirControlUntilCollision = true; }
            base.OnExit();
        }
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.PrioritySkill;
        /// <summary>
        /// The direction is written so that other instances replay the same leap instead of
        /// recomputing it from their own aim.
        /// </summary>
        public override void OnSerialize(UnityEngine.Networking.NetworkWriter w) { base.OnSerialize(w); w.Write(direction); }
        public override void OnDeserialize(UnityEngine.Networking.NetworkReader r) { base.OnDeserialize(r); direction = r.ReadVector3(); received = true; }
    }
}
