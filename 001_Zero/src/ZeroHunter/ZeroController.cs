/*
 * Runs a crossbow hunter's attack, dive and cloak skill states on one shared controller component.
 * Each attack enters through ZeroAttack, which calls BeginAttack to spend any active cloak as an
 * ambush, then fires its bolts partway through its timed duration using Shoot. Dive ends by
 * calling Cloak. The controller's FixedUpdate then tracks the cloak and bumps CloakSequence each
 * time a new cloak starts. Projectiles copy that counter through ZeroProjectileMetadata, and
 * Impale's pin effect is carried out by ZeroWallPin on the struck body.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using UnityEngine.Networking;
using RoR2.Networking;
using System.Linq;
using RoR2.Audio;
using R2API;

namespace ZeroHunter
{
    /// <summary>
    /// Keeps per-character state shared by the skill states: animation cues, hand alternation,
    /// cloak bookkeeping, Boldness stacks and the airborne disengage window; most of its buff
    /// changes happen only on the server.
    /// </summary>
    public sealed class ZeroController : MonoBehaviour
    {
        private CharacterBody body;
        /// <summary>
        /// True while the controller believes a cloak is running; it lets each cloak start raise
        /// CloakSequence exactly once, whichever of Cloak, FixedUpdate or BeginAttack notices it
        /// first.
        /// </summary>
        private bool wasCloaked;
        /// <summary>
        /// Counts every Boldness stack that Embolden has granted, including calls that were already
        /// at the five-stack cap.
        /// </summary>
        public int BoldnessGrants { get; private set; }
        /// <summary>
        /// Set once the pending cloak cue has seen the Cloak buff; Update uses it to tell a real
        /// cloak exit from a cloak that never appeared.
        /// </summary>
        private bool cloakSeen;
        /// <summary>
        /// Counter bumped once per cloak start; ZeroProjectileMetadata snapshots it so hits can be
        /// compared against the cloak that was active when the bolt was fired.
        /// </summary>
        public int CloakSequence;
        /// <summary>
        /// Alternating hand counter: PrimaryBolt and NightBolt take NextHand++ % 2, so consecutive
        /// shots go 0, 1, 0, 1 across both skills.
        /// </summary>
        public int NextHand;
        public HunterHook ActiveHook;
        public bool LastAttackAmbush;
        public string Motion = "Idle";
        public float DrawProgress;
        public bool DrawReady;
        public float MotionStart, MotionDuration;
        public int MotionHand;
        /// <summary>
        /// Time at which Boldness stacks lapse; each Embolden pushes it 3 seconds into the future.
        /// </summary>
        private float boldnessUntil;
        /// <summary>
        /// Time the dive's cloak sound started, or -1 when no exit cue is pending.
        /// </summary>
        private float cloakSoundAt = -1f;
        // Per-hand shot timing for dual-wield: each hand pulls back independently.
        public readonly float[] HandStart = { -100f, -100f };
        /// <summary>
        /// Per-hand duration of the last "Shot"; Animate resets both entries to zero for any other
        /// motion.
        /// </summary>
        public readonly float[] HandDuration = new float[2];
        public int DisengageAirKills;
        /// <summary>
        /// Negative means the airborne disengage window is closed; BeginDisengageAir opens it and
        /// FixedUpdate closes it.
        /// </summary>
        public float DisengageAirSince = -1f;
        /// <summary>
        /// Arms Update to play the cloak exit cue later; Dive calls it right after playing the
        /// enter cue.
        /// </summary>
        public void CloakSoundStarted()
        {
            cloakSoundAt = Time.time;
            cloakSeen = false;
        }

        private void Update()
        {
            // No exit cue is pending, so there is nothing to watch.
            if (cloakSoundAt < 0f)
                return;

            var body = GetComponent<CharacterBody>();
            bool cloaked = body && body.HasBuff(RoR2Content.Buffs.Cloak);
            if (cloaked)
            {
                cloakSeen = true;
                return;
            }

            // A normal cloak start should not hear an exit cue. If the cloak
            // never appears, stop waiting once its validation window has
            // passed and play the exit cue.
            if (body && !cloakSeen && Time.time - cloakSoundAt <= 0.8f)
                return;

            // Reached when the cloak has ended after being seen, when the 0.8 s window ran out
            // without a cloak, or when the body is missing; each of these plays the exit cue once
            // and disarms it.
            cloakSoundAt = -1f;
            cloakSeen = false;
            Util.PlaySound("Play_bandit2_shift_exit", gameObject);
        }

        private void OnDisable()
        {
            // A pending cue still plays if the component is disabled, so an entered cloak always
            // gets a matching exit sound.
            if (cloakSoundAt >= 0f)
            {
                cloakSoundAt = -1f;
                Util.PlaySound("Play_bandit2_shift_exit", gameObject);
            }
        }


        private void Awake() => body = GetComponent<CharacterBody>();
        /// <summary>
        /// Consumes an active cloak as an ambush: the caller gets true, and on the server the Cloak
        /// buff is stripped and EndCloak runs. If FixedUpdate had not yet noticed this cloak,
        /// CloakSequence is raised here first so the cloak still counts once.
        /// </summary>
        public bool BeginAttack()
        {
            bool ambush = body && body.HasBuff(RoR2.RoR2Content.Buffs.Cloak);
            LastAttackAmbush = ambush;
            if (NetworkServer.active && ambush)
            {
                if (!wasCloaked)
                    CloakSequence++;
                body.ClearTimedBuffs(RoR2.RoR2Content.Buffs.Cloak);
                body.SetBuffCount(RoR2.RoR2Content.Buffs.Cloak.buffIndex, 0);
                EndCloak();
                body.RecalculateStats();
            }
            return ambush;
        }

        /// <summary>
        /// Opens the airborne disengage window on the server and resets its kill count.
        /// </summary>
        public void BeginDisengageAir()
        {
            if (!NetworkServer.active)
                return;
            DisengageAirSince = Time.time;
            DisengageAirKills = 0;
        }
        public bool InDisengageAir => DisengageAirSince >= 0f;

        /// <summary>
        /// Adds one Boldness stack, capped at five, for a direct hit from a primary bolt or from an
        /// unattributed projectile whose object name starts with one of the two bolt prefixes.
        /// Proc-chained hits, damage-over-time ticks and a dead owner grant nothing. Example: 4
        /// stacks become 5, and 5 stays 5; either way the 3 s expiry timer is refreshed.
        /// </summary>
        public void Embolden(DamageReport report)
        {
            var source = report.damageInfo.damageType.damageSource;
            var inflictor = report.damageInfo.inflictor;
            bool zeroBolt = source == DamageSource.Primary ||
                (source == DamageSource.NoneSpecified && inflictor &&
                 (inflictor.name.StartsWith("ZeroNightBolt") || inflictor.name.StartsWith("ZeroFireBolt")));
            if (!NetworkServer.active || !zeroBolt ||
                report.damageInfo.procChainMask.mask != 0 ||
                report.damageInfo.dotIndex != DotController.DotIndex.None ||
                !body.healthComponent.alive)
                return;
            int current = body.GetBuffCount(ZeroFeedback.Boldness);
            int next = Mathf.Min(5, current + 1);
            body.SetBuffCount(ZeroFeedback.Boldness.buffIndex, next);
            boldnessUntil = Time.time + 3f;
            BoldnessGrants++;
        }

        /// <summary>
        /// Forces the "Weapon" state machine back to its main state unless it is idle, cancelling
        /// any attack in progress when a dive begins.
        /// </summary>
        public void StartDive()
        {
            var weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            if (weapon && !(weapon.state is Idle))
                weapon.SetNextStateToMain();
        }

        /// <summary>
        /// Server-only. Starts or refreshes a 3 s cloak and pins the dive haste buff to the same 3
        /// s. CloakSequence rises only when no cloak was already on, and setting wasCloaked stops
        /// FixedUpdate from counting this cloak a second time.
        /// </summary>
        public void Cloak()
        {
            if (!NetworkServer.active || !body)
                return;
            if (!body.HasBuff(RoR2.RoR2Content.Buffs.Cloak))
                CloakSequence++;
            body.ClearTimedBuffs(RoR2.RoR2Content.Buffs.Cloak);
            body.AddTimedBuff(RoR2.RoR2Content.Buffs.Cloak, 3f);
            body.ClearTimedBuffs(HunterKit.DiveHasteBuff);
            // Pin the dive-end burst for the whole cloak.
            body.AddTimedBuff(HunterKit.DiveHasteBuff, 3f);
            wasCloaked = true;
        }

        private void FixedUpdate()
        {
            // Boldness expiry, cloak edge detection and the disengage window all run on the server
            // only.
            if (!NetworkServer.active || !body)
                return;
            // The airborne disengage window ends once the retreat has settled
            // on the ground.
            if (DisengageAirSince >= 0f && Time.time - DisengageAirSince > 0.3f &&
                body.characterMotor && body.characterMotor.isGrounded)
                DisengageAirSince = -1f;
            int boldness = body.GetBuffCount(ZeroFeedback.Boldness);
            // Boldness expires all at once: every stack is cleared when the timer passes, rather
            // than one stack at a time.
            if (boldness > 0 && Time.time >= boldnessUntil)
                body.SetBuffCount(ZeroFeedback.Boldness.buffIndex, 0);
            bool cloaked = body.HasBuff(RoR2.RoR2Content.Buffs.Cloak);
            // A cloak applied by something other than Cloak() is still counted as a new sequence.
            if (cloaked && !wasCloaked)
            {
                CloakSequence++;
                wasCloaked = true;
            }
            if (wasCloaked && !cloaked)
                EndCloak();
        }

        /// <summary>
        /// Shared cloak-ending path for both natural expiry and BeginAttack's ambush. It removes
        /// the dive haste buff and, if the body is alive, replaces any DiveDamageBuff with a fresh
        /// 2 s one.
        /// </summary>
        private void EndCloak()
        {
            wasCloaked = false;
            // The cloak-dive burst never lingers past the cloak, so clear it
            // unconditionally.
            body.ClearTimedBuffs(HunterKit.DiveHasteBuff);
            if (body.healthComponent && body.healthComponent.alive)
            {
                body.ClearTimedBuffs(HunterKit.DiveDamageBuff);
                body.AddTimedBuff(HunterKit.DiveDamageBuff, 2f);
            }
        }

        /// <summary>
        /// Records the current motion for animation code. The duration is floored at 0.01 so later
        /// divisions by it stay finite, but the per-hand "Shot" timing stores the raw duration.
        /// </summary>
        public void Animate(string motion, float duration, int hand = 0)
        {
            Motion = motion;
            MotionStart = Time.time;
            MotionDuration = Mathf.Max(0.01f, duration);
            MotionHand = hand;
            if (motion == "Shot")
            {
                HandStart[hand] = Time.time;
                HandDuration[hand] = duration;
            }
            else
                HandDuration[0] = HandDuration[1] = 0f;
        }
    }

    /// <summary>
    /// Base for the timed bolt attacks. OnEnter reads ambush from BeginAttack, snapshots damage,
    /// stops sprinting and holds aim mode for 2 s. The authority returns to the main state once
    /// fixedAge reaches the duration that the subclass sets.
    /// </summary>
    public abstract class ZeroAttack : BaseSkillState
    {
        protected ZeroController control;
        protected bool ambush;
        protected float duration;
        public override void OnEnter()
        {
            base.OnEnter();
            control = GetComponent<ZeroController>();
            ambush = control.BeginAttack();
            damageStat = characterBody.damage;
            characterBody.isSprinting = false;
            StartAimMode(2f, false);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }
        /// <summary>
        /// PrimaryBolt can be interrupted by Skill-priority states, while the heavier attacks
        /// require PrioritySkill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => this is PrimaryBolt ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        protected void Sound(string name) => Util.PlaySound(name, gameObject);
        // Unified firing path for bolt shots.
        // `yaw`/`pitch` are offsets in degrees applied relative to the final
        // launch direction. When a visible crossbow is present, a line from
        // its loaded bolt to the crosshair target becomes the firing line.
        protected void Shoot(GameObject prefab, float coefficient, int hand, DamageSource source, bool pin = false, float yaw = 0f, float pitch = 0f)
        {
            // Only the authority spawns projectiles; other clients see the result through
            // ProjectileManager.
            if (!isAuthority) return;
            Ray aim = Plugin.Aim(characterBody);
            Vector3 origin = aim.origin + aim.direction * 0.12f;
            Vector3 direction = aim.direction;
            // First person: the bolt leaves from the first-person emission
            // point when one is available.
            if (ZeroFirstPerson.TryEmission(characterBody, hand, out Vector3 fpOrigin, out Vector3 fpDirection))
            {
                origin = fpOrigin;
                direction = fpDirection;
            }
            else
            {
                Transform visibleCrossbow = ZeroModel.Find(characterBody.modelLocator.modelTransform,
                    hand == 0 ? "ZeroCrossbowRight" : "ZeroCrossbowLeft");
                if (visibleCrossbow)
                {
                    Transform loadedBolt = ZeroModel.Find(visibleCrossbow, "LoadedBolt");
                    origin = loadedBolt.TransformPoint(new Vector3(0f, 0f, 0.22f));
                    Vector3 targetPoint = aim.GetPoint(600f);
                    // Never let the firing character's own colliders become
                    // the target point.
                    float bestTarget = 600f;
                    // Finds the nearest hit along the aim ray within 600 units among world and
                    // precise hurtbox layers. The firing character's own children or hurtboxes are
                    // skipped; if nothing is hit, targetPoint stays at 600 units down the aim.
                    foreach (var hit in Physics.RaycastAll(aim, 600f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                    {
                        var hurt = hit.collider.GetComponent<HurtBox>();
                        if (hit.collider.transform.IsChildOf(characterBody.transform) ||
                            (hurt && hurt.healthComponent && hurt.healthComponent.gameObject == gameObject) ||
                            hit.distance >= bestTarget)
                            continue;
                        bestTarget = hit.distance;
                        targetPoint = hit.point;
                    }
                    // If world geometry lies between the aim origin and the crossbow mount, the
                    // shot starts 3 cm in front of that geometry so it does not spawn inside a
                    // wall.
                    if (Physics.Linecast(aim.origin, origin, out RaycastHit cover, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                        origin = cover.point - aim.direction * 0.03f;
                    direction = targetPoint - origin;
                    // If the visible mount lies beyond the target, launch from
                    // just ahead of the aim origin instead.
                    if (Vector3.Dot(direction, aim.direction) < 0.05f)
                    {
                        origin = aim.origin + aim.direction * 0.03f;
                        direction = targetPoint - origin;
                    }
                    // Guards against normalizing a near-zero vector when the target sits on the
                    // origin.
                    if (direction.sqrMagnitude < 0.001f)
                        direction = aim.direction;
                    direction.Normalize();
                }
            }
            prefab = HunterKit.Choose(prefab, characterBody);
            // Apply yaw and pitch relative to the launch direction.
            if (yaw != 0f || pitch != 0f)
                direction = Util.QuaternionSafeLookRotation(direction) * Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward;
            // Builds damage flags per attack: TwinVolley bleeds, a charged ZeroReleaseShot stuns,
            // burning adds ignite, and ambush or pin add the plugin's modded damage types.
            DamageTypeCombo damageType = new DamageTypeCombo { damageSource = source };
            if (this is TwinVolley) damageType.damageType |= DamageType.BleedOnHit;
            if (this is ZeroReleaseShot zeroRelease && zeroRelease.Charged) damageType.damageType |= DamageType.Stun1s;
            if (HunterKit.Burning(characterBody)) damageType.damageType |= DamageType.IgniteOnHit;
            if (ambush) DamageAPI.AddModdedDamageType(ref damageType, Plugin.AmbushDamage);
            if (pin) DamageAPI.AddModdedDamageType(ref damageType, Plugin.PinDamage);
            // Damage is the damageStat snapshot times the coefficient, e.g. 12 × 0.7 = 8.4 for a
            // primary bolt; force is always zero.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo{projectilePrefab=prefab,owner=gameObject,position=origin,rotation=Util.QuaternionSafeLookRotation(direction),damage=damageStat*coefficient,crit=RollCrit(),force=0f,damageTypeOverride=damageType});
            Sound("Play_huntress_m1_shoot");
        }
    }

    public sealed class PrimaryBolt : ZeroAttack
    {
        /// <summary>
        /// Guards the single shot per state entry.
        /// </summary>
        private bool fired;
        private int side;
        private bool receivedSide;
        /// <summary>
        /// Duration scales with attack speed, floored at 0.1: speed 1 gives 0.2 s, speed 2 gives
        /// 0.1 s. A side that already arrived through OnDeserialize is kept rather than drawn anew
        /// from NextHand.
        /// </summary>
        public override void OnEnter(){base.OnEnter();duration=0.2f/Mathf.Max(0.1f,attackSpeedStat);if(!receivedSide)side=control.NextHand++%2;control.Animate("Shot",duration,side);}
        /// <summary>
        /// Fires once at 18 % of the duration (0.036 s at speed 1), before the base check that may
        /// end the state.
        /// </summary>
        public override void FixedUpdate(){if(!fired&&fixedAge>=duration*0.18f){fired=true;Shoot(Plugin.Bolt,0.7f,side,DamageSource.Primary);}base.FixedUpdate();}
        /// <summary>
        /// Sends the chosen hand so remote copies animate the same crossbow.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer){base.OnSerialize(writer);writer.Write(side);}
        public override void OnDeserialize(NetworkReader reader){base.OnDeserialize(reader);side=reader.ReadInt32();receivedSide=true;if(control)control.Animate("Shot",duration,side);}
    }

    public sealed class TwinVolley : ZeroAttack
    {
        private bool fired;
        public override void OnEnter(){base.OnEnter();duration=0.45f/Mathf.Max(0.1f,attackSpeedStat);control.Animate("Volley",duration,0);}
        /// <summary>
        /// Launches one piercing bolt from each hand on the same tick, at 35 % of a 0.45 s base
        /// duration.
        /// </summary>
        public override void FixedUpdate(){if(!fired&&fixedAge>=duration*0.35f){fired=true;Shoot(HunterKit.PiercingBolt,HunterBalance.PierceDamage,0,DamageSource.Secondary,false,0f,0f);Shoot(HunterKit.PiercingBolt,HunterBalance.PierceDamage,1,DamageSource.Secondary,false,0f,0f);}base.FixedUpdate();}
    }

    public sealed class NightBolt : ZeroAttack
    {
        private bool fired;
        private int hand;
        private bool receivedHand;
        /// <summary>
        /// Same hand alternation as PrimaryBolt, sharing NextHand, so the two skills interleave
        /// hands.
        /// </summary>
        public override void OnEnter(){base.OnEnter();duration=0.26f/Mathf.Max(0.1f,attackSpeedStat);if(!receivedHand)hand=control.NextHand++%2;control.Animate("Night",duration,hand);}
        /// <summary>
        /// A 2.5× bolt at 20 % of a 0.26 s base duration.
        /// </summary>
        public override void FixedUpdate(){if(!fired&&fixedAge>=duration*0.2f){fired=true;Shoot(Plugin.Bolt,2.5f,hand,DamageSource.Secondary);}base.FixedUpdate();}
        public override void OnSerialize(NetworkWriter writer){base.OnSerialize(writer);writer.Write(hand);}
        public override void OnDeserialize(NetworkReader reader){base.OnDeserialize(reader);hand=reader.ReadInt32();receivedHand=true;if(control)control.Animate("Night",duration,hand);}
    }

    public sealed class Recall : ZeroAttack
    {
        /// <summary>
        /// Fixed 0.45 s, not scaled by attack speed; only the authority sends the request to
        /// ZeroRecall, passing along the ambush result.
        /// </summary>
        public override void OnEnter(){base.OnEnter();duration=0.45f;control.Animate("Recall",duration,0);if(isAuthority)GetComponent<ZeroRecall>().Request(ambush,false);Sound("Play_huntress_R_snipe_shoot");}
    }

    public sealed class Impale : ZeroAttack
    {
        private bool fired;
        public override void OnEnter(){base.OnEnter();duration=0.65f/Mathf.Max(0.1f,attackSpeedStat);control.Animate("Impale",duration,0);}
        /// <summary>
        /// An 8× heavy bolt with the pin flag at 38 % of a 0.65 s base duration.
        /// </summary>
        public override void FixedUpdate(){if(!fired&&fixedAge>=duration*0.38f){fired=true;Shoot(Plugin.HeavyBolt,8f,0,DamageSource.Special,true);}base.FixedUpdate();}
    }

    public sealed class Dive : BaseSkillState
    {
        private Vector3 direction;
        private ZeroController control;
        private float moved;
        private float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            control = GetComponent<ZeroController>();
            control.StartDive();
            // Picks a flat dash direction from move input, falling back to the facing direction
            // and then to the transform forward when the previous choice is near zero.
            direction = inputBank ? inputBank.moveVector : Vector3.zero;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f)
                direction = characterDirection.forward;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
                direction = transform.forward;
            direction.y = 0f;
            direction.Normalize();
            // The animation runs 0.15 s past the dash itself.
            control.Animate("Dive", duration + 0.15f, 0);
            ZeroFx.DiveStart(characterBody,Vector3.ProjectOnPlane(direction,Vector3.up).sqrMagnitude>0.01f?Vector3.ProjectOnPlane(direction,Vector3.up).normalized:characterDirection.forward);
            Util.PlaySound("Play_bandit2_shift_enter",gameObject);
            if (control)
                control.CloakSoundStarted();
            if (isAuthority && direction.y > 0.05f)
                characterMotor.Motor.ForceUnground(0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // Speed is DiveSpeed divided by the 0.2 s duration, so the dash covers roughly
                // DiveSpeed units; downward speed is capped at 20.
                Vector3 velocity = direction * (HunterBalance.DiveSpeed / duration);
                velocity.y = Mathf.Max(velocity.y, -20f);
                characterMotor.velocity = velocity;
                if (direction.y > 0.05f && characterMotor.isGrounded)
                    characterMotor.Motor.ForceUnground(0.1f);
                if (fixedAge >= duration)
                    outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Leaves a gentle 5-unit carry along the dash with vertical speed clamped to −2..4, then
        /// cloaks if still alive.
        /// </summary>
        public override void OnExit()
        {
            if (isAuthority && characterMotor)
            {
                Vector3 velocity = direction * 5f;
                velocity.y = Mathf.Clamp(velocity.y, -2f, 4f);
                characterMotor.velocity = velocity;
            }
            if (characterBody && characterBody.healthComponent && characterBody.healthComponent.alive && control)
                control.Cloak();
            base.OnExit();
        }

        /// <summary>
        /// Only death can interrupt the dash.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The dash direction is synced so non-authority copies use the same vector.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }

    // Records the owner's cloak sequence on the server the first time the
    // projectile is seen, so later hits can tell whether it was an ambush shot.
    public sealed class ZeroProjectileMetadata : MonoBehaviour
    {
        /// <summary>
        /// Stays -1 until captured, or when the owner has no ZeroController.
        /// </summary>
        public int AmbushSequence = -1;
        private bool captured;
        public void Capture()
        {
            // Captures only once, on the server, and waits until the projectile has an owner.
            if (captured || !NetworkServer.active)
                return;
            var projectile = GetComponent<ProjectileController>();
            if (!projectile || !projectile.owner)
                return;
            var control = projectile.owner.GetComponent<ZeroController>();
            AmbushSequence = control ? control.CloakSequence : -1;
            captured = true;
        }
        /// <summary>
        /// Retries every physics tick until the capture succeeds.
        /// </summary>
        private void FixedUpdate() => Capture();
    }

    // Impale pin: drives the struck body along the bolt's path on the server;
    // striking a wall deals extra damage.
    public sealed class ZeroWallPin : MonoBehaviour
    {
        private RoR2.CharacterBody victim;
        private RoR2.CharacterBody attacker;
        private Vector3 direction;
        private float remaining;
        private float damage;
        private bool crit;
        private bool active;
        public bool WallTriggered { get; private set; }
        /// <summary>
        /// Must be called before anything moves; it pushes the victim away from the attacker on the
        /// horizontal plane and falls back to the attacker's flattened aim when that vector is
        /// degenerate. The wall hit deals 4× the attacker's damage and keeps the original crit.
        /// </summary>
        public void Begin(RoR2.DamageReport report)
        {
            victim = GetComponent<RoR2.CharacterBody>();
            attacker = report.attackerBody;
            // Path to the impact point: the direction the bolt travelled.
            direction = Vector3.ProjectOnPlane(report.damageInfo.position - attacker.corePosition, Vector3.up).normalized;
            if (direction.sqrMagnitude < 0.1f)
                direction = Vector3.ProjectOnPlane(attacker.inputBank.aimDirection, Vector3.up).normalized;
            damage = attacker.damage * 4f;
            crit = report.damageInfo.crit;
            remaining = 0.4f;
            active = true;
            WallTriggered = false;
        }
        private void FixedUpdate()
        {
            if (!NetworkServer.active || !active || !victim || !victim.healthComponent.alive || !victim.characterMotor)
                return;
            // Each tick advances by at most the time left, so the final tick does not overshoot
            // the 0.4 s window.
            float step = Mathf.Min(remaining, Time.fixedDeltaTime);
            var motor = victim.characterMotor;
            // Looks ahead by this tick's 20 units/s travel plus 0.18 of margin, using a sphere at
            // least 0.15 wide, or 70 % of the victim radius if that is larger.
            if (Physics.SphereCast(victim.corePosition, Mathf.Max(0.15f, victim.radius * 0.7f), direction, out RaycastHit hit, 20f * step + 0.18f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Only a steep surface counts as a wall: floor/ramps remain solid.
                if (hit.normal.y < 0.65f)
                {
                    WallTriggered = true;
                    active = false;
                    motor.velocity = new Vector3(0f, motor.velocity.y, 0f);
                    // Wall damage uses a proc coefficient of zero, which keeps item procs from
                    // chaining off the impact.
                    var info = new RoR2.DamageInfo {
                        attacker = attacker ? attacker.gameObject : null,
                        inflictor = attacker ? attacker.gameObject : null,
                        damage = damage,
                        crit = crit,
                        procCoefficient = 0f,
                        position = hit.point,
                        damageType = new RoR2.DamageTypeCombo { damageType = RoR2.DamageType.Stun1s, damageSource = RoR2.DamageSource.Special }
                    };
                    victim.healthComponent.TakeDamage(info);
                    // Run the usual on-hit handling for the wall impact.
                    if (RoR2.GlobalEventManager.instance)
                    {
                        RoR2.GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                        RoR2.GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
                    }
                    return;
                }
            }
            // Pushes at 20 units/s horizontally while keeping gravity's vertical speed, about 8
            // units in total over 0.4 s.
            motor.velocity = direction * 20f + Vector3.up * motor.velocity.y;
            remaining -= Time.fixedDeltaTime;
            // With no wall hit by the end of the window, the push stops and horizontal velocity is
            // zeroed.
            if (remaining <= 0f)
            {
                active = false;
                motor.velocity = new Vector3(0f, motor.velocity.y, 0f);
            }
        }
    }
}
