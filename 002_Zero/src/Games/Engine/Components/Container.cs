/*
 * Declares the scene and component container. Scenes are registered by name, optionally with a
 * controller type, preloading or exclusion from history, or as a callback receiving from and to
 * names; State and Flow move between them, with PreEnterState and PostEnterState raised around
 * entering a state. The component container adds top-level components, default and big fonts,
 * lookup and redraw, and is also an engine component.
 */
namespace Zero.Games.Engine.Components {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public interface ISceneContainer {
        string State { get; set; }

        void Flow(string from, string to);

        void Register<TScreen, TController>(string name, bool preload = false, bool ignoreInHistory = false);

        void Register<TScreen>(string name, bool preload = false, bool ignoreInHistory = false);

        void Register(string name, Action<string, string> action);

        GameScene CurrentScene {
            get;
        }

        bool NoWhereToGo {
            get;
        }

        event Action<string> PreEnterState;
        event Action<string> PostEnterState;
    }

    public interface IComponentContainer : ISceneContainer, IEngineComponent {
        void Add(IComponent c);

        IFont DefaultFont { get; set; }
        IFont BigFont { get; set; }

        void Redraw();

        IComponent GetById(string id);

        IList<IComponent> GetComponents(Func<IComponent, bool> f);
    }
}
