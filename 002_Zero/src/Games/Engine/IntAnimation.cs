/*
 * Animates an int value by blending linearly between two endpoints.
 */
#region Using Directives


#endregion

namespace Zero.Games.Engine
{
    class IntAnimation : SimpleAnimation<int>
    {
        public IntAnimation(object target, Setter setter, int duration, int delay, int from, int to)
            : base(target, setter, duration, delay, from, to, Calc)
        {
          
        }

        static int Calc(int from, int to, float p)
        {
            // Weights from by p and to by 1 - p: from 0, to 100, p 0.25 gives 75.
            return (int)(from * p + (1.0f - p) * to);
        }
    }
}
