/*
 * Integration tests that play each skill through the loaded plugin's text commands. The commands
 * spawn the survivor and enemies, press, hold and release slots, advance ticks and start runs.
 * Tests then check the lines the host says, the damage reports and the state of buffs, slots and
 * state machines. The constructor clears bodies and held slots left by the previous test and
 * unlocks the character, so every test starts fresh. Run records only the output and damage
 * reports its own commands produce. All tests share the "plugin" collection fixture, so xUnit runs
 * them one after another against the same host.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace ZeroHunter.Tests
{
    /// <summary>Each skill played from the start command's text screen.</summary>
    [Collection("plugin")]
    public class PlayTests
    {
        readonly LoadedPlugin loaded;
        /// <summary>
        /// Reports build up across Run calls within one test, so a test clears them itself when it
        /// needs a fresh set.
        /// </summary>
        readonly List<DamageReport> reports = new List<DamageReport>();
        /// <summary>
        /// xUnit builds a new instance per test, so this cleanup runs before each test.
        /// </summary>
        public PlayTests(LoadedPlugin loaded)
        {
            this.loaded = loaded;
            // Unity's bool check skips entries whose objects were already destroyed.
            foreach (var e in GamePlay.Enemies) if (e) Object.Destroy(e.gameObject);
            GamePlay.Enemies.Clear();
            if (GamePlay.Survivor) Object.Destroy(GamePlay.Survivor.gameObject);
            // Releases all four slots so a hold left over from another test does not keep firing.
            for (int i = 1; i <= 4; i++) GamePlay.Hold(i, false);
            Program.Command("unlock Characters.Zero");
            // Unity destroys objects at the end of a frame, so one frame lets the removals take
            // effect before the test spawns.
            Host.Frame();
        }

        /// <summary>Runs the commands and returns what the host said meanwhile.</summary>
        List<string> Run(params string[] commands)
        {
            // The said log keeps growing across tests, so its length now marks where this call's
            // output starts.
            int from = loaded.Said.Count;
            System.Action<DamageReport> record = reports.Add;
            // The handler is attached only while the commands run, so direct TakeDamage calls
            // outside Run are not recorded.
            GlobalEventManager.onServerDamageDealt += record;
            foreach (var c in commands) Program.Command(c);
            GlobalEventManager.onServerDamageDealt -= record;
            return loaded.Said.Skip(from).ToList();
        }

        static CharacterBody Zero => GamePlay.Survivor;
        /// <summary>
        /// Name of the state type the "Weapon" machine is currently in.
        /// </summary>
        static string Weapon => EntityStateMachine.FindByCustomName(Zero.gameObject, "Weapon").state.GetType().Name;

        [Fact]
        public void BoldnessStacksOnPrimaryHitsRaisesDamageBothWaysAndLapses()
        {
            // Two primary hits on an enemy 8 away, then strike 10 hits Zero. Zero's loss of 10.8
            // instead of 10 shows the stacks raise damage taken as well as damage dealt.
            var said = Run("spawn", "enemy 8", "press 1", "tick 20", "press 1", "tick 20", "strike 10");
            Assert.Equal(2, Zero.GetBuffCount(ZeroFeedback.Boldness));
            Assert.Contains("damage: Lemurian -7.3 (465.7 left)", said);
            Assert.Contains("damage: ZeroBody -10.8 (59.2 left)", said);
            // 200 ticks without hits lets both stacks lapse.
            Run("tick 200");
            Assert.Equal(0, Zero.GetBuffCount(ZeroFeedback.Boldness));
        }

        [Fact]
        public void PrimaryFiresAlternatingBoltsForSeventyPercent()
        {
            var said = Run("spawn", "enemy 8", "press 1", "tick 20", "press 1", "tick 20");
            Assert.Equal(2, said.Count(l => l.StartsWith("projectile: ZeroNightBolt")));
            // Reads the private side field from the received copies of the last two synced
            // PrimaryBolt states. Two different values show the shots alternate and that side
            // survives the network round trip.
            var sides = EntityStateMachine.Synced.Where(s => s.Sent is PrimaryBolt).TakeLast(2).Select(s => (int)typeof(PrimaryBolt).GetField("side", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Received));
            Assert.Equal(2, sides.Distinct().Count());
        }

        [Fact]
        public void DurchbohrenPiercesEveryEnemyInLineAndBleeds()
        {
            var said = Run("spawn", "enemy 8", "enemy 14", "press 2", "tick 40");
            // Both enemies, at 8 and 14, must have been hit down to 455 or less.
            Assert.All(GamePlay.Enemies, e => Assert.True(e.healthComponent.health <= 455f, e.name + " " + e.healthComponent.health));
            Assert.Contains(said, l => l.StartsWith("dot: Bleed"));
        }

        [Fact]
        public void PfeilsturmFiresWhileHeldAndStopsOnRelease()
        {
            Run("spawn", "enemy 8", "unlock Skills.Zero.Nachtbolzen", "select 2 1", "hold 2", "tick 60");
            // While held, the weapon machine must still be in Arrowstorm after 60 ticks.
            var storm = Assert.IsType<Arrowstorm>(EntityStateMachine.FindByCustomName(Zero.gameObject, "Weapon").state);
            // 14 bolts a second: about 13 in the 0.95 s after entry.
            Assert.InRange(storm.Shots, 12, 15);
            Run("release 2", "tick 10");
            // Within 10 ticks of release, the machine is back in Idle.
            Assert.Equal("Idle", Weapon);
        }

        [Fact]
        public void SalveDrawsAndReleasesAVolleyThatStunsWhenFullyDrawn()
        {
            var quick = Run("spawn", "enemy 8", "unlock Skills.Zero.Salve", "select 2 2", "hold 2", "tick 10", "release 2", "tick 30");
            // A short 10-tick draw releases only two bolts, each at damage 12.
            Assert.Equal(2, quick.Count(l => l.StartsWith("projectile: ZeroNightBolt") && l.EndsWith("damage 12")));
            // Cleared so the stun check below sees only hits from the full draw.
            reports.Clear();
            var full = Run("tick 400", "hold 2", "tick 70", "release 2", "tick 30");
            Assert.Equal(6, full.Count(l => l.StartsWith("projectile: ZeroNightBolt")));
            Assert.Contains(reports, r => (r.damageInfo.damageType.damageType & DamageType.Stun1s) != 0);
        }

        [Fact]
        public void RueckzugLeapsBackAndBlastsAndStunsTheTakeoffPoint()
        {
            Run("spawn", "enemy 2", "press 3", "tick 90");
            // Exactly one Utility-sourced report exists: the takeoff blast for 25 with a
            // one-second stun.
            var blast = reports.Single(r => r.damageInfo.damageType.damageSource == DamageSource.Utility);
            Assert.Equal(25f, blast.damageDealt, 1);
            Assert.True((blast.damageInfo.damageType.damageType & DamageType.Stun1s) != 0);
            // He ends between 9 and 15 metres along -z, away from the enemy 2 ahead.
            Assert.InRange(Zero.transform.position.z, -15f, -9f);
        }

        [Fact]
        public void AbtauchenCloaksPausesItsCooldownAndTheNextShotIsAnAmbush()
        {
            Run("spawn", "unlock Skills.Zero.Abtauchen", "select 3 1", "press 3", "tick 60");
            Assert.True(Zero.HasBuff(RoR2Content.Buffs.Cloak));
            // While cloaked, move speed is doubled and the slot's cooldown stays at 6 instead of
            // running down.
            Assert.Equal(2 * Zero.baseMoveSpeed, Zero.moveSpeed, 1);
            Assert.Equal(6f, GamePlay.Slot(3).cooldownRemaining, 1);
            // A primary shot from cloak at an enemy 20 away ends the cloak, grants the dive damage
            // buff and carries the ambush damage type.
            Run("enemy 20", "press 1", "tick 30");
            Assert.False(Zero.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.True(Zero.HasBuff(HunterKit.DiveDamageBuff));
            Assert.Contains(reports, r => DamageAPI.HasModdedDamageType(r.damageInfo, ZeroHunter.Plugin.AmbushDamage));

            // A cloak from another source counts once, and its end brings the post-cloak damage buff as the dive's does.
            var control = Zero.GetComponent<ZeroController>();
            // CloakSequence counts cloak starts. The dive buff is cleared first, so its return can
            // only come from the outside cloak ending within the 60 ticks.
            int sequence = control.CloakSequence;
            Zero.ClearTimedBuffs(HunterKit.DiveDamageBuff);
            Zero.AddTimedBuff(RoR2Content.Buffs.Cloak, 0.5f);
            Run("tick 60");
            Assert.Equal(sequence + 1, control.CloakSequence);
            Assert.True(Zero.HasBuff(HunterKit.DiveDamageBuff));
        }

        [Fact]
        public void JaegerhakenPullsToTheWallBlocksJumpsAndAMissShortensTheCooldown()
        {
            // Aims slightly upward along +z and holds the hook for 40 ticks; the anchor must land
            // near z 30.
            Run("spawn", "unlock Skills.Zero.Jaegerhaken", "select 3 2", "aim 0 0.2 1", "hold 3", "tick 40");
            var hook = Assert.IsType<HunterHook>(EntityStateMachine.FindByCustomName(Zero.gameObject, "HunterHook").state);
            Assert.True(hook.Attached);
            Assert.InRange(hook.Anchor.z, 29.4f, 30.1f);
            Assert.True(Zero.transform.position.z > 2f, "pulled toward the anchor");
            // While hooked, a jump command must leave the jump count unchanged.
            int jumps = Zero.characterMotor.jumpCount;
            Run("jump", "tick 2");
            Assert.Equal(jumps, Zero.characterMotor.jumpCount);
            // Held on, the rope reels in its slack and lifts him up the wall until the hook lets
            // go at the anchor.
            for (int i = 0; i < 300 && EntityStateMachine.FindByCustomName(Zero.gameObject, "HunterHook").state is HunterHook; i++) Run("tick 1");
            Assert.InRange(Vector3.Distance(Zero.corePosition, hook.Anchor), 0f, HunterBalance.HookArriveDistance + .5f);
            // After 400 ticks he aims straight up so the hook hits nothing. A miss must leave at
            // most the miss cooldown.
            Run("release 3", "tick 400", "aim 0 1 0", "press 3", "tick 60");
            Assert.InRange(GamePlay.Slot(3).cooldownRemaining, 0f, HunterBalance.HookMissCooldown);
        }

        [Fact]
        public void KillingMithrixOnAlbtraumWithMaximumKarmaUnlocksTheSurvivor()
        {
            // Revokes the unlock so the grant can be seen again in this run.
            PluginLoader.User.userProfile.RevokeUnlockable(ZeroCharacterUnlock.Def);
            // The first run uses the normal mode at karma Level3. Mithrix dies there, but no
            // achievement is granted and the reward stays locked.
            var said = Run("spawn", "run normal Karma.InitialLevel=Level3", "spawn commando", "enemy 10 mithrix", "hold 1", "tick 620");
            Assert.Contains("death: Mithrix", said);
            Assert.DoesNotContain("achievement: granted " + ZeroCharacterUnlock.Achievement, said);
            Assert.Contains("locked: " + ZeroCharacterUnlock.Reward, said);

            // Primary stays held from the first run until release 1. The same kill in the albtraum
            // mode grants the achievement, after which the spawn is ZeroBody with 70 health.
            said = Run("run albtraum Karma.InitialLevel=Level3", "enemy 10 mithrix", "tick 620", "release 1", "spawn");
            Assert.Contains("achievement: granted " + ZeroCharacterUnlock.Achievement, said);
            Assert.Contains("spawn: ZeroBody health 70", said);
        }

        [Fact]
        public void GleitenCapsTheFall()
        {
            // Jumps, then glides 20 ticks later; after 30 more ticks the fall speed must not
            // exceed GlideFall, allowing 0.01 slack.
            Run("spawn", "unlock Skills.Zero.Gleiten", "select 3 3", "jump", "tick 20", "press 3", "tick 30");
            Assert.IsType<ZeroGlide>(EntityStateMachine.FindByCustomName(Zero.gameObject, "ZeroGlide").state);
            Assert.True(Zero.characterMotor.velocity.y >= -HunterBalance.GlideFall - .01f, Zero.characterMotor.velocity.ToString());
        }

        [Fact]
        public void FlammengrabBurstsAndBurnsTheMarkedEnemiesWithoutHealing()
        {
            var said = Run("spawn", "enemy 8", "press 1", "tick 20", "press 1", "tick 20", "strike 10", "press 4", "tick 10");
            // 150 % + 2 × 80 % of 10 damage, with two Boldness stacks: 33.5.
            Assert.Contains("damage: Lemurian -33.5 (432.2 left)", said);
            Assert.Contains(said, l => l.StartsWith("dot: Burn on Lemurian"));
            Assert.DoesNotContain(said, l => l.StartsWith("heal: ZeroBody"));
        }

        [Fact]
        public void SchattenrueckrufMarksStrikesAndHeals()
        {
            // Two primary hits with Pfaehlen selected leave two shadow stacks on the enemy and two
            // recall anchors on Zero.
            var said = Run("spawn", "enemy 8", "unlock Skills.Zero.Pfaehlen", "select 4 1", "press 1", "tick 20", "press 1", "tick 20");
            var enemy = GamePlay.Enemies[0];
            Assert.Equal(2, enemy.GetBuffCount(ZeroFeedback.ShadowStacks));
            Assert.Equal(2, Zero.GetComponent<ZeroRecall>().Count);
            said = Run("strike 10", "press 4", "tick 10");
            // The recall heals once per anchor, 1.6 each, and removes every stack.
            Assert.Equal(2, said.Count(l => l == "heal: ZeroBody +1.6"));
            Assert.Equal(0, enemy.GetBuffCount(ZeroFeedback.ShadowStacks));
        }

        [Fact]
        public void RecallAnchorsCapAtTenPerEnemyAndExpireAfterFifteenSeconds()
        {
            // Holding primary for 200 ticks fires well past ten hits on one enemy, yet the anchors
            // and stacks stop at ten.
            Run("spawn", "enemy 8", "unlock Skills.Zero.Pfaehlen", "select 4 1", "hold 1", "tick 200", "release 1", "tick 20");
            var enemy = GamePlay.Enemies[0];
            Assert.Equal(10, Zero.GetComponent<ZeroRecall>().CountOn(enemy));
            Assert.Equal(10, enemy.GetBuffCount(ZeroFeedback.ShadowStacks));
            // 900 ticks cover the fifteen-second lifetime, after which anchors and stacks are
            // gone.
            Run("tick 900");
            Assert.Equal(0, Zero.GetComponent<ZeroRecall>().Count);
            Assert.Equal(0, enemy.GetBuffCount(ZeroFeedback.ShadowStacks));
        }

        [Fact]
        public void WildeJagdLightsTheBoltsForEightSeconds()
        {
            Run("spawn", "enemy 8", "unlock Skills.Zero.ApexInstinkt", "select 4 2", "press 4", "tick 2");
            Assert.True(Zero.HasBuff(HunterKit.HuntBuff));
            // Speed is base times one plus HuntSpeed, for example 1.2 times base at the 0.2
            // default.
            Assert.Equal(Zero.baseMoveSpeed * (1 + HunterBalance.HuntSpeed), Zero.moveSpeed, 3);
            var said = Run("press 1", "tick 30");
            Assert.Contains(said, l => l.StartsWith("projectile: ZeroFireBolt"));
            Assert.Contains(said, l => l.StartsWith("dot: Burn on Lemurian"));
            // 480 ticks, eight seconds on, the buff has ended.
            Run("tick 480");
            Assert.False(Zero.HasBuff(HunterKit.HuntBuff));
        }

        [Fact]
        public void StatePayloadsAndBothRecallMessagesCrossTheNetwork()
        {
            var said = Run("spawn", "enemy 8", "unlock Skills.Zero.Pfaehlen", "select 4 1", "press 1", "tick 20");
            // A hit with Pfaehlen selected sends the recall view to clients.
            Assert.Contains("message: RecallViewMessage to Clients", said);
            // A client asks the server to recall.
            NetworkServer.active = false;
            try { Zero.GetComponent<ZeroRecall>().Request(false); } finally { NetworkServer.active = true; }
            Assert.Contains("message: RecallRequestMessage to Server", loaded.Said.TakeLast(20));
            // The enemy's stack is gone, so the client's request was carried out on the server
            // side.
            Assert.Equal(0, GamePlay.Enemies[0].GetBuffCount(ZeroFeedback.ShadowStacks));
            Run("unlock Skills.Zero.Abtauchen", "select 3 1", "move 1 0", "press 3", "tick 30");
            // The last synced Dive state's private direction, read from the received copy, must
            // equal the move input (1, 0) as world right.
            var dive = EntityStateMachine.Synced.Last(s => s.Sent is Dive);
            var field = typeof(Dive).GetField("direction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.Equal(Vector3.right, (Vector3)field.GetValue(dive.Received));
        }

        [Fact]
        public void TrackersGrantOnTheirConditions()
        {
            Run("spawn", "enemy 8 boss");
            var boss = GamePlay.Enemies[0];
            // Writes a separator line into the said log.
            Host.Say("--");
            // Jagdrausch: 20 critical bolt hits within 10 s.
            for (int i = 0; i < 20; i++) boss.healthComponent.TakeDamage(new DamageInfo { damage = 1, crit = true, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary) });
            Assert.Contains("achievement: granted " + ZeroUnlocks.SalveAchievement, loaded.Said);
            // Aus dem Schatten: 40 bolt hits on one enemy within 3 s.
            for (int i = 0; i < 20; i++) boss.healthComponent.TakeDamage(new DamageInfo { damage = 1, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary) });
            Assert.Contains("achievement: granted " + ZeroUnlocks.BoltAchievement, loaded.Said);
            // Keine zweite Chance: the teleporter's boss group falls to bolts alone, untouched.
            var teleporter = new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
            TeleporterInteraction.instance = teleporter;
            teleporter.bossGroup = new GameObject("BossGroup").AddComponent<BossGroup>();
            teleporter.BeginCharging();
            boss.healthComponent.TakeDamage(new DamageInfo { damage = 5, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary) });
            teleporter.bossGroup.Defeat();
            Assert.Contains("achievement: granted " + ZeroUnlocks.ApexAchievement, loaded.Said);
        }

        /// <summary>
        /// Hits the victim for a million damage, credited to Zero with the given damage source.
        /// </summary>
        static void Kill(CharacterBody victim, DamageSource source) =>
            victim.healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, source) });

        [Fact]
        public void LeapBossAndAirTrackersGrant()
        {
            // Taktischer Rückzug: five kills before landing from one leap.
            Run("spawn", "press 3", "tick 5");
            for (int i = 0; i < 5; i++) Kill(GamePlay.Enemy(20 + i), DamageSource.Primary);
            Assert.Contains("achievement: granted " + ZeroUnlocks.CloakAchievement, loaded.Said);
            // Gnadenstoß: five bosses finished by Flammengrab after it tore 10 shadows from each.
            Run("tick 120");
            for (int i = 0; i < 5; i++)
            {
                // Each round: hold primary 200 ticks to stack ten shadows, fire Flammengrab, then
                // finish the boss with Special damage. The long wait lets the next round start
                // fresh.
                Run("enemy 8 boss", "hold 1", "tick 200", "release 1", "tick 10", "press 4", "tick 5");
                Kill(GamePlay.Enemies.Last(), DamageSource.Special);
                Object.Destroy(GamePlay.Enemies.Last().gameObject);
                Run("tick 1300");
            }
            Assert.Contains("achievement: granted " + ZeroUnlocks.PinAchievement, loaded.Said);
            // Luftjagd: one recall tears 100 shadows from ten enemies at once.
            Run("tick 1000", "unlock Skills.Zero.Pfaehlen", "select 4 1");
            // A hand-made bolt owned by Zero, with projectile metadata, so direct hits count as
            // bolt hits: ten on each of ten enemies makes the hundred shadows.
            var bolt = new GameObject("ZeroNightBolt");
            bolt.AddComponent<ProjectileController>().owner = Zero.gameObject;
            bolt.AddComponent<ZeroProjectileMetadata>();
            for (int e = 0; e < 10; e++)
            {
                var enemy = GamePlay.Enemy(8 + e);
                for (int i = 0; i < 10; i++) enemy.healthComponent.TakeDamage(new DamageInfo { damage = 1, attacker = Zero.gameObject, inflictor = bolt, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary) });
            }
            Run("press 4", "tick 5");
            Assert.Contains("achievement: granted " + ZeroUnlocks.GlideAchievement, loaded.Said);
            // Wegbereiter: 100 km airborne in a run.
            Zero.transform.position = new Vector3(0f, 100f, 0f);
            // A horizontal speed of 100000 high above the ground piles up the airborne distance
            // within a few ticks.
            Zero.characterMotor.velocity = new Vector3(100000f, 0f, 0f);
            Run("tick 100");
            Assert.Contains("achievement: granted " + ZeroUnlocks.HookAchievement, loaded.Said);
        }

        [Fact]
        public void ApexTryEndsWhenZeroIsHitOrUsesAnotherSkill()
        {
            Run("spawn", "enemy 8 boss");
            var boss = GamePlay.Enemies[0];
            // The tracker is installed by hand and tied to the registered Apex achievement. The
            // grant count taken now is the baseline.
            var tracker = new ZeroApexServerAchievement();
            var owner = GameWorld.Achievements.Single(a => a is ZeroApexAchievement);
            tracker.achievement = owner;
            tracker.OnInstall();
            int granted = loaded.Said.Count(l => l == "achievement: granted " + ZeroUnlocks.ApexAchievement);
            var teleporter = new GameObject("Teleporter").AddComponent<TeleporterInteraction>();
            TeleporterInteraction.instance = teleporter;
            teleporter.bossGroup = new GameObject("BossGroup").AddComponent<BossGroup>();
            // Two ways to spoil a try: Zero is struck, or Zero damages with another skill's
            // source.
            foreach (var spoil in new System.Action[] {
                () => Program.Command("strike 1"),
                () => boss.healthComponent.TakeDamage(new DamageInfo { damage = 5, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Utility) }) })
            {
                // Each round starts charging, lands a bolt hit, spoils the try and then defeats
                // the boss group.
                teleporter.BeginCharging();
                boss.healthComponent.TakeDamage(new DamageInfo { damage = 5, attacker = Zero.gameObject, damageType = new DamageTypeCombo(DamageType.Generic, 0, DamageSource.Primary) });
                spoil();
                teleporter.bossGroup.Defeat();
            }
            tracker.OnUninstall();
            // No new grant means both spoils ended the try.
            Assert.Equal(granted, loaded.Said.Count(l => l == "achievement: granted " + ZeroUnlocks.ApexAchievement));
        }
    }
}
