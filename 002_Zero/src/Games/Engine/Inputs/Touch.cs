/*
 * Touch events go to a processor; IInput publishes every gesture through one All event.
 */
namespace Zero.Games.Engine.Inputs {
    using System;

    public interface ITouchEventProcessor {
        void Process(TouchEvent e);
    }

    public interface IInput {
        event Action<GestureData> All;
    }
}
