/*
 * Animates a Vector2 by blending two values: Calc returns f*p + t*(1 - p), so p = 0.25 gives a
 * quarter of f plus three quarters of t.
 */
using System.Linq;

namespace Zero.Games.Engine
{
    public class Vector2Animation : SimpleAnimation<Vector2>
    {
        public Vector2Animation(object target, Setter setter, int duration, int delay, Vector2 from, Vector2 to)
            : base(target, setter, duration, delay, from, to, Calc)
        {
        }

        private static Vector2 Calc(Vector2 f, Vector2 t, float p)
        {
            return (f*p) + (t*(1 - p));
        }
    }
}
