/*
 * Adds one restart-required step slider to the Risk of Options menu for each entry in
 * HunterBalance.Entries, after setting the mod description, and takes each slider's bounds from
 * the entry's own accepted range.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;

namespace ZeroHunter
{
    public static class HunterOptions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register()
        {
            ModSettingsManager.SetModDescription("Jägerfähigkeiten: Testwerte für Schaden, Dauer, Abklingzeiten und Bewegung. Änderungen nach vollständigem Spielneustart.", "com.ellador.zero", "Zíro");
            foreach (var value in HunterBalance.Entries)
            {
                // Each entry must carry an AcceptableValueRange<float>, or this cast throws. A
                // range ending at 30 gets 0.5 steps, and one ending at 100 gets whole steps.
                var range = (AcceptableValueRange<float>)value.Description.AcceptableValues;
                // Coarser stride for broader ranges.
                StepSliderConfig slider = new StepSliderConfig
                {
                    min = range.MinValue,
                    max = range.MaxValue,
                    increment = range.MaxValue <= 30f ? 0.5f : 1f,
                    restartRequired = true
                };
                ModSettingsManager.AddOption(new StepSliderOption(value, slider), "com.ellador.zero", "Zíro");
            }
        }
    }
}
