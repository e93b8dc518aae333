// Stand-in for the mod loader (BepInEx with .Configuration and .Bootstrap), HarmonyX's two calls
// over the served Lib.Harmony, and the options menu (RiskOfOptions): plugins with a config file
// and a logger, config entries bound to a real file, and the options recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class ManualLogSource
    {
        public ManualLogSource(string name) { SourceName = name; }
        public string SourceName { get; }
        public void LogInfo(object data) => Host.Say("[Info:" + SourceName + "] " + data);
        public void LogWarning(object data) => Host.Say("[Warning:" + SourceName + "] " + data);
        public void LogError(object data) => Host.Say("[Error:" + SourceName + "] " + data);
        public void LogDebug(object data) => Host.Say("[Debug:" + SourceName + "] " + data);
        public void LogMessage(object data) => Host.Say("[Message:" + SourceName + "] " + data);
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    /// <summary>A plugin: the loader gives it its config file and logger before Awake.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// When the BepInPlugin attribute is missing, this stub falls back to the type name for the
        /// logger and the config file, unlike BepInEx, which throws. It also saves the config file
        /// at once (saveOnInit true), where BepInEx passes false. The file goes in a temporary
        /// folder rather than the BepInEx config folder.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = meta, Instance = this };
            Logger = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new Configuration.ConfigFile(Path.Combine(Bootstrap.Chainloader.ConfigFolder, (meta?.GUID ?? GetType().Name) + ".cfg"), true);
        }

        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The plugins loaded, by GUID.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        public static string ConfigFolder = Path.Combine(Path.GetTempPath(), "gamehost-config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        /// <summary>
        /// The tags are ignored here, unlike BepInEx, which keeps them in the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type type) { ValueType = type; }
        public Type ValueType { get; }
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub accepts a min greater than max without complaint, unlike BepInEx, which throws
        /// an ArgumentException.
        /// </summary>
        public AcceptableValueRange(T min, T max) : base(typeof(T)) { MinValue = min; MaxValue = max; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
    }

    public struct ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue; Description = description ?? new ConfigDescription("");
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { _value = defaultValue; }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                var v = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(v, _value)) return;
                _value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => _value; set => Value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
    }

    /// <summary>A config file: "[Section]" headers and "Key = Value" lines, read when bound and written on Save.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> _entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _read = new Dictionary<(string, string), string>();

        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            if (File.Exists(path))
            {
                var section = "";
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Contains('=') && !line.StartsWith("#")) _read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public IEnumerable<ConfigEntryBase> Entries => _entries.Values;
        public int Count => _entries.Count;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            if (_entries.TryGetValue((section, key), out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
            if (_read.TryGetValue((section, key), out var text))
                try { entry.BoxedValue = text; } catch (FormatException) { }
            _entries[(section, key)] = entry;
            // This saves after every new bind, even when SaveOnConfigSet is false, unlike BepInEx,
            // which saves here only when it is true.
            Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entry = _entries.TryGetValue((section, key), out var e) ? e as ConfigEntry<T> : null;
            return entry != null;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (var group in _entries.Values.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                {
                    // Each description is written as a single "# " line, with no notes on the
                    // setting's type or default value, which is a plainer layout than the file
                    // BepInEx writes.
                    if (!string.IsNullOrEmpty(e.Description.Description)) lines.Add("# " + e.Description.Description.Replace("\n", " "));
                    lines.Add(e.Definition.Key + " = " + Convert.ToString(e.BoxedValue, System.Globalization.CultureInfo.InvariantCulture));
                }
                lines.Add("");
            }
            foreach (var kept in _read.Where(r => !_entries.ContainsKey(r.Key)).GroupBy(r => r.Key.Item1))
            {
                lines.Add("[" + kept.Key + "]");
                lines.AddRange(kept.Select(k => k.Key.Item2 + " = " + k.Value));
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }

        /// <summary>
        /// This does nothing in this stub, unlike BepInEx, which rereads the file and applies its
        /// values to the bound entries.
        /// </summary>
        public void Reload() { }
    }
}

namespace HarmonyLib
{
    /// <summary>HarmonyX's PatchAll(Type) and UnpatchSelf() over the served Lib.Harmony.</summary>
    public static class HarmonyXCalls
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

namespace RiskOfOptions
{
    /// <summary>The options menu: what mods add is recorded.</summary>
    public static class ModSettingsManager
    {
        public static readonly List<Options.BaseOption> Options = new List<Options.BaseOption>();
        public static string Description;
        public static void SetModDescription(string description) => Description = description;
        /// <summary>
        /// The guid and name are ignored, so every option and description goes into one shared list
        /// and field rather than under the named mod as in Risk of Options, and nothing is shown in
        /// a menu.
        /// </summary>
        public static void SetModDescription(string description, string guid, string name) => Description = description;
        public static void AddOption(Options.BaseOption option) => Options.Add(option);
        public static void AddOption(Options.BaseOption option, string guid, string name) => Options.Add(option);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class StepSliderConfig
    {
        public float min, max, increment = 1;
        public bool restartRequired;
        public string formatString = "{0}";
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public BepInEx.Configuration.ConfigEntryBase Entry { get; protected set; }
    }

    public class StepSliderOption : BaseOption
    {
        public StepSliderOption(BepInEx.Configuration.ConfigEntry<float> entry) : this(entry, new OptionConfigs.StepSliderConfig()) { }
        public StepSliderOption(BepInEx.Configuration.ConfigEntry<float> entry, OptionConfigs.StepSliderConfig config) { Entry = entry; Config = config; }
        public OptionConfigs.StepSliderConfig Config { get; }
    }
}
