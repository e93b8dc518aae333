/*
 * Reads the hunter's tuning numbers from the BepInEx config once and keeps them in static fields
 * that the skill code reads. Load binds each setting through Value, which adds a restart note and
 * the allowed range to the description, records the entry in Entries and returns its current
 * value. Percent settings are divided by 100 on the way in, so those fields hold coefficients. P
 * and N turn numbers back into short invariant-culture text.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Globalization;
namespace ZeroHunter
{
    public static class HunterBalance
    {
        /// <summary>
        /// Snapshots taken by Load: they stay zero until Load runs and do not follow later edits of
        /// the entries. A field whose value is divided in Load is a coefficient, so PierceDamage at
        /// the default 250 holds 2.5.
        /// </summary>
        public static float HookPullSpeed, HookArriveDistance, HookMissCooldown, PierceDamage, StormDamage, StormRate, StormDuration, StormAngle, StormCooldown, DisengageDamage, DisengageRadius, DisengageDistance, DisengageCooldown, HuntDuration, HuntCooldown, HuntSpeed;
        public static float HookRange, HookCooldown, HuntBurnBase, HuntBurnPerStack, HuntBurnDot, GlideDuration, GlideFall, GlideCooldown, GlideBoost, DiveSpeed;
        /// <summary>
        /// Every entry bound by Value, in binding order. Nothing here clears it, so each Load call
        /// appends another full set.
        /// </summary>
        public static readonly List<ConfigEntry<float>> Entries = new List<ConfigEntry<float>>();
        /// <summary>
        /// Must run before any skill reads the fields. The group and name strings are the config
        /// keys, so renaming one creates a new setting that starts at its default.
        /// </summary>
        public static void Load(ConfigFile config)
        {
            PierceDamage = Value(config, "Durchbohren", "Schaden pro Bolzen", 250, 1, 2000, "Prozent Grundschaden pro Bolzen. Zwei durchbohrende Bolzen.") / 100;
            StormDamage = Value(config, "Pfeilsturm", "Schaden pro Bolzen", 70, 1, 1000, "Prozent Grundschaden pro Bolzen. Proc-Koeffizient 0,4.") / 100;
            StormRate = Value(config, "Pfeilsturm", "Bolzen pro Sekunde", 14, 2, 40, "Gesamtrate beider Armbrüste bei Angriffstempo 1. Skaliert mit Angriffstempo.");
            StormDuration = Value(config, "Pfeilsturm", "Maximale Dauer", 5, .5f, 10, "Sekunden. Loslassen von M2 beendet den Sturm sofort.");
            StormAngle = Value(config, "Pfeilsturm", "Horizontaler Winkel", 40, 5, 90, "Gesamter horizontaler Fächerwinkel in Grad. Vertikale Streuung: 8 Grad.");
            StormCooldown = Value(config, "Pfeilsturm", "Abklingzeit", 10, 1, 60, "Sekunden ab Ende des Sturms.");
            DisengageDamage = Value(config, "Disengage", "Explosionsschaden", 250, 1, 2000, "Prozent Grundschaden am Absprungort. Betäubt 1 Sekunde.") / 100;
            DisengageRadius = Value(config, "Disengage", "Explosionsradius", 4, 1, 12, "Meter. Wände blockieren die Explosion.");
            DisengageDistance = Value(config, "Disengage", "Sprungweite", 12, 3, 25, "Ungefähre horizontale Sprungweite in Metern auf ebenem Gelände.");
            DisengageCooldown = Value(config, "Disengage", "Abklingzeit", 8, 1, 60, "Sekunden ab Ende des Sprungs.");
            HuntDuration = Value(config, "Flammengrab", "Dauer", 8, 1, 30, "(veraltet) Sekunden.");
            HuntCooldown = Value(config, "Flammengrab", "Abklingzeit", 20, 1, 90, "Sekunden nach dem Feuerstoß.");
            HuntBurnBase = Value(config, "Flammengrab", "Feuerstoß Grundschaden", 150, 0, 2000, "Prozent Grundschaden pro getroffenem Gegner.") / 100;
            HuntBurnPerStack = Value(config, "Flammengrab", "Feuerstoß pro Stapel", 80, 0, 1000, "Zusätzlicher Prozent-Grundschaden pro Bolzenschatten auf dem Gegner.") / 100;
            HuntBurnDot = Value(config, "Flammengrab", "Brand pro Stapel", 50, 0, 500, "Stärke des Brands pro Bolzenschatten in Prozent.") / 100;
            GlideDuration = Value(config, "Gleiten", "Dauer", 5, 1, 15, "Sekunden mit Flügeln.");
            GlideFall = Value(config, "Gleiten", "Sinkgeschwindigkeit", 2.5f, 0, 10, "Maximale Fallgeschwindigkeit in Metern pro Sekunde.");
            GlideCooldown = Value(config, "Gleiten", "Abklingzeit", 8, 1, 60, "Sekunden ab Ende des Gleitens.");
            GlideBoost = Value(config, "Gleiten", "Sprung-Schub", 10, 0, 40, "Zusätzlicher Schub (m/s) in Blickrichtung bei einem Sprung im Gleiten.");
            DiveSpeed = Value(config, "Abtauchen", "Dash-Distanz", 7, 2, 20, "Meter in Eingaberichtung.");
            HuntSpeed = Value(config, "Flammengrab", "Bewegungstempo", 20, 0, 100, "Zusätzliches Bewegungstempo in Prozent.") / 100;
            HookRange = Value(config, "Jägerhaken", "Reichweite", 60, 10, 100, "Meter. Nur Gelände, keine Gegner. Einmal drücken zum Einhaken, erneut drücken zum Abspringen.");
            HookCooldown = Value(config, "Jägerhaken", "Abklingzeit", 6, 1, 30, "Sekunden ab Lösen des Hakens.");
            HookPullSpeed = Value(config, "Jägerhaken", "Zuggeschwindigkeit", 9, 1, 40, "Meter pro Sekunde, mit denen das Seil Zíro automatisch heranzieht.");
            HookArriveDistance = Value(config, "Jägerhaken", "Loslassabstand", 2.5f, .5f, 10, "Ab diesem Abstand zum Anker löst sich der Haken automatisch.");
            HookMissCooldown = Value(config, "Jägerhaken", "AbklingzeitVerfehlt", 1, 0, 30, "Sekunden, wenn der Haken nichts getroffen hat.");
        }
        /// <summary>
        /// Binds one float setting with its default, lower and upper bound and description. Returns
        /// the value the config file holds now, or the default for a key that is new.
        /// </summary>
        static float Value(ConfigFile c, string group, string name, float value, float min, float max, string text)
        {
            var entry = c.Bind(group, name, value, new ConfigDescription(text + " Änderungen nach Spielneustart.", new AcceptableValueRange<float>(min, max)));
            Entries.Add(entry);
            return entry.Value;
        }
        /// <summary>
        /// Formats a coefficient as a percent with at most one decimal and a dot separator: 2.5
        /// gives "250 %" and 0.125 gives "12.5 %".
        /// </summary>
        public static string P(float coefficient) => (coefficient * 100).ToString("0.#", CultureInfo.InvariantCulture) + " %";
        /// <summary>
        /// Same format without scaling: 2.5 gives "2.5", 12 gives "12" and 0.04 gives "0".
        /// </summary>
        public static string N(float number) => number.ToString("0.#", CultureInfo.InvariantCulture);
    }
}
