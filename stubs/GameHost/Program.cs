// The stand-in game that loads the plugin: dotnet run --project stubs/GameHost -- <ZeroHunter.dll>
// It builds the game's content, loads the plugin as the mod loader does, then reads commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: GameHost <plugin.dll>"); return 2; }
        Console.OutputEncoding = Encoding.UTF8;
        Host.Output = Console.WriteLine;
        PluginLoader.Load(Path.GetFullPath(args[0]));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit") break;
            if (line.Length > 0) Console.Write(Command(line));
        }
        PluginLoader.Unload();
        return 0;
    }

    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>One command of the text screen; returns what it prints.</summary>
    public static string Command(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (a[0])
            {
                case "show": return PluginLoader.Show() + GamePlay.Show();
                case "spawn": GamePlay.Spawn(a.Length > 1 ? a[1] : ""); return "";
                case "run": return GamePlay.StartRun(a[1], a.Skip(2)) + "\n";
                case "enemy": GamePlay.Enemy(a.Length > 1 ? F(a[1]) : 10f, a.Length > 2 ? a[2] : ""); return "";
                case "press": GamePlay.Hold(int.Parse(a[1]), true); GamePlay.Tick(1); GamePlay.Hold(int.Parse(a[1]), false); return "";
                case "hold": GamePlay.Hold(int.Parse(a[1]), true); return "";
                case "release": GamePlay.Hold(int.Parse(a[1]), false); return "";
                case "aim": GamePlay.Aim(new Vector3(F(a[1]), F(a[2]), F(a[3]))); return "";
                case "move": GamePlay.Move(new Vector3(F(a[1]), 0f, F(a[2]))); return "";
                case "jump": GamePlay.Jump(); return "";
                case "sprint": GamePlay.Sprint(a.Length < 2 || a[1] == "on"); return "";
                case "tick": GamePlay.Tick(a.Length > 1 ? int.Parse(a[1]) : 1); return "";
                case "select": return GamePlay.Select(int.Parse(a[1]), int.Parse(a[2])) + "\n";
                case "unlock":
                    var def = RoR2.UnlockableCatalog.GetUnlockableDef(a[1]);
                    if (!def) return "no unlockable " + a[1] + "\n";
                    PluginLoader.User.userProfile.GrantUnlockable(def);
                    return "profile: unlocked " + a[1] + "\n";
                case "strike": GamePlay.Strike(F(a[1])); return "";
                case "skin": return GamePlay.Skin(int.Parse(a[1])) + "\n";
                case "model": return GamePlay.Model();
                case "hud": return GamePlay.Hud();
                case "key": var down = Enum.Parse<KeyCode>(a[1], true); Input.Held.Add(down); Input.Pressed.Add(down); return "";
                case "keyup": Input.Held.Remove(Enum.Parse<KeyCode>(a[1], true)); return "";
                case "profile":
                    if (!PluginLoader.Profiles.TryGetValue(a[1], out var profile)) PluginLoader.Profiles[a[1]] = profile = new UserProfile { name = a[1] };
                    PluginLoader.User.userProfile = profile;
                    return "profile: " + a[1] + "\n";
                case "signin": LocalUserManager.SignInAgain(PluginLoader.User); return "";
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException || e is ArgumentException || e is NullReferenceException && !GamePlay.Survivor) { return "bad command: " + line + "\n"; }
        return "commands: run DIFFICULTY [RULE=CHOICE ...], skin N, spawn [commando], enemy [distance] [boss|elite|mithrix], model, hud, key NAME, keyup NAME, profile NAME, signin, press N, hold N, release N, aim X Y Z, move X Z, jump, sprint on|off, tick N, select SLOT VARIANT, unlock ID, strike DAMAGE, show, quit\n";
    }
}

/// <summary>The mod loader's and the game's start: content, catalogs, the plugin, its achievements.</summary>
public static class PluginLoader
{
    public static BaseUnityPlugin Plugin { get; private set; }
    public static LocalUser User { get; private set; }
    /// <summary>The profiles on this machine by name; the user signs in with the first.</summary>
    public static readonly Dictionary<string, UserProfile> Profiles = new Dictionary<string, UserProfile>();

    public static BaseUnityPlugin Load(string path)
    {
        GameWorld.Build();
        RiskHub.Register();
        // Risk of Options is installed beside the plugin.
        Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo { Metadata = new BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.2") };
        User = LocalUserManager.SignIn();
        Profiles[User.userProfile.name] = User.userProfile;
        var assembly = Assembly.LoadFrom(path);
        // Only the first plugin type in the assembly is loaded, and its BepInDependency attributes
        // are never checked, unlike the BepInEx chainloader, which loads every plugin class and
        // skips those whose hard dependencies are missing.
        var type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null && typeof(BaseUnityPlugin).IsAssignableFrom(t));
        var meta = type.GetCustomAttribute<BepInPlugin>();
        Host.Say("loader: loading " + meta.Name + " " + meta.Version + " (" + meta.GUID + ")");
        var holder = new GameObject("BepInEx_Manager");
        Plugin = (BaseUnityPlugin)holder.AddComponent(type);
        Plugin.Info.Location = path;
        Chainloader.PluginInfos[meta.GUID] = Plugin.Info;
        RoR2Application.Load();
        GameWorld.InstallAchievements(assembly, User);
        Host.Frame();
        return Plugin;
    }

    public static void Unload()
    {
        if (Plugin) UnityEngine.Object.DestroyImmediate(Plugin.gameObject);
        foreach (var achievement in GameWorld.Achievements) achievement.OnUninstall();
        Host.Say("loader: unloaded " + Plugin?.Info.Metadata.Name + "; patched methods left " + HarmonyLib.Harmony.GetAllPatchedMethods().Count(m => HarmonyLib.Harmony.GetPatchInfo(m).Owners.Count > 0));
    }

    public static string Show()
    {
        var s = new StringBuilder();
        foreach (var survivor in R2API.ContentAddition.Survivors)
            s.AppendLine("survivor: " + survivor.cachedName + " body " + survivor.bodyPrefab.name + " display " + survivor.displayPrefab.name + " unlock " + (survivor.unlockableDef ? survivor.unlockableDef.cachedName : "none"));
        foreach (var body in R2API.ContentAddition.Bodies)
        {
            var b = body.GetComponent<CharacterBody>();
            s.AppendLine("body: " + body.name + " health " + b.baseMaxHealth + "+" + b.levelMaxHealth + "/level damage " + b.baseDamage + "+" + b.levelDamage + "/level speed " + b.baseMoveSpeed);
            s.AppendLine("  state machines: " + string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => m.customName)));
            s.AppendLine("  networked: " + string.Join(", ", body.GetComponent<NetworkStateMachine>().StateMachines.Select(m => m.customName)));
            foreach (var skill in body.GetComponents<GenericSkill>())
                s.AppendLine("  family " + skill.skillFamily.name + ": " + string.Join(", ", skill.skillFamily.variants.Select(v => v.skillDef.skillName + (v.unlockableDef ? " [" + v.unlockableDef.cachedName + "]" : ""))));
        }
        s.AppendLine("masters: " + string.Join(", ", R2API.ContentAddition.Masters.Select(m => m.name)));
        s.AppendLine("projectiles: " + string.Join(", ", R2API.ContentAddition.Projectiles.Select(m => m.name)));
        s.AppendLine("states: " + string.Join(", ", R2API.ContentAddition.EntityStates.Select(t => t.Name)));
        s.AppendLine("buffs: " + string.Join(", ", R2API.ContentAddition.Buffs.Select(b => b.name)));
        s.AppendLine("unlockables: " + string.Join(", ", R2API.ContentAddition.Unlockables.Select(u => u.cachedName)));
        var model = R2API.ContentAddition.Survivors[0].bodyPrefab.GetComponent<ModelLocator>().modelTransform;
        var skins = model.GetComponent<ModelSkinController>().skins;
        for (int i = 0; i < skins.Length; i++)
            s.AppendLine("skin " + i + ": " + skins[i].nameToken + " unlock " + (skins[i].unlockableDef ? skins[i].unlockableDef.cachedName : "none"));
        foreach (var group in model.GetComponent<CharacterModel>().itemDisplayRuleSet.keyAssetRuleGroups)
            foreach (var rule in group.displayRuleGroup.rules.Where(r => r.childName == "Head"))
                s.AppendLine("item display: " + group.keyAsset.name + " on Head at " + rule.localPos + " angles " + rule.localAngles + " scale " + rule.localScale);
        var crosshair = R2API.ContentAddition.Survivors[0].bodyPrefab.GetComponent<CharacterBody>().defaultCrosshairPrefab;
        foreach (Transform part in crosshair.transform)
        {
            if (!part.gameObject.activeSelf) continue;
            var rect = (RectTransform)part;
            var graphic = part.GetComponents<UnityEngine.UI.Graphic>().FirstOrDefault(g => !(g is UnityEngine.UI.Image));
            var mesh = graphic ? graphic.Rebuild() : null;
            s.AppendLine("crosshair: " + part.name + " at " + rect.anchoredPosition + " size " + rect.sizeDelta + (mesh != null ? " " + mesh.currentVertCount + " vertices " + mesh.currentIndexCount / 3 + " triangles" : ""));
        }
        foreach (var a in GameWorld.Achievements)
        {
            R2API.LanguageAPI.Tokens.TryGetValue(a.achievementDef.nameToken, out var name);
            s.AppendLine("achievement: " + a.achievementDef.identifier + " -> " + a.achievementDef.unlockableRewardIdentifier + " \"" + (name ?? "(no text)") + "\" tracker " + a.achievementDef.serverTrackerType?.Name);
        }
        s.AppendLine("language tokens: " + R2API.LanguageAPI.Tokens.Count);
        foreach (var entry in Plugin.Config.Entries)
            s.AppendLine("config: [" + entry.Definition.Section + "] " + entry.Definition.Key + " = " + entry.BoxedValue);
        foreach (var option in RiskOfOptions.ModSettingsManager.Options.OfType<RiskOfOptions.Options.StepSliderOption>())
            s.AppendLine("option: " + option.Entry.Definition.Key + " " + option.Config.min + ".." + option.Config.max + " step " + option.Config.increment);
        return s.ToString();
    }
}
