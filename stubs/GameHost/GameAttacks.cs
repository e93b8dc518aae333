// Stand-in for the game's projectiles, bullets and blasts (RoR2, RoR2.Projectile), its HUD pieces
// (RoR2.UI), achievements (RoR2.Achievements) and content references (RoR2.ContentManagement), and
// R2API's registries: each attack finds what it hits and deals the damage through
// HealthComponent.TakeDamage; what a mod registers is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public struct BulletHit
        {
            public Vector3 direction, point, surfaceNormal;
            public float distance;
            public Ray ray;
            public Collider collider;
            public HurtBox hitHurtBox, hurtBox;
            public GameObject entityObject;
            public HurtBox.DamageModifier damageModifier;
            public bool isSniperHit;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float damage, force, procCoefficient = 1, radius, maxDistance = 200, minSpread, maxSpread, smartCollision;
        public uint bulletCount = 1;
        public bool isCrit, sniper, smartCollisionEnabled;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask stopperMask = LayerIndex.world.mask;
        public string muzzleName;
        public HitCallback hitCallback;
        internal readonly HashSet<ulong> moddedDamage = new HashSet<ulong>();

        public BulletAttack() { hitCallback = DefaultHitCallbackImplementation; }

        public static bool DefaultHitCallbackImplementation(BulletAttack attack, ref BulletHit hit)
        {
            var health = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (!health) return false;
            var info = new DamageInfo
            {
                damage = attack.damage, crit = attack.isCrit, attacker = attack.owner, inflictor = attack.weapon,
                position = hit.point, procCoefficient = attack.procCoefficient, procChainMask = attack.procChainMask,
                damageType = attack.damageType, damageColorIndex = attack.damageColorIndex
            };
            foreach (var d in attack.moddedDamage) R2API.DamageAPI.Mark(info, d);
            health.TakeDamage(info);
            return false;
        }

        /// <summary>Fires along the aim: the first hurt boxes in line before a wall take the hit.</summary>
        public void Fire()
        {
            // One ray along aimVector: bulletCount, spread, radius, falloffModel, sniper and smart
            // collision are not used, so the damage is the same at any distance, unlike the game's
            // bullets.
            Host.Say("bullet: from " + origin + " toward " + aimVector);
            var wall = Physics.Raycast(origin, aimVector, out var block, maxDistance, stopperMask, QueryTriggerInteraction.Ignore) ? block.distance : maxDistance;
            foreach (var h in Physics.RaycastAll(origin, aimVector, wall, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide).OrderBy(h => h.distance))
            {
                var box = h.collider.GetComponent<HurtBox>();
                if (!box || !box.healthComponent || box.healthComponent.gameObject == owner) continue;
                var hit = new BulletHit { ray = new Ray(origin, aimVector), point = h.point, distance = h.distance, collider = h.collider, hitHurtBox = box, hurtBox = box, entityObject = box.healthComponent.gameObject, surfaceNormal = h.normal, direction = aimVector };
                if (!hitCallback(this, ref hit)) break;
            }
        }
    }

    [Flags] public enum AttackerFiltering { Default = 0, AlwaysHitSelf = 1, NeverHitSelf = 2, AlwaysHit = 4 }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public enum LoSType { None, NearestHit }
        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1;
        public bool crit;
        public TeamIndex teamIndex;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public LoSType losType;
        public AttackerFiltering attackerFiltering;
        public ProcChainMask procChainMask;
        internal readonly HashSet<ulong> moddedDamage = new HashSet<ulong>();

        /// <summary>Every living body of another team within the radius takes the damage.</summary>
        public Result Fire()
        {
            // falloffModel, losType and the forces are not used, so every body in range takes the
            // full baseDamage, where the game's Linear falloff lowers it toward the edge; the
            // attacker is always skipped, whatever attackerFiltering says.
            Host.Say("blast: at " + position + " radius " + radius);
            var hits = 0;
            foreach (var body in CharacterBody.readOnlyInstancesList.ToList())
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive || body.gameObject == attacker) continue;
                if (body.teamComponent && body.teamComponent.teamIndex == teamIndex) continue;
                if ((body.corePosition - position).magnitude > radius + body.radius) continue;
                var info = new DamageInfo { damage = baseDamage, crit = crit, attacker = attacker, inflictor = inflictor, position = body.corePosition, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask };
                foreach (var d in moddedDamage) R2API.DamageAPI.Mark(info, d);
                body.healthComponent.TakeDamage(info);
                hits++;
            }
            return new Result { hitCount = hits };
        }
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public UnityEngine.AddressableAssets.AssetReferenceT<GameObject> ghostPrefabAddress;
        private RoR2.ContentManagement.AssetOrDirectReference<GameObject> ghostAssetOrDirectReference;
        public float procCoefficient = 1;
        public ProcChainMask procChainMask;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        public bool allowPrediction = true;
        public event Action<ProjectileController> onInitialized;
        internal void Initialize() => onInitialized?.Invoke(this);
        internal GameObject Ghost => ghostAssetOrDirectReference?.directRef ?? ghostPrefab;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 60, lifetime = 5;
        public bool updateAfterFiring, enableVelocityOverLifetime, oscillate;
        public AnimationCurve velocityOverLifetime;
        private float _age;

        private void FixedUpdate()
        {
            _age += Time.fixedDeltaTime;
            if (_age > lifetime) { Destroy(gameObject); return; }
            // The transform moves straight ahead each fixed step; velocityOverLifetime, oscillate
            // and updateAfterFiring are not used, and no Rigidbody velocity is set as in the game.
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
        }
    }

    /// <summary>The first hurt box of another team along the flight takes the projectile's damage; the world stops it.</summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public bool destroyWhenNotAlive = true, destroyOnWorld = true;
        /// <summary>
        /// Never spawned in this stub, where the game shows it at the point of impact;
        /// destroyWhenNotAlive is not read either.
        /// </summary>
        public GameObject impactEffect;
        private Vector3 _last;
        private bool _started;

        private void FixedUpdate()
        {
            var here = transform.position;
            if (!_started) { _started = true; _last = here; return; }
            var step = here - _last;
            var from = _last;
            _last = here;
            if (step.sqrMagnitude < 1e-8f) return;
            var controller = GetComponent<ProjectileController>();
            var owner = controller ? controller.owner : null;
            var team = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
            var hits = Physics.RaycastAll(from, step, step.magnitude, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide).OrderBy(h => h.distance);
            foreach (var hit in hits)
            {
                var box = hit.collider.GetComponent<HurtBox>();
                if (!box)
                {
                    if (hit.collider.gameObject.layer != LayerIndex.world.intVal) continue;
                    Host.Say("impact: " + name + " on " + hit.collider.name);
                    if (destroyOnWorld) Destroy(gameObject);
                    return;
                }
                if (!box.healthComponent || box.healthComponent.gameObject == owner || box.teamIndex == team || !box.healthComponent.alive) continue;
                var damage = GetComponent<ProjectileDamage>();
                var info = new DamageInfo { damage = damage ? damage.damage : 0, crit = damage && damage.crit, attacker = owner, inflictor = gameObject, position = hit.point, procCoefficient = controller ? controller.procCoefficient : 1, damageType = damage ? damage.damageType : default, damageColorIndex = damage ? damage.damageColorIndex : default };
                Host.Say("impact: " + name + " on " + box.healthComponent.name);
                box.healthComponent.TakeDamage(info);
                Destroy(gameObject);
                return;
            }
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public float? fuseOverride;
    }

    /// <summary>Fires projectiles: each is a copy of its prefab, set up and flying.</summary>
    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance;
        public readonly List<GameObject> Fired = new List<GameObject>();

        public void FireProjectile(FireProjectileInfo info)
        {
            var p = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = p.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            var team = info.owner ? info.owner.GetComponent<TeamComponent>() : null;
            if (p.GetComponent<TeamFilter>() && team) p.GetComponent<TeamFilter>().teamIndex = team.teamIndex;
            var damage = p.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage; damage.crit = info.crit; damage.force = info.force;
                // speedOverride, fuseOverride, target, procChainMask and damageColorIndex are
                // ignored, where the game applies speedOverride to the projectile's speed.
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            Fired.Add(p);
            Host.Say("projectile: " + info.projectilePrefab.name + " from " + info.position + " damage " + info.damage.ToString("0.#") + (info.crit ? " crit" : ""));
            controller?.Initialize();
        }
    }
}

namespace RoR2.ContentManagement
{
    public class AssetOrDirectReference<T> where T : UnityEngine.Object
    {
        public T directRef;
        public UnityEngine.AddressableAssets.AssetReferenceT<T> address;
        /// <summary>
        /// Only the direct reference is returned; the address is never loaded, where the game loads
        /// the asset behind it.
        /// </summary>
        public T WaitForCompletion() => directRef;
    }
}

namespace RoR2.UI
{
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public UnityEngine.UI.Image iconImage;
        public TMPro.TextMeshPro stockText, cooldownText;
        public UnityEngine.UI.RawImage cooldownRemapPanel;
        public GameObject isReadyPanelObject;
        public Color ReadyColor = Color.white;

        private void LateUpdate()
        {
            if (!targetSkill) return;
            // The icon is always tinted ReadyColor, and the cooldown panel and the ready panel are
            // left untouched.
            if (iconImage) { iconImage.sprite = targetSkill.icon; iconImage.color = ReadyColor; }
            if (stockText) { stockText.text = targetSkill.stock.ToString(); stockText.gameObject.SetActive(targetSkill.maxStock > 1); }
            if (cooldownText) { cooldownText.text = Mathf.CeilToInt(targetSkill.cooldownRemaining).ToString(); cooldownText.gameObject.SetActive(targetSkill.cooldownRemaining > 0); }
        }
    }

    public class CrosshairController : MonoBehaviour
    {
        [Serializable] public struct SpritePosition { public RectTransform target; public Vector3 zeroPosition, onePosition; }
        [Serializable] public struct SkillStockSpriteDisplay { public GameObject target; public int minimumStockCountToBeValid, maximumStockCountToBeValid; }
        public SpritePosition[] spriteSpreadPositions = new SpritePosition[0];
        public SkillStockSpriteDisplay[] skillStockSpriteDisplays = new SkillStockSpriteDisplay[0];
        public UnityEngine.UI.RawImage[] remapSprites = new UnityEngine.UI.RawImage[0];
        public float maxSpreadAngle;
    }
}

namespace RoR2
{
    /// <summary>Names an achievement, its reward, and the server tracker behind it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward = 0, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier; this.lunarCoinReward = lunarCoinReward; this.serverTrackerType = serverTrackerType;
        }
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, nameToken, descriptionToken;
        public Type type, serverTrackerType;
        public Sprite achievementIcon;
    }
}

namespace RoR2.Achievements
{
    public class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfileAchievementTracker userProfileAchievementTracker;
        public AchievementDef achievementDef;
        public bool serverTracked { get; private set; }
        public BaseServerAchievement ServerTracker { get; internal set; }
        public BodyIndex requiredBodyIndex { get; private set; } = BodyIndex.None;
        public bool meetsBodyRequirement { get; private set; }

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
        }

        public virtual void OnUninstall() { SetServerTracked(false); }

        protected virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        protected virtual void OnBodyRequirementMet() { }

        protected virtual void OnBodyRequirementBroken() { }

        /// <summary>The player's body changed: the requirement is met while it is the required body.</summary>
        public void SetCurrentBody(CharacterBody body)
        {
            var met = requiredBodyIndex == BodyIndex.None || (body && body.bodyIndex == requiredBodyIndex);
            if (met == meetsBodyRequirement) return;
            meetsBodyRequirement = met;
            if (met) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }

        protected void SetServerTracked(bool tracked)
        {
            if (tracked == serverTracked) return;
            serverTracked = tracked;
            if (achievementDef?.serverTrackerType == null) return;
            if (tracked)
            {
                ServerTracker = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType);
                ServerTracker.achievement = this;
                ServerTracker.OnInstall();
            }
            else if (ServerTracker != null)
            {
                ServerTracker.OnUninstall();
                ServerTracker = null;
            }
        }

        public void Grant()
        {
            if (localUser != null && achievementDef != null) localUser.userProfile.AddAchievement(achievementDef.identifier, true);
            Host.Say("achievement: granted " + achievementDef?.identifier);
            // The achievement's reward goes to the profile.
            var reward = UnlockableCatalog.GetUnlockableDef(achievementDef?.unlockableRewardIdentifier);
            if (localUser != null && reward) { localUser.userProfile.GrantUnlockable(reward); Host.Say("profile: unlocked " + reward.cachedName); }
        }

        protected virtual void OnGranted() { }
    }

    public class UserProfileAchievementTracker { }

    public class BaseServerAchievement
    {
        public BaseAchievement achievement;
        public NetworkUser networkUser;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected CharacterBody GetCurrentBody() => achievement?.localUser?.cachedBody;
        protected bool IsCurrentBody(GameObject go) => go && GetCurrentBody() && GetCurrentBody().gameObject == go;
        protected bool IsCurrentBody(CharacterBody body) => body && body == GetCurrentBody();
        protected void Grant() => achievement?.Grant();
        protected void ServerTryGrant() => Grant();
    }
}
