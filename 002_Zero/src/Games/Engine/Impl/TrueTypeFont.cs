/*
 * Android implementation of the TrueTypeFontBase hooks. It loads a typeface from the app's assets
 * into a white, anti-aliased Paint and reports font metrics and text widths from that Paint. It
 * draws runs of characters onto the texture canvas at the base class's current position plus the
 * baseline offset.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Zero.Games.Engine.Impl
{
    internal class TrueTypeFont : TrueTypeFontBase
    {
        private Android.Graphics.Paint _paint;

        public TrueTypeFont(EngineContext context, string path = null, int size = 28, bool bold = false, int width = 1024, int height = 256)
            : base(context, path, size, bold, width, height) {
        }

        /// <summary>
        /// The scale is the context's horizontal Ratio.
        /// </summary>
        protected override float Zoom {
            get {
                return _context.Ratio.X;
            }
        }

        protected override void Init(string path, int size, bool bold)
        {
            _paint = new Android.Graphics.Paint
                {
                    AntiAlias = true,
                    Color = Android.Graphics.Color.Argb(255, 255, 255, 255),
                    TextSize = size,
                    SubpixelText = true,
                    Dither = true,
                    TextAlign = Android.Graphics.Paint.Align.Left
                };

            _paint.SetTypeface(Android.Graphics.Typeface.CreateFromAsset(Platform.Activity.Assets, path));
            _paint.ClearShadowLayer();
        }

        protected override FontMetric GetFontMetric()
        {
            // Android reports ascent as a negative offset above the baseline and descent as a
            // positive one below it, and both are negated here. Capital and lowercase heights come
            // from the bounds of "H" and "x".
            var fm = _paint.GetFontMetrics();
            var b = new Android.Graphics.Rect();
            _paint.GetTextBounds("x", 0, 1, b);

            var lowerHeight = b.Height();

            _paint.GetTextBounds("H", 0, 1, b);
            var upperHeight = b.Height();

            return new FontMetric(-fm.Ascent, -fm.Descent, upperHeight, lowerHeight);
        }

        protected override Vector2 GetTextBounds(string chars, int index, int count)
        {
            // This Paint.MeasureText overload takes an end index, not a count, hence index +
            // count; the char[] overload below takes a count. The height is always the font's
            // maximum height, whatever the characters are.
            var width = _paint.MeasureText(chars, index, index + count);
            return new Vector2(width, FontMetric.MaxHeight);
        }

        protected override Vector2 GetTextBounds(char[] chars, int index, int count)
        {
            var width = _paint.MeasureText(chars, index, count);
            return new Vector2(width, FontMetric.MaxHeight);
        }

        protected override void Draw(char[] arr, int index, int ok)
        {
            _texture.Canvas.DrawText(arr, index, ok, _x, _y + _baseY, _paint);
        }

        protected override void ClearCanvas(DynamicTexture texture)
        {
            // Empties the canvas so the texture can be redrawn from an empty canvas.
            texture.Canvas.Clear(0, 0, 0, 0);
        }
    }
}
