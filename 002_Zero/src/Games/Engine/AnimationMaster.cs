/*
 * Keeps the running animations for each target, keyed by property name, and advances them once per
 * engine tick. AddAnimation does not touch the dictionary; it enqueues a closure on a concurrent
 * queue. DoUpdate drains that queue before walking the dictionary, so registrations from any
 * thread take effect on the update thread. Each tick removes completed animations, forgets targets
 * left with none, updates the rest by the elapsed milliseconds and publishes a redraw message when
 * anything was updated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zero.Bus;
using Zero.Core;

namespace Zero.Games.Engine
{
    internal class AnimationMaster : IEngineComponent, IAnimationMaster
    {
        private readonly IBus _bus;
        /// <summary>
        /// Not thread-safe; it is only read or written inside DoUpdate and the queued closures that
        /// DoUpdate runs.
        /// </summary>
        private readonly Dictionary<object, Dictionary<string, IAnimation>> _dict = new Dictionary<object, Dictionary<string, IAnimation>>();
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        /// <summary>
        /// Used only to throttle the diagnostic target count to one print every two seconds.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now;

        public AnimationMaster(IBus bus)
        {
            _bus = bus;
        }


        public void Dispose()
        {
        }

        public void Reload()
        {
        }

        public void Load()
        {
        }

        public void DoUpdate(int ms)
        {
            // Pending registrations are applied first, so an animation added since the last tick
            // is updated in this same tick.
            Action act;
            while (_queue.TryDequeue(out act)) act();

            // Completed keys are collected first and removed afterwards because removing from a
            // dictionary during its enumeration throws.
            var targetKeys = new List<string>();
            var list = new List<object>();
            bool hasChanged = false;

            // The count is printed only when more than 20 targets are alive.
            if (_dict.Count > 20 && DateTime.Now >= _lastUpdate.AddSeconds(2))
            {
                _lastUpdate = DateTime.Now;
                Console.WriteLine("Animation targets : " + _dict.Count);
            }
            foreach (var s in _dict)
            {
                var obj = s.Key;
                targetKeys.Clear();
                foreach (var i in s.Value)
                {
                    if (i.Value.IsCompleted)
                    {
                        targetKeys.Add(i.Key);
                    }
                }
                foreach (var i in targetKeys)
                {
                    s.Value.Remove(i);
                }
                // Empty targets are removed after the outer loop, since _dict is still being
                // enumerated here.
                if (s.Value.Count == 0)
                {
                    list.Add(obj);
                    continue;
                }
                var all = s.Value;
                // An animation that completes during this Update stays in the map until the next
                // tick prunes it.
                foreach (var animation in all)
                {
                    var key = animation.Key;
                    var i = animation.Value;
                    i.Update(ms);
                    // Set for any live animation, even one still waiting out its delay, so a
                    // redraw is requested during delays too.
                    hasChanged = true;
                }
            }
            foreach (var s in list)
            {
                _dict.Remove(s);
            }
            if (hasChanged) _bus.Publish("component_container.redraw", null);
        }

        public void AddAnimation(object target, string name, IAnimation animation)
        {
            _queue.Enqueue(() =>
                              {
                                  // The per-target map is obtained through GetOrAdd, with a
                                  // factory that creates an empty map for a new target.
                                  var d = _dict.GetOrAdd(target, c => new Dictionary<string, IAnimation>());
                                  // An animation already registered under this name is stopped and
                                  // then overwritten, so at most one runs per target and name.
                                  if (d.ContainsKey(name))
                                  {
                                      var oldAnimation = d[name];
                                      oldAnimation.Stop();
                                  }
                                  d[name] = animation;
                              });
        }
    }
}
