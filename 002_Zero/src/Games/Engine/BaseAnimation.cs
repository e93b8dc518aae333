/*
 * Base class for time-driven animations: it tracks the start delay, the elapsed time and
 * completion, and subclasses apply values in DoUpdate. The delay is used up first, then time
 * accumulates until it passes the duration, when it is clamped, Completed is raised with the
 * target and DoUpdate runs one last time.
 */
using System;

namespace Zero.Games.Engine
{
    public class BaseAnimation : IAnimation
    {
        protected object _target;
        protected int _duration;
        protected int _time;
        protected Setter _setter;
        private bool _stop;
        private bool _completed;
        public event Action<object> Completed;
        private int _delay;

        public BaseAnimation(object target, Setter setter, int duration, int delay)
        {
            _target = target;
            _setter = setter;
            _duration = duration;
            _delay = delay;
        }

        public bool IsCompleted
        {
            get { return _completed; }
        }

        public void Update(int ms)
        {
            if (_stop | _completed) return;
            // With delay 100 and ticks of 16, six ticks only reduce it to 4; the seventh makes it
            // -12 and adds the full 16 ms to _time.
            _delay -= ms;
            if (_delay > 0) return;
            _time += ms;
            // The comparison is strict, so reaching the duration exactly is not yet complete.
            _completed = (_time > _duration);

            if (_completed)
            {
                // Clamping lets the final DoUpdate see exactly the end time; Completed handlers
                // run before that final value is applied.
                _time = _duration;
                if (Completed != null) Completed(_target);
            }

            DoUpdate(ms);
        }

        /// <summary>
        /// Stopping marks the animation completed without raising Completed, so ContinueWith
        /// handlers never run for it.
        /// </summary>
        public void Stop()
        {
            _stop = true;
            _completed = true;
        }
        protected virtual void DoUpdate(int ms)
        {
        }
    }
}
