/*
 * Declares the engine loop contract: the engine adds and removes engine components, loads, reloads
 * and updates by elapsed milliseconds, and reports Fps. A worker is an engine component that runs
 * actions after an optional delay, 0 by default.
 */
namespace Zero.Games.Engine {
    using System;
    using Zero.Core.Threading;

    public interface IEngineComponent : IDisposable {
        void Reload();
        void Load();
        void DoUpdate(int ms);
    }

    public interface IGameEngine : IDisposable {
        int Fps { get; }
        void Start();
        void Add(IEngineComponent c);
        void Remove(IEngineComponent c);
        void Load();
        void Reload();
        void Update(int ms);
    }

    public interface IWorker : IEngineComponent {
        void Run(Action action, int delay = 0);
    }
}
