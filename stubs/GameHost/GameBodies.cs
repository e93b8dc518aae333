// Stand-in for the game's bodies, motors, skills, state machines, models and skins (RoR2,
// RoR2.Skills, EntityStates).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, SprintAnyDirection = 4, ImmuneToExecutes = 8, OverheatImmune = 128, HasBackstabPassive = 1 << 14 }

        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instancesList;

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 110, levelMaxHealth = 33, baseRegen = 1, levelRegen = 0.2f, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7, levelMoveSpeed, baseAcceleration = 80, baseJumpPower = 15, levelJumpPower;
        public float baseDamage = 12, levelDamage = 2.4f, baseAttackSpeed = 1, levelAttackSpeed, baseCrit = 1, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool isChampion, isBoss, isElite, isPlayerControlled = true, hideCrosshair, autoCalculateLevelStats = true;
        public float level = 1;
        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;
        public GameObject currentVehicle;
        public Transform aimOriginTransform;
        public float radius = 0.5f;

        private readonly Dictionary<BuffIndex, int> _buffs = new Dictionary<BuffIndex, int>();
        private readonly List<(BuffDef Buff, float Until)> _timed = new List<(BuffDef, float)>();

        public float damage { get; internal set; }
        public float attackSpeed { get; internal set; } = 1;
        public float moveSpeed { get; internal set; }
        public float maxHealth { get; internal set; }
        public float maxShield { get; internal set; }
        public float armor { get; internal set; }
        public float crit { get; internal set; }
        public float jumpPower { get; internal set; }
        public int maxJumpCount { get; internal set; }
        public bool isSprinting { get; set; }
        /// <summary>
        /// Both authority flags are fixed to true in this stub. In RoR2 they depend on which peer
        /// has network authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool hasAuthority => true;
        /// <summary>
        /// This is always true in this stub. In RoR2, outOfDanger turns false for a while after the
        /// body takes damage.
        /// </summary>
        public bool outOfDanger => true;
        public GameObject defaultCrosshairPrefab { get => _defaultCrosshairPrefab; set => _defaultCrosshairPrefab = value; }
        public Vector3 corePosition => transform.position + Vector3.up * radius;
        public Vector3 footPosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public NetworkIdentity networkIdentity => GetComponent<NetworkIdentity>();

        private void Awake() => RecalculateStats();

        private void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }

        private void OnDestroy() => instancesList.Remove(this);

        public bool HasBuff(BuffDef def) => def != null && GetBuffCount(def) > 0;
        public bool HasBuff(BuffIndex i) => GetBuffCount(i) > 0;
        public int GetBuffCount(BuffDef def) => def == null ? 0 : GetBuffCount(def.buffIndex);
        public int GetBuffCount(BuffIndex i) => _buffs.TryGetValue(i, out var n) ? n : 0;

        public void SetBuffCount(BuffIndex i, int count)
        {
            if (i == BuffIndex.None) return;
            var old = GetBuffCount(i);
            if (count <= 0) _buffs.Remove(i); else _buffs[i] = count;
            if (old != count) { Host.Say("buff: " + name + " " + BuffCatalog.GetBuffDef(i)?.name + " " + old + " -> " + count); RecalculateStats(); }
        }

        public void AddBuff(BuffDef def) => AddBuff(def.buffIndex);
        public void AddBuff(BuffIndex i) { var def = BuffCatalog.GetBuffDef(i); SetBuffCount(i, def != null && !def.canStack ? 1 : GetBuffCount(i) + 1); }
        public void RemoveBuff(BuffDef def) => RemoveBuff(def.buffIndex);
        public void RemoveBuff(BuffIndex i) => SetBuffCount(i, GetBuffCount(i) - 1);

        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (def == null) return;
            if (!def.canStack)
            {
                var index = _timed.FindIndex(t => t.Buff == def);
                if (index >= 0) { _timed[index] = (def, Mathf.Max(_timed[index].Until, Time.time + duration)); return; }
            }
            _timed.Add((def, Time.time + duration));
            AddBuff(def);
        }

        public void AddTimedBuff(BuffIndex i, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(i), duration);

        public void ClearTimedBuffs(BuffDef def)
        {
            foreach (var t in _timed.Where(t => t.Buff == def).ToList()) { _timed.Remove(t); RemoveBuff(def); }
        }

        public void ClearTimedBuffs(BuffIndex i) => ClearTimedBuffs(BuffCatalog.GetBuffDef(i));

        private void FixedUpdate()
        {
            foreach (var t in _timed.Where(t => t.Until <= Time.time).ToList()) { _timed.Remove(t); RemoveBuff(t.Buff); }
        }

        /// <summary>Stats from the base and per-level values, then the mods' stat hooks.</summary>
        public void RecalculateStats()
        {
            var l = level - 1;
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Run(this, args);
            maxHealth = (baseMaxHealth + levelMaxHealth * l + args.baseHealthAdd) * (1 + args.healthMultAdd);
            maxShield = baseMaxShield + levelMaxShield * l + args.baseShieldAdd;
            damage = (baseDamage + levelDamage * l + args.baseDamageAdd) * (1 + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * l) * (1 + args.attackSpeedMultAdd);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * l + args.baseMoveSpeedAdd) * (1 + args.moveSpeedMultAdd) / (1 + args.moveSpeedReductionMultAdd);
            armor = baseArmor + levelArmor * l + args.armorAdd;
            crit = baseCrit + levelCrit * l + args.critAdd;
            jumpPower = baseJumpPower + levelJumpPower * l + args.jumpPowerMultAdd * baseJumpPower;
            maxJumpCount = baseJumpCount + args.jumpCountAdd;
            var health = healthComponent;
            if (health && health.health <= 0 && !health.body.destroyed && Time.frameCount == 0) health.health = maxHealth;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward { get => transform.forward; set { if (value.sqrMagnitude > 1e-6f) transform.forward = new Vector3(value.x, 0, value.z); } }
        public Vector3 moveVector { get; set; }
        public Transform targetTransform;
        public float turnSpeed = 720;
    }

    /// <summary>The player's input: what the host presses, aims and moves.</summary>
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact, activateEquipment;
        public Vector3 moveVector;
        private Vector3 _aim = Vector3.forward;
        public Vector3 aimDirection { get => _aim; set => _aim = value.normalized; }
        public Vector3 aimOrigin => GetComponent<CharacterBody>() ? GetComponent<CharacterBody>().aimOrigin : transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public float mass = 100, airControl = 0.25f;
        public int jumpCount;
        public bool disableAirControlUntilCollision, useGravity = true;
        public float gravityScale = 1;
        public bool isGrounded => Motor ? Motor.IsGrounded : false;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        public bool isAirControlForced { get; set; }
        public CharacterBody body => GetComponent<CharacterBody>();
        public Vector3 moveDirection { get; set; }
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) { velocity += force / mass; this.disableAirControlUntilCollision |= disableAirControlUntilCollision; }
        public void Jump(float horizontalMultiplier, float verticalMultiplier, bool vault = false) { velocity.y = body.jumpPower * verticalMultiplier; if (Motor) Motor.ForceUnground(); jumpCount++; }

        /// <summary>Gravity and the mods' patches on one step's velocity.</summary>
        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            if (useGravity && !isGrounded) currentVelocity += Physics.gravity * gravityScale * deltaTime;
        }

        private void FixedUpdate() => Step(Time.fixedDeltaTime);

        internal void Step(float dt)
        {
            // Walking: on the ground the velocity turns to the move direction at the body's speed;
            // in the air the move direction steers by the air control.
            var target = moveDirection * (body ? body.moveSpeed * (body.isSprinting ? body.sprintingSpeedMultiplier : 1) : 0);
            var horizontal = new Vector3(velocity.x, 0, velocity.z);
            float accel = (body ? body.baseAcceleration : 80) * (isGrounded ? 1 : disableAirControlUntilCollision ? 0 : airControl) * dt;
            if (isGrounded || moveDirection.sqrMagnitude > 0.01f)
                horizontal = Vector3.MoveTowards(horizontal, target, accel);
            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
            UpdateVelocity(ref velocity, dt);
            // Walls stop the body half a metre short and take the part of the velocity into them.
            var step = new Vector3(velocity.x, 0, velocity.z) * dt;
            var core = transform.position + Vector3.up;
            if (step.sqrMagnitude > 1e-8f && Physics.Raycast(core, step, out var wall, step.magnitude + 0.5f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && wall.normal.y < 0.5f)
            {
                velocity -= Vector3.Project(velocity, wall.normal) * (Vector3.Dot(velocity, wall.normal) < 0 ? 1 : 0);
                transform.position = new Vector3(wall.point.x, transform.position.y, wall.point.z) + new Vector3(wall.normal.x, 0, wall.normal.z) * 0.5f;
            }
            transform.position += velocity * dt;
            var motor = Motor;
            // In this stub the ground is the plane y = 0 and walls come from one raycast. RoR2's
            // motor gets its collisions and grounding from KinematicCharacterMotor instead.
            if (motor && transform.position.y <= 0)
            {
                transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                if (velocity.y < 0) velocity.y = 0;
                if (!motor.IsGrounded) { motor.IsGrounded = true; jumpCount = 0; disableAirControlUntilCollision = false; }
            }
            else if (motor && transform.position.y > 0.01f) motor.IsGrounded = false;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        [Serializable] public struct PassiveSkill { public bool enabled; public string skillNameToken, skillDescriptionToken, keywordToken; public Sprite icon; }
        public PassiveSkill passiveSkill;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
        public GenericSkill FindSkill(string name) => allSkills.FirstOrDefault(s => s.skillName == name);
        public void ResetSkills() { foreach (var s in allSkills) s.Reset(); }
    }

    public class GenericSkill : MonoBehaviour
    {
        [SerializeField] private SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        private SkillDef _override;
        private float _stopwatch;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill => _skillFamily != null && _skillFamily.variants.Length > 0 ? _skillFamily.variants[_skillFamily.defaultVariantIndex].skillDef : null;
        public SkillDef skillDef => _override ?? baseSkill;
        public int stock { get; set; } = 1;
        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        public float rechargeStopwatch { get => _stopwatch; set => _stopwatch = value; }
        public float cooldownRemaining => stock >= maxStock ? 0 : Mathf.Max(0, finalRechargeInterval - _stopwatch);
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0;
        public float baseRechargeInterval => finalRechargeInterval;
        public float GetFinalRechargeInterval() => finalRechargeInterval;
        public Sprite icon => skillDef?.GetCurrentIcon(this);
        public string skillNameToken => skillDef?.skillNameToken;
        public string skillDescriptionToken => skillDef?.skillDescriptionToken;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine => EntityStateMachine.FindByCustomName(gameObject, skillDef?.activationStateMachineName);
        public SkillDef.BaseSkillInstanceData skillInstanceData;
        public bool IsReady() => skillDef && skillDef.IsReady(this);
        /// <summary>
        /// This stub keeps only the latest override and ignores source and priority. RoR2 keeps
        /// every override with its source and applies the one with the highest priority.
        /// </summary>
        public void SetSkillOverride(object source, SkillDef def, int priority) => _override = def;
        public void UnsetSkillOverride(object source, SkillDef def, int priority) { if (_override == def) _override = null; }
        public void AddOneStock() => stock = Mathf.Min(stock + 1, maxStock);
        public void RemoveAllStocks() => stock = 0;
        public void DeductStock(int n) => stock = Mathf.Max(0, stock - n);
        public void Reset() { stock = maxStock; _stopwatch = 0; }
        public void RunRecharge(float dt)
        {
            // A skill whose cooldown begins at its end holds the recharge while its machine is busy.
            if (skillDef && skillDef.beginSkillCooldownOnSkillEnd && stock < maxStock && stateMachine && !stateMachine.IsInMainState()) { _stopwatch = 0; return; }
            if (stock >= maxStock) { _stopwatch = 0; return; }
            _stopwatch += dt;
            if (_stopwatch >= finalRechargeInterval) { _stopwatch -= finalRechargeInterval; stock = Mathf.Min(maxStock, stock + (skillDef ? skillDef.rechargeStock : 1)); }
        }
        public bool ExecuteIfReady()
        {
            if (!skillDef || !skillDef.CanExecute(this)) return false;
            skillDef.OnExecute(this);
            return true;
        }
        private void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime); }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public NetworkStateMachine networker;
        public CharacterBody commonComponents => GetComponent<CharacterBody>();

        public static EntityStateMachine FindByCustomName(GameObject go, string name) =>
            go ? go.GetComponents<EntityStateMachine>().FirstOrDefault(e => e.customName == name) : null;

        public void SetNextState(EntityState next) => nextState = next;
        public void SetState(EntityState next) { nextState = next; Advance(); }
        public void SetNextStateToMain() => SetNextState(mainStateType.stateType != null ? (EntityState)Activator.CreateInstance(mainStateType.stateType) : new Idle());
        public void SetInterruptState(EntityState next, InterruptPriority priority)
        {
            if (state == null || state.GetMinimumInterruptPriority() <= priority) SetNextState(next);
        }
        public bool CanInterruptState(InterruptPriority priority) => state == null || state.GetMinimumInterruptPriority() <= priority;
        public bool IsInMainState() => state != null && mainStateType.stateType != null && state.GetType() == mainStateType.stateType;

        private void Start()
        {
            if (state == null) SetState(initialStateType.stateType != null ? (EntityState)Activator.CreateInstance(initialStateType.stateType) : new Idle());
        }

        private void Advance()
        {
            if (nextState == null) return;
            var next = nextState;
            nextState = null;
            if (state != null) { state.OnExit(); Host.Say("state: " + gameObject.name + "." + customName + " leaves " + state.GetType().Name); }
            state = next;
            next.outer = this;
            Host.Say("state: " + gameObject.name + "." + customName + " enters " + next.GetType().Name);
            next.OnEnter();
            Sync(next);
        }

        /// <summary>What a networked machine sends its clients: the state's payload, read into a copy.</summary>
        public static readonly List<(EntityState Sent, EntityState Received)> Synced = new List<(EntityState, EntityState)>();

        /// <summary>
        /// Nothing is sent over a network in this stub. The state is written and read back into a
        /// new instance, and both instances are stored in Synced. In RoR2, the NetworkStateMachine
        /// sends the state to the other peers.
        /// </summary>
        private void Sync(EntityState sent)
        {
            var network = GetComponent<NetworkStateMachine>();
            if (!network || !network.StateMachines.Contains(this) || sent is Idle || sent is GenericCharacterMain) return;
            var writer = new NetworkWriter();
            sent.OnSerialize(writer);
            var received = (EntityState)Activator.CreateInstance(sent.GetType());
            received.OnDeserialize(new NetworkReader(writer));
            Synced.Add((sent, received));
            Host.Say("sync: " + customName + " " + sent.GetType().Name + " " + writer.ToArray().Length + " bytes");
        }

        private void FixedUpdate()
        {
            Advance();
            state?.FixedUpdate();
            Advance();
        }

        private void Update() => state?.Update();
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        [SerializeField] private EntityStateMachine[] stateMachines = new EntityStateMachine[0];
        public EntityStateMachine[] StateMachines => stateMachines;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool autoUpdateModelTransform = true, dontDetatchFromParent;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string name) => transformPairs.FirstOrDefault(p => p.name == name).transform;
        public int FindChildIndex(string name) => Array.FindIndex(transformPairs, p => p.name == name);
        public Transform FindChild(int index) => index >= 0 && index < transformPairs.Length ? transformPairs[index].transform : null;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.AddressableAssets.AssetReferenceT<Material> defaultMaterialAddress;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays, hideOnDeath;
        }

        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public bool isDoppelganger;
    }

    [Serializable]
    public struct ItemDisplayRule
    {
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
        public ItemDisplayRuleType ruleType;
    }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    [Serializable]
    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public bool isEmpty => rules == null || rules.Length == 0;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable] public struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        /// <summary>
        /// This is an empty body in this stub. In RoR2 it builds the runtime lookup tables from the
        /// rule groups.
        /// </summary>
        public void GenerateRuntimeValues() { }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public CharacterModel characterModel => GetComponent<CharacterModel>();
        public RoR2.ContentManagement.AssetOrDirectReference<RuntimeAnimatorController> animatorControllerRef;
        public void ApplySkin(int index) { currentSkinIndex = index; if (index >= 0 && index < skins.Length) skins[index].Apply(gameObject); }
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins = new SkinDef[0];
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDefParams skinDefParams, optimizedSkinDefParams;
        public UnityEngine.AddressableAssets.AssetReferenceT<SkinDefParams> skinDefParamsAddress;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public SkinDefParams.GameObjectActivation[] gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
        public SkinDefParams.MeshReplacement[] meshReplacements = new SkinDefParams.MeshReplacement[0];
        public SkinDefParams.MinionSkinReplacement[] minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];
        public SkinDefParams.ProjectileGhostReplacement[] projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
        public SkinIndex skinIndex = SkinIndex.None;

        public void Apply(GameObject model)
        {
            var p = skinDefParams ?? optimizedSkinDefParams;
            if (p == null) return;
            Host.Say("skin: " + name + " (" + nameToken + ")");
            foreach (var a in p.gameObjectActivations ?? new SkinDefParams.GameObjectActivation[0])
            {
                var target = On(model, a.gameObject ? a.gameObject.transform : null);
                if (target) { target.gameObject.SetActive(a.shouldActivate); Host.Say("skin: " + target.name + (a.shouldActivate ? " on" : " off")); }
            }
            foreach (var r in p.rendererInfos ?? new CharacterModel.RendererInfo[0])
            {
                var renderer = On(model, r.renderer ? r.renderer.transform : null)?.GetComponent<Renderer>();
                if (renderer && r.defaultMaterial && renderer.sharedMaterial != r.defaultMaterial)
                {
                    renderer.sharedMaterial = r.defaultMaterial;
                    Host.Say("skin: " + renderer.name + " material " + r.defaultMaterial.name + (r.defaultMaterial.IsKeywordEnabled("_EMISSION") ? " glowing" : ""));
                }
            }
        }

        /// <summary>The object at the same place in this model as the skin's object has in the model it was made on.</summary>
        private static Transform On(GameObject model, Transform t)
        {
            var path = new List<string>();
            for (var x = t; x && !x.GetComponent<ModelSkinController>(); x = x.parent) path.Insert(0, x.name);
            var found = model ? model.transform : null;
            foreach (var name in path) found = found ? found.Find(name) : null;
            return found;
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject, spawnPrefabOnModelObject; public bool shouldActivate; }
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; public UnityEngine.AddressableAssets.AssetReferenceT<Mesh> meshAddress; }
        [Serializable] public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        [Serializable] public struct ProjectileGhostReplacement { public GameObject projectilePrefab, projectileGhostReplacementPrefab; }

        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public SkinDefParams.GameObjectActivation[] gameObjectActivations = new SkinDefParams.GameObjectActivation[0];
        public SkinDefParams.MeshReplacement[] meshReplacements = new SkinDefParams.MeshReplacement[0];
        public SkinDefParams.MinionSkinReplacement[] minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];
        public SkinDefParams.ProjectileGhostReplacement[] projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
    }

    public static class SkinCatalog
    {
        public static SkinDef[] GetBodySkinDefs(BodyIndex i) => BodyCatalog.GetBodyPrefab(i)?.GetComponentInChildren<ModelSkinController>(true)?.skins ?? new SkinDef[0];
    }

    public class DotController : MonoBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn }

        /// <summary>
        /// This stub ignores maxStacks and the hurt box, and no DotController component tracks
        /// stacks. Each call instead schedules separate hits every half second. In RoR2 the
        /// victim's DotController holds the stacks and ticks them.
        /// </summary>
        public static void InflictDot(GameObject victim, GameObject attacker, HurtBox hitHurtBox, DotIndex index, float duration = 8, float damageMultiplier = 1, uint? maxStacks = null)
        {
            Host.Say("dot: " + index + " on " + (victim ? victim.name : "none") + " for " + duration + " s");
            var health = victim ? victim.GetComponent<HealthComponent>() : null;
            var body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (!health || !body) return;
            var ticks = Mathf.Max(1, Mathf.RoundToInt(duration / 0.5f));
            for (var i = 1; i <= ticks; i++)
                Host.Later(0.5f * i, () => { if (health) health.TakeDamage(new DamageInfo { damage = body.damage * damageMultiplier * 0.5f * 0.2f, attacker = attacker, position = health.transform.position, dotIndex = index, procCoefficient = 0 }); });
        }

        public static void InflictDot(ref InflictDotInfo info) => InflictDot(info.victimObject, info.attackerObject, info.hitHurtBox, info.dotIndex, info.duration, info.damageMultiplier);

        public struct InflictDotInfo { public GameObject victimObject, attackerObject; public DotIndex dotIndex; public float duration, damageMultiplier; public HurtBox hitHurtBox; public uint? maxStacksFromAttacker; public float? totalDamage; }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation = true, fullRestockOnAssign = true,
            dontAllowPastMaxStocks, resetCooldownTimerOnUse, isCombatSkill = true, mustKeyPress, attackSpeedBuffsRestockSpeed, autoHandleLuminousShot = true, hideStockCount;
        public float attackSpeedBuffsRestockSpeed_Multiplier = 1;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot) && skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState() && skillSlot.stateMachine.CanInterruptState(interruptPriority);
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            var state = EntityStateCatalog.Instantiate(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            skillSlot.stateMachine.SetInterruptState(state, interruptPriority);
            skillSlot.DeductStock(stockToConsume);
        }
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; }
            public readonly string name;
            public readonly bool isFolder;
        }
    }

    public static class EntityStateCatalog
    {
        public static EntityState Instantiate(SerializableEntityStateType type) => type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : null;
    }

    public static class EntityStateMachineExtensions
    {
        public static bool HasPendingState(this EntityStateMachine esm) => esm.nextState != null;
    }
}

namespace EntityStates
{
    using RoR2;

    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        private Type _type;
        public SerializableEntityStateType(Type type) { _type = type; }
        public Type stateType { get => _type; set => _type = value; }
        public string typeName => _type?.FullName;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => gameObject ? gameObject.transform : null;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        /// <summary>
        /// This is fixed to true in this stub. In RoR2 it reports whether the local peer has
        /// authority over the object.
        /// </summary>
        public bool isAuthority => true;
        public bool isGrounded => characterMotor && characterMotor.isGrounded;
        public T GetComponent<T>() => gameObject ? gameObject.GetComponent<T>() : default;
        public float GetDeltaTime() => Time.fixedDeltaTime;
        public static void Destroy(UnityEngine.Object o) => UnityEngine.Object.Destroy(o);
        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += GetDeltaTime();
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        /// <summary>
        /// These animation calls do nothing in this stub. In RoR2 they play on the model's
        /// Animator.
        /// </summary>
        public void PlayAnimation(string layer, string animation) { }
        public void PlayAnimation(string layer, string animation, string playbackRate, float duration) { }
        public void PlayCrossfade(string layer, string animation, float duration) { }
        public void PlayCrossfade(string layer, string animation, string playbackRate, float duration, float crossfade) { }
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (body) { damageStat = body.damage; attackSpeedStat = body.attackSpeed; critStat = body.crit; moveSpeedStat = body.moveSpeed; }
        }
        public bool RollCrit() => characterBody && UnityEngine.Random.value * 100 < critStat;
        /// <summary>
        /// Both overloads have no effect in this stub. In RoR2, aim mode keeps the character facing
        /// its aim direction for the given duration.
        /// </summary>
        public void StartAimMode(float duration = 2, bool snap = false) { }
        public void StartAimMode(Ray ray, float duration = 2, bool snap = false) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
        public bool IsKeyDownAuthority()
        {
            var bank = inputBank; var loc = skillLocator;
            if (!bank || !loc || activatorSkillSlot == null) return false;
            if (activatorSkillSlot == loc.primary) return bank.skill1.down;
            if (activatorSkillSlot == loc.secondary) return bank.skill2.down;
            if (activatorSkillSlot == loc.utility) return bank.skill3.down;
            if (activatorSkillSlot == loc.special) return bank.skill4.down;
            return false;
        }
    }

    public class Idle : EntityState { }

    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            if (bank && characterMotor)
            {
                characterMotor.moveDirection = bank.moveVector;
                characterBody.isSprinting = bank.sprint.down;
                if (characterDirection && bank.moveVector.sqrMagnitude > 0.01f) characterDirection.forward = bank.moveVector;
            }
            if (bank && bank.jump.justPressed && characterBody) TryPerformJump(1, 1);
            var loc = skillLocator;
            if (bank && loc)
            {
                Handle(loc.primary, bank.skill1); Handle(loc.secondary, bank.skill2);
                Handle(loc.utility, bank.skill3); Handle(loc.special, bank.skill4);
            }
        }

        /// <summary>A must-press skill fires on the press, any other while its button is down.</summary>
        private static void Handle(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down)) skill.ExecuteIfReady();
        }

        protected virtual bool TryPerformJump(float horizontalMultiplier, float verticalMultiplier)
        {
            var motor = characterMotor;
            if (!motor || motor.jumpCount >= characterBody.maxJumpCount) return false;
            motor.Jump(horizontalMultiplier, verticalMultiplier);
            return true;
        }
    }
}
