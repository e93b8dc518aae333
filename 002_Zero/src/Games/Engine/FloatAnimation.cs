/*
 * Float animation whose blend returns to at p = 0 and from at p = 1; from 0, to 8 and p = 0.25
 * give 6.
 */
namespace Zero.Games.Engine
{
    class FloatAnimation : SimpleAnimation<float>
    {
        public FloatAnimation(object target, Setter setter, int duration, int delay, float from, float to)
            :base(target, setter, duration, delay, from, to, Calc)
        {
        }

        static float Calc(float from, float to, float p)
        {
            return from * p + (1 - p) * to;
        }
    }
}
