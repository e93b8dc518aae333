/*
 * Declares easing curve names and the animation contract: an animation advances by elapsed
 * milliseconds, can be stopped, reports IsCompleted and raises Completed with an object argument.
 * The master is an engine component that registers animations by target and name.
 */
namespace Zero.Games.Engine {
    using System;

    public enum Easing {
        Default,
        Linear,
        SquareIn,
        SquareOut,
        CubeIn,
        CubeOut,
        BackIn,
        BackOut,
        BounceIn,
        BounceOut,
        EaseInSine,
        EaseOutBounce,
        EaseInBounce,
        Swing,
    }

    public interface IAnimation {
        bool IsCompleted { get; }

        void Update(int ms);

        void Stop();

        event Action<object> Completed;
    }

    interface IAnimationMaster : IEngineComponent {
        void AddAnimation(object target, string name, IAnimation animation);
    }
}
