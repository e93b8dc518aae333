// Stand-in for the game's own content that the plugin clones and the parts of the game that load
// it: the Commando body prefab with its rig, renderers, skin and components, the Commando monster
// master, the Arrow projectile, the explosion effect and the crosshair, all made here; the
// achievement manager that installs the [RegisterAchievement] classes for the local user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.Achievements;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Builds the game content once. Build makes an inactive holder object, parents each prefab under
/// it, and stores the prefabs in LegacyResourcesAPI.Resources under the game's paths, then fills
/// BodyCatalog, ArtifactCatalog and RuleCatalog. Commando assembles the body prefab with its rig,
/// skinned mesh, guns and skin, and registers the skin's mesh and params with Addressables so they
/// load by key. InstallAchievements is separate: it creates one instance of each concrete type
/// carrying RegisterAchievementAttribute, gives it a definition and the user, calls OnInstall and
/// keeps it in Achievements. Build must run first, because it sets holder, which Prefab and
/// Crosshair parent to.
/// </summary>
public static class GameWorld
{
    public static readonly List<BaseAchievement> Achievements = new List<BaseAchievement>();
    private static Transform holder;

    /// <summary>Registers the game's prefabs with LegacyResourcesAPI.</summary>
    public static void Build()
    {
        holder = new GameObject("GameContent").transform;
        // Unity keeps the children of an inactive object inactive in the hierarchy, so the prefabs
        // parented here stay dormant until they are instantiated elsewhere.
        holder.gameObject.SetActive(false);
        var resources = LegacyResourcesAPI.Resources;
        resources["Prefabs/CharacterBodies/CommandoBody"] = Commando();
        var master = Prefab("CommandoMonsterMaster");
        master.AddComponent<CharacterMaster>().bodyPrefab = (GameObject)resources["Prefabs/CharacterBodies/CommandoBody"];
        resources["Prefabs/CharacterMasters/CommandoMonsterMaster"] = master;
        resources["Prefabs/Projectiles/Arrow"] = Arrow();
        resources["Prefabs/Effects/OmniEffect/OmniExplosionVFX"] = Prefab("OmniExplosionVFX");
        // The bodies the stage plays, in the body catalog: Commando, and the enemies' bodies.
        BodyCatalog.Bodies.Add((GameObject)resources["Prefabs/CharacterBodies/CommandoBody"]);
        ((GameObject)resources["Prefabs/CharacterBodies/CommandoBody"]).GetComponent<CharacterBody>().bodyIndex = BodyCatalog.FindBodyIndex("CommandoBody");
        foreach (var name in new[] { "LemurianBody", "BeetleQueen2Body", "BrotherHurtBody" }) BodyCatalog.Bodies.Add(Prefab(name));
        // Two of the game's artifacts, each with its rule.
        foreach (var name in new[] { "Command", "Sacrifice" })
        {
            var artifact = ScriptableObject.CreateInstance<ArtifactDef>();
            artifact.cachedName = name;
            // The index is the artifact's position in Defs, taken before the Add, so the first
            // artifact added gets the current count.
            artifact.artifactIndex = (ArtifactIndex)ArtifactCatalog.Defs.Count;
            ArtifactCatalog.Defs.Add(artifact);
            RuleCatalog.Add("Artifacts." + name, "Off", "On");
        }
    }

    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder, false);
        return go;
    }

    private static Transform Bone(string name, Transform parent, Vector3 local)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = local;
        return t;
    }

    private static GameObject Commando()
    {
        var body = Prefab("CommandoBody");
        var cb = body.AddComponent<CharacterBody>();
        cb.baseNameToken = "COMMANDO_BODY_NAME";
        cb.preferredPodPrefab = Prefab("SurvivorPod");
        cb.defaultCrosshairPrefab = Crosshair();
        cb.bodyFlags = CharacterBody.BodyFlags.HasBackstabPassive;
        body.AddComponent<NetworkIdentity>();
        body.AddComponent<TeamComponent>();
        body.AddComponent<HealthComponent>();
        body.AddComponent<InputBankTest>();
        body.AddComponent<CharacterDirection>();
        body.AddComponent<KinematicCharacterMotor>();
        body.AddComponent<CharacterMotor>();
        var skills = body.AddComponent<SkillLocator>();
        skills.primary = body.AddComponent<GenericSkill>();
        var pistol = ScriptableObject.CreateInstance<SkillDef>();
        pistol.skillName = "FirePistol";
        pistol.activationState = new SerializableEntityStateType(typeof(EntityStates.Commando.CommandoWeapon.FirePistol));
        pistol.baseRechargeInterval = 0;
        var pistols = ScriptableObject.CreateInstance<SkillFamily>();
        pistols.variants = new[] { new SkillFamily.Variant { skillDef = pistol } };
        typeof(GenericSkill).GetField("_skillFamily", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(skills.primary, pistols);
        skills.secondary = body.AddComponent<GenericSkill>();
        skills.utility = body.AddComponent<GenericSkill>();
        skills.special = body.AddComponent<GenericSkill>();
        var machines = new[] { "Body", "Weapon" }.Select(n =>
        {
            var m = body.AddComponent<EntityStateMachine>();
            m.customName = n;
            // The Body machine starts in and returns to GenericCharacterMain, and the Weapon
            // machine to Idle, so SetNextStateToMain after a skill lands on that state.
            m.initialStateType = m.mainStateType = new SerializableEntityStateType(n == "Body" ? typeof(GenericCharacterMain) : typeof(Idle));
            return m;
        }).ToArray();
        var network = body.AddComponent<NetworkStateMachine>();
        typeof(NetworkStateMachine).GetField("stateMachines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(network, machines);
        body.AddComponent<CommandoSkinHelper>();

        cb.aimOriginTransform = Bone("AimOrigin", body.transform, new Vector3(0f, 1.4f, 0f));
        var modelBase = Bone("ModelBase", body.transform, Vector3.zero);
        var model = Bone("mdlCommandoDualies", modelBase, Vector3.zero);
        var locator = body.AddComponent<ModelLocator>();
        locator.modelTransform = model;
        locator.modelBaseTransform = modelBase;

        // The rig: ROOT, base, pelvis, spine to head, both arms with hands and fingers, both legs.
        var root = Bone("ROOT", model, Vector3.zero);
        var @base = Bone("base", root, new Vector3(0f, .95f, 0f));
        var pelvis = Bone("pelvis", @base, Vector3.zero);
        var stomach = Bone("stomach", pelvis, new Vector3(0f, .12f, 0f));
        var chest = Bone("chest", stomach, new Vector3(0f, .18f, 0f));
        var head = Bone("head", chest, new Vector3(0f, .3f, 0f));
        Bone("hat", head, new Vector3(0f, .2f, 0f));
        var bones = new List<Transform> { root, @base, pelvis, stomach, chest, head };
        foreach (var (side, x) in new[] { (".l", -1f), (".r", 1f) })
        {
            var clavicle = Bone("clavicle" + side, chest, new Vector3(x * .08f, .2f, 0f));
            var upper = Bone("upper_arm" + side, clavicle, new Vector3(x * .12f, 0f, 0f));
            var lower = Bone("lower_arm" + side, upper, new Vector3(x * .05f, -.28f, .02f));
            var hand = Bone("hand" + side, lower, new Vector3(x * .02f, -.26f, .03f));
            bones.AddRange(new[] { clavicle, upper, lower, hand,
                Bone("finger1.1" + side, hand, new Vector3(x * .01f, -.08f, .03f)),
                Bone("finger2.1" + side, hand, new Vector3(0f, -.09f, .01f)),
                Bone("finger4.1" + side, hand, new Vector3(-x * .01f, -.08f, -.02f)),
                Bone("thumb.1" + side, hand, new Vector3(-x * .02f, -.03f, .04f)) });
            var thigh = Bone("thigh" + side, pelvis, new Vector3(x * .1f, -.05f, 0f));
            var calf = Bone("calf" + side, thigh, new Vector3(0f, -.42f, .01f));
            bones.AddRange(new[] { thigh, calf, Bone("foot" + side, calf, new Vector3(0f, -.42f, -.02f)) });
        }

        var material = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matCommando" };
        // The body mesh: a quad per bone, weighted to it, so the hands can be told from the rest.
        var mesh = new Mesh { name = "CommandoMesh" };
        var vertices = new List<Vector3>(); var weights = new List<BoneWeight>(); var triangles = new List<int>();
        for (int i = 0; i < bones.Count; i++)
        {
            var p = model.InverseTransformPoint(bones[i].position);
            int first = vertices.Count;
            vertices.AddRange(new[] { p, p + new Vector3(.03f, 0f, 0f), p + new Vector3(0f, .03f, 0f), p + new Vector3(.03f, .03f, 0f) });
            // Each quad's four vertices follow only bone i at full weight, so the quad moves
            // exactly with its bone.
            for (int k = 0; k < 4; k++) weights.Add(new BoneWeight { boneIndex0 = i, weight0 = 1f });
            triangles.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 1, first + 3 });
        }
        mesh.vertices = vertices.ToArray();
        mesh.boneWeights = weights.ToArray();
        // Each bindpose maps model space into the bone's space at build time, which is the product
        // Unity's skinning expects when it is taken in the bind pose.
        mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * model.localToWorldMatrix).ToArray();
        mesh.triangles = triangles.ToArray();
        var commando = Bone("CommandoMesh", model, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
        commando.sharedMesh = mesh; commando.bones = bones.ToArray(); commando.rootBone = root; commando.sharedMaterial = material;
        var renderers = new List<Renderer> { commando };
        foreach (var (name, hand) in new[] { ("GunMeshL", "hand.l"), ("GunMeshR", "hand.r") })
        {
            var gun = Bone(name, bones.First(b => b.name == hand), Vector3.zero).gameObject;
            gun.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, vertices = new[] { Vector3.zero, Vector3.forward * .2f, Vector3.up * .1f }, triangles = new[] { 0, 1, 2 } };
            var r = gun.AddComponent<MeshRenderer>(); r.sharedMaterial = material;
            renderers.Add(r);
        }

        var characterModel = model.gameObject.AddComponent<CharacterModel>();
        characterModel.body = cb;
        characterModel.baseRendererInfos = renderers.Select(r => new CharacterModel.RendererInfo { renderer = r, defaultMaterial = material }).ToArray();
        var headRule = new ItemDisplayRule { childName = "Head", localPos = new Vector3(0f, .3f, 0f), localScale = Vector3.one, followerPrefab = Prefab("DisplayHat") };
        characterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
        characterModel.itemDisplayRuleSet.keyAssetRuleGroups = new[] { new ItemDisplayRuleSet.KeyAssetRuleGroup { keyAsset = Prefab("ItemHat"), displayRuleGroup = new DisplayRuleGroup { rules = new[] { headRule } } } };
        model.gameObject.AddComponent<ChildLocator>().transformPairs = new[] { new ChildLocator.NameTransformPair { name = "Head", transform = head } };
        model.gameObject.AddComponent<Animator>();
        model.gameObject.AddComponent<AimAnimator>();
        var hurtBox = model.gameObject.AddComponent<CapsuleCollider>();
        hurtBox.gameObject.AddComponent<HurtBox>();

        // The default skin's data lives behind addresses, as in the game.
        var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
        skinParams.rendererInfos = characterModel.baseRendererInfos;
        skinParams.meshReplacements = new[] { new SkinDefParams.MeshReplacement { renderer = commando, meshAddress = Address<Mesh>("CommandoMesh", mesh) } };
        var skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = "skinCommandoDefault";
        skin.skinDefParamsAddress = Address<SkinDefParams>("skinCommandoDefault_params", skinParams);
        var skins = model.gameObject.AddComponent<ModelSkinController>();
        skins.skins = new[] { skin };
        return body;
    }

    private static UnityEngine.AddressableAssets.AssetReferenceT<T> Address<T>(string key, T asset) where T : UnityEngine.Object
    {
        UnityEngine.AddressableAssets.Addressables.Assets[key] = asset;
        return new UnityEngine.AddressableAssets.AssetReferenceT<T>(key);
    }

    private static GameObject Crosshair()
    {
        var crosshair = new GameObject("StandardCrosshair", typeof(RectTransform));
        crosshair.transform.SetParent(holder, false);
        crosshair.AddComponent<RawImage>();
        crosshair.AddComponent<CrosshairController>();
        return crosshair;
    }

    private static GameObject Arrow()
    {
        var arrow = Prefab("Arrow");
        arrow.AddComponent<NetworkIdentity>();
        arrow.AddComponent<TeamFilter>();
        arrow.AddComponent<ProjectileController>();
        arrow.AddComponent<ProjectileDamage>();
        arrow.AddComponent<ProjectileSimple>();
        arrow.AddComponent<ProjectileSingleTargetImpact>();
        arrow.AddComponent<ProjectileSteerTowardTarget>();
        arrow.AddComponent<ProjectileTargetComponent>();
        arrow.AddComponent<Rigidbody>();
        arrow.AddComponent<SphereCollider>();
        return arrow;
    }

    /// <summary>Installs every achievement the assembly registers for the local user.</summary>
    public static void InstallAchievements(Assembly assembly, LocalUser user)
    {
        foreach (var type in assembly.GetTypes())
        {
            var attribute = type.GetCustomAttribute<RegisterAchievementAttribute>();
            if (attribute == null || type.IsAbstract) continue;
            var achievement = (BaseAchievement)Activator.CreateInstance(type);
            // The tokens come from the identifier: an identifier "abc" gives
            // "ACHIEVEMENT_ABC_NAME" and "ACHIEVEMENT_ABC_DESCRIPTION".
            string token = "ACHIEVEMENT_" + attribute.identifier.ToUpperInvariant();
            achievement.achievementDef = new AchievementDef
            {
                identifier = attribute.identifier, unlockableRewardIdentifier = attribute.unlockableRewardIdentifier,
                nameToken = token + "_NAME", descriptionToken = token + "_DESCRIPTION", type = type, serverTrackerType = attribute.serverTrackerType
            };
            achievement.localUser = user;
            achievement.OnInstall();
            Achievements.Add(achievement);
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    /// <summary>Commando's primary as the stand-in plays it: a bullet along the aim for 100% damage, four a second.</summary>
    public class FirePistol : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            new BulletAttack { owner = gameObject, origin = inputBank.aimOrigin, aimVector = inputBank.aimDirection, damage = damageStat, isCrit = RollCrit() }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 0.25f) outer.SetNextStateToMain();
        }
    }
}

// The game's own components the plugin strips from the clones by name.
public class CommandoSkinHelper : MonoBehaviour { }
public class AimAnimator : MonoBehaviour { }
namespace RoR2.Projectile
{
    public class ProjectileSteerTowardTarget : MonoBehaviour { }
    public class ProjectileTargetComponent : MonoBehaviour { }
}
