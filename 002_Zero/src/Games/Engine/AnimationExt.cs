/*
 * Extension methods that build animations for a target object and register them with one shared
 * animation master, each under a property name such as "Pos", "Size" or "Alpha". Every helper
 * wraps a typed setter in a Setter that casts the boxed value back to its type. It then constructs
 * one of the animation classes and passes the result through AddAnimation, which returns that same
 * instance so a caller can attach ContinueWith. The "...To" variants read the component's current
 * value as the start value at the moment they are called.
 */
using System;
using Zero.Core;
using Zero.Core.Kernel;
using Zero.Games.Engine.Components;

namespace Zero.Games.Engine
{
    public static class AnimationExt
    {
        /// <summary>
        /// Cached on first access to Master and shared by every caller; the lookup is not
        /// synchronized.
        /// </summary>
        private static IAnimationMaster _master;
        private static IAnimationMaster Master
        {
            get { return _master ?? (_master = Container.Instance.Get<IKernel>().Get<IAnimationMaster>()); }
        }
        public static IAnimation Animate(this object target, string property, Easing easing,
            Action<int> setter, int from,
            int to, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                new SimpleAnimation<int>(target, new Setter(v => setter((int) v)), duration, delay, from, to,
                    (x, y, p) =>
                    {
                        // The easing function is looked up on every evaluation, not once per
                        // animation.
                        var func = AnimationEasing.GetFunc(easing);
                        // The easing function gets the start value, the change (to - from) and 1 -
                        // p, so the progress value it receives is the inverse of p; casting to int
                        // truncates, e.g. 12.7 becomes 12.
                        return (int) func(x, y - x, 1 - p);
                    }));
        }

        public static IAnimation AnimateF(this object target, string property, Easing easing, Action<float> setter,
            float from,
            float to, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                new SimpleAnimation<float>(target, new Setter(v => setter((float) v)), duration, delay, from, to,
                    (x, y, p) =>
                    {
                        var func = AnimationEasing.GetFunc(easing);
                        return func(x, y - x, 1 - p);
                    }));
        }

        public static IAnimation AnimateV(this object target, string property, Easing easing, Action<Vector2> setter,
            Vector2 from,
            Vector2 to, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                new SimpleAnimation<Vector2>(target, new Setter(v => setter((Vector2) v)), duration, delay, from, to,
                    (a, b, p) =>
                    {
                        var func = AnimationEasing.GetFunc(easing);
                        // Each axis is eased on its own with the same function, so X and Y reach
                        // their targets at the same moments.
                        var x = func(a.X, b.X - a.X, 1 - p);
                        var y = func(a.Y, b.Y - a.Y, 1 - p);
                        return new Vector2(x, y);
                    }));
        }

        /// <summary>
        /// The animation is returned unchanged after registration, which lets the typed helpers
        /// above return it directly.
        /// </summary>
        public static IAnimation AddAnimation(this object target, string property, IAnimation animation)
        {
            Master.AddAnimation(target, property, animation);
            return animation;
        }


        /// <summary>
        /// The speed overload and the from/to overload below differ only in which SpeedAnimation
        /// constructor they use; both feed a float to the setter.
        /// </summary>
        public static IAnimation Accleration(this IComponent target, string property, Action<float> setter, int speed, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                                         new SpeedAnimation(target, new Setter(v => setter((float)v)), duration, delay, speed));
        }

        public static IAnimation Accleration(this IComponent target, string property, Action<float> setter, int from, int to, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                                         new SpeedAnimation(target, new Setter(v => setter((float)v)), duration, delay, from, to));
        }
        

        public static IAnimation Float(this IComponent target, string property, Action<float> setter, float from, float to, int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                                         new FloatAnimation(target, new Setter(v => setter((float)v)), duration,delay, from, to));
        }

        public static IAnimation Int(this IComponent target, string property, Action<int> setter, int from, int to,
            int duration, int delay = 0)
        {
            return target.AddAnimation(property,
                                        new IntAnimation(target, new Setter(v => setter((int)v)), duration, delay, from, to));
        }

        public static IAnimation Alpha(this IComponent c, int from, int to, int duration, int delay = 0)
        {
            // Registered under "Alpha", so a later alpha animation on the same component is passed
            // to the master under the same name as this one.
            return c.Int("Alpha", x => c.Alpha = x, from, to, duration, delay);          
        }

        public static IAnimation AlphaTo(this IComponent c, int to, int duration, int delay = 0)
        {
            // The start value is read now, not when a delayed animation actually begins, so a
            // change made during the delay is overwritten.
            return c.Alpha(c.Alpha, to, duration, delay);          
        }

        public static IAnimation SizeTo(this IComponent target, Vector2 to, int duration, int delay = 0)
        {
            return target.Size(target.Size, to, duration, delay);
        }

        public static IAnimation Size(this IComponent target, Vector2 from, Vector2 to, int duration, int delay = 0)
        {
            // Uses the name "Size", shared with SizeTo, so the two are registered under one slot.
            return target.AddAnimation("Size", new Vector2Animation(target, new Setter(v => { target.Size = (Vector2) v; }), duration, delay, from, to));
        }

        public static void ContinueWith(this IAnimation animation, Action<object> act)
        {
            // The handler receives whatever object the animation passes when it raises Completed.
            animation.Completed += act;
        }

        public static void ContinueWithComponent(this IAnimation animation, Action<IComponent> act)
        {
            // The completed argument is cast to IComponent, which throws InvalidCastException if
            // it is some other type.
            animation.Completed += t => act((IComponent) t);
        }

        public static IAnimation MoveToEase(this IComponent c, Vector2 to, int duration, Easing easing= Easing.Linear, int delay = 0)
        {
            // Uses the same "Pos" name as Move and MoveTo but eases through AnimateV rather than a
            // Vector2Animation.
            return c.AnimateV("Pos", easing, v=> c.Pos = v, c.Pos, to, duration, delay);
        }
        public static IAnimation MoveTo(this IComponent target, Vector2 to, int duration, int delay = 0)
        {
            return target.Move(target.Pos, to, duration, delay);
        }

        public static IAnimation Move(this IComponent target, Vector2 from, Vector2 to, int duration, int delay = 0)
        {
            return target.AddAnimation("Pos", new Vector2Animation(target, new Setter(v => { target.Pos = (Vector2) v; }), duration, delay, from, to));
        }
    }
}
