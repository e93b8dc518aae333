/*
 * Decides when Zero's two Mithrix-kill skin achievements are granted. Static checks read the run's
 * difficulty, rule-book choices and enabled artifacts. A server-side death listener applies them
 * when the victim's body index matches BrotherHurtBody. ZeroWinAchievement ties each client
 * achievement to playing ZeroBody and turns server tracking on and off with that requirement. The
 * two registered achievements pair it with ZeroAshServer or ZeroMoonServer, which differ only in
 * which checks Ok combines.
 */
using RoR2;
using UnityEngine;

namespace ZeroHunter;

public static class ZeroRules
{
    /// <summary>
    /// Returns null when the rule id is not in RuleCatalog; otherwise returns the choice currently
    /// set in the run's rule book.
    /// </summary>
    public static RuleChoiceDef Choice(Run run, string rule)
    {
        var def = RuleCatalog.FindRuleDef(rule);
        return def != null ? run.ruleBook.GetRuleChoice(def) : null;
    }
    public static bool Albtraum(Run run)
    {
        // A null or destroyed run fails the Unity bool test, so the result is false.
        var difficulty = run ? DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty) : null;
        return difficulty != null && difficulty.nameToken == "RISKHUB_ALBTRAUM_NAME";
    }
    public static bool MaxKarma(Run run)
    {
        var rule = RuleCatalog.FindRuleDef("Karma.InitialLevel");
        var choice = rule != null ? run.ruleBook.GetRuleChoice(rule) : null;
        // Maximum karma means the selected choice is the same object as the last entry of the
        // rule's choices. For example, with 5 choices only choices[4] passes.
        return rule != null && choice != null && choice == rule.choices[rule.choices.Count - 1];
    }
    public static bool Players16(Run run)
    {
        var choice = Choice(run, "RiskHub.SimulatedPlayers");
        return choice != null && choice.localName == "Players16";
    }
    public static bool NoArtifacts()
    {
        // Returns false at the first enabled artifact. With no RunArtifactManager instance, no
        // artifact counts as enabled and the result is true.
        for (var i = 0; i < ArtifactCatalog.artifactCount; i++)
        {
            var a = ArtifactCatalog.GetArtifactDef((ArtifactIndex)i);
            if (a && RunArtifactManager.instance && RunArtifactManager.instance.IsArtifactEnabled(a)) return false;
        }
        return true;
    }
    /// <summary>
    /// False for a null report or a missing victim body. The body index is looked up by name on
    /// every call.
    /// </summary>
    public static bool Mithrix(DamageReport r) => r != null && r.victimBody && r.victimBody.bodyIndex == BodyCatalog.FindBodyIndex("BrotherHurtBody");
}
public abstract class ZeroWinAchievement : RoR2.Achievements.BaseAchievement
{
    protected override RoR2.BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("ZeroBody");
    protected override void OnBodyRequirementMet() { base.OnBodyRequirementMet(); SetServerTracked(true); }
    protected override void OnBodyRequirementBroken() { SetServerTracked(false); base.OnBodyRequirementBroken(); }
}
public abstract class ZeroMithrixServer : RoR2.Achievements.BaseServerAchievement
{
    /// <summary>
    /// Set once per tracker instance, so later qualifying kills do not call Grant again.
    /// </summary>
    bool granted;
    protected abstract bool Ok(Run run);
    protected virtual bool NeedsZero => true;
    public override void OnInstall() { base.OnInstall(); GlobalEventManager.onCharacterDeathGlobal += Death; }
    public override void OnUninstall() { GlobalEventManager.onCharacterDeathGlobal -= Death; base.OnUninstall(); }
    void Death(DamageReport r)
    {
        // Runs for every character death in the game, so the cheapest rejections come first.
        if (granted || !ZeroRules.Mithrix(r) || !Run.instance) return;
        if (NeedsZero)
        {
            var cur = GetCurrentBody();
            if (!cur || !Plugin.IsZero(cur)) return;
        }
        if (!Ok(Run.instance)) return;
        // The flag is set before Grant, so a death event arriving during or after the grant exits
        // at the first check.
        granted = true;
        Grant();
    }
}
public sealed class ZeroAshServer : ZeroMithrixServer { protected override bool Ok(Run run) => ZeroRules.Albtraum(run); }
public sealed class ZeroMoonServer : ZeroMithrixServer { protected override bool Ok(Run run) => ZeroRules.Albtraum(run) && ZeroRules.Players16(run) && ZeroRules.MaxKarma(run) && ZeroRules.NoArtifacts(); }
/// <summary>
/// Links the achievement id to its reward unlockable id and names the server tracker type.
/// </summary>
[RoR2.RegisterAchievement(ZeroSkins.AshAchievement, ZeroSkins.AshReward, null, 0u, typeof(ZeroAshServer))] public sealed class ZeroAshAchievement : ZeroWinAchievement { }
[RoR2.RegisterAchievement(ZeroSkins.MoonAchievement, ZeroSkins.MoonReward, null, 0u, typeof(ZeroMoonServer))] public sealed class ZeroMoonAchievement : ZeroWinAchievement { }
