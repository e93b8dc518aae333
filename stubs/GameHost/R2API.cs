// Stand-in for R2API (not served here): the registries a mod adds content, prefabs, language,
// damage types, stat hooks and network messages to. What is added is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness strictness = VersionStrictness.EveryoneNeedSameModVersion) { Level = level; Strictness = strictness; }
        public CompatibilityLevel Level { get; }
        public VersionStrictness Strictness { get; }
    }

    /// <summary>Content added by mods, by kind.</summary>
    public static class ContentAddition
    {
        public static readonly List<Type> EntityStates = new List<Type>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<GameObject> Masters = new List<GameObject>();
        public static readonly List<GameObject> Projectiles = new List<GameObject>();
        public static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        public static readonly List<BuffDef> Buffs = new List<BuffDef>();
        public static readonly List<UnlockableDef> Unlockables = new List<UnlockableDef>();

        public static bool AddEntityState<T>(out bool wasAdded) { wasAdded = !EntityStates.Contains(typeof(T)); if (wasAdded) EntityStates.Add(typeof(T)); return wasAdded; }
        public static bool AddSkillDef(SkillDef def) { SkillDefs.Add(def); return true; }
        public static bool AddSkillFamily(SkillFamily family) { SkillFamilies.Add(family); return true; }
        /// <summary>
        /// This sets bodyIndex at once from the list position and always returns true. In the game
        /// the index is set when BodyCatalog initializes, and R2API rejects a prefab with no
        /// CharacterBody, which here throws a NullReferenceException instead.
        /// </summary>
        public static bool AddBody(GameObject body) { Bodies.Add(body); BodyCatalog.Bodies.Add(body); body.GetComponent<CharacterBody>().bodyIndex = (BodyIndex)(BodyCatalog.Bodies.Count - 1); return true; }
        public static bool AddMaster(GameObject master) { Masters.Add(master); return true; }
        public static bool AddProjectile(GameObject projectile) { Projectiles.Add(projectile); return true; }
        public static bool AddSurvivorDef(SurvivorDef def) { Survivors.Add(def); return true; }
        public static bool AddBuffDef(BuffDef def) { Buffs.Add(def); BuffCatalog.Register(def); return true; }
        public static bool AddUnlockableDef(UnlockableDef def) { Unlockables.Add(def); UnlockableCatalog.Defs[def.cachedName] = def; return true; }
    }

    public static class PrefabAPI
    {
        private static GameObject holder;

        /// <summary>A copy of the prefab, kept out of the scene as a prefab is.</summary>
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true)
        {
            var clone = UnityEngine.Object.Instantiate(original, Holder);
            clone.name = name;
            // Only a NetworkIdentity is added. The network registration R2API gives a clone, such
            // as a unique asset ID, is not done here.
            if (registerNetwork && !clone.GetComponent<NetworkIdentity>()) clone.AddComponent<NetworkIdentity>();
            return clone;
        }

        public static GameObject CreateEmptyPrefab(string name, bool registerNetwork = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Holder, false);
            if (registerNetwork) go.AddComponent<NetworkIdentity>();
            return go;
        }

        private static Transform Holder
        {
            get
            {
                if (!holder) { holder = new GameObject("Prefabs"); holder.SetActive(false); }
                return holder.transform;
            }
        }
    }

    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        public static void Add(string token, string text) => Tokens[token] = text;
        /// <summary>
        /// The language is ignored, so the text replaces the token for every language, unlike
        /// R2API, which adds it for the named language only.
        /// </summary>
        public static void Add(string token, string text, string language) => Tokens[token] = text;
    }

    public static class DamageAPI
    {
        public enum ModdedDamageType { }

        private static int next;
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<ulong>> marks = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<ulong>>();

        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)next++;

        private static HashSet<ulong> Of(object o) => marks.GetOrCreateValue(o);

        internal static void Mark(DamageInfo info, ulong type) => Of(info).Add(type);

        public static void AddModdedDamageType(this DamageInfo info, ModdedDamageType type) => Of(info).Add((ulong)type);
        public static void AddModdedDamageType(this BulletAttack attack, ModdedDamageType type) => attack.moddedDamage.Add((ulong)type);
        public static void AddModdedDamageType(this BlastAttack attack, ModdedDamageType type) => attack.moddedDamage.Add((ulong)type);
        public static void AddModdedDamageType(ref DamageTypeCombo combo, ModdedDamageType type) => combo.damageTypeExtended |= 1UL << (int)type;
        public static bool HasModdedDamageType(this DamageInfo info, ModdedDamageType type) =>
            info != null && (Of(info).Contains((ulong)type) || (info.damageType.damageTypeExtended & (1UL << (int)type)) != 0);
        public static bool HasModdedDamageType(this BulletAttack attack, ModdedDamageType type) => attack.moddedDamage.Contains((ulong)type);
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseShieldAdd, baseRegenAdd, regenMultAdd, baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd,
                jumpPowerMultAdd, baseDamageAdd, damageMultAdd, baseAttackSpeedAdd, attackSpeedMultAdd, critAdd, armorAdd, cooldownMultAdd;
            public int jumpCountAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        internal static void Run(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        public static T GetFieldValue<T>(this object o, string field) =>
            (T)o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(o);
    }
}

namespace R2API.Networking
{
    /// <summary>
    /// In R2API these are flags that can be combined. Here a combined value is delivered once, as
    /// to a client, because Deliver only tests for Server.
    /// </summary>
    public enum NetworkDestination { Clients = 1, Server = 2 }

    /// <summary>Messages a mod registers; a send is written and read back, then delivered on the local server or clients.</summary>
    public static class NetworkingAPI
    {
        public static readonly List<Type> MessageTypes = new List<Type>();
        public static readonly List<string> Delivered = new List<string>();

        public static bool RegisterMessageType<T>() where T : Interfaces.INetMessage, new() { MessageTypes.Add(typeof(T)); return true; }

        internal static void Deliver(Interfaces.INetMessage message, NetworkDestination destination)
        {
            // Delivery is a local round trip through NetworkWriter and NetworkReader into a fresh
            // instance, received once in this process, not sent over a connection to each client
            // as in R2API.
            if (!MessageTypes.Contains(message.GetType())) throw new InvalidOperationException("message type not registered: " + message.GetType().Name);
            var w = new NetworkWriter();
            message.Serialize(w);
            var copy = (Interfaces.INetMessage)Activator.CreateInstance(message.GetType());
            copy.Deserialize(new NetworkReader(w));
            Delivered.Add(destination + " " + message.GetType().Name);
            Host.Say("message: " + message.GetType().Name + " to " + destination);
            // The receiving side: the server, or a client that is not the server.
            var wasServer = UnityEngine.Networking.NetworkServer.active;
            UnityEngine.Networking.NetworkServer.active = destination == NetworkDestination.Server;
            try { copy.OnReceived(); } finally { UnityEngine.Networking.NetworkServer.active = wasServer; }
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination) => NetworkingAPI.Deliver(message, destination);
    }
}

namespace RoR2.Networking
{
    /// <summary>The game's network manager (the mod imports the namespace only).</summary>
    public class NetworkManagerSystem : UnityEngine.MonoBehaviour { }
}

namespace RoR2.ExpansionManagement
{
    /// <summary>A game expansion (the mod imports the namespace only).</summary>
    public class ExpansionDef : UnityEngine.ScriptableObject { }
}

namespace RoR2.Audio
{
    /// <summary>A networked sound event (the mod imports the namespace only).</summary>
    public class NetworkSoundEventDef : UnityEngine.ScriptableObject { public string eventName; }
}
