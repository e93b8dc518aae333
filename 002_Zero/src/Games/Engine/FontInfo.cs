/*
 * Builds an Android Paint for a font file and size, drawing white, antialiased, left-aligned text,
 * and derives line metrics from it. The typeface is loaded from app assets; if that throws, a
 * family name and a bold style are derived from the file name instead. The metrics come from the
 * paint's top and bottom extents and the measured heights of "H" and "x".
 */
using System;
using Android.Graphics;

namespace Zero.Games.Engine
{
    public class FontInfo : IFontInfo
    {
        private FontMetric _metric;

        public FontInfo(string name, int size)
        {
            Size = size;

            Paint = new Paint
                    {
                        AntiAlias = true,
                        Color = Android.Graphics.Color.Argb(255, 255, 255, 255),
                        TextSize = size,
                        SubpixelText = true,
                        Dither = true,
                        TextAlign =  Paint.Align.Left
                    };

            try
            {
                Paint.SetTypeface(Typeface.CreateFromAsset(Platform.Activity.Assets, name));
            }
            catch (Exception)
            {
                // For "fonts/MyFace-Bold.ttf" the name becomes "MyFace-Bold", "bold" is found at
                // index 7, and the family "MyFace-" is created in bold.
                name = name.Substring(name.LastIndexOf('/') + 1);
                var dot = name.IndexOf('.');
                if (dot >= 0) name = name.Substring(0, dot);

                var b = name.IndexOf("bold", StringComparison.OrdinalIgnoreCase);

                var style = TypefaceStyle.Normal;

                // The check is b > 0, so a name that begins with "bold" keeps the normal style.
                if (b > 0) style = TypefaceStyle.Bold;

                var fn = name;
                if (b > 0) fn = name.Substring(0, b);
                Paint.SetTypeface(Typeface.Create(fn, style));
            }
            Paint.ClearShadowLayer();

            // Android reports Top as negative above the baseline and Bottom as positive below it,
            // so the values passed in are negated.
            var m = Paint.GetFontMetrics();
            var tb = new Rect();
            Paint.GetTextBounds("x", 0, 1, tb);
            var minBaseHeight = tb.Height();
            Paint.GetTextBounds("H", 0, 1, tb);
            var maxBaseHeight = tb.Height();
            _metric = new FontMetric(-m.Top, -m.Bottom, maxBaseHeight, minBaseHeight);
        }

        public FontMetric Metric
        {
            get { return _metric; }
        }

        public Vector2 MeasureSize(string text)
        {
            var size = Paint.MeasureText(text);

            // Width is measured from the text, but height always comes from Metric.MaxHeight,
            // whatever the text contains.
            return new Vector2(size, Metric.MaxHeight);
        }

        #region Implementation of IFontInfo

        public Paint Paint { get; private set; }

        public int Size { get; private set; }

        #endregion
    }
}
