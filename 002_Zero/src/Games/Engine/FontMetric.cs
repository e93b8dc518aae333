/*
 * Holds the vertical measures of a font. MaxHeight is Ascent minus Descent, so Ascent 20 with
 * Descent -5 gives 25, and ToString lists all five values.
 */
namespace Zero.Games.Engine {
    public class FontMetric {
        public FontMetric(float ascent, float descent, float capHeight, float xheight) {
            Ascent = ascent;
            Descent = descent;
            CapHeight = capHeight;
            xHeight = xheight;
        }

        public float Ascent { get; set; }
        public float Descent { get; set; }
        public float CapHeight { get; set; }
        public float xHeight { get; set; }

        public float MaxHeight {
            get { return Ascent - Descent; }
        }

        public override string ToString() {
            return string.Format("Ascent: {0}, Descent: {1}, CapHeight: {2}, xHeight: {3}, MaxHeight: {4}", Ascent, Descent, CapHeight, xHeight, MaxHeight);
        }
    }
}
