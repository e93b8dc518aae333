/*
 * Extension methods that set RelativeLayout parameters on a view and add rules to them in a
 * chained call.
 */
using Android.Views;
using Android.Widget;

namespace Zero.Games.Engine.Impl
{
    public static class LayoutParamsHelper
    {
        /// <summary>
        /// Assigns new w-by-h params to the view and returns them so a Rule call can follow.
        /// </summary>
        public static RelativeLayout.LayoutParams RelativeLayout(this View v, int w, int h)
        {
            var p = new RelativeLayout.LayoutParams(w, h);
            v.LayoutParameters = p;
            return p;
        }

        public static void Rule(this RelativeLayout.LayoutParams p, LayoutRules rule)
        {
            p.AddRule(rule);
        }

        public static void Rule(this RelativeLayout.LayoutParams p, LayoutRules rule, int anchor)
        {
            p.AddRule(rule, anchor);
        }
    }
}
