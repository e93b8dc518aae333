// Stand-in for another mod that the survivor's and two skins' unlocks name and that is not in the
// repository: it adds the difficulty "RISKHUB_ALBTRAUM_NAME" and the rules "Karma.InitialLevel"
// and "RiskHub.SimulatedPlayers" to the game's catalogs, as that mod would when it loads. Only
// the names the plugin reads come from it; the other choices are made up here.
using RoR2;

public static class RiskHub
{
    public static void Register()
    {
        DifficultyCatalog.Defs.Add(new DifficultyDef { nameToken = "RISKHUB_ALBTRAUM_NAME", scalingValue = 4 });
        RuleCatalog.Add("Karma.InitialLevel", "Level0", "Level1", "Level2", "Level3");
        RuleCatalog.Add("RiskHub.SimulatedPlayers", "Players1", "Players2", "Players4", "Players8", "Players16");
    }
}
