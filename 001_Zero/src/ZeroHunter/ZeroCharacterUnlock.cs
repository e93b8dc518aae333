/*
 * Defines the unlock for the selectable Zero and its achievement. The UnlockableDef is created on
 * first access to Def, which also registers it with ContentAddition and adds the achievement's
 * name and description strings. The achievement is tracked on the server by ZeroCharacterServer,
 * whose Ok requires both ZeroRules.Albtraum and ZeroRules.MaxKarma and whose NeedsZero is false.
 */
using R2API;
using RoR2;
using RoR2.Achievements;
using UnityEngine;

namespace ZeroHunter;

/// <summary>Freischaltung des wählbaren Zero: Mithrix auf Albtraum mit maximalem
/// Karma besiegen – mit irgendeinem Überlebenden.</summary>
public static class ZeroCharacterUnlock
{
    public const string Achievement = "EllaDorZeroCharacter";
    /// <summary>
    /// Must equal the cachedName given to the def, since the achievement names its reward by this
    /// string.
    /// </summary>
    public const string Reward = "Characters.Zero";
    static UnlockableDef def;

    public static UnlockableDef Def
    {
        get
        {
            // Unity's object check also treats a destroyed def as missing, so it would be created
            // and registered again.
            if (!def)
            {
                def = ScriptableObject.CreateInstance<UnlockableDef>();
                def.cachedName = Reward;
                def.nameToken = "ZERO_NAME";
                def.achievementIcon = ZeroIcons.Make(7);
                ContentAddition.AddUnlockableDef(def);

                ZeroLocale.Add("ACHIEVEMENT_ELLADORZEROCHARACTER_NAME", "Der verhüllte Jäger");
                ZeroLocale.Add("ACHIEVEMENT_ELLADORZEROCHARACTER_DESCRIPTION",
                    "Töte mit einem beliebigen Überlebenden Mithrix auf Albtraum mit maximalem Karma.");
            }
            return def;
        }
    }
}

/// <summary>Serverseitige Prüfung; gilt für jeden Überlebenden.</summary>
public sealed class ZeroCharacterServer : ZeroMithrixServer
{
    protected override bool NeedsZero => false;
    protected override bool Ok(Run run) => ZeroRules.Albtraum(run) && ZeroRules.MaxKarma(run);
}

/// <summary>
/// Links the achievement to the Reward unlockable, with no prerequisite achievement and
/// ZeroCharacterServer as its server-side tracker.
/// </summary>
[RegisterAchievement(ZeroCharacterUnlock.Achievement, ZeroCharacterUnlock.Reward, null, 0u, typeof(ZeroCharacterServer))]
public sealed class ZeroCharacterAchievement : BaseAchievement
{
    public override void OnInstall()
    {
        base.OnInstall();
        // Tracking is switched on after base setup and off before base teardown, mirroring each
        // other.
        SetServerTracked(true);
    }

    public override void OnUninstall()
    {
        SetServerTracked(false);
        base.OnUninstall();
    }
}
