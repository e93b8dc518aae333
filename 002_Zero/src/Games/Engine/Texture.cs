/*
 * Keeps a reference-counted texture whose Coord spans 0..1 and whose Size is in pixels. CreateSub
 * hands out sub-textures that point back to this one and raises the count. DeReference lowers it,
 * and at zero Dispose runs once and invokes the Release callback. Reload invokes ReloadAction only
 * while Loaded is false, then sets it.
 */
using System;
using Zero.Games.Engine;

namespace Zero.Games.Engine
{
    public class Texture : IResource
    {
        private bool _disposed;

        public Action<Texture> ReloadAction;
        public Action<Texture> Release;

        /// <summary>
        /// Starts at 1 for whoever created the texture; each CreateSub adds one and each
        /// DeReference removes one.
        /// </summary>
        private volatile int _reference = 1;

        public Vector2 Size;

        private Quad _coord;

        public Texture()
        {
            Coord = new Quad(0, 0, 1, 1);
        }

        public Quad Coord
        {
            get { return _coord; }
            set { _coord = value; }
        }

        #region IResource Members

        public virtual uint Id { get; set; }
        public virtual bool Loaded { get; set; }
        public virtual Texture Root { get { return this; } }

        public virtual void Reload()
        {
            // If ReloadAction throws, Loaded stays false, so the next Reload tries again.
            if( Loaded )
                return;

            if(ReloadAction!=null)
                ReloadAction(this);

            Loaded = true;
        }

        public virtual Texture CreateSub(float x, float y, float w, float h)
        {
            // Turns a pixel rectangle into 0..1 coordinates: on a 256x128 texture, (64, 32, 128,
            // 64) becomes Quad(0.25, 0.25, 0.5, 0.5) with Size (128, 64). Size must be non-zero
            // first.
            var ks = 1.0f/Size.X;
            var kt = 1.0f/Size.Y;

            lock(this) _reference++;

            return new SubTexture
                {
                    Reference = this,
                    Coord = new Quad(x*ks, y*kt, w*ks, h*kt),
                    Size = new Vector2(w, h)
                };
        }

        public virtual Texture CreateSub(Quad quad)
        {
            lock(this) _reference++;

            return new SubTexture
                {
                    Reference = this,
                    Coord = quad,
                    // The quad is in 0..1 coordinates; the size is in pixels, as in the other overload.
                    Size = new Vector2((quad.TopRight.X - quad.TopLeft.X) * Size.X, (quad.BottomLeft.Y - quad.TopLeft.Y) * Size.Y)
                };
        }

        public void Dispose()
        {
            lock(this)
            {
                // A second call returns here, so Release fires once per texture.
                if(_disposed) return;
                _disposed = true;
                _reference = 0;
            }
            DoDispose();
        }

        #endregion

        protected virtual void DoDispose()
        {
            if(Release != null)
                Release(this);
        }

        public void DeReference()
        {
            // This check sits outside the lock.
            if(_disposed) return;

            lock(this)
            {
                _reference--;
                // Dispose takes the same lock again, which the monitor allows on the same thread.
                if(_reference <= 0)
                    Dispose();
            }
        }
    }
}
