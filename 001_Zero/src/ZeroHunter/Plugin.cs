/*
 * Registers a playable survivor and its content with the game when the plugin loads. Awake
 * reserves four modded damage types, loads balance config, builds icons, buffs, unlocks, network
 * messages and entity states. It then clones the Commando body into ZeroBody with skill families
 * and extra state machines, and clones the Arrow projectile into three bolt prefabs. Steps that
 * feed skill descriptions and SkillDefs (config values, icons, states) run before BuildBody. A
 * server damage hook sends hits by a ZeroBody attacker to recall healing, to
 * ZeroController/ZeroRecall for bolt hits, and to wall pinning for PinDamage. OnDestroy removes
 * the hook and the Harmony patches again.
 */
using BepInEx;
using EntityStates;
using HarmonyLib;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ZeroHunter
{
    /// <summary>
    /// The hard dependencies make the listed R2API modules load first. Risk of Options is soft, so
    /// it is checked at runtime in Awake before use, and every player in a lobby must have the mod
    /// installed.
    /// </summary>
    [BepInPlugin("com.ellador.zero","Zero","1.1.0")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.bepis.r2api.networking")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set first thing in Awake, so it is valid for any code that runs after loading has
        /// started.
        /// </summary>
        public static Plugin Instance;
        /// <summary>
        /// Used both as the body's color and as the survivor's primary color in BuildBody.
        /// </summary>
        public static readonly Color Burgundy = new Color(0.34f,0.055f,0.12f);
        public static readonly Color Accent = new Color(0.61f,0.37f,0.84f);
        /// <summary>
        /// Null until BuildBody and BuildProjectiles have run inside Awake.
        /// </summary>
        public static GameObject BodyPrefab, DisplayPrefab, Bolt, VolleyBolt, HeavyBolt;
        public static SurvivorDef Survivor;
        /// <summary>
        /// Filled in Awake before BuildBody, because Skill and the passive setup read these sprites
        /// when the SkillDefs are created.
        /// </summary>
        public static Sprite PrimaryIcon, SecondaryIcon, UtilityIcon, SpecialIcon, BoltIcon, PinIcon, PassiveIcon;
        public static DamageAPI.ModdedDamageType AmbushDamage, PinDamage, DisengageDamage, RecallDamage;
        public static BuffDef BarrierFlash;
        /// <summary>
        /// Kept so OnDestroy can remove exactly the patches this plugin applied.
        /// </summary>
        Harmony harmony;
        /// <summary>
        /// Used with reflection to reach private fields such as GenericSkill._skillFamily,
        /// NetworkStateMachine.stateMachines and ProjectileController.ghostAssetOrDirectReference.
        /// </summary>
        public const BindingFlags Flags = BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Static;

        void Awake()
        {
            Instance=this;
            // Any failure is logged and then rethrown with the original stack, so loading still
            // fails visibly instead of leaving half-built content.
            try{
            // Damage types are reserved before any content is built, so later code that tags or
            // checks damage gets valid values.
            AmbushDamage=DamageAPI.ReserveDamageType(); PinDamage=DamageAPI.ReserveDamageType(); DisengageDamage=DamageAPI.ReserveDamageType(); RecallDamage=DamageAPI.ReserveDamageType();
            // Must run before BuildBody, because skill descriptions and cooldowns read
            // HunterBalance values when the SkillDefs are built.
            HunterBalance.Load(Config);
            // Options are registered only when Risk of Options is loaded, which keeps the soft
            // dependency optional.
            if(BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))HunterOptions.Register();
            PrimaryIcon=ZeroIcons.Make(0);SecondaryIcon=ZeroIcons.Make(1);UtilityIcon=ZeroIcons.Make(2);SpecialIcon=ZeroIcons.Make(3);BoltIcon=ZeroIcons.Make(4);PinIcon=ZeroIcons.Make(5);PassiveIcon=ZeroIcons.Make(6);
            // The ZeroFeedback component is added to the plugin's own GameObject, so it lives as
            // long as the plugin.
            HunterKit.RegisterBuff(); ZeroFeedback.Register(); gameObject.AddComponent<ZeroFeedback>();
            ZeroApex.RegisterAssets();
            ZeroUnlocks.Register();
            ZeroSkins.RegisterUnlocks();
            // Both message types are registered once at load, before any body exists that could
            // send them.
            NetworkingAPI.RegisterMessageType<RecallRequestMessage>();
            NetworkingAPI.RegisterMessageType<RecallViewMessage>();
            // States are added before BuildBody, because every SkillDef's activationState refers
            // to one of these types.
            RegisterStates();BuildBody();BuildProjectiles();HunterKit.BuildProjectiles();
            // Runs on every server damage event; the handler filters down to ZeroBody attackers
            // and is removed again in OnDestroy.
            GlobalEventManager.onServerDamageDealt+=Damage;
            harmony=new Harmony("com.ellador.zero");
            // Each PatchAll(Type) call applies only the patches declared in that one class, so
            // each hook is opted into one at a time.
            harmony.PatchAll(typeof(ZeroRecallCounter));
            harmony.PatchAll(typeof(HunterActiveIcon));
            harmony.PatchAll(typeof(ZeroBoldnessDamage));
            harmony.PatchAll(typeof(ZeroHookRopeConstraint));
            harmony.PatchAll(typeof(ZeroHookJump));
            Logger.LogInfo("Zero 0.5.15: piercing bolts, held arrowstorm, disengage, terrain swing and Wild Hunt registered.");
            }catch(Exception e){Logger.LogError(e);throw;}
        }
        /// <summary>
        /// Mirrors Awake: kit cleanup, then unsubscribing the damage handler, then unpatching,
        /// which is guarded because Awake may have thrown before harmony was set.
        /// </summary>
        void OnDestroy(){HunterKit.Cleanup();GlobalEventManager.onServerDamageDealt-=Damage;if(harmony!=null)harmony.UnpatchSelf();}
        /// <summary>
        /// Every state that a SkillDef or machine uses must be registered with the content system;
        /// the success flag from each call is discarded.
        /// </summary>
        static void RegisterStates(){bool _; R2API.ContentAddition.AddEntityState<ZeroDab>(out _);R2API.ContentAddition.AddEntityState<ZeroSixSeven>(out _);R2API.ContentAddition.AddEntityState<PrimaryBolt>(out _);R2API.ContentAddition.AddEntityState<TwinVolley>(out _);R2API.ContentAddition.AddEntityState<Dive>(out _);R2API.ContentAddition.AddEntityState<Recall>(out _);R2API.ContentAddition.AddEntityState<NightBolt>(out _);R2API.ContentAddition.AddEntityState<Impale>(out _);R2API.ContentAddition.AddEntityState<Arrowstorm>(out _);R2API.ContentAddition.AddEntityState<Disengage>(out _);R2API.ContentAddition.AddEntityState<HunterHook>(out _);R2API.ContentAddition.AddEntityState<WildHunt>(out _);R2API.ContentAddition.AddEntityState<ZeroGlide>(out _);R2API.ContentAddition.AddEntityState<ZeroDrawShot>(out _);R2API.ContentAddition.AddEntityState<ZeroReleaseShot>(out _);R2API.ContentAddition.AddEntityState<ZeroApexState>(out _);}
        /// <summary>
        /// Each skill token gets two locale entries, for example ZERO_HUNT gives ZERO_HUNT_NAME and
        /// ZERO_HUNT_DESC.
        /// </summary>
        static void Text(string token,string title,string description){ZeroLocale.Add(token+"_NAME",title);ZeroLocale.Add(token+"_DESC",description);}
        /// <summary>
        /// The token picks the SkillDef subclass. ZERO_PRIMARY gives ZeroPrimarySkillDef,
        /// ZERO_SPECIAL and ZERO_HUNT give ZeroRecallSkillDef, ZERO_APEX, ZERO_SALVE and
        /// ZERO_UTILITY get their own types, and every other token gets a plain SkillDef. The
        /// machine defaults to "Weapon".
        /// </summary>
        static SkillDef Skill<T>(string token,string title,string description,Sprite icon,float recharge,int stock,bool press,string machine="Weapon") where T:EntityState{
            SkillDef skill=token=="ZERO_PRIMARY"?ScriptableObject.CreateInstance<ZeroPrimarySkillDef>():(token=="ZERO_SPECIAL"||token=="ZERO_HUNT")?ScriptableObject.CreateInstance<ZeroRecallSkillDef>():token=="ZERO_APEX"?ScriptableObject.CreateInstance<ZeroApexSkillDef>():token=="ZERO_SALVE"?ScriptableObject.CreateInstance<ZeroSalveSkillDef>():token=="ZERO_UTILITY"?ScriptableObject.CreateInstance<ZeroDiveSkillDef>():ScriptableObject.CreateInstance<SkillDef>();
            // Only the primary can be interrupted by anything; all others use PrioritySkill. Each
            // use consumes one stock and one stock recharges per interval. ZERO_UTILITY starts its
            // cooldown when the skill ends but does not reset the timer on use, and it is the only
            // skill that keeps sprinting.
            skill.name=skill.skillName=token;skill.skillNameToken=token+"_NAME";skill.skillDescriptionToken=token+"_DESC";Text(token,title,description);skill.icon=icon;skill.activationState=new SerializableEntityStateType(typeof(T));skill.activationStateMachineName=machine;skill.interruptPriority=token=="ZERO_PRIMARY"?InterruptPriority.Any:InterruptPriority.PrioritySkill;skill.baseMaxStock=stock;skill.baseRechargeInterval=recharge;skill.rechargeStock=1;skill.requiredStock=1;skill.stockToConsume=1;skill.fullRestockOnAssign=true;skill.resetCooldownTimerOnUse=token=="ZERO_SALVE"||token=="ZERO_APEX"||token=="ZERO_BOLT"||token=="ZERO_HUNT"||token=="ZERO_DISENGAGE"||token=="ZERO_HOOK";skill.beginSkillCooldownOnSkillEnd=token=="ZERO_SALVE"||token=="ZERO_APEX"||token=="ZERO_UTILITY"||token=="ZERO_BOLT"||token=="ZERO_DISENGAGE"||token=="ZERO_HOOK"||token=="ZERO_HUNT"||token=="ZERO_GLIDE";skill.attackSpeedBuffsRestockSpeed=false;skill.cancelSprintingOnActivation=token!="ZERO_UTILITY";skill.canceledFromSprinting=false;skill.isCombatSkill=true;skill.mustKeyPress=press;R2API.ContentAddition.AddSkillDef(skill);return skill;
        }
        /// <summary>
        /// The family name comes from the first variant, e.g. "ZeroZERO_PRIMARYFamily", so at least
        /// one variant is required. The family is written into the private _skillFamily field by
        /// reflection, then registered.
        /// </summary>
        static void Family(GenericSkill skill,params SkillFamily.Variant[] variants){SkillFamily family=ScriptableObject.CreateInstance<SkillFamily>();family.name="Zero"+variants[0].skillDef.skillName+"Family";family.variants=variants;typeof(GenericSkill).GetField("_skillFamily",Flags).SetValue(skill,family);R2API.ContentAddition.AddSkillFamily(family);}
        /// <summary>
        /// A null unlockableDef leaves the variant available without an unlock; the viewable node
        /// uses the skill's name token.
        /// </summary>
        static SkillFamily.Variant Variant(SkillDef skill,UnlockableDef unlock=null)=>new SkillFamily.Variant{skillDef=skill,unlockableDef=unlock,viewableNode=new ViewablesCatalog.Node(skill.skillNameToken,false,null)};
        static void BuildBody(){
            // Commando's prefab is the base for the body; if it cannot be loaded, the exception
            // reaches Awake's catch and stops loading.
            GameObject humanoid=LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            if(!humanoid)throw new Exception("Native Commando humanoid unavailable");
            // The clone is registered for networking, so clients and server agree on the body
            // prefab.
            BodyPrefab=PrefabAPI.InstantiateClone(humanoid,"ZeroBody",true);
            CharacterBody b=BodyPrefab.GetComponent<CharacterBody>();b.baseNameToken="ZERO_NAME";b.subtitleNameToken="ZERO_SUBTITLE";
            // Stats grow per level after the first, e.g. at level 5 max health is 70 + 21 × 4 =
            // 154 and base damage is 10 + 2 × 4 = 18.
            b.baseMaxHealth=70;b.levelMaxHealth=21;b.baseRegen=1;b.levelRegen=.2f;b.baseDamage=10;b.levelDamage=2;b.baseArmor=0;b.levelArmor=0;b.baseMoveSpeed=7;b.baseAttackSpeed=1;b.levelAttackSpeed=0;b.baseCrit=1;b.levelCrit=0;b.baseJumpCount=1;b.bodyColor=Burgundy;
            // The drop pod is taken from a fresh load of Commando's body rather than from the
            // clone.
            b.portraitIcon=ZeroIcons.Make(7).texture;b.defaultCrosshairPrefab=ZeroCrosshair.Make();b.preferredPodPrefab=LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CharacterBody>().preferredPodPrefab;
            // Removes the backstab passive flag, if set, so this body does not get that behavior.
            b.bodyFlags&=~CharacterBody.BodyFlags.HasBackstabPassive;
            // Every MonoBehaviour whose type name starts with "Bandit" or "Commando" is removed.
            // DestroyImmediate is used because this is a prefab, not a live scene object.
            foreach(MonoBehaviour component in BodyPrefab.GetComponents<MonoBehaviour>())if(component){string type=component.GetType().Name;if(type.StartsWith("Bandit",StringComparison.Ordinal)||type.StartsWith("Commando",StringComparison.Ordinal))UnityEngine.Object.DestroyImmediate(component);}
            SkillLocator s=BodyPrefab.GetComponent<SkillLocator>();
            // Turns on the passive slot so the loadout shows the passive with its own tokens and
            // icon.
            s.passiveSkill.enabled=true;s.passiveSkill.skillNameToken="ZERO_PASSIVE_NAME";s.passiveSkill.skillDescriptionToken="ZERO_PASSIVE_DESC";s.passiveSkill.icon=PassiveIcon;
            Text("ZERO_PASSIVE","Übermut","Direkte Primärtreffer geben für <style=cIsUtility>3 Sekunden</style> einen Stapel Übermut, bis zu <style=cIsUtility>5 Stapel</style>. Jeder Stapel erhöht deinen verursachten und erlittenen Schaden um <style=cIsDamage>4 %</style>. Weitere direkte Primärtreffer erneuern die Dauer aller Stapel. Blutung und Item-Procs geben keine Stapel.");
            // ── Primary: Handarmbrust. ────────────────────────────────────────
            Family(s.primary,Variant(Skill<PrimaryBolt>("ZERO_PRIMARY","Zwillingsbolzen","Schieße abwechselnd mit beiden Handarmbrüsten. Jeder frei gezielte Bolzen verursacht <style=cIsDamage>70 % Schaden</style>. Grundintervall 0,2 Sekunden, skaliert mit Angriffstempo.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>.",PrimaryIcon,0,1,false)));
            // The first variant of each family is the default. Later variants carry an unlockable,
            // except Flammengrab, whose unlock is passed as null. Disengage and Abtauchen run on
            // "Body", the hook on "HunterHook", glide on "ZeroGlide" and Wilde Jagd on
            // "HunterBuff"; the last three machines are created below.
            Family(s.secondary,Variant(Skill<TwinVolley>("ZERO_SECONDARY","Durchbohren","Feuere beide Handarmbrüste gleichzeitig: <style=cIsDamage>2 × "+
                HunterBalance.P(HunterBalance.PierceDamage)+" Schaden</style>. Jeder Bolzen durchbohrt alle Gegner auf seiner Flugbahn und verursacht <style=cIsDamage>Blutung</style>. Beide Bolzen können je einen Blutungsstapel setzen. Wände stoppen ihn.\n\nProc-Koeffizient: <style=cIsDamage>0,7 pro Bolzen</style>.",SecondaryIcon,5,1,true)),
                Variant(Skill<Arrowstorm>("ZERO_BOLT","Pfeilsturm","Halte M2 bis zu <style=cIsUtility>"+HunterBalance.N(HunterBalance.StormDuration)+" Sekunden</style>, um einen breiten Bereich vor dir mit Bolzen zu überziehen. <style=cIsDamage>"+HunterBalance.P(HunterBalance.StormDamage)+" Schaden pro Bolzen</style>; "+HunterBalance.N(HunterBalance.StormRate)+" Bolzen/Sekunde, skaliert mit Angriffstempo. Loslassen beendet den Sturm. Die Abklingzeit beginnt danach.\n\nProc-Koeffizient: <style=cIsDamage>0,4 pro Bolzen</style>.",ZeroIcons.Make(8),HunterBalance.StormCooldown,1,true),ZeroUnlocks.BoltUnlock),
                Variant(Skill<ZeroDrawShot>("ZERO_SALVE","Salve",ZeroApex.SalveText,ZeroApex.SalveIcon,6,1,true),ZeroUnlocks.SalveUnlock));
            // ── Utility: Rückwärtssprung mit Startexplosion. ───────────────
            Family(s.utility,Variant(Skill<Disengage>("ZERO_DISENGAGE","Rückzug","Springe in einem hohen Bogen ungefähr <style=cIsUtility>"+HunterBalance.N(HunterBalance.DisengageDistance)+" Meter nach hinten</style>. Eine Explosion am Absprungort verursacht in "+HunterBalance.N(HunterBalance.DisengageRadius)+" Metern <style=cIsDamage>"+HunterBalance.P(HunterBalance.DisengageDamage)+" Schaden</style> und <style=cIsUtility>betäubt für 1 Sekunde</style>.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>.",ZeroIcons.Make(9),HunterBalance.DisengageCooldown,1,true,"Body")),
                Variant(Skill<Dive>("ZERO_UTILITY","Abtauchen","Dashe <style=cIsUtility>"+HunterBalance.N(HunterBalance.DiveSpeed)+" Meter</style> in deine Laufrichtung (ohne Eingabe nach vorne). Der Dash bremst einen Fall ab und verhindert so Fallschaden. Danach <style=cIsUtility>3 Sekunden unsichtbar</style> mit <style=cIsUtility>+100 % Bewegungstempo</style>. Angreifen beendet die Tarnung. Die Abklingzeit beginnt erst, wenn die Tarnung endet. Nach Ende der Tarnung erhältst du für <style=cIsDamage>2 Sekunden +25 % Schaden</style>.",UtilityIcon,6,1,true,"Body"),ZeroUnlocks.CloakUnlock),
                Variant(Skill<HunterHook>("ZERO_HOOK","Jägerhaken","Halte Utility: Schieße einen Haken bis zu <style=cIsUtility>"+HunterBalance.N(HunterBalance.HookRange)+" Meter</style> weit ins Gelände. Das Seil <style=cIsUtility>zieht dich stetig heran</style>, du kannst dabei weiter schwingen und lenken. Am Anker löst sich der Haken von selbst; Loslassen löst ihn früher. Haftet ausschließlich am Gelände, niemals an Gegnern.",ZeroIcons.Make(11),HunterBalance.HookCooldown,1,true,"HunterHook"),ZeroUnlocks.HookUnlock),
                Variant(Skill<ZeroGlide>("ZERO_GLIDE","Gleiten","Breite Schattenflügel aus und gleite, bis du wieder auf dem Boden stehst: Du schwebst wie Artificer, sinkst höchstens "+HunterBalance.N(HunterBalance.GlideFall)+" m/s und steuerst in der Luft voll. Springen (falls Sprünge übrig sind) gibt zusätzlich Schub in Blickrichtung. Erneutes Drücken legt die Flügel an. Vom Boden aus springst du beim Aktivieren leicht ab.",ZeroIcons.Make(12),HunterBalance.GlideCooldown,1,true,"ZeroGlide"),ZeroUnlocks.GlideUnlock));
            // ── Special: Schattenbolzen-Rückruf. ────────────────────────────
            Family(s.special,Variant(Skill<WildHunt>("ZERO_HUNT","Flammengrab","Direkte Bolzentreffer hinterlassen wie beim Schattenrückruf bis zu <style=cIsUtility>10 Bolzenschatten pro Gegner für 15 Sekunden</style>. R entzündet alle markierten Gegner in einem <style=cIsDamage>Feuerstoß</style>: <style=cIsDamage>"+HunterBalance.P(HunterBalance.HuntBurnBase)+" Schaden + "+HunterBalance.P(HunterBalance.HuntBurnPerStack)+" pro Bolzenschatten</style>, danach <style=cIsDamage>Brand</style>, der mit den Bolzenschatten stärker und länger wird. Keine Heilung. Benötigt mindestens einen Bolzenschatten.\n\nProc-Koeffizient: <style=cIsDamage>1,0</style>.",ZeroIcons.Make(10),HunterBalance.HuntCooldown,1,true),null),
                Variant(Skill<Recall>("ZERO_SPECIAL","Schattenrückruf","Direkte Bolzentreffer hinterlassen bis zu <style=cIsUtility>10 Bolzenschatten pro Gegner für 15 Sekunden</style>. R zieht alle Schatten zu dir zurück. Jeder Rückflug trifft durchquerte Gegner einmal für <style=cIsDamage>150 % Schaden</style>; Wände stoppen ihn. Positioniere dich neu, um die Rückflugbahnen auszurichten.\n\nProc-Koeffizient: <style=cIsDamage>0,5 pro Rückflug</style>. Kritische Ursprungstreffer erzeugen kritische Rückflüge. Heilt dich um <style=cIsHealing>10 % des tatsächlich verursachten Rückrufschadens</style>. Benötigt mindestens einen Bolzenschatten.",SpecialIcon,25,1,true),ZeroUnlocks.PinUnlock),
                Variant(Skill<ZeroApexState>("ZERO_APEX","Wilde Jagd",ZeroApex.ApexText,ZeroApex.ApexIcon,35,1,true,"HunterBuff"),ZeroUnlocks.ApexUnlock));
            // The network state machine keeps its own array of machines to sync, so added machines
            // have to be appended to it.
            NetworkStateMachine networkMachines=BodyPrefab.GetComponent<NetworkStateMachine>();
            foreach(EntityStateMachine machine in BodyPrefab.GetComponents<EntityStateMachine>())
            {
                // The Body machine idles in GenericCharacterMain, so movement works when no skill
                // state is active.
                if(machine.customName=="Body")
                {
                    machine.initialStateType=new SerializableEntityStateType(typeof(GenericCharacterMain));
                    machine.mainStateType=machine.initialStateType;
                }
                else
                {
                    // Every other existing machine, such as Weapon, rests in Idle.
                    machine.initialStateType=new SerializableEntityStateType(typeof(Idle));
                    machine.mainStateType=machine.initialStateType;
                }
            }
            // The three added machines are created after the loop, so they are never visited by it
            // and set their Idle states here.
            EntityStateMachine buff=BodyPrefab.AddComponent<EntityStateMachine>();
            buff.customName="HunterBuff";buff.initialStateType=new SerializableEntityStateType(typeof(Idle));buff.mainStateType=new SerializableEntityStateType(typeof(Idle));
            // The private stateMachines array is copied into a list, extended with each new
            // machine and written back, because an array cannot grow in place.
            FieldInfo machineField=typeof(NetworkStateMachine).GetField("stateMachines",Flags);
            List<EntityStateMachine> networkMachineList=new List<EntityStateMachine>((EntityStateMachine[])machineField.GetValue(networkMachines));
            networkMachineList.Add(buff);
            EntityStateMachine glide=BodyPrefab.AddComponent<EntityStateMachine>();
            glide.customName="ZeroGlide";glide.initialStateType=new SerializableEntityStateType(typeof(Idle));glide.mainStateType=new SerializableEntityStateType(typeof(Idle));
            networkMachineList.Add(glide);
            EntityStateMachine hook=BodyPrefab.AddComponent<EntityStateMachine>();
            hook.customName="HunterHook";hook.initialStateType=new SerializableEntityStateType(typeof(Idle));hook.mainStateType=new SerializableEntityStateType(typeof(Idle));
            networkMachineList.Add(hook);
            // Without writing the array back, the HunterBuff, ZeroGlide and HunterHook machines
            // would exist on the body but would not be synced over the network.
            machineField.SetValue(networkMachines,networkMachineList.ToArray());
            // ZeroApex.Attach and the added components must be on the prefab before AddBody,
            // because clones of the prefab copy whatever it holds at that point.
            BodyPrefab.AddComponent<ZeroDabInput>();BodyPrefab.AddComponent<ZeroController>();ZeroApex.Attach(BodyPrefab);BodyPrefab.AddComponent<ZeroRecall>();
            ZeroModel.BuildWorld(BodyPrefab);
            // The body is registered only after all components and the model are in place.
            R2API.ContentAddition.AddBody(BodyPrefab);
            DisplayPrefab=PrefabAPI.CreateEmptyPrefab("ZeroDisplay",false);
            // The display model is a copy of the body's model, taken after BuildWorld has run, so
            // it matches the in-game look.
            GameObject model=UnityEngine.Object.Instantiate(BodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject,DisplayPrefab.transform,false);model.name="ZeroDisplayModel";
            // The copied CharacterModel is detached from the body and disabled, so the lobby copy
            // does not try to drive a body it does not have.
            CharacterModel mdl=model.GetComponent<CharacterModel>();if(mdl){mdl.body=null;mdl.enabled=false;}
            // Colliders are removed, including those on inactive children, so the display copy has
            // no physics presence.
            foreach(Collider collider in model.GetComponentsInChildren<Collider>(true))UnityEngine.Object.DestroyImmediate(collider);
            ZeroModel display=model.GetComponent<ZeroModel>();display.Display=true;
            // The survivor is locked behind ZeroCharacterUnlock.Def and reuses the body prefab,
            // display prefab and Burgundy color built above.
            Survivor=ScriptableObject.CreateInstance<SurvivorDef>();Survivor.cachedName="Zero";Survivor.bodyPrefab=BodyPrefab;Survivor.displayPrefab=DisplayPrefab;Survivor.displayNameToken="ZERO_NAME";Survivor.descriptionToken="ZERO_DESCRIPTION";Survivor.outroFlavorToken="ZERO_OUTRO";Survivor.mainEndingEscapeFailureFlavorToken="ZERO_FAIL";Survivor.primaryColor=Burgundy;Survivor.desiredSortPosition=50;Survivor.unlockableDef=ZeroCharacterUnlock.Def;R2API.ContentAddition.AddSurvivorDef(Survivor);
            ZeroLocale.Add("ZERO_NAME","Zíro");ZeroLocale.Add("ZERO_SUBTITLE","Der verhüllte Jäger");
            ZeroLocale.Add("ZERO_DESCRIPTION","Zíro jagt mit zwei Handarmbrüsten und frei gezielten Bolzen.\n\n<style=cIsUtility>Rückzug</style> eröffnet mit einem Rückwärtssprung einen neuen Angriffswinkel und betäubt Gegner am Absprungort. Schalte Tarnung und Jägerhaken als alternative Bewegung frei. Direkte Primärtreffer stapeln Übermut: mehr verursachter Schaden, aber auch mehr erlittener Schaden.\n\n<style=cIsDamage>Durchbohren</style> durchschlägt Gegner mit beiden Waffen und verursacht Blutung. <style=cIsDamage>Flammengrab</style> lässt die Bolzenschatten in Gegnern in Flammen aufgehen.\n\nSchalte <style=cIsDamage>Pfeilsturm</style>, <style=cIsDamage>Schattenrückruf</style> und <style=cIsDamage>Wilde Jagd</style> als alternative Fähigkeiten frei.");
            ZeroLocale.Add("ZERO_OUTRO","…und so verschwand er, ehe sein Name fiel.");
            ZeroLocale.Add("ZERO_FAIL","…und seine Spur verlor sich im Schatten.");
            ZeroLocale.Add("ZERO_SKIN_NAME","Nachtjäger");
            ZeroLocale.Add("ZERO_BODY_NAME","Zíro");
            ZeroLocale.Add("ZERO_BODY_LORE","Der Mantel trägt die Spuren vieler Jagden. Unter der Kapuze wartet kein Versprechen, nur Geduld. Zwei Armbrüste, gespannte Sehnen und ein Name, den niemand laut ausspricht: Zíro.");
            // An AI master is cloned from Commando's monster master and pointed at this body. If
            // that prefab is missing, the step is skipped silently.
            GameObject humanoidMaster=LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster");
            if(humanoidMaster){GameObject master=PrefabAPI.InstantiateClone(humanoidMaster,"ZeroMonsterMaster",true);master.GetComponent<CharacterMaster>().bodyPrefab=BodyPrefab;R2API.ContentAddition.AddMaster(master);}
        }
        /// <summary>
        /// MakeBolt sets procCoefficient to 1, so VolleyBolt's 0.7 has to be assigned after it is
        /// built.
        /// </summary>
        static void BuildProjectiles(){Bolt=MakeBolt("ZeroNightBolt",false);VolleyBolt=MakeBolt("ZeroVolleyBolt",false);VolleyBolt.GetComponent<ProjectileController>().procCoefficient=0.7f;HeavyBolt=MakeBolt("ZeroImpaleBolt",true);}
        static GameObject MakeBolt(string name,bool heavy){
            // Each bolt is a networked clone of the game's Arrow projectile.
            GameObject p=PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/Arrow"),name,true);
            // The components are copied into a list first, because destroying them while iterating
            // the live array would change what is being enumerated.
            foreach(MonoBehaviour component in new List<MonoBehaviour>(p.GetComponents<MonoBehaviour>()))
            {
                string type=component.GetType().Name;
                // Removes, by name match, the components for homing, targeting, sticking and
                // overlap hits, so the bolt flies straight and hits through
                // ProjectileSingleTargetImpact alone.
                if(type.Contains("Steer")||type.Contains("TargetFinder")||type=="ProjectileTargetComponent"||type.Contains("StickOnImpact")||type.Contains("OverlapAttack")) UnityEngine.Object.DestroyImmediate(component);
            }
            ProjectileSimple motion=p.GetComponent<ProjectileSimple>();
            if(!motion)motion=p.AddComponent<ProjectileSimple>();
            // Heavy bolts fly at 100 and others at 140 units per second. With a lifetime of 8
            // seconds, a light bolt covers at most 140 × 8 = 1120 units.
            motion.desiredForwardSpeed=heavy?100:140;motion.lifetime=8;motion.oscillate=false;
            // With gravity off, the bolt flies in a straight line. Continuous dynamic collision
            // detection keeps fast bolts from passing through thin colliders between physics
            // steps.
            Rigidbody body=p.GetComponent<Rigidbody>();if(body){body.useGravity=false;body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;}
            ProjectileController controller=p.GetComponent<ProjectileController>();controller.procCoefficient=1f;
            // A custom ghost is built as the visual. It is set both as ghostPrefab and through the
            // private direct reference, with the address cleared, so the Arrow's original visual
            // is not loaded in its place.
            GameObject ghost=PrefabAPI.CreateEmptyPrefab(name+"Ghost",false);ghost.AddComponent<ProjectileGhostController>();ZeroGeometry.Bolt(ghost.transform,heavy,true,true);controller.ghostPrefab=ghost;controller.ghostPrefabAddress=null;AssetOrDirectReference<GameObject> reference=new AssetOrDirectReference<GameObject>();reference.directRef=ghost;typeof(ProjectileController).GetField("ghostAssetOrDirectReference",Flags).SetValue(controller,reference);
            ProjectileSingleTargetImpact impact=p.GetComponent<ProjectileSingleTargetImpact>();
            if(!impact)impact=p.AddComponent<ProjectileSingleTargetImpact>();
            // Hitting terrain, or a target that is no longer alive, destroys the bolt.
            impact.destroyOnWorld=true;
            impact.destroyWhenNotAlive=true;
            // This marker lets Damage recognise hits from these bolts through
            // damageInfo.inflictor.
            p.AddComponent<ZeroProjectileMetadata>();
            R2API.ContentAddition.AddProjectile(p);return p;
        }
        /// <summary>
        /// Runs on the server for every damage event. The guard drops rejected or zero-damage hits
        /// and hits without a victim body, and keeps only attackers whose object name contains
        /// "ZeroBody", which also matches clone names.
        /// </summary>
        static void Damage(DamageReport report)
        {
            if(!NetworkServer.active||report.damageInfo==null||report.damageInfo.rejected||report.damageDealt<=0||!report.attackerBody||report.attackerBody.name.IndexOf("ZeroBody",StringComparison.Ordinal)<0||!report.victimBody)return;
            // Recall hits heal 10% of the damage, capped at the victim's combined health before
            // the hit. Example: 300 dealt to a target with 120 health gives min(300, 120) × 0.1 =
            // 12 healing. DoT ticks, hits with a proc chain, same-team hits and dead attackers are
            // excluded.
            if(DamageAPI.HasModdedDamageType(report.damageInfo,RecallDamage)&&report.attackerTeamIndex!=report.victimTeamIndex&&report.damageInfo.dotIndex==DotController.DotIndex.None&&report.damageInfo.procChainMask.mask==0u&&report.attackerBody.healthComponent&&report.attackerBody.healthComponent.alive){float healed=Mathf.Min(report.damageDealt,Mathf.Max(0,report.combinedHealthBeforeDamage));report.attackerBody.healthComponent.Heal(healed*0.1f,default(ProcChainMask),true);}
            ZeroProjectileMetadata metadata=report.damageInfo.inflictor?report.damageInfo.inflictor.GetComponent<ZeroProjectileMetadata>():null;
            // A hit from any bolt carrying the marker feeds ZeroController.Embolden and, when
            // ZeroRecall is present, ZeroRecall.Capture.
            if(metadata){report.attackerBody.GetComponent<ZeroController>().Embolden(report);ZeroRecall recall=report.attackerBody.GetComponent<ZeroRecall>();if(recall)recall.Capture(report);}
            if(DamageAPI.HasModdedDamageType(report.damageInfo,PinDamage)&&report.attackerTeamIndex!=report.victimTeamIndex)
            {
                CharacterMotor motor=report.victimBody.characterMotor;
                // Only non-champion enemies with a motor and mass up to 500 can be pinned. An
                // existing ZeroWallPin is reused, so repeated hits restart it rather than
                // stacking.
                if(motor&&!report.victimBody.isChampion&&motor.mass<=500)
                {
                    ZeroWallPin pin=report.victimBody.GetComponent<ZeroWallPin>();
                    if(!pin)pin=report.victimBody.gameObject.AddComponent<ZeroWallPin>();
                    pin.Begin(report);
                }
            }
        }
        public static bool IsZero(CharacterBody body)=>body&&body.name.StartsWith("ZeroBody",StringComparison.Ordinal);
        /// <summary>
        /// When ZeroFirstPerson.TryAim supplies a ray, that ray is used; otherwise the input bank's
        /// aim origin and direction are used.
        /// </summary>
        public static Ray Aim(CharacterBody body)
        {
            Ray firstPerson;
            return ZeroFirstPerson.TryAim(body,out firstPerson)?firstPerson:new Ray(body.inputBank.aimOrigin,body.inputBank.aimDirection);
        }
    }
}
