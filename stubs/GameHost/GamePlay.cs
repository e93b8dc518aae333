// Stand-in for a stage of the game: a floor and a wall, the survivor's body spawned from the
// registered SurvivorDef for the local user, enemies, and the player's input; each tick runs the
// frame loop (state machines, skills, motors, projectiles, buffs) and the game's fixed update.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

public static class GamePlay
{
    public static CharacterBody Survivor { get; private set; }
    public static readonly List<CharacterBody> Enemies = new List<CharacterBody>();
    private static readonly bool[] held = new bool[4];
    private static bool jump, sprint;
    private static int skin;
    private static readonly List<RoR2.UI.SkillIcon> hud = new List<RoR2.UI.SkillIcon>();

    /// <summary>The stage's floor (the plane y = 0) and a wall 30 m ahead.</summary>
    public static void BuildStage()
    {
        if (ProjectileManager.instance) return;
        ProjectileManager.instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
        GlobalEventManager.instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
        foreach (var (name, position, size) in new[] { ("Floor", new Vector3(0f, -.5f, 0f), new Vector3(400f, 1f, 400f)), ("Wall", new Vector3(0f, 5f, 30.5f), new Vector3(60f, 10f, 1f)) })
        {
            var go = new GameObject(name) { layer = LayerIndex.world.intVal };
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
        }
        Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
        Camera.main.transform.position = new Vector3(0f, 3f, -6f);
        Host.BeforeFixedUpdate += RoR2Application.FixedUpdate;
        Run.Begin();
    }

    /// <summary>
    /// A run on the difficulty (a word of its name token, such as albtraum) with rule choices
    /// written RULE=CHOICE, such as Karma.InitialLevel=Level3.
    /// </summary>
    public static string StartRun(string difficulty, IEnumerable<string> rules)
    {
        var index = DifficultyCatalog.Defs.FindIndex(d => d.nameToken.Contains("_" + difficulty.ToUpperInvariant() + "_"));
        if (index < 0) return "no difficulty " + difficulty;
        var choices = new List<RuleChoiceDef>();
        foreach (var rule in rules)
        {
            var parts = rule.Split('=');
            var choice = RuleCatalog.FindRuleDef(parts[0])?.FindChoice(parts.Length > 1 ? parts[1] : "");
            if (choice == null) return "no rule choice " + rule;
            choices.Add(choice);
        }
        BuildStage();
        Run.Begin((DifficultyIndex)index, choices.ToArray());
        return "run: " + DifficultyCatalog.Defs[index].nameToken + string.Concat(choices.Select(c => " " + c.globalName));
    }

    /// <summary>The survivor's body (or the game's Commando) for the local user, standing at the origin facing the wall.</summary>
    public static CharacterBody Spawn(string who = "")
    {
        var survivor = R2API.ContentAddition.Survivors[0];
        var prefab = who == "commando" ? LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody") : survivor.bodyPrefab;
        // As in character select, a locked survivor cannot be played.
        if (prefab == survivor.bodyPrefab && survivor.unlockableDef && !PluginLoader.User.userProfile.HasUnlockable(survivor.unlockableDef))
        {
            Host.Say("locked: " + survivor.unlockableDef.cachedName);
            return null;
        }
        BuildStage();
        if (Survivor) UnityEngine.Object.Destroy(Survivor.gameObject);
        var body = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        var cb = body.GetComponent<CharacterBody>();
        // The master is built by hand and linked straight to the body already instantiated, unlike
        // the game, where a master creates its own body through SpawnBody.
        var master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
        master.bodyPrefab = prefab;
        master.teamIndex = TeamIndex.Player;
        master.body = cb;
        var user = PluginLoader.User;
        master.gameObject.AddComponent<PlayerCharacterMasterController>().networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
        master.playerCharacterMasterController.networkUser.localUser = user;
        cb.master = master;
        cb.teamComponent.teamIndex = TeamIndex.Player;
        cb.RecalculateStats();
        cb.healthComponent.health = cb.maxHealth;
        foreach (var hurt in body.GetComponentsInChildren<HurtBox>(true)) { hurt.healthComponent = cb.healthComponent; hurt.gameObject.layer = LayerIndex.entityPrecise.intVal; }
        cb.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().IsGrounded = true;
        user.cachedMaster = master;
        user.cachedBody = cb;
        foreach (var achievement in GameWorld.Achievements) achievement.SetCurrentBody(cb);
        Survivor = cb;
        // The survivor wears the skin picked for it, and the HUD shows its four skills.
        if (prefab == survivor.bodyPrefab) cb.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(skin);
        foreach (var icon in hud) if (icon) UnityEngine.Object.Destroy(icon.gameObject);
        hud.Clear();
        for (int i = 1; i <= 4; i++)
        {
            var icon = new GameObject("SkillIcon" + i).AddComponent<RoR2.UI.SkillIcon>();
            icon.targetSkill = Slot(i);
            icon.iconImage = icon.gameObject.AddComponent<UnityEngine.UI.Image>();
            icon.stockText = new GameObject("StockText").AddComponent<TMPro.TextMeshPro>();
            icon.cooldownText = new GameObject("CooldownText").AddComponent<TMPro.TextMeshPro>();
            icon.stockText.transform.SetParent(icon.transform, false);
            icon.cooldownText.transform.SetParent(icon.transform, false);
            hud.Add(icon);
        }
        Host.Say("spawn: " + body.name + " health " + cb.maxHealth);
        Tick(1);
        return cb;
    }

    /// <summary>The enemies by kind: name, body in the catalog, health.</summary>
    private static readonly Dictionary<string, (string Name, string Body, float Health)> kinds = new Dictionary<string, (string, string, float)>
    {
        [""] = ("Lemurian", "LemurianBody", 480), ["elite"] = ("Lemurian", "LemurianBody", 480),
        ["boss"] = ("BeetleQueen", "BeetleQueen2Body", 2000), ["mithrix"] = ("Mithrix", "BrotherHurtBody", 480),
    };

    /// <summary>An enemy ahead of the survivor, with a hurt box its attacks can hit.</summary>
    public static CharacterBody Enemy(float distance, string kind = "")
    {
        BuildStage();
        var (name, bodyName, maxHealth) = kinds[kind];
        var go = new GameObject(name);
        go.transform.position = new Vector3(0f, 0f, distance);
        var body = go.AddComponent<CharacterBody>();
        body.bodyIndex = BodyCatalog.FindBodyIndex(bodyName);
        body.baseMaxHealth = maxHealth;
        body.isBoss = body.isChampion = kind == "boss" || kind == "mithrix";
        body.isElite = kind == "elite";
        body.isPlayerControlled = false;
        go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
        var health = go.AddComponent<HealthComponent>();
        go.AddComponent<KinematicCharacterController.KinematicCharacterMotor>().IsGrounded = true;
        go.AddComponent<CharacterMotor>();
        go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
        body.RecalculateStats();
        health.health = body.maxHealth;
        var box = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
        box.transform.SetParent(go.transform, false);
        box.transform.localPosition = Vector3.up;
        box.AddComponent<CapsuleCollider>().radius = 1f;
        box.AddComponent<HurtBox>().healthComponent = health;
        Enemies.Add(body);
        Host.Say("enemy: " + go.name + " at " + go.transform.position + " health " + body.maxHealth);
        return body;
    }

    /// <summary>The nearest living enemy strikes the survivor.</summary>
    public static void Strike(float damage)
    {
        var enemy = Enemies.Where(e => e && e.healthComponent.alive).OrderBy(e => (e.transform.position - Survivor.transform.position).sqrMagnitude).FirstOrDefault();
        Survivor.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = enemy ? enemy.gameObject : null, position = Survivor.corePosition, damageType = DamageType.Generic });
    }

    public static void Hold(int slot, bool down) => held[slot - 1] = down;
    public static void Jump() => jump = true;
    public static void Sprint(bool on) => sprint = on;
    public static void Aim(Vector3 direction) => Survivor.inputBank.aimDirection = direction;
    public static void Move(Vector3 direction) => Survivor.inputBank.moveVector = direction;

    /// <summary>Equips a variant of a skill slot, if the profile holds its unlock.</summary>
    public static string Select(int slot, int variant)
    {
        var skill = Slot(slot);
        if (!skill.skillFamily) return "no variants in slot " + slot;
        var v = skill.skillFamily.variants[variant];
        if (v.unlockableDef && !PluginLoader.User.userProfile.HasUnlockable(v.unlockableDef)) return "locked: " + v.unlockableDef.cachedName;
        skill.SetSkillOverride(skill, v.skillDef, 0);
        skill.Reset();
        return "selected: " + v.skillDef.skillName;
    }

    /// <summary>Picks the skin the survivor wears at its next spawn, if the profile holds its unlock.</summary>
    public static string Skin(int index)
    {
        var def = R2API.ContentAddition.Survivors[0].bodyPrefab.GetComponentInChildren<ModelSkinController>(true).skins[index];
        if (def.unlockableDef && !PluginLoader.User.userProfile.HasUnlockable(def.unlockableDef)) return "locked: " + def.unlockableDef.cachedName;
        skin = index;
        return "skin picked: " + def.nameToken;
    }

    /// <summary>The survivor's model: its renderers, and the bones and parts the pose moves.</summary>
    public static string Model()
    {
        var s = new System.Text.StringBuilder();
        var model = Survivor.modelLocator.modelTransform;
        foreach (var r in model.GetComponentsInChildren<Renderer>(true))
        {
            var mesh = r is SkinnedMeshRenderer skinned ? skinned.sharedMesh : r.GetComponent<MeshFilter>()?.sharedMesh;
            s.AppendLine("renderer: " + r.name + (r.gameObject.activeInHierarchy ? "" : " (off)") + " mesh " + (mesh ? mesh.name + " " + mesh.vertexCount + " vertices" : "none") + " material " + (r.sharedMaterial ? r.sharedMaterial.name : "none"));
        }
        var names = new[] { "upper_arm.l", "lower_arm.l", "hand.l", "upper_arm.r", "lower_arm.r", "hand.r", "ZeroCrossbowLeft", "ZeroCrossbowRight" };
        foreach (var t in model.GetComponentsInChildren<Transform>(true).Where(t => names.Contains(t.name) || t.name.StartsWith("coat.")))
            s.AppendLine("pose: " + t.name + " at " + t.position + " facing " + t.forward);
        return s.ToString();
    }

    /// <summary>Each skill icon as the HUD shows it this frame.</summary>
    public static string Hud()
    {
        var s = new System.Text.StringBuilder();
        foreach (var icon in hud.Where(i => i && i.targetSkill.skillDef))
        {
            var skill = icon.targetSkill;
            var sprite = icon.iconImage.sprite;
            s.AppendLine("hud: " + icon.name + " " + skill.skillDef.skillName + " icon " + (sprite == skill.skillDef.icon ? "its own" : sprite ? "another" : "none") + " tint " + icon.iconImage.color
                + " count " + (icon.stockText.gameObject.activeSelf ? icon.stockText.text : "hidden")
                + " cooldown " + (icon.cooldownText.gameObject.activeSelf ? icon.cooldownText.text : "hidden"));
        }
        return s.ToString();
    }

    public static GenericSkill Slot(int slot) => new[] { Survivor.skillLocator.primary, Survivor.skillLocator.secondary, Survivor.skillLocator.utility, Survivor.skillLocator.special }[slot - 1];

    /// <summary>Runs n fixed frames with the input as it stands; a jump lasts one frame.</summary>
    public static void Tick(int n)
    {
        for (int i = 0; i < n; i++)
        {
            if (Survivor)
            {
                var bank = Survivor.inputBank;
                bank.skill1.PushState(held[0]); bank.skill2.PushState(held[1]); bank.skill3.PushState(held[2]); bank.skill4.PushState(held[3]);
                bank.jump.PushState(jump); bank.sprint.PushState(sprint);
                jump = false;
            }
            Host.Frame(1f / 60);
        }
    }

    public static string Show()
    {
        if (!Survivor) return "no body: spawn first\n";
        var s = new System.Text.StringBuilder();
        var b = Survivor;
        s.AppendLine("body: " + b.name + " at " + b.transform.position + " velocity " + b.characterMotor.velocity + " health " + b.healthComponent.health.ToString("0.#") + "/" + b.maxHealth.ToString("0.#") + (b.characterMotor.isGrounded ? " grounded" : " airborne"));
        s.AppendLine("  states: " + string.Join(", ", b.GetComponents<EntityStateMachine>().Select(m => m.customName + "=" + m.state?.GetType().Name)));
        for (int i = 1; i <= 4; i++) { var k = Slot(i); s.AppendLine("  skill " + i + ": " + (k.skillDef ? k.skillDef.skillName : "none") + " stock " + k.stock + " cooldown " + k.cooldownRemaining.ToString("0.##")); }
        s.AppendLine("  buffs: " + string.Join(", ", R2API.ContentAddition.Buffs.Concat(new[] { RoR2Content.Buffs.Cloak }).Where(d => b.GetBuffCount(d) > 0).Select(d => d.name + " x" + b.GetBuffCount(d))));
        foreach (var e in Enemies.Where(e => e)) s.AppendLine("enemy: " + e.name + " at " + e.transform.position + " health " + e.healthComponent.health.ToString("0.#"));
        return s.ToString();
    }
}
