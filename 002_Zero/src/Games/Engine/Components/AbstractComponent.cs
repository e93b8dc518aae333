/*
 * Base for drawable UI components. It holds position, size, visibility, alpha, angle and focus,
 * marks itself dirty whenever one of them changes, and passes that dirtiness up through its
 * parents to the container. Each frame a caller runs Update, which executes actions queued by Run
 * between BeforeUpdate and InternalUpdate. It then runs SmartDraw, which either calls the subclass
 * Draw while recording the canvas calls or, when nothing changed, replays the recorded calls.
 * Gesture input goes through TouchHelper into the Tap, Drag, Flickr, TouchDown and TouchUp events,
 * and setting FocusPos raises Focus or Blur when focus changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Zero.Core;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Engine.Components
{
    public abstract class AbstractComponent : IComponent, IDisposable
    {
        private const int MinTimeBetweenEvents = 0;

        private Vector2 _size;
        private Vector2 _pos;
        private int _angle;
        private bool _visible;
        private bool _updateNeeded;
        private int _alpha;
        protected IComponentContainer _container;
        private IFont _font;
        private IFont _bigFont;
        /// <summary>
        /// Static and shared by every component: while it is true, UpdateNeeded reports true
        /// everywhere, so SmartDraw redraws all components for real instead of replaying records.
        /// </summary>
        public static bool ForceUpdate;
        private bool _isFocus;
        private Vector2 _focusPos;

        /// <summary>
        /// Thread-safe queue filled by Run and emptied at the start of Update.
        /// </summary>
        private readonly ConcurrentQueue<Action> _queued = new ConcurrentQueue<Action>();
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        /// <summary>
        /// Canvas calls captured during the last real draw; SmartDraw replays them while the
        /// component is clean.
        /// </summary>
        private readonly List<DrawRecord> _drawRecords = new List<DrawRecord>();
        /// <summary>
        /// Starts at long.MinValue so the check in ConsumeGesture cannot block the first gesture.
        /// </summary>
        private long _lastConsume = long.MinValue;
        private long _lastDraw = 0;
        /// <summary>
        /// Subclasses can set this to false to skip recording and call Draw on every SmartDraw.
        /// </summary>
        protected bool _enableCache = true;

        /// <summary>
        /// Setting Size always calls Invalidate, so a new component starts dirty and its first
        /// SmartDraw draws for real. With no container or parent yet, that call only sets the flag.
        /// </summary>
        protected AbstractComponent()
        {
            Size = Vector2.Zero;
            Pos = Vector2.Zero;
            Visible = true;
            Alpha = 255;
            Rotate = Vector2.Zero;
        }

        public abstract void Draw(ICanvas canvas);

        public virtual bool UpdateNeeded
        {
            get { return _updateNeeded || ForceUpdate; }
            set { _updateNeeded = value; }
        }

        public string Id { get; set; }

        public ICompositeComponent Parent { get; set; }

        public virtual Vector2 Size
        {
            get { return _size; }
            set
            {
                _size = value;
                Invalidate();
            }
        }

        public Vector2 Pos
        {
            get { return _pos; }
            set
            {
                _pos = value;
                // Pos uses a full invalidation, which on a composite also marks every child dirty.
                Invalidate(true);
            }
        }

        public Vector2 Rotate { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value) return;
                _visible = value;
                Invalidate(true);
            }
        }

        public int Angle
        {
            get { return _angle; }
            set
            {
                if (_angle == value) return;
                _angle = value;
                Invalidate();
            }
        }

        public int Alpha
        {
            get { return _alpha; }
            set
            {
                if (_alpha == value) return;
                _alpha = value;
                Invalidate(true);
            }
        }

        /// <summary>
        /// An unset font falls back to the container's font once Init has supplied a container;
        /// before that, the getter returns null.
        /// </summary>
        public IFont Font
        {
            get
            {
                if (_font == null && _container != null) return _container.DefaultFont;
                return _font;
            }
            set { _font = value; }
        }

        public IFont BigFont
        {
            get
            {
                if (_bigFont == null && _container != null) return _container.BigFont;
                return _bigFont;
            }
            set { _bigFont = value; }
        }

        public virtual void Load()
        {
            Invalidate();
        }

        public virtual void Init(IComponentContainer container)
        {
            _container = container;
            Invalidate();
        }

        /// <summary>
        /// Can be called from any thread; the action runs on the next Update, in queue order,
        /// before InternalUpdate.
        /// </summary>
        public void Run(Action action)
        {
            _queued.Enqueue(action);
        }

        /// <summary>
        /// Requires Parent to be an AbstractCompositeComponent, because the cast throws for any
        /// other ICompositeComponent. The parent moves this component to the end of its list, so it
        /// is drawn last and hit-tested first.
        /// </summary>
        public void BringToFront()
        {
            if (Parent == null) return;
            var parent = (AbstractCompositeComponent)Parent;
            parent.BringChildToFront(this);
            Invalidate(true);
        }

        public void Update(int ms)
        {
            BeforeUpdate(ms);

            Action action;
            while (_queued.TryDequeue(out action)) action();

            InternalUpdate(ms);
            AfterUpdate(ms);

            // A cached component is marked dirty again once DrawCacheDuration has passed since its
            // last real draw, so its records are refreshed at least that often.
            if (_enableCache)
            {
                var elapsed = _watch.ElapsedMilliseconds - _lastDraw;
                if (elapsed >= Policy.DrawCacheDuration) Invalidate();
            }
        }

        /// <summary>
        /// The early return makes repeated calls cheap and stops the upward walk at an ancestor
        /// that is already dirty. Otherwise the flag is set, the container is asked to redraw and
        /// the parent is invalidated fully; when the parent is an AbstractCompositeComponent, this
        /// also dirties every sibling.
        /// </summary>
        public virtual void Invalidate(bool full = false)
        {
            if (UpdateNeeded) return;
            UpdateNeeded = true;
            if (_container != null) _container.Redraw();
            if (Parent != null) Parent.Invalidate(true);
        }

        protected virtual void BeforeUpdate(int ms)
        {
        }

        protected virtual void AfterUpdate(int ms)
        {
        }

        protected virtual void InternalUpdate(int ms)
        {
        }

        public virtual void Mute(IComponent c)
        {
        }

        public virtual void Unmute(IComponent c)
        {
        }

        public virtual GestureType ConsumableGestures
        {
            get { return GestureType.None; }
        }

        /// <summary>
        /// Only when TouchHelper reports the gesture as handled is the time stored and true
        /// returned, and the caller then treats the gesture as taken.
        /// </summary>
        public virtual bool ConsumeGesture(GestureData data)
        {
            if (_lastConsume > _watch.ElapsedMilliseconds) return false;

            if (TouchHelper.Consume(this, data, Tap, TouchDown, TouchUp, Drag, Flickr))
            {
                _lastConsume = _watch.ElapsedMilliseconds;
                return true;
            }
            return false;
        }

        public event Action<IComponent, Vector2> Tap;
        public event Action<IComponent, Vector2, Vector2> Drag;
        public event Action<IComponent, Vector2> Flickr;
        public event Action<IComponent, Vector2> TouchDown;
        public event Action<IComponent, Vector2> TouchUp;
        public event Action<IComponent> Focus;
        public event Action<IComponent> Blur;

        public virtual Vector2 FocusPos
        {
            get { return _focusPos; }
            set
            {
                _focusPos = value;
                // Focus needs both visibility and the point lying inside this component according
                // to TouchHelper.Contains. The point is in this component's own coordinates, which
                // is how a composite parent passes it.
                IsFocus = Visible && TouchHelper.Contains(this, _focusPos);
            }
        }

        public bool IsFocus
        {
            get { return _isFocus; }
            set
            {
                // Focus or Blur fires only on a real change, so setting the same value twice
                // raises nothing.
                if (_isFocus == value) return;
                _isFocus = value;
                if (_isFocus && Focus != null) Focus(this);
                if (!_isFocus && Blur != null) Blur(this);
            }
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            // Appends the Id after the type name when it is set; for Id "ok" the result ends in
            // ".ok".
            if (!string.IsNullOrEmpty(Id)) return base.ToString() + "." + Id;
            return base.ToString();
        }

        /// <summary>
        /// Draws for real when the component is dirty or caching is off; otherwise it replays the
        /// records of the last real draw without calling Draw.
        /// </summary>
        public void SmartDraw(ICanvas canvas)
        {
            if (UpdateNeeded || !_enableCache)
            {
                try
                {
                    if (_enableCache)
                    {
                        _drawRecords.Clear();
                        // While attached, the recorder collects the canvas calls that Draw makes
                        // into the freshly cleared list.
                        canvas.AddRecorder(_drawRecords);
                    }
                    // Stamped before Draw, so the expiry check in Update counts from the start of
                    // this draw.
                    _lastDraw = _watch.ElapsedMilliseconds;
                    Draw(canvas);
                }
                finally
                {
                    // Removed in finally so that a throwing Draw does not leave the recorder
                    // attached. In that case UpdateNeeded stays true and the next SmartDraw tries
                    // again.
                    if (_enableCache) canvas.RemoveRecorder(_drawRecords);
                }
                UpdateNeeded = false;
            }
            else
            {
                canvas.Draw(_drawRecords);
            }
        }
    }
}
