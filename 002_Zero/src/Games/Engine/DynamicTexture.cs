/*
 * A texture backed by an Android bitmap that callers draw on through Canvas. Modify flags the
 * pixels as changed and marks the texture unloaded; the reload action set in the constructor then
 * uploads the bitmap synchronously through the texture manager and marks it loaded. Bus messages
 * save the bitmap as a PNG or clear it on pause; both subscriptions are removed on dispose, which
 * also recycles the bitmap.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Zero.Bus;
using Zero.Core;
using Zero.Core.Kernel;
using Java.Lang;
using Bitmap = Android.Graphics.Bitmap;
using Canvas = Android.Graphics.Canvas;
using IPathEffect = Android.Graphics.IPathEffect;
using PorterDuff = Android.Graphics.PorterDuff;

namespace Zero.Games.Engine
{
    internal class DynamicTexture : Texture
    {
        private readonly Bitmap _bitmap;
        private readonly Canvas _canvas;
        private readonly int _width;
        private readonly int _height;
        private bool _modified;
        /// <summary>
        /// Static, so the texture manager is resolved once and shared by every instance.
        /// </summary>
        private static ITextureManager _textureManager;

        private ITextureManager TextureManager
        {
            get
            {
                return _textureManager ?? (_textureManager = Container.Instance.Get<IKernel>().Get<ITextureManager>());
            }
        }


        public Canvas Canvas
        {
            get { return _canvas; }
        }
        
        public void Save()
        {
            // Tick-based names keep successive saves from overwriting each other.
            var path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/Pictures/img_" + DateTime.Now.Ticks + ".png";
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    _bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
                    fs.Flush();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.Exception ex)
            {
                Android.Util.Log.Info("DynamicTexture", ex.Message);
                Android.Util.Log.Info("DynamicTexture", ex.Source);
            }
        }

        public void ApplyChanges()
        {
            // Unlike Modify, this does not set _modified; it only marks an already modified
            // texture as needing a reload.
            if (!_modified) return;
            Loaded = false;
        }

        private readonly Action _unsubscribe;

        public DynamicTexture(int width, int height)
        {
            _width = width;
            _height = height;
            _bitmap = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb8888);

            _canvas = new Canvas(_bitmap);
            Size = new Vector2(_width, _height);

            var bus = Container.Instance.Get<IKernel>().Get<IBus>();
            // The delegate collects every unsubscribe action, so a single call in DoDispose
            // removes each subscription.
            _unsubscribe = bus.Subcribe("font.saveTexture", obj => { Save(); });
            // The bitmap is cleared on pause, so its content has to be drawn again afterwards.
            // A texture already disposed (its bitmap recycled) has nothing left to clear.
            _unsubscribe += bus.Subcribe("platform.pause", obj => { if (!_bitmap.IsRecycled) _canvas.Clear(0, 0, 0, 0); });
            // Modify runs first so InternalReload's guard passes, which makes every reload upload
            // the bitmap.
            ReloadAction = t =>
            {
                Modify();
                InternalReload();
            };
        }

        private void InternalReload()
        {
            // Skips the upload when nothing was drawn since the last one.
            if (!_modified) return;
            _modified = false;
            TextureManager.LoadSync(this, _bitmap);
            Loaded = true;
        }

        public void Modify()
        {
            _modified = true;
            Loaded = false;
        }

        protected override void DoDispose()
        {
            base.DoDispose();
            // Subscriptions are removed before the bitmap is recycled, so a late pause or save
            // message does not reach a recycled bitmap.
            _unsubscribe();
            _bitmap.Recycle();
            _canvas.Dispose();
        }
    }
}
