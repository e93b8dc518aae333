/*
 * Component that holds an ordered list of children and forwards loading, updating, drawing,
 * invalidation and input to them. List order is stacking order: children are updated and drawn
 * first to last, so later ones paint on top, while gestures and focus are tested last to first.
 * Muted children stay in the list and are still drawn when visible, but they skip updates and
 * gestures. Child positions are relative to this component: drawing shifts and clips the canvas
 * for each child, and gesture and focus points are moved into each child's coordinates before
 * being passed down.
 */
using System;
using System.Collections.Generic;
using Zero.Core;
using Zero.Games.Engine.Inputs;

namespace Zero.Games.Engine.Components
{
    public abstract class AbstractCompositeComponent : AbstractComponent, ICompositeComponent
    {                     
        private readonly IList<IComponent> _components = new List<IComponent>();
        private readonly List<IComponent> _muted = new List<IComponent>();
        private GestureType _gestureType;
        private bool _loaded;

        /// <summary>
        /// When true, ConsumeGesture skips all children, and only this component's own handlers can
        /// take a gesture.
        /// </summary>
        public bool DisableChildEvents;

        public IComponent FocusedComponent { get; set; }

        /// <summary>
        /// A full invalidation is always passed to every child, even when base returns early
        /// because this component is already dirty.
        /// </summary>
        public override void Invalidate(bool full = false)
        {
            base.Invalidate(full);
            if (full)
            {
                for (var i = 0; i < _components.Count; i++)
                {
                    _components[i].Invalidate(true);
                }
            }
        }
        
        public override void Load()
        {
            Platform.CheckUIThread();
            // Set before loading the children, so any child added afterwards is loaded and updated
            // at once by Add.
            _loaded = true;
            for (var i = 0; i < _components.Count; i++)
            {
                _components[i].Load();
            }
        }

        /// <summary>
        /// Returns true when c is this component or any of its ancestors, which would make a loop
        /// in the Parent chain if added.
        /// </summary>
        internal virtual bool CircularDependencyDetected(IComponent c)
        {
            for (ICompositeComponent p = this; p != null; p = p.Parent)
            {
                if (p == c) return true;
            }
            return false;
        }

        public void Add(IComponent c)
        {
            Platform.CheckUIThread();
            // A detected cycle is only written to the console; the child is still added.
            if (CircularDependencyDetected(c))
                Console.WriteLine("Cicle dependency {0} add {1}", GetType().FullName, c.GetType().FullName);

            _components.Add(c);
            c.Parent = this;
            // Init hands over this component's container. Load and Update(0) follow only when this
            // component is already loaded, so queued Run actions and InternalUpdate of a late
            // child run straight away.
            c.Init(_container);
            if (_loaded)
            {
                c.Load();
                c.Update(0);
            }
            Invalidate();
            UpdateGesture();
        }

        public void Remove(IComponent c)
        {
            Platform.CheckUIThread();
            _components.Remove(c);
            _muted.Remove(c);
            Invalidate();
            UpdateGesture();
        }

        /// <summary>
        /// Builds the bitwise OR of the children's gesture masks, recomputed on every Add and
        /// Remove.
        /// </summary>
        protected void UpdateGesture()
        {
            _gestureType = GestureType.None;
            for (var i = 0; i < _components.Count; i++)
            {
                _gestureType |= _components[i].ConsumableGestures;
            }
        }

        public override void Unmute(IComponent c)
        {
            Platform.CheckUIThread();
            _muted.Remove(c);
            _container.Redraw();
        }

        /// <summary>
        /// Throws ArgumentException for a component that is not a direct child; muting the same
        /// child twice keeps a single entry.
        /// </summary>
        public override void Mute(IComponent c)
        {
            Platform.CheckUIThread();
            if (!_components.Contains(c))
                throw new ArgumentException("Component {0} isn't a child of {1}".FormatWith(c, this));
            if (!_muted.Contains(c)) _muted.Add(c);
        }

        public override GestureType ConsumableGestures
        {
            get { return GestureType.All; }
        }

        /// <summary>
        /// Children are tried from last to first, so the topmost goes first. The point is shifted
        /// into the child's coordinates and shifted back afterwards: a touch at (130, 60) on a
        /// child at (100, 50) reaches it as (30, 10). If no child consumed the gesture, this
        /// component's own handlers get it.
        /// </summary>
        public override bool ConsumeGesture(GestureData data)
        {
            var consumed = false;
            if (!DisableChildEvents)
            {
                for (var i = _components.Count - 1; i >= 0; i--)
                {
                    var c = _components[i];
                    if (_muted.Contains(c)) continue;
                    if (!c.Visible || (c.ConsumableGestures & data.Type) == 0) continue;

                    var offset = new Vector2(c.Pos.X, c.Pos.Y);
                    // A flick's Pos2 is its velocity, not a point, so only a point is moved.
                    var offset2 = data.Type == GestureType.Flickr ? Vector2.Zero : offset;
                    var hit = false;
                    data.Pos -= offset;
                    data.Pos2 -= offset2;
                    if (TouchHelper.Contains(c, data.Pos))
                    {
                        consumed = c.ConsumeGesture(data);
                        hit = true;
                    }
                    data.Pos2 += offset2;
                    data.Pos += offset;
                    // A hit ends the loop even when the child returned false, so children
                    // underneath never see the gesture.
                    if (hit) break;
                }
            }
            if (!consumed) return base.ConsumeGesture(data);
            return true;
        }

        public override Vector2 FocusPos
        {
            get { return base.FocusPos; }
            // Children get the point in their own coordinates, from last to first, until one
            // becomes focused. The i-- before break steps past that child, and every child below
            // it is given (-1, -1) instead of the real point. This component then takes the
            // original point, because pos is restored after each child.
            set
            {
                var pos = value;
                var i = _components.Count - 1;
                for (; i >= 0; i--)
                {
                    var c = _components[i];
                    var offset = c.Pos;
                    pos -= offset;
                    c.FocusPos = pos;
                    pos += offset;
                    if (c.IsFocus)
                    {
                        i--;
                        break;
                    }
                }
                for (; i >= 0; i--)
                {
                    _components[i].FocusPos = new Vector2(-1f, -1f);
                }
                base.FocusPos = pos;
            }
        }

        /// <summary>
        /// Muted children are skipped, so a muted scene keeps its state but stops advancing.
        /// </summary>
        protected override void InternalUpdate(int ms)
        {
            for (var i = 0; i < _components.Count; i++)
            {
                var c = _components[i];
                if (_muted.Contains(c)) continue;
                c.Update(ms);
            }
        }

        public override void Draw(ICanvas canvas)
        {
            for (var i = 0; i < _components.Count; i++)
            {
                // Every child must be an AbstractComponent, because this cast throws otherwise.
                var c = (AbstractComponent)_components[i];
                if (!c.Visible) continue;

                var viewPort = canvas.ViewPort;
                var add = canvas.Add;
                var alpha = canvas.Alpha;
                var pos = c.Pos + add;
                var x = pos.X;
                var y = pos.Y;
                var width = c.Size.X;
                var height = c.Size.Y;

                // The child's rectangle is clipped to the current viewport. Take a child at (-20,
                // 10) of size (100, 50), with Add at (0, 0) and a viewport of size (60, 40). First
                // x becomes 0 and width 80, then width is cut to 60 and height to 30. The new
                // viewport starts at (0, 10) inside the old one and Add becomes (-20, 0), so the
                // child's origin still lies 20 pixels left of the clipped area.
                if (x < 0f)
                {
                    width += x;
                    x = 0f;
                }
                if (y < 0f)
                {
                    height += y;
                    y = 0f;
                }
                if (x + width > viewPort.Size.X) width = viewPort.Size.X - x;
                if (y + height > viewPort.Size.Y) height = viewPort.Size.Y - y;
                // A child entirely outside the viewport is skipped and not drawn at all.
                if (width <= 0f || height <= 0f) continue;

                canvas.ViewPort = new ViewPort(viewPort.Pos + new Vector2(x, y), new Vector2(width, height));
                // Alpha compounds down the tree: a canvas alpha of 200 and a child Alpha of 128
                // give about 100.
                canvas.Alpha = alpha * c.Alpha / 255;
                canvas.Add = pos - new Vector2(x, y);
                c.SmartDraw(canvas);
                // The canvas state is restored after each child, so each sibling starts from this
                // component's viewport, offset and alpha.
                canvas.ViewPort = viewPort;
                canvas.Add = add;
                canvas.Alpha = alpha;
            }
        }

        /// <summary>
        /// Searches direct children only and returns the first child with a matching Id, or null if
        /// none matches.
        /// </summary>
        public IComponent GetById(string id)
        {
            for (var i = 0; i < _components.Count; i++)
            {
                var c = _components[i];
                if (c.Id == id) return c;
            }
            return null;
        }

        public IList<IComponent> GetComponents(Func<IComponent, bool> f)
        {
            var result = new List<IComponent>();
            for (var i = 0; i < _components.Count; i++)
            {
                var c = _components[i];
                if (f(c)) result.Add(c);
            }
            return result;
        }

        public void BringChildToFront(IComponent child)
        {
            Platform.CheckUIThread();
            // A child that is already last is left alone; a component that is not a child is
            // ignored, because Remove returns false.
            if (_components.Count > 0 && _components[_components.Count - 1] == child) return;
            if (_components.Remove(child))
            {
                _components.Add(child);
                Invalidate();
            }
        }
    }
}
