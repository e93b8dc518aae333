/*
 * Extension helpers for Android canvases and bitmaps: filling with a colour, and drawing an avatar
 * downloaded from a URL, either into a plain rectangle or cut to the shape of an alpha mask. Both
 * drawing methods fetch synchronously through OpenUrl, which blocks the calling thread with a 2000
 * ms limit on getting the response. They then decode the stream, draw, dispose the bitmap and
 * paint, and run the caller's callback. Download and decode failures are logged rather than
 * thrown.
 */
using System;
using System.Net;
using System.IO;

using Android.Graphics;
using Android.Util;

namespace Zero.Games.Engine {
    static class AndroidCanvasExt {
        public static void Clear(this Canvas c, int a, int r, int g, int b) {
            // Src replaces the pixels, so a transparent colour empties the canvas.
            c.DrawColor(Android.Graphics.Color.Argb(a, r, g, b), PorterDuff.Mode.Src);
        }

        public static void DrawImageFromUrl(this Canvas c, string url, int x, int y, int avatarWidth, int avatarHeight, Action callback) {
            OpenUrl(url, stream => {
                try {
                    // DecodeStream yields null for data it cannot decode; the exception that
                    // follows is caught below and logged.
                    var bm = BitmapFactory.DecodeStream(stream);
                    var paint = new Paint { Color = Android.Graphics.Color.Aqua, Flags = PaintFlags.AntiAlias };
                    // The whole avatar is stretched into the avatarWidth by avatarHeight box whose
                    // top-left corner is (x, y).
                    Rect r = new Rect(x, y, x + avatarWidth, y + avatarHeight);
                    // The finally block frees the bitmap and paint even when drawing throws.
                    try {
                        c.DrawBitmap(bm, new Rect(0, 0, bm.Width, bm.Height), r, paint);
                    }
                    finally {
                        bm.Dispose();
                        paint.Dispose();
                    }
                }
                catch (Exception) {
                    Log.Warn("DynamicTexture", "Unable to load Avatar {0}", url);
                }
            });
            // The callback runs once the download has ended, drawn or not.
            if (callback != null) callback();
        }

        public static void DrawImageFromUrl(this Canvas c, string url, int x, int y, int avatarWidth, int avatarHeight, Bitmap mask, Action callback) {
            OpenUrl(url, stream => {
                try {
                    using (var bm = BitmapFactory.DecodeStream(stream))
                    using (var paint = new Paint {Color = Android.Graphics.Color.Aqua, AntiAlias = true, Dither = true, FilterBitmap = true}) {
                        // The shader samples the avatar from the top-left of the destination,
                        // unscaled, its matrix moving the picture there. Clamp mode repeats the
                        // edge pixels where the mask is larger than the picture.
                        using (var shader = bm.CreateShader()) {
                            var matrix = new Matrix();
                            matrix.SetTranslate(x, y);
                            shader.SetLocalMatrix(matrix);
                            paint.SetShader(shader);
                            Rect r = new Rect(x, y, x + avatarWidth, y + avatarHeight);
                            // Drawing an Alpha8 bitmap, such as CreateMask returns, paints its
                            // covered pixels with the paint's shader, so the avatar shows only
                            // where the mask is opaque; only the top-left avatarWidth by
                            // avatarHeight part of the mask is used.
                            c.DrawBitmap(mask, new Rect(0, 0, avatarWidth, avatarHeight), r, paint);
                        }
                    }
                }
                catch (Exception) {
                    Log.Info("DynamicTexture", "nable to load Avatar {0}", url);
                }
            });
            if (callback != null) callback();
        }

        public static Bitmap CreateMask(this Bitmap m) {
            // Copies only the alpha channel of m into a new bitmap of the same size, for use as
            // the mask in the overload above.
            Bitmap mask = Bitmap.CreateBitmap(m.Width, m.Height, Bitmap.Config.Alpha8);
            Canvas maskCanvas = new Canvas(mask);
            maskCanvas.DrawBitmap(m, 0, 0, null);
            return mask;
        }

        public static Shader CreateShader(this Bitmap b) {
            return new BitmapShader(b, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
        }

        /// <summary>
        /// The response and stream are disposed once action returns. When the request fails, action
        /// is not called, and the URL and the error message are logged instead.
        /// </summary>
        private static void OpenUrl(string url, Action<Stream> action) {
            try {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 2000;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream()) {
                    action(stream);
                }
            }
            catch (Exception ex) {
                Log.Warn("DynamicTexture", "Unable to load Avatar {0}", url);
                Log.Warn("DynamicTexture", ex.Message);
            }
        }
    }
}
