/*
 * Font wrapper that builds the real font through the factory on the first draw, measure or metric
 * request, and forwards every such call to it.
 */
using System;

namespace Zero.Games.Engine
{
    class LazyFont : IFont {
        private readonly Func<IFont> _factory;
        private IFont _font;

        public LazyFont(Func<IFont> factory) {
            _factory = factory;
        }

        /// <summary>
        /// Dispose and Reload act only on a font that has already been built and never call the
        /// factory.
        /// </summary>
        public void Dispose() {
            if(_font != null) _font.Dispose();
        }

        IFont Font {
            get {
                if(_font == null) _font = _factory.Invoke();
                return _font;
            }
        }

        public bool Loaded {
            // Reports false until the font has been built; assignments are ignored.
            get { return _font != null && _font.Loaded; }
            set { }
        }

        public void Reload() {
            if(_font != null) _font.Reload();
        }

        public void Draw(ICanvas canvas, float x, float y, string text, uint color, Effect effect = Effect.None) {
            Font.Draw(canvas, x, y, text, color, effect);
        }

        public void Draw(ICanvas canvas, Vector2 pos, string text, uint color, Effect effect = Effect.None) {
            Font.Draw(canvas, pos, text, color, effect);
        }

        public void Draw(ICanvas canvas, Vector2 pos, string text, uint colorA, uint colorB, Effect effect = Effect.None) {
            Font.Draw(canvas, pos, text, colorA, colorB, effect);
        }

        public Vector2 MeasureSize(string s) {
            return Font.MeasureSize(s);
        }

        public FontMetric FontMetric { get { return Font.FontMetric; } }
    }
}
