/*
 * Tests the plugin end to end through one shared load: LoadedPlugin points Host.Output at its Said
 * list and then loads the plugin assembly, and every test in the "plugin" collection reads that
 * same instance. The tests check several things: the registered content counts, the Harmony
 * patches, the config entries and their sliders, the built body and display prefabs, the skins,
 * the achievements and a set of small features. Tests that advance the scene with Host.Frame spawn
 * a body and destroy it at the end. The profile test switches back to "player" so that later
 * spawns use the usual user. One test instead starts a separate GameHost process and drives it
 * through standard input.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ZeroHunter.Tests
{
    /// <summary>The plugin loaded once, as the host loads it from the start command.</summary>
    public sealed class LoadedPlugin
    {
        public readonly BepInEx.BaseUnityPlugin Plugin;
        /// <summary>
        /// Every line the host writes. It also holds the messages raised during load, because
        /// Output is set before the loader runs.
        /// </summary>
        public readonly System.Collections.Generic.List<string> Said = new System.Collections.Generic.List<string>();
        public LoadedPlugin()
        {
            // This must come before Load, so that the lines written from Awake are captured. The
            // registration test looks for the "registered" line and for the absence of any
            // "exception" line.
            Host.Output = Said.Add;
            Plugin = PluginLoader.Load(typeof(ZeroHunter.Plugin).Assembly.Location);
        }

        /// <summary>A Zero body in the scene, played by the local user.</summary>
        public GameObject Spawn()
        {
            // The local user's profile is granted the character's unlockable before GamePlay.Spawn
            // is called, so the user holds it when the body appears.
            PluginLoader.User.userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef("Characters.Zero"));
            return GamePlay.Spawn().gameObject;
        }
    }

    /// <summary>
    /// A collection fixture makes xUnit build one LoadedPlugin for every test class in this
    /// collection, so the plugin is loaded once. Tests in one collection don't run in parallel,
    /// which the shared scene and profile state rely on.
    /// </summary>
    [CollectionDefinition("plugin")]
    public sealed class PluginCollection : ICollectionFixture<LoadedPlugin> { }

    [Collection("plugin")]
    public class PluginLoadTests
    {
        readonly LoadedPlugin loaded;
        public PluginLoadTests(LoadedPlugin loaded) => this.loaded = loaded;

        [Fact]
        public void StartCommandShowsTheSurvivorAndQuitUndoesThePatches()
        {
            // GameHost.dll is expected in the same directory as the assembly that holds
            // PluginLoader.
            string host = Path.Combine(Path.GetDirectoryName(typeof(PluginLoader).Assembly.Location), "GameHost.dll");
            // Both paths are quoted so that spaces survive. Input and output are redirected so the
            // test can send commands and read the replies.
            var run = new ProcessStartInfo("dotnet", "\"" + host + "\" \"" + typeof(ZeroHunter.Plugin).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            using var process = Process.Start(run);
            // Both commands are written before anything is read. "quit" ends the host, so output
            // closes and ReadToEnd can return.
            process.StandardInput.WriteLine("show");
            process.StandardInput.WriteLine("quit");
            // Reading all output before WaitForExit keeps a full output pipe from stalling the
            // child while the test waits on it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Contains("survivor: Zero body ZeroBody display ZeroDisplay unlock Characters.Zero", output);
            Assert.Contains("registered.", output);
            // A count of 0 shows that every patch applied at load was removed by the unload.
            Assert.Contains("loader: unloaded Zero; patched methods left 0", output);
        }

        [Fact]
        public void AwakeRegistersEverythingAndPatchesTheGame()
        {
            Assert.Contains(loaded.Said, l => l.EndsWith("Wild Hunt registered."));
            Assert.DoesNotContain(loaded.Said, l => l.StartsWith("exception"));
            // The counts below are exact, so adding or removing any content means updating them
            // here.
            Assert.Single(ContentAddition.Survivors);
            Assert.Equal(4, ContentAddition.SkillFamilies.Count);
            Assert.Equal(16, ContentAddition.EntityStates.Count);
            Assert.Equal(6, ContentAddition.Buffs.Count);
            Assert.Equal(8, ContentAddition.Projectiles.Count);
            Assert.Equal(10, ContentAddition.Unlockables.Count);
            // Each of the four game methods must list the plugin's Harmony id among its patch
            // owners.
            foreach (var method in new[] { AccessTools.Method(typeof(CharacterMotor), "UpdateVelocity"), AccessTools.Method(typeof(HealthComponent), "TakeDamage"), AccessTools.Method(typeof(SkillIcon), "LateUpdate"), AccessTools.Method(typeof(GenericCharacterMain), "TryPerformJump") })
                Assert.Contains("com.ellador.zero", Harmony.GetPatchInfo(method).Owners);
            Assert.True(Chainloader.PluginInfos.ContainsKey("com.ellador.zero"));
        }

        [Fact]
        public void ConfigBindsTwentySixBalanceEntriesWithAMatchingSliderEach()
        {
            // Only float entries are counted. Their number must equal the number of step sliders,
            // one slider per entry.
            var entries = loaded.Plugin.Config.Entries.OfType<BepInEx.Configuration.ConfigEntry<float>>().ToList();
            Assert.Equal(26, entries.Count);
            var sliders = RiskOfOptions.ModSettingsManager.Options.OfType<RiskOfOptions.Options.StepSliderOption>().ToList();
            Assert.Equal(26, sliders.Count);
            foreach (var slider in sliders)
            {
                // The cast assumes every slider's entry was bound with an
                // AcceptableValueRange<float>. A different kind of acceptable value throws here
                // and fails the test.
                var range = (BepInEx.Configuration.AcceptableValueRange<float>)slider.Entry.Description.AcceptableValues;
                Assert.Equal(range.MinValue, slider.Config.min);
                Assert.Equal(range.MaxValue, slider.Config.max);
            }
            // Reads the file written to disk to check that a default value was saved under its
            // key.
            Assert.Contains("Schaden pro Bolzen = 250", File.ReadAllText(loaded.Plugin.Config.ConfigFilePath));
        }

        [Fact]
        public void SurvivorIsBuiltFromTheCommandoClone()
        {
            var body = ZeroHunter.Plugin.BodyPrefab;
            var b = body.GetComponent<CharacterBody>();
            Assert.Equal(70f, b.baseMaxHealth);
            Assert.Equal(21f, b.levelMaxHealth);
            // The string lookup returns a missing component, and Unity's bool conversion makes
            // that false.
            Assert.False(body.GetComponent("CommandoSkinHelper"));
            var s = body.GetComponent<SkillLocator>();
            // The variant counts per slot, in the order primary, secondary, utility, special: 1,
            // 3, 4 and 3.
            Assert.Equal(new[] { 1, 3, 4, 3 }, new[] { s.primary, s.secondary, s.utility, s.special }.Select(g => g.skillFamily.variants.Length));
            // Names and order are both compared. Other code looks machines up by these names, as
            // the emote check does with "Weapon".
            Assert.Equal(new[] { "Body", "Weapon", "HunterBuff", "ZeroGlide", "HunterHook" }, body.GetComponent<NetworkStateMachine>().StateMachines.Select(m => m.customName));
            var display = ZeroHunter.Plugin.DisplayPrefab.GetComponentInChildren<ZeroModel>(true);
            Assert.True(display.Display);
            Assert.Empty(ZeroHunter.Plugin.DisplayPrefab.GetComponentsInChildren<Collider>(true));
            Assert.Same(body, ZeroHunter.Plugin.Survivor.bodyPrefab);
            // Single requires exactly one registered master, and its body must be the same prefab
            // object.
            Assert.Same(body, ContentAddition.Masters.Single().GetComponent<CharacterMaster>().bodyPrefab);
        }

        [Fact]
        public void ModelHoldsTwoCrossbowsAndPosesTheArmsEachFrame()
        {
            var body = loaded.Spawn();
            var model = body.GetComponent<ModelLocator>().modelTransform;
            Assert.Equal("mdlZero", model.name);
            var right = ZeroModel.Find(model, "ZeroCrossbowRight");
            Assert.Equal(ZeroModel.Find(model, "hand.r"), right.parent);
            Assert.True(ZeroModel.Find(model, "ZeroBodyMesh").GetComponent<SkinnedMeshRenderer>().bones.Any(t => t.name == "coat.back.1"));
            // The Commando mesh keeps only its hands.
            var commando = ZeroModel.Find(model, "CommandoMesh").GetComponent<SkinnedMeshRenderer>();
            // The triangle count of the cut mesh must be below that of the untouched CommandoBody
            // prefab.
            Assert.True(commando.sharedMesh.triangles.Length < ZeroModel.Find(((GameObject)LegacyResourcesAPI.Resources["Prefabs/CharacterBodies/CommandoBody"]).transform, "CommandoMesh").GetComponent<SkinnedMeshRenderer>().sharedMesh.triangles.Length);
            // Twenty frames let the idle pose settle before the crossbow's position is sampled.
            for (int i = 0; i < 20; i++) Host.Frame();
            Vector3 idle = right.position;
            body.GetComponent<ZeroController>().Animate("Volley", 1f, 0);
            for (int i = 0; i < 15; i++) Host.Frame();
            // After fifteen frames of the Volley animation, the crossbow must have moved more than
            // 0.005 units from idle.
            Assert.True(Vector3.Distance(idle, right.position) > .005f, "the volley lifts the right crossbow");
            Object.Destroy(body);
        }

        [Fact]
        public void SixSkinsWithTheLastTwoLockedAndTheirAccessories()
        {
            var skins = ZeroHunter.Plugin.BodyPrefab.GetComponentInChildren<ModelSkinController>(true).skins;
            // The order is fixed: index 4 and index 5 are the two locked skins checked next.
            Assert.Equal(new[] { "ZERO_SKIN_RED_NAME", "ZERO_SKIN_BLUE_NAME", "ZERO_SKIN_GREEN_NAME", "ZERO_SKIN_YELLOW_NAME", "ZERO_SKIN_ASH_NAME", "ZERO_SKIN_MOON_NAME" }, skins.Select(s => s.nameToken));
            Assert.Same(ZeroSkins.AshUnlock, skins[4].unlockableDef);
            Assert.Same(ZeroSkins.MoonUnlock, skins[5].unlockableDef);
            // Single requires exactly one activated object for the skin, and its name must contain
            // the accessory word.
            Assert.True(skins[4].skinDefParams.gameObjectActivations.Single(a => a.shouldActivate).gameObject.name.Contains("Horn"));
            Assert.True(skins[5].skinDefParams.gameObjectActivations.Single(a => a.shouldActivate).gameObject.name.Contains("Halo"));
        }

        [Fact]
        public void AchievementsCarryTheirTextsAndTrackOnlyOnTheZeroBody()
        {
            // Ten achievements, matching the ten unlockables counted at load. Each one's name and
            // description tokens must exist in LanguageAPI.
            Assert.Equal(10, GameWorld.Achievements.Count);
            foreach (var a in GameWorld.Achievements)
            {
                Assert.True(LanguageAPI.Tokens.ContainsKey(a.achievementDef.nameToken), a.achievementDef.identifier);
                Assert.True(LanguageAPI.Tokens.ContainsKey(a.achievementDef.descriptionToken), a.achievementDef.identifier);
            }
            var glide = GameWorld.Achievements.Single(a => a is ZeroGlideAchievement);
            // A null body leaves no server tracker. A Zero body gives a ZeroAirRecallAchievement
            // tracker, and the body is cleared again afterward so the shared state is left empty.
            glide.SetCurrentBody(null);
            Assert.Null(glide.ServerTracker);
            glide.SetCurrentBody(ZeroHunter.Plugin.BodyPrefab.GetComponent<CharacterBody>());
            Assert.IsType<ZeroAirRecallAchievement>(glide.ServerTracker);
            glide.SetCurrentBody(null);
        }

        [Fact]
        public void SmallJobsCrosshairHudBadgeEmotesItemDisplayAndHookRevocation()
        {
            // Crosshair: two dashes and a 16-triangle disc dot.
            var crosshair = ZeroCrosshair.Make();
            var dot = crosshair.GetComponentInChildren<ZeroCrosshairDot>(true).Rebuild();
            Assert.Equal(18, dot.currentVertCount);
            // 48 indices are 16 triangles times three.
            Assert.Equal(48, dot.currentIndexCount);
            // Item display: the head rule moves down and back.
            var rules = ZeroHunter.Plugin.BodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet.keyAssetRuleGroups[0].displayRuleGroup.rules;
            Assert.Equal(new Vector3(0f, .22f, -.07f), rules[0].localPos);
            // Hook revocation: a profile holding the hook's unlock loses it at its first sign-in,
            // with the flag written to the config, and keeps it at the next.
            var name = "p" + System.Guid.NewGuid().ToString("N");
            var hook = UnlockableCatalog.GetUnlockableDef(ZeroUnlocks.HookReward);
            Program.Command("profile " + name);
            Program.Command("unlock " + ZeroUnlocks.HookReward);
            Program.Command("signin");
            Assert.False(PluginLoader.User.userProfile.HasUnlockable(hook));
            // The flag's key is the profile name followed by the fixed suffix.
            Assert.Contains(name + ".RevokeHook01011 = True", File.ReadAllText(loaded.Plugin.Config.ConfigFilePath));
            // The second grant survives sign-in because the flag is already set to True.
            Program.Command("unlock " + ZeroUnlocks.HookReward);
            Program.Command("signin");
            Assert.True(PluginLoader.User.userProfile.HasUnlockable(hook));
            // Switching back means the spawn below is played by the usual profile.
            Program.Command("profile player");

            var body = loaded.Spawn();
            var zero = body.GetComponent<CharacterBody>();
            // HUD: the Wilde Jagd icon pulses while the hunt lasts.
            var icon = new GameObject("SkillIcon").AddComponent<SkillIcon>();
            icon.iconImage = icon.gameObject.AddComponent<Image>();
            // Variant 2 of the special family is the skill whose icon is expected.
            var apex = ZeroHunter.Plugin.BodyPrefab.GetComponent<SkillLocator>().special.skillFamily.variants[2].skillDef;
            zero.skillLocator.special.SetSkillOverride(this, apex, 0);
            icon.targetSkill = zero.skillLocator.special;
            // An eight-second buff; after one frame the icon sprite must equal the skill's current
            // icon.
            zero.AddTimedBuff(ZeroApex.Buff, 8f);
            Host.Frame();
            Assert.Same(apex.GetCurrentIcon(zero.skillLocator.special), icon.iconImage.sprite);
            // Badge: a body carrying bolt shadows gets the stack badge.
            zero.SetBuffCount(ZeroFeedback.ShadowStacks.buffIndex, 2);
            for (int i = 0; i < 15; i++) Host.Frame();
            Assert.True(body.GetComponent<ZeroEnemyStackBadge>());
            // Emote: B pressed while A and D are held dabs.
            UnityEngine.Input.Held.UnionWith(new[] { KeyCode.A, KeyCode.D });
            UnityEngine.Input.Pressed.Add(KeyCode.B);
            Host.Frame();
            UnityEngine.Input.Pressed.Clear(); UnityEngine.Input.Held.Clear();
            Host.Frame();
            Assert.IsType<ZeroDab>(EntityStateMachine.FindByCustomName(body, "Weapon").state);
            Object.Destroy(body);
        }
    }
}
