/*
 * Maps a progress value t onto a value that moves from x at t = 0 to x + a at t = 1 along one of
 * several curves. GetFunc turns an Easing value into one of these three-argument delegates, so a
 * caller picks a curve once and then only passes numbers. The bounce curves are built from
 * parabolic pieces. EaseInBounce reuses the private single-argument EaseOutBounce by mirroring it.
 */
using System;

namespace Zero.Games.Engine
{
    /// <summary>
    /// Each curve returns x + a * f(t), with f(0) = 0 and f(1) = 1.
    /// </summary>
    internal static class AnimationEasing
    {
        /// <summary>
        /// Public and writable, so assigning another curve changes what GetFunc returns for
        /// Easing.Default from then on; delegates already handed out keep the old curve.
        /// </summary>
        public static Func<float, float, float, float> Default = Swing;

        public static Single Linear(Single x, Single a, Single t) { return x + (a) * t; }

        public static Single SquareIn(Single x, Single a, Single t) { return x + (a) * t * t; }

        /// <summary>
        /// Same curve as Swing, t(2 - t): t = 0.5 gives 0.75, so the value slows as it nears x + a.
        /// </summary>
        public static Single SquareOut(Single x, Single a, Single t) { return x + (a) * (2 - t) * t; }

        public static Single CubeIn(Single x, Single a, Single t) { return x + (a) * t * t * t; }

        public static Single CubeOut(Single x, Single a, Single t) { return x + (a) * ((t - 1) * (t - 1) * (t - 1) + 1); }

        /// <summary>
        /// The factor 2.70158t - 1.70158 is negative below t ≈ 0.63, so the value first dips below
        /// x before rising to x + a at t = 1.
        /// </summary>
        public static Single BackIn(Single x, Single a, Single t) { return x + (a) * t * t * (2.70158f * t - 1.70158f); }

        /// <summary>
        /// Shifting t down by one mirrors BackIn: at t = 0 the inner term is -1 + 1 = 0, and just
        /// before t = 1 the term exceeds 1, so the value overshoots x + a before settling.
        /// </summary>
        public static Single BackOut(Single x, Single a, Single t) { --t; return x + (a) * (t * t * (2.70158f * t + 1.70158f) + 1); }

        public static Single BounceIn(Single x, Single a, Single t)
        {
            // Three parabolic arcs over thirds of t. The first two return to zero at their ends:
            // 1/9 - 4(t - 1/6)² is zero at t = 0 and t = 1/3. The last arc rises from 0 to 1 as 3t
            // - 2 goes from 0 to 1.
            if (t < (0.33f))
            {
                t -= (1 / 6f);
                return x + (a) * (1 / 9f - t * t * 4);
            }
            if (t <= (0.66f))
            {
                t -= (0.5f);
                return x + (a) * (0.25f - t * t * 9);
            }
            t = 3 * t - 2;
            return x + (a) * (t * t);
        }

        public static Single BounceOut(Single x, Single a, Single t)
        {
            // 9t² reaches about 1 near t = 1/3, then the arcs dip to 0.75 at t = 0.5 and to 8/9 at
            // t = 5/6, ending at 1 when t = 1.
            if (t <= (0.33f)) return x + (a) * t * t * 9;
            if (t <= (0.66f))
            {
                t -= (0.5f);
                return x + (a) * (t * t * 9 + 0.75f);
            }
            t -= (5 / 6f);
            return x + (a) * (t * t * 4 + 8 / 9f);
        }

        public static Single EaseInBounce(Single x, Single a, Single t)
        {
            // Runs the private single-argument overload on 1 - t and flips the result, turning the
            // out-bounce into an in-bounce.
            var y = 1 - EaseOutBounce(1 - t);
            return x + (a) * y;
        }

        public static Single EaseOutBounce(Single x, Single a, Single t)
        {
            var y = EaseOutBounce(t);
            return x + (a) * y;
        }

        /// <summary>
        /// Four parabolic arcs share the 7.5625 factor and sit on rising floors (0.75, 0.9375,
        /// 0.984375), so each bounce is smaller than the last and t = 1 lands at 1.
        /// </summary>
        static Single EaseOutBounce(Single t)
        {
            if (t < (0.36363637f))
            {
                return (7.5625f * t * t) + (0);
            }

            if (t < (0.7272727272727273))
            {
                // The chained assignment shifts t and copies it, so the product is the shifted t
                // squared.
                var postFix = t -= (0.54545456f);
                return (7.5625f * (t) * postFix + 0.75f) + (0);
            }

            if (t < (0.9090909090909091))
            {
                var postFix = t -= (0.8181818f);
                return (7.5625f * (t) * postFix + 0.9375f) + (0);
            }

            {
                var postFix = t -= (0.95454544f);
                return (7.5625f * (t) * postFix + 0.984375f) + (0);
            }
        }

        public static Single EaseInSine(Single x, Single a, Single t)
        {
            // 1 - cos(tπ/2) is 0 at t = 0 and 1 at t = 1 and starts slowly; it is computed in
            // double and cast back.
            double y = -1 * Math.Cos(t * (Math.PI / 2)) + 1;
            return (Single)(x + (a) * y);
        }

        public static Single Swing(Single x, Single a, Single t)
        {
            Single y = -1f * t * (t - 2) + 0;
            return (Single)(x + (a) * y);
        }

        public static Func<Single, Single, Single, Single> GetFunc(Easing easing)
        {
            // For the EaseOutBounce case, the delegate conversion picks the three-argument
            // overload. Enum values with no case fall through to a NotSupportedException carrying
            // the value's name.
            switch (easing)
            {
                case Easing.Linear:
                    return Linear;
                case Easing.SquareIn:
                    return SquareIn;
                case Easing.SquareOut:
                    return SquareOut;
                case Easing.CubeOut:
                    return CubeOut;
                case Easing.CubeIn:
                    return CubeIn;
                case Easing.BackIn:
                    return BackIn;
                case Easing.BackOut:
                    return BackOut;
                case Easing.BounceIn:
                    return BounceIn;
                case Easing.BounceOut:
                    return BounceOut;
                case Easing.EaseInSine:
                    return EaseInSine;
                case Easing.EaseOutBounce:
                    return EaseOutBounce;
                case Easing.EaseInBounce:
                    return EaseInBounce;
                // Reads the Default field at call time.
                case Easing.Default:
                    return Default;
                case Easing.Swing:
                    return Swing;
            }
            throw new NotSupportedException(easing.ToString());
        }
    }
}
