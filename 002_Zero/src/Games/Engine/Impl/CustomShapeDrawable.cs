/*
 * Shape drawable that paints its shape twice: filled in one color, then outlined in another on
 * top.
 */
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;

namespace Zero.Games.Engine.Impl
{
    public class CustomShapeDrawable : Android.Graphics.Drawables.ShapeDrawable
    {
        private readonly Paint _fillpaint;
        private readonly Paint _strokepaint;

        public CustomShapeDrawable(Shape s, Android.Graphics.Color fill, Android.Graphics.Color stroke, int strokeWidth)
            : base(s)
        {
            // The fill paint copies the drawable's own Paint, and the stroke paint copies the fill
            // so it shares its other settings before switching to stroke style.
            _fillpaint = new Paint(Paint);
            _fillpaint.Color = fill;

            _strokepaint = new Paint(_fillpaint);
            _strokepaint.SetStyle(Paint.Style.Stroke);
            _strokepaint.StrokeWidth = strokeWidth;
            _strokepaint.Color = stroke;
        }

        protected override void OnDraw(Shape shape, Canvas canvas, Paint paint)
        {
            shape.Draw(canvas, _fillpaint);
            shape.Draw(canvas, _strokepaint);
        }
    }
}
