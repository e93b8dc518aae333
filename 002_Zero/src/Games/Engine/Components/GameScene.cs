/*
 * Full-screen scene that starts hidden and records its name as the engine context's current scene.
 * It loads all textures through the texture manager step by step across updates, publishing
 * loading begin and end messages on the bus. Active and UnActive show or hide the scene and unmute
 * or mute it in its parent.
 */
using System;
using System.Collections.Generic;
using Zero.Core;

namespace Zero.Games.Engine.Components
{
    public class GameScene : AbstractCompositeComponent
    {   
        protected readonly EngineContext _context;
        protected readonly ITextureManager _textureManager;
        protected readonly Zero.Bus.IBus _bus;
        protected bool _loadCompleted;
        private IEnumerator<int> _loading;

        public bool Loaded
        {
            get { return _loadCompleted; }
        }

        public GameScene(EngineContext context, ITextureManager textureManager, Zero.Bus.IBus bus)
        {
            _context = context;
            _textureManager = textureManager;
            _bus = bus;
            Size = context.Resolution;
            Visible = false;
        }

        /// <summary>
        /// Sealed so that loading always runs first; subclasses hook LoadCompleted instead. Each
        /// update advances the LoadAll enumerator by one step, so loading spreads over many frames
        /// while the children keep updating.
        /// </summary>
        protected sealed override void InternalUpdate(int ms)
        {
            if (!_loadCompleted)
            {
                SetContext();
                if (_loading == null)
                {
                    _bus.Publish("system.loading.begin", null);
                    _loading = _textureManager.LoadAll().GetEnumerator();
                }
                if (!_loading.MoveNext())
                {
                    _loadCompleted = true;
                    _loading = null;
                    _bus.Publish("system.loading.end", null);
                    LoadCompleted();
                }
            }
            base.InternalUpdate(ms);
        }

        public override void Load()
        {
            SetContext();
            base.Load();
        }

        private void SetContext()
        {
            var name = GetType().Name.ToLower();
            // Strips a trailing "scene": a class named MenuScene gives the name "menu", and 5 is
            // the length of "scene".
            if (name.EndsWith("scene")) name = name.Substring(0, name.Length - 5);
            _context.CurrentScene = name;
        }

        public virtual void LoadCompleted()
        {
            
        }

        public virtual Future<bool> PreUnActive()
        {            
            return new Future<bool>(true);
        }

        public virtual void UnActive()
        {
            Visible = false;
            Parent.Mute(this);
        }

        public virtual void Active()
        {
            Visible = true;
            Parent.Unmute(this);
        }
    }
}
