/*
 * Computes easing curves from a start value b, a total change c, a duration d and an elapsed time
 * t. For most curves, t = 0 gives b, t = d gives b + c, and the named shape lies in between. In
 * variants ease away from the start, Out variants ease into the end, and InOut variants split the
 * span at d / 2 by scaling t to run from 0 to 2. The methods keep no state. Because d is an int,
 * halves use d / 2.0 to avoid integer division.
 */
using System;

namespace Zero
{
    public static class XEasing
    {
        /// <summary>
        /// For example, t = 5, d = 10, b = 0 and c = 100 give 0.5², which is 25.
        /// </summary>
        public static double EaseInQuad(double x, double t, double b, double c, int d)
        {
            return c * (t /= d) * t + b;
        }

        public static double EaseOutQuad(double x, double t, double b, double c, int d)
        {
            // For the same inputs the result is -100 · 0.5 · (0.5 - 2) = 75.
            return -c * (t /= d) * (t - 2) + b;
        }

        public static double EaseInOutQuad(double x, double t, double b, double c, int d)
        {
            // For example, t = 2.5 and d = 10 scale t to 0.5, which is below 1, so the result is b
            // + c/2 · 0.25, or b + 0.125c.
            if ((t /= d / 2.0) < 1) return ((c / 2) * (t * t)) + b;
            return -c / 2 * ((--t) * (t - 2) - 1) + b;

        }

        public static double EaseInCubic(double x, double t, double b, double c, int d)
        {
            return c * (t /= d) * t * t + b;
        }

        public static double EaseOutCubic(double x, double t, double b, double c, int d)
        {
            // Shifting t to t/d - 1 makes it run from -1 to 0. For example, t = 5 and d = 10 give
            // -0.5, so the result is b + 0.875c.
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }

        public static double EaseInOutCubic(double x, double t, double b, double c, int d)
        {
            if ((t /= d / 2.0) < 1) return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }

        public static double EaseInQuart(double x, double t, double b, double c, int d)
        {
            return c * (t /= d) * t * t * t + b;
        }

        public static double EaseOutQuart(double x, double t, double b, double c, int d)
        {
            return -c * ((t = t / d - 1) * t * t * t - 1) + b;
        }

        public static double EaseInOutQuart(double x, double t, double b, double c, int d)
        {
            if ((t /= d / 2.0) < 1) return c / 2 * t * t * t * t + b;
            return -c / 2 * ((t -= 2) * t * t * t - 2) + b;

        }

        public static double EaseInQuint(double x, double t, double b, double c, int d)
        {
            return c * (t /= d) * t * t * t * t + b;


        }

        public static double EaseOutQuint(double x, double t, double b, double c, int d)
        {
            return c * ((t = t / d - 1) * t * t * t * t + 1) + b;
        }

        public static double EaseInOutQuint(double x, double t, double b, double c, int d)
        {
            if ((t /= d / 2.0) < 1) return c / 2 * t * t * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t * t * t + 2) + b;

        }

        public static double EaseInSine(double x, double t, double b, double c, int d)
        {
            return -c * Math.Cos(t / d * (Math.PI / 2)) + c + b;
        }

        public static double EaseOutSine(double x, double t, double b, double c, int d)
        {
            return c * Math.Sin(t / d * (Math.PI / 2)) + b;
        }

        public static double EaseInOutSine(double x, double t, double b, double c, int d)
        {
            return -c / 2 * (Math.Cos(Math.PI * t / d) - 1) + b;
        }

        public static double EaseInExpo(double x, double t, double b, double c, int d)
        {
            // At t = 0 the formula alone would give about b + 0.001c, so that end returns b
            // exactly.
            return (t == 0) ? b : c * Math.Pow(2, 10 * (t / d - 1)) + b;

        }

        public static double EaseOutExpo(double x, double t, double b, double c, int d)
        {
            // The exponent never reaches zero exactly, so t = d returns b + c directly.
            return (t == d) ? b + c : c * (-Math.Pow(2, -10 * t / d) + 1) + b;
        }

        public static double EaseInOutExpo(double x, double t, double b, double c, int d)
        {
            if (t == 0) return b;
            if (t == d) return b + c;
            // At t = d/2, t scales to 1, so the second branch runs with t back at 0 and gives b +
            // c/2.
            if ((t /= d / 2.0) < 1) return c / 2 * Math.Pow(2, 10 * (t - 1)) + b;
            return c / 2 * (-Math.Pow(2, -10 * --t) + 2) + b;

        }

        public static double EaseInCirc(double x, double t, double b, double c, int d)
        {
            return -c * (Math.Sqrt(1 - (t /= d) * t) - 1) + b;
        }

        public static double EaseOutCirc(double x, double t, double b, double c, int d)
        {
            return c * Math.Sqrt(1 - (t = t / d - 1) * t) + b;
        }

        public static double EaseInOutCirc(double x, double t, double b, double c, int d)
        {
            if ((t /= d / 2.0) < 1) return -c / 2 * (Math.Sqrt(1 - t * t) - 1) + b;
            return c / 2 * (Math.Sqrt(1 - (t -= 2) * t) + 1) + b;
        }

        public static double EaseInElastic(double x, double t, double b, double c, int d)
        {
            double s = 1.70158;
            // p starts equal to c, so the first branch runs only for negative c. For positive c,
            // Asin(c / p) is Asin(1) = π/2, and s also comes out as a quarter of the period value.
            double p = c;
            if (t == 0) return b; if ((t /= d) == 1) return b + c;
            // The oscillation period is 0.3·d; for example, d = 1000 gives 300.
            double value = d * .3;
            if (p < Math.Abs(c))
            {
                p = c;
                s = value / 4;
            }
            else s = value / (2 * Math.PI) * Math.Asin(c / p);
            return -(p * Math.Pow(2, 10 * (t -= 1)) * Math.Sin((t * d - s) * (2 * Math.PI) / value)) + b;
        }

        public static double EaseOutElastic(double x, double t, double b, double c, int d)
        {
            double s = 0;
            double p = c;
            if (t == 0) return b; if ((t /= d) == 1) return b + c;
            var value = d * .3;
            if (p < Math.Abs(c))
            {
                p = c;
                s = value / 4;
            }
            else s = value / (2 * Math.PI) * Math.Asin(c / p);
            return p * Math.Pow(2, -10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / value) + c + b;
        }

        public static double EaseInOutElastic(double x, double t, double b, double c, int d)
        {
            double s = 1.70158;
            double p = c;
            // t is scaled to run from 0 to 2, so reaching 2 means t = d.
            if (t == 0) return b; if ((t /= d / 2.0) == 2) return b + c;
            // The period is widened to 0.45·d, and each half is weighted by 0.5.
            double value = d * (.3 * 1.5);
            if (p < Math.Abs(c))
            {
                p = c;
                s = value / 4;
            }
            else s = value / (2 * Math.PI) * Math.Asin(c / p);
            if (t < 1) return -.5 * (p * Math.Pow(2, 10 * (t -= 1)) * Math.Sin((t * d - s) * (2 * Math.PI) / value)) + b;
            return p * Math.Pow(2, -10 * (t -= 1)) * Math.Sin((t * d - s) * (2 * Math.PI) / value) * .5 + c + b;
        }

        public static double EaseInBack(double x, double t, double b, double c, int d)
        {
            // s sets the overshoot. At t/d = 0.5 the result is about b - 0.088c, so the value
            // first dips below b before rising to b + c.
            double s = 1.70158;
            return c * (t /= d) * t * ((s + 1) * t - s) + b;
        }

        public static double EaseOutBack(double x, double t, double b, double c, int d)
        {
            double s = 1.70158;
            return c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
        }

        public static double EaseInOutBack(double x, double t, double b, double c, int d)
        {
            double s = 1.70158;
            // The overshoot is scaled by 1.525 in each half.
            if ((t /= d / 2.0) < 1) return c / 2 * (t * t * (((s *= (1.525)) + 1) * t - s)) + b;
            return c / 2 * ((t -= 2) * t * (((s *= (1.525)) + 1) * t + s) + 2) + b;
        }

        public static double EaseInBounce(double x, double t, double b, double c, int d)
        {
            // Mirrors the out-bounce in time: at t = 0 it gives c - c + b = b, and at t = d it
            // gives b + c.
            return c - EaseOutBounce(x, d - t, 0, c, d) + b;
        }

        public static double EaseOutBounce(double x, double t, double b, double c, int d)
        {
            // The span is split at 1, 2 and 2.5 over 2.75 into four parabolas that peak at 1
            // relative to b and c. For example, t/d = 0.5 falls in the second part and gives b +
            // 0.765625c.
            if ((t /= d) < (1 / 2.75))
            {
                return c * (7.5625 * t * t) + b;
            }
            else if (t < (2 / 2.75))
            {
                return c * (7.5625 * (t -= (1.5 / 2.75)) * t + .75) + b;
            }
            else if (t < (2.5 / 2.75))
            {
                return c * (7.5625 * (t -= (2.25 / 2.75)) * t + .9375) + b;
            }
            else
            {
                return c * (7.5625 * (t -= (2.625 / 2.75)) * t + .984375) + b;

            }
        }

        public static double EaseInOutBounce(double x, double t, double b, double c, int d)
        {
            // The first half plays the in-bounce at double speed scaled to c/2. The second half
            // plays the out-bounce the same way, offset by c/2.
            if (t < d / 2.0) return EaseInBounce(x, t * 2, 0, c, d) * .5 + b;
            else return EaseOutBounce(x, t * 2 - d, 0, c, d) * .5 + c * .5 + b;
        }
    }
}
