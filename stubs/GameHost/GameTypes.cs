// Stand-in for the game's assemblies and R2API (see Game.cs): bodies, health and damage, buffs,
// skills, state machines, models and skins, projectiles and attacks, runs, users, catalogs,
// achievements, and R2API's registries that record what a mod adds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown, isHidden;
        public Sprite iconSprite;
        public string cachedName { get => name; set => name = value; }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Cloak = Make("bdCloak");
            public static readonly BuffDef CloakSpeed = Make("bdCloakSpeed");
            private static BuffDef Make(string name) { var b = ScriptableObject.CreateInstance<BuffDef>(); b.name = name; BuffCatalog.Register(b); return b; }
        }
    }

    public static class BuffCatalog
    {
        public static readonly List<BuffDef> Defs = new List<BuffDef>();
        internal static void Register(BuffDef def) { if (def.buffIndex != BuffIndex.None) return; def.buffIndex = (BuffIndex)Defs.Count; Defs.Add(def); }
        public static BuffDef GetBuffDef(BuffIndex i) => (int)i >= 0 && (int)i < Defs.Count ? Defs[(int)i] : null;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye, isSniperTarget;
        public DamageModifier damageModifier;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1;
        public Vector3 force;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;

    }

    public class DamageReport
    {
        public DamageReport(DamageInfo info, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            damageInfo = info;
            victimBody = victim ? victim.body : null;
            attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            victimTeamIndex = victimBody ? victimBody.teamComponent.teamIndex : TeamIndex.None;
            attackerTeamIndex = attackerBody ? attackerBody.teamComponent.teamIndex : TeamIndex.None;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victim_ = victim;
        }
        private readonly HealthComponent victim_;
        public DamageInfo damageInfo;
        public CharacterBody victimBody, attackerBody;
        public TeamIndex victimTeamIndex, attackerTeamIndex;
        public float damageDealt, combinedHealthBeforeDamage;
        public HealthComponent victim => victim_;
        public CharacterMaster attackerMaster => attackerBody ? attackerBody.master : null;
        public CharacterMaster victimMaster => victimBody ? victimBody.master : null;
        public bool victimIsBoss => victimBody && victimBody.isBoss;
        public bool victimIsElite => victimBody && victimBody.isElite;
        public bool victimIsChampion => victimBody && victimBody.isChampion;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100, shield, barrier;
        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0;
        public float fullHealth => body ? body.maxHealth : 100;
        public float combinedHealth => health + shield + barrier;
        public float fullCombinedHealth => fullHealth + body.maxShield;
        public float combinedHealthFraction => combinedHealth / Mathf.Max(1, fullCombinedHealth);

        /// <summary>
        /// The amount is added as given, up to full health, and procChainMask and nonRegen are
        /// ignored, unlike the game, which can scale healing by the body's items before adding it.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0) return 0;
            var healed = Mathf.Min(amount, fullHealth - health);
            health += healed;
            Host.Say("heal: " + body?.name + " +" + healed.ToString("0.#"));
            return healed;
        }

        /// <summary>Damage as the game deals it: health falls, the damage and a death are reported.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo.rejected) return;
            var before = combinedHealth;
            var damage = damageInfo.damage * (damageInfo.crit ? 2 : 1);
            var taken = Mathf.Min(damage, health);
            health -= damage;
            Host.Say("damage: " + body?.name + " -" + damage.ToString("0.#") + (damageInfo.crit ? " crit" : "") + " (" + Mathf.Max(0, health).ToString("0.#") + " left)");
            var report = new DamageReport(damageInfo, this, damage, before);
            // The game's on-hit effects of the damage types.
            if ((damageInfo.damageType.damageType & DamageType.IgniteOnHit) != 0) DotController.InflictDot(gameObject, damageInfo.attacker, null, DotController.DotIndex.Burn, 4);
            if ((damageInfo.damageType.damageType & DamageType.BleedOnHit) != 0) DotController.InflictDot(gameObject, damageInfo.attacker, null, DotController.DotIndex.Bleed, 3);
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0)
            {
                health = 0;
                // A dead body's hurt boxes take no more hits.
                foreach (var box in GetComponentsInChildren<HurtBox>()) foreach (var c in box.GetComponents<Collider>()) c.enabled = false;
                GlobalEventManager.CharacterDeath(report);
            }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => body;
        internal CharacterBody body;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
    }

    public class UserProfile
    {
        public string name = "player";
        public readonly HashSet<string> Achievements = new HashSet<string>();
        public readonly HashSet<string> Unlockables = new HashSet<string>();
        public bool HasAchievement(string id) => Achievements.Contains(id);
        public void RevokeAchievement(string id) { if (Achievements.Remove(id)) Host.Say("profile: revoked achievement " + id); }
        public bool HasUnlockable(UnlockableDef def) => def != null && Unlockables.Contains(def.cachedName);
        public void RevokeUnlockable(UnlockableDef def) { if (def != null && Unlockables.Remove(def.cachedName)) Host.Say("profile: revoked " + def.cachedName); }
        public void GrantUnlockable(UnlockableDef def) { if (def != null) Unlockables.Add(def.cachedName); }
        public void AddAchievement(string id, bool isExternal) => Achievements.Add(id);
        public string fileName => name;
        public int Saves { get; private set; }
        public void RequestEventualSave() => Saves++;
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody;
        public bool isUIFocused;
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> users = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => users;
        public static event Action<LocalUser> onUserSignIn;
        public static LocalUser SignIn()
        {
            var user = new LocalUser();
            users.Add(user);
            onUserSignIn?.Invoke(user);
            return user;
        }
        public static LocalUser GetFirstLocalUser() => users.FirstOrDefault();
        /// <summary>The user signs out and in again, with the profile it holds now.</summary>
        public static void SignInAgain(LocalUser user) { Host.Say("sign-in: " + user.userProfile.fileName); onUserSignIn?.Invoke(user); }
    }

    public class UnlockableDef : ScriptableObject
    {
        public UnlockableIndex index = UnlockableIndex.None;
        public string cachedName { get => name; set => name = value; }
        public string nameToken;
        public Sprite achievementIcon;
        public bool hidden;
        public Func<string> getHowToUnlockString, getUnlockedString;
    }

    public static class UnlockableCatalog
    {
        public static readonly Dictionary<string, UnlockableDef> Defs = new Dictionary<string, UnlockableDef>();
        public static UnlockableDef GetUnlockableDef(string name) => Defs.TryGetValue(name ?? "", out var d) ? d : null;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken, cachedName;
        public UnlockableDef unlockableDef;
        public float desiredSortPosition;
        public bool hidden;
    }

    public static class BodyCatalog
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static BodyIndex FindBodyIndex(string name) { var i = Bodies.FindIndex(b => b.name == name); return (BodyIndex)i; }
        public static BodyIndex FindBodyIndex(GameObject body) => FindBodyIndex(body ? body.name : "");
        public static GameObject GetBodyPrefab(BodyIndex i) => (int)i >= 0 && (int)i < Bodies.Count ? Bodies[(int)i] : null;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex i) => GetBodyPrefab(i)?.GetComponent<CharacterBody>();
    }

    public class RuleDef
    {
        public string globalName;
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();
        public RuleChoiceDef FindChoice(string name) => choices.FirstOrDefault(c => c.localName == name);
    }

    public class RuleChoiceDef
    {
        public string localName, globalName;
        public object extraData;
        public RuleDef ruleDef;
        public int localIndex;
    }

    public static class RuleCatalog
    {
        public static readonly List<RuleDef> Rules = new List<RuleDef>();
        public static RuleDef FindRuleDef(string name) => Rules.FirstOrDefault(r => r.globalName == name);

        /// <summary>A rule with its choices, the first the default.</summary>
        public static void Add(string name, params string[] choices)
        {
            var rule = new RuleDef { globalName = name };
            foreach (var c in choices) rule.choices.Add(new RuleChoiceDef { localName = c, globalName = name + "." + c, ruleDef = rule, localIndex = rule.choices.Count });
            Rules.Add(rule);
        }
    }

    public class RuleBook
    {
        private readonly Dictionary<RuleDef, RuleChoiceDef> _choices = new Dictionary<RuleDef, RuleChoiceDef>();
        public RuleChoiceDef GetRuleChoice(RuleDef def) => def != null && _choices.TryGetValue(def, out var c) ? c : def?.choices.FirstOrDefault();
        public void ApplyChoice(RuleChoiceDef c) => _choices[c.ruleDef] = c;
    }

    public class DifficultyDef
    {
        public string nameToken;
        public float scalingValue = 1;
    }

    public static class DifficultyCatalog
    {
        public static readonly List<DifficultyDef> Defs = new List<DifficultyDef> { new DifficultyDef { nameToken = "DIFFICULTY_EASY_NAME" }, new DifficultyDef { nameToken = "DIFFICULTY_NORMAL_NAME" }, new DifficultyDef { nameToken = "DIFFICULTY_HARD_NAME" } };
        public static DifficultyDef GetDifficultyDef(DifficultyIndex i) => (int)i >= 0 && (int)i < Defs.Count ? Defs[(int)i] : null;
    }

    public class ArtifactDef : ScriptableObject
    {
        public ArtifactIndex artifactIndex;
        public string cachedName { get => name; set => name = value; }
        public string nameToken;
    }

    public static class ArtifactCatalog
    {
        public static readonly List<ArtifactDef> Defs = new List<ArtifactDef>();
        public static int artifactCount => Defs.Count;
        public static ArtifactDef GetArtifactDef(ArtifactIndex i) => (int)i >= 0 && (int)i < Defs.Count ? Defs[(int)i] : null;
    }

    public class RunArtifactManager : MonoBehaviour
    {
        public static RunArtifactManager instance;
        public readonly HashSet<ArtifactDef> Enabled = new HashSet<ArtifactDef>();
        public bool IsArtifactEnabled(ArtifactDef def) => Enabled.Contains(def);
        public bool IsArtifactEnabled(ArtifactIndex i) => Enabled.Any(a => a.artifactIndex == i);
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        public RuleBook ruleBook = new RuleBook();
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public int stageClearCount;
        /// <summary>
        /// Returns Time.time, the time since the application started, not a stopwatch of the run's
        /// own, which in the game counts from the run's start.
        /// </summary>
        public float GetRunStopwatch() => Time.time;
        /// <summary>A run on the difficulty with the rule choices; an artifact is on when its rule's choice is "On".</summary>
        public static Run Begin(DifficultyIndex difficulty = DifficultyIndex.Normal, params RuleChoiceDef[] choices)
        {
            if (instance) Destroy(instance.gameObject);
            var run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = difficulty;
            foreach (var c in choices) run.ruleBook.ApplyChoice(c);
            RunArtifactManager.instance = run.gameObject.AddComponent<RunArtifactManager>();
            foreach (var a in ArtifactCatalog.Defs)
                if (run.ruleBook.GetRuleChoice(RuleCatalog.FindRuleDef("Artifacts." + a.cachedName))?.localName == "On") RunArtifactManager.instance.Enabled.Add(a);
            instance = run;
            onRunStartGlobal?.Invoke(run);
            return run;
        }
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static TeleporterInteraction instance;
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal, onTeleporterBeginChargingGlobal;
        public BossGroup bossGroup;
        public void BeginCharging() => onTeleporterBeginChargingGlobal?.Invoke(this);
        public void Charge() => onTeleporterChargedGlobal?.Invoke(this);
    }

    public class BossGroup : MonoBehaviour
    {
        public static event Action<BossGroup> onBossGroupDefeatedServer;
        public void Defeat() => onBossGroupDefeatedServer?.Invoke(this);
    }

    public static class RoR2Application
    {
        public static Action onLoad;
        public static event Action onFixedUpdate;
        public static event Action onUpdate;
        public static bool loadFinished { get; private set; }
        public static void Load() { loadFinished = true; onLoad?.Invoke(); }
        public static void FixedUpdate() => onFixedUpdate?.Invoke();
        public static void Update() => onUpdate?.Invoke();
    }

    /// <summary>The server's damage and death events.</summary>
    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        internal static void ServerDamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
        internal static void CharacterDeath(DamageReport r)
        {
            Host.Say("death: " + r.victimBody?.name);
            onCharacterDeathGlobal?.Invoke(r);
        }
        /// <summary>
        /// Both do nothing in this stub, unlike the game, where OnHitEnemy runs the on-hit effects
        /// of the attacker's items.
        /// </summary>
        public void OnHitEnemy(DamageInfo info, GameObject victim) { }
        public void OnHitAll(DamageInfo info, GameObject hit) { }
    }

    public static class Util
    {
        /// <summary>
        /// Only reports the sound and returns a fixed id, unlike the game, which posts the sound
        /// event; the overload below also drops the parameter name and value that the game would
        /// set.
        /// </summary>
        public static uint PlaySound(string sound, GameObject source) { Host.Say("sound: " + sound); return 1; }
        public static uint PlaySound(string sound, GameObject source, string rtpc, float value) => PlaySound(sound, source);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude < 1e-10f ? Quaternion.identity : Quaternion.LookRotation(forward);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 up) => forward.sqrMagnitude < 1e-10f ? Quaternion.identity : Quaternion.LookRotation(forward, up);
        public static GameObject FindNetworkObject(NetworkInstanceId id) =>
            Host.Objects.FirstOrDefault(g => g.GetComponent<NetworkIdentity>() is NetworkIdentity n && n.netId == id);
        /// <summary>
        /// Luck and master are ignored, unlike the game, where luck adds rerolls of the chance.
        /// </summary>
        public static bool CheckRoll(float percent, float luck = 0, CharacterMaster master = null) => UnityEngine.Random.value * 100 < percent;
        public static bool CheckRoll(float percent, CharacterMaster master) => CheckRoll(percent, 0, master);
        public static string GetBestBodyName(GameObject body) => body ? body.name : "";
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1;
        public Color32 color = Color.white;
        /// <summary>
        /// Keeps no reference, unlike the game, which records the object's network id in the effect
        /// data.
        /// </summary>
        public void SetNetworkedObjectReference(GameObject o) { }
    }

    public static class EffectManager
    {
        /// <summary>
        /// Only reports the effect, unlike the game, which also instantiates the prefab at the
        /// origin.
        /// </summary>
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit) => Host.Say("effect: " + (prefab ? prefab.name : "none") + " at " + data.origin);
        public static void SimpleMuzzleFlash(GameObject prefab, GameObject obj, string muzzle, bool transmit) => Host.Say("effect: muzzle " + muzzle);
    }

    /// <summary>The game's legacy resources, by path: the prefabs the host puts there.</summary>
    public static class LegacyResourcesAPI
    {
        public static readonly Dictionary<string, UnityEngine.Object> Resources = new Dictionary<string, UnityEngine.Object>();
        public static T Load<T>(string path) where T : UnityEngine.Object => Resources.TryGetValue(path, out var o) ? o as T : null;
    }
}
