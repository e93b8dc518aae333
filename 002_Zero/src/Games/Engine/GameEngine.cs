/*
 * Runs the engine's components once per frame on the thread that calls Update. Add and Remove only
 * queue a change, which the next Update applies before updating any component, so the list is
 * never changed while it is being iterated. Dispose asks the update loop to stop, waits briefly
 * for it, then disposes every component.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zero.Games.Engine
{
    class GameEngine : IGameEngine
    {
        private readonly int _fps = 0;
        private readonly List<IEngineComponent> _components = new List<IEngineComponent>();
        private readonly ConcurrentQueue<Action> _queued = new ConcurrentQueue<Action>();
        private bool _disposed;
        private bool _shouldStop;

        public GameEngine(IList<IEngineComponent> components)
        {
            _fps = 60;
            _components.AddRange(components);
        }

        public int Fps { get { return _fps; } }

        public void Start() {
            
        }

        public void Add(IEngineComponent c)
        {
            _queued.Enqueue(() => InternalAdd(c));
        }

        public void Remove(IEngineComponent c)
        {
            _queued.Enqueue(() => InternalRemove(c));
        }

        public void Load()
        {
            foreach (var c in _components)
            {
                c.Load();
            }
        }

        public void Reload() {
            foreach (var c in _components) {
                c.Reload();
            }
        }

        public void Update(int ms)
        {
            try {
                if (_disposed) return;

                Action f;
                while (_queued.TryDequeue(out f)) {
                    f();
                }

                for (int i = 0; i < _components.Count; i++) {
                    IEngineComponent c = _components[i];
                    c.DoUpdate(ms);
                }

                // Once a stop has been requested, the frame that completes sets _disposed; later
                // Updates then return at once, and Dispose stops waiting.
                if (_shouldStop) _disposed = true;
            }
            catch (Exception e) {
                Debug.WriteLine(e);
                Debug.WriteLine(e.StackTrace);
            }
        }

        private void InternalAdd(IEngineComponent c)
        {
            _components.Add(c);
        }

        private void InternalRemove(IEngineComponent c)
        {
            _components.Remove(c);
        }

        public void Dispose()
        {
            _shouldStop = true;
            // Waits at most 20 × 10 ms = 200 ms for an Update to finish; components are disposed
            // afterwards even if none did.
            for (int i = 0; i < 20; i++) {
                if (_disposed) {
                    break;
                }
                Thread.Sleep(10);
            }

            
            for (int i = 0; i < _components.Count; i++)
            {
                IEngineComponent c = _components[i];
                c.Dispose();
            }
        }
    }
}
