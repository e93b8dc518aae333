/*
 * Declares the UI component tree. A component has position, size, rotation, angle, visibility,
 * alpha and focus, is loaded and initialised against a container, updated with elapsed
 * milliseconds and drawn onto a canvas. Composite components hold children, find them by id or
 * predicate and track the focused child. Input arrives as GestureData, and the Tap, Drag, Flickr,
 * touch and focus events report it with positions.
 */
namespace Zero.Games.Engine.Components {
    using System;
    using System.Collections.Generic;
    using Zero.Games.Engine.Inputs;

    public interface IComponent : IDisposable {
        string Id { get; set; }

        ICompositeComponent Parent { get; set; }

        bool UpdateNeeded { get; set; }

        Vector2 Size { get; set; }

        Vector2 Pos { get; set; }

        Vector2 Rotate { get; set; }

        bool Visible { get; set; }

        int Angle { get; set; }

        int Alpha { get; set; }

        void Load();

        void Init(IComponentContainer container);

        void BringToFront();

        void Update(int ms);

        void Draw(ICanvas canvas);

        void Mute(IComponent c);
        void Unmute(IComponent c);

        bool IsFocus { get; set; }

        Vector2 FocusPos { get; set; }

        /// <summary>
        /// A GestureType flags value, so several kinds combine; for example Tap | Drag is 1 | 8 =
        /// 9.
        /// </summary>
        GestureType ConsumableGestures { get; }

        bool ConsumeGesture(GestureData data);

        void Invalidate(bool full = false);

        event Action<IComponent, Vector2> Tap;

        event Action<IComponent, Vector2, Vector2> Drag;

        event Action<IComponent, Vector2> Flickr;

        event Action<IComponent, Vector2> TouchDown;

        event Action<IComponent, Vector2> TouchUp;

        event Action<IComponent> Focus;

        event Action<IComponent> Blur;
    }

    public interface ICompositeComponent : IComponent {
        void Add(IComponent c);

        void Remove(IComponent c);

        IComponent GetById(string id);

        IList<IComponent> GetComponents(Func<IComponent, bool> f);

        IComponent FocusedComponent { get; set; }
    }
}
