/*
 * Creates Zero's skill unlockables and the German names and descriptions of their achievements. It
 * also registers each client achievement with the server tracker type that judges it. Register
 * first hooks the one-time hook revocation, then creates the UnlockableDefs whose cachedName
 * values match the reward ids in the attributes. A per-profile flag in the plugin's config ensures
 * the hook reward and its achievement are taken back at most once for each profile.
 */
using System;
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.Achievements;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace ZeroHunter;

public static class ZeroUnlocks
{
    public const string BoltAchievement = "EllaDorZeroAusDemSchatten";
    public const string PinAchievement = "EllaDorZeroElitenjaeger";
    public const string BoltReward = "Skills.Zero.Nachtbolzen";
    public const string PinReward = "Skills.Zero.Pfaehlen";
    public const string CloakAchievement = "EllaDorZeroTaktischerRueckzug";
    public const string HookAchievement = "EllaDorZeroWegbereiter";
    public const string CloakReward = "Skills.Zero.Abtauchen";
    public const string HookReward = "Skills.Zero.Jaegerhaken";
    public const string SalveAchievement = "EllaDorZeroJagdrausch";
    public const string ApexAchievement = "EllaDorZeroKeineZweiteChance";
    public const string SalveReward = "Skills.Zero.Salve";
    public const string ApexReward = "Skills.Zero.ApexInstinkt";
    public const string GlideAchievement = "EllaDorZeroLuftjagd";
    public const string GlideReward = "Skills.Zero.Gleiten";
    public static UnlockableDef GlideUnlock;

    public static UnlockableDef BoltUnlock, PinUnlock, CloakUnlock, HookUnlock, SalveUnlock, ApexUnlock;
    /// <summary>
    /// True only when a Run instance exists, has not been destroyed and is enabled.
    /// </summary>
    public static bool MissionActive => Run.instance && Run.instance.enabled;

    public static void Register()
    {
        // Hooked before anything else, so users who sign in later are handled too.
        RevokeHookOnce();
        GlideUnlock = Create(GlideReward, "ZERO_GLIDE_NAME", ZeroIcons.Make(12));
        Text(GlideAchievement, "Zíro: Luftjagd",
            "Reiße als Zíro mit einem einzigen Flammengrab oder Schattenrückruf 100 Bolzenschatten gleichzeitig aus Gegnern.");
        BoltUnlock = Create(BoltReward, "ZERO_BOLT_NAME", ZeroIcons.Make(8));
        PinUnlock = Create(PinReward, "ZERO_SPECIAL_NAME", ZeroIcons.Make(3));
        CloakUnlock = Create(CloakReward, "ZERO_UTILITY_NAME", Plugin.UtilityIcon);
        HookUnlock = Create(HookReward, "ZERO_HOOK_NAME", ZeroIcons.Make(11));
        SalveUnlock = Create(SalveReward, "ZERO_SALVE_NAME", ZeroApex.SalveIcon);
        ApexUnlock = Create(ApexReward, "ZERO_APEX_NAME", ZeroApex.ApexIcon);
        Text(SalveAchievement, "Zíro: Jagdrausch",
            "Lande als Zíro innerhalb von 10 Sekunden 20 kritische Treffer mit deinen eigenen Fähigkeiten. Einzelne Bolzen zählen; Item-Procs und Schaden über Zeit zählen nicht.");
        Text(ApexAchievement, "Zíro: Keine zweite Chance",
            "Besiege als Zíro die Teleporterboss-Gruppe, ohne vom Aktivieren des Teleporters bis zum Boss-Sieg Schaden zu nehmen. Verwende nur Zwillingsbolzen als Schadensfähigkeit und triff damit mindestens einen Teleporterboss. Abtauchen, Jägerhaken und passive Items sind erlaubt; Rückzug, andere Schadensfähigkeiten und offensiver Ausrüstungsschaden machen den Versuch ungültig.");
        Text(BoltAchievement, "Zíro: Aus dem Schatten",
            "Triff als Zíro einen einzelnen Gegner innerhalb von 3 Sekunden mit 40 Bolzen. Item-Procs, Schaden über Zeit und Bolzenschatten zählen nicht.");
        Text(PinAchievement, "Zíro: Gnadenstoß",
            "Gib als Zíro in einem Run 5 Bossen den Todesstoß mit Flammengrab (Feuerstoß oder sein Brand), das mindestens 10 Bolzenschatten aus dem jeweiligen Boss gerissen hat.");
        Text(CloakAchievement, "Zíro: Taktischer Rückzug",
            "Töte als Zíro 5 Gegner in einem einzigen Rückzug-Sprung, bevor du wieder landest.");
        Text(HookAchievement, "Zíro: Wegbereiter",
            "Lege als Zíro in einem Run insgesamt 100 km in der Luft zurück, ohne den Boden zu berühren. Jede Strecke zählt, solange du nicht stehst; Rückzug und Abtauchen zählen mit.");
    }

    public static void RevokeHookOnce()
    {
        // There are two triggers: each later sign-in, and every user already signed in once the
        // application has loaded. The config flag makes repeat calls for the same profile return
        // early.
        LocalUserManager.onUserSignIn += RevokeHook;
        RoR2Application.onLoad += () => { foreach (var user in LocalUserManager.readOnlyLocalUsersList) RevokeHook(user); };
    }
    static void RevokeHook(LocalUser user)
    {
        // Any exception is only logged as a warning. If it is thrown before the flag is written,
        // the revocation is tried again on the next trigger.
        try
        {
            var profile = user?.userProfile;
            if (profile == null || !Plugin.Instance) return;
            // The key is per profile file name under the Intern section and defaults to false;
            // once true, that profile is skipped.
            var setting = Plugin.Instance.Config.Bind<bool>("Intern", profile.fileName + ".RevokeHook01011", false, "Intern: einmalige Rücknahme des Jägerhakens.");
            if (setting.Value) return;
            var unlock = UnlockableCatalog.GetUnlockableDef(HookReward);
            // If the catalog does not know the hook unlockable, it returns before setting the
            // flag, so a later trigger retries.
            if (!unlock) return;
            // Each is revoked only if present, but the flag is set either way, so a profile that
            // never had the reward is marked done too.
            if (profile.HasUnlockable(unlock)) profile.RevokeUnlockable(unlock);
            if (profile.HasAchievement(HookAchievement)) profile.RevokeAchievement(HookAchievement);
            setting.Value = true;
            // The config is written immediately, so the flag survives even if the profile save is
            // delayed.
            Plugin.Instance.Config.Save();
            profile.RequestEventualSave();
            Debug.Log("[Zero] Jägerhaken zurückgenommen.");
        }
        catch (Exception ex) { Debug.LogWarning("[Zero] " + ex.Message); }
    }
    /// <summary>
    /// cachedName must match the reward string in the RegisterAchievement attributes below for the
    /// achievement to grant this def.
    /// </summary>
    static UnlockableDef Create(string id, string name, Sprite icon)
    {
        var def = ScriptableObject.CreateInstance<UnlockableDef>();
        def.cachedName = id;
        def.nameToken = name;
        def.achievementIcon = icon;
        ContentAddition.AddUnlockableDef(def);
        return def;
    }
    static void Text(string id, string name, string description)
    {
        // The key takes the form ACHIEVEMENT_<ID in upper case>_NAME or _DESCRIPTION, for example
        // ACHIEVEMENT_ELLADORZEROLUFTJAGD_NAME.
        var token = "ACHIEVEMENT_" + id.ToUpperInvariant();
        // Produces keys such as ACHIEVEMENT_<ID>_NAME and _DESCRIPTION through ZeroLocale.Add.
        ZeroLocale.Add(token + "_NAME", name);
        ZeroLocale.Add(token + "_DESCRIPTION", description);
    }
}

public abstract class ZeroAchievement : BaseAchievement
{
    protected override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("ZeroBody");
    /// <summary>
    /// Server tracking starts after the base call once the player is on ZeroBody. It stops before
    /// the base call when the requirement breaks, so server trackers only count while playing Zero.
    /// </summary>
    protected override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
    protected override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }
}

/// <summary>
/// Each attribute links an achievement id to its reward unlockable id and names the server tracker
/// type that evaluates the challenge.
/// </summary>
[RegisterAchievement(ZeroUnlocks.SalveAchievement, ZeroUnlocks.SalveReward, null, 0u, typeof(ZeroSalveServerAchievement))]
public sealed class ZeroSalveAchievement : ZeroAchievement { }
[RegisterAchievement(ZeroUnlocks.ApexAchievement, ZeroUnlocks.ApexReward, null, 0u, typeof(ZeroApexServerAchievement))]
public sealed class ZeroApexAchievement : ZeroAchievement { }
[RegisterAchievement(ZeroUnlocks.BoltAchievement, ZeroUnlocks.BoltReward, null, 0u, typeof(ZeroBoltStormAchievement))]
public sealed class ZeroBoltAchievement : ZeroAchievement { }
[RegisterAchievement(ZeroUnlocks.PinAchievement, ZeroUnlocks.PinReward, null, 0u, typeof(ZeroBossFinisherAchievement))]
public sealed class ZeroPinAchievement : ZeroAchievement { }
[RegisterAchievement(ZeroUnlocks.CloakAchievement, ZeroUnlocks.CloakReward, null, 0u, typeof(ZeroDisengageAchievement))]
public sealed class ZeroCloakAchievement : ZeroAchievement { }
[RegisterAchievement(ZeroUnlocks.HookAchievement, ZeroUnlocks.HookReward, null, 0u, typeof(ZeroAirDistanceAchievement))]
public sealed class ZeroHookAchievement : ZeroAchievement { }
