// Stand-in for the device's OpenGL ES 1.1 (OpenTK.Graphics.ES11), Android.Opengl.GLUtils and
// OpenTK's Android view. No GL context exists here: textures are kept in memory and the textured
// triangles drawn are rasterized by SkiaSharp into a frame image that can be written to PNG.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace OpenTK
{
    public class FrameEventArgs : EventArgs
    {
        public FrameEventArgs(double time)
        {
            Time = time;
        }

        public double Time { get; }
    }
}

namespace OpenTK.Graphics
{
    public enum GLContextVersion { None, Gles1_0, Gles1_1, Gles2_0, Gles3_0 }
}

namespace OpenTK.Graphics.ES11
{
    public enum All
    {
        Zero = 0, One = 1,
        Triangles = 4, TriangleStrip = 5,
        ColorBufferBit = 0x4000,
        SrcColor = 0x0300, OneMinusSrcColor = 0x0301, SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303,
        DstAlpha = 0x0304, OneMinusDstAlpha = 0x0305, DstColor = 0x0306, OneMinusDstColor = 0x0307,
        Blend = 0x0BE2, ScissorTest = 0x0C11, Texture2D = 0x0DE1,
        UnsignedByte = 0x1401, UnsignedShort = 0x1403, Float = 0x1406,
        Modelview = 0x1700, Projection = 0x1701,
        Nearest = 0x2600, Linear = 0x2601,
        TextureMagFilter = 0x2800, TextureMinFilter = 0x2801,
        VertexArray = 0x8074, ColorArray = 0x8076, TextureCoordArray = 0x8078,
    }

    /// <summary>The GL state and the frame it draws into.</summary>
    public static class GL
    {
        private static readonly Dictionary<uint, SKBitmap> textures = new Dictionary<uint, SKBitmap>();
        private static readonly HashSet<All> enabled = new HashSet<All>();
        private static uint nextTexture = 1;
        private static uint bound;
        private static SKRectI viewport, scissor;
        private static float left, right = 1, bottom, top = 1;
        private static SKColor clearColor = SKColors.Black;
        private static All blendSource = All.One, blendDest = All.Zero;
        private static (IntPtr Pointer, int Size, int Stride) vertices, texCoords, colors;

        /// <summary>The frame being drawn, the size the surface was given.</summary>
        public static SKBitmap Frame { get; private set; } = new SKBitmap(1, 1);

        /// <summary>Triangles drawn since the surface was made.</summary>
        public static int TrianglesDrawn { get; private set; }

        public static IReadOnlyDictionary<uint, SKBitmap> Textures => textures;

        /// <summary>Makes the surface, as the view's frame buffer would be.</summary>
        public static void CreateSurface(int width, int height)
        {
            Frame = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            viewport = new SKRectI(0, 0, width, height);
        }

        public static void GenTextures(int n, ref uint id)
        {
            id = nextTexture++;
            textures[id] = null;
        }

        public static void DeleteTextures(int n, ref uint id)
        {
            if (textures.TryGetValue(id, out var bitmap))
                bitmap?.Dispose();
            textures.Remove(id);
        }

        public static void BindTexture(All target, uint id) => bound = id;

        /// <summary>
        /// Filter settings are dropped: DrawElements always samples textures linearly, where real
        /// GL would honour Nearest.
        /// </summary>
        public static void TexParameter(All target, All name, int value) { }

        internal static void TexImage2D(SKBitmap pixels)
        {
            // Real GL records an error instead of throwing, and with texture 0 bound it loads the
            // default texture rather than failing.
            if (!textures.ContainsKey(bound))
                throw new InvalidOperationException("GL_INVALID_OPERATION: no texture bound");
            textures[bound]?.Dispose();
            textures[bound] = pixels.Copy(SKColorType.Rgba8888);
        }

        public static void Enable(All cap) => enabled.Add(cap);

        public static void Disable(All cap) => enabled.Remove(cap);

        public static void EnableClientState(All array) => enabled.Add(array);

        public static void DisableClientState(All array) => enabled.Remove(array);

        public static void Viewport(int x, int y, int width, int height) => viewport = SKRectI.Create(x, y, width, height);

        public static void Scissor(int x, int y, int width, int height) => scissor = SKRectI.Create(x, y, width, height);

        public static void MatrixMode(All mode) { }

        public static void LoadIdentity() { }

        /// <summary>
        /// Only the last Ortho box is kept, and it replaces rather than multiplies the current
        /// matrix. MatrixMode, LoadIdentity and any model-view transform change nothing, and near
        /// and far are ignored, unlike real GL.
        /// </summary>
        public static void Ortho(float l, float r, float b, float t, float near, float far)
        {
            left = l;
            right = r;
            bottom = b;
            top = t;
        }

        public static void ClearColor(float r, float g, float b, float a) =>
            clearColor = new SKColor((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), (byte)(a * 255));

        /// <summary>
        /// The mask is ignored, and the clear is clipped to the viewport as well as the scissor,
        /// whereas real glClear is limited only by the scissor test.
        /// </summary>
        public static void Clear(All mask)
        {
            using (var canvas = new SKCanvas(Frame))
            {
                Clip(canvas);
                canvas.Clear(clearColor);
            }
        }

        public static void BlendFunc(All source, All dest)
        {
            blendSource = source;
            blendDest = dest;
        }

        public static void VertexPointer(int size, All type, int stride, IntPtr pointer) => vertices = (pointer, size, stride);

        public static void TexCoordPointer(int size, All type, int stride, IntPtr pointer) => texCoords = (pointer, size, stride);

        public static void ColorPointer(int size, All type, int stride, IntPtr pointer) => colors = (pointer, size, stride);

        /// <summary>Rasterizes the indexed triangles with the bound texture and the vertex colours.</summary>
        public static void DrawElements(All mode, int count, All type, IntPtr indices)
        {
            // Indices are always read as 16-bit, coordinates as floats and colours as four bytes,
            // whatever type was passed, where real GL follows the given types.
            var index = new ushort[count];
            for (var i = 0; i < count; i++)
                index[i] = (ushort)Marshal.ReadInt16(indices, i * 2);
            var used = 0;
            foreach (var i in index)
                used = Math.Max(used, i + 1);

            textures.TryGetValue(bound, out var texture);
            var useTexture = enabled.Contains(All.Texture2D) && enabled.Contains(All.TextureCoordArray) && texture != null;
            var points = new SKPoint[used];
            var texs = useTexture ? new SKPoint[used] : null;
            var tints = enabled.Contains(All.ColorArray) ? new SKColor[used] : null;
            for (var i = 0; i < used; i++)
            {
                points[i] = ToWindow(ReadFloat(vertices, i, 0), ReadFloat(vertices, i, 1));
                if (texs != null)
                    texs[i] = new SKPoint(ReadFloat(texCoords, i, 0) * texture.Width, ReadFloat(texCoords, i, 1) * texture.Height);
                if (tints != null)
                {
                    var at = colors.Pointer + i * colors.Stride;
                    tints[i] = new SKColor(Marshal.ReadByte(at), Marshal.ReadByte(at, 1), Marshal.ReadByte(at, 2), Marshal.ReadByte(at, 3));
                }
            }

            using (var canvas = new SKCanvas(Frame))
            using (var image = useTexture ? SKImage.FromBitmap(texture) : null)
            using (var shader = image?.ToShader(SKShaderTileMode.Clamp, SKShaderTileMode.Clamp, new SKSamplingOptions(SKFilterMode.Linear)))
            using (var paint = new SKPaint { Shader = shader, IsAntialias = false, BlendMode = Blend() })
            {
                Clip(canvas);
                canvas.DrawVertices(mode == All.TriangleStrip ? SKVertexMode.TriangleStrip : SKVertexMode.Triangles,
                    points, texs, tints, SKBlendMode.Modulate, index, paint);
            }
            TrianglesDrawn += mode == All.TriangleStrip ? count - 2 : count / 3;
        }

        private static SKBlendMode Blend()
        {
            if (!enabled.Contains(All.Blend))
                return SKBlendMode.Src;
            // Blending is reduced to two cases: a destination factor of One draws additively and
            // everything else as source-over, while real GL applies each factor as given.
            return blendDest == All.One ? SKBlendMode.Plus : SKBlendMode.SrcOver;
        }

        private static void Clip(SKCanvas canvas)
        {
            canvas.ClipRect(SKRect.Create(viewport.Left, Frame.Height - viewport.Top - viewport.Height, viewport.Width, viewport.Height));
            if (enabled.Contains(All.ScissorTest))
                canvas.ClipRect(SKRect.Create(scissor.Left, Frame.Height - scissor.Top - scissor.Height, scissor.Width, scissor.Height));
        }

        private static float ReadFloat((IntPtr Pointer, int Size, int Stride) array, int vertex, int component)
        {
            var stride = array.Stride == 0 ? array.Size * 4 : array.Stride;
            return BitConverter.Int32BitsToSingle(Marshal.ReadInt32(array.Pointer, vertex * stride + component * 4));
        }

        /// <summary>From the projection through the viewport to the image, whose rows run top down.</summary>
        private static SKPoint ToWindow(float x, float y)
        {
            var ndcX = 2 * (x - left) / (right - left) - 1;
            var ndcY = 2 * (y - bottom) / (top - bottom) - 1;
            var windowX = viewport.Left + (ndcX + 1) / 2 * viewport.Width;
            var windowY = viewport.Top + (ndcY + 1) / 2 * viewport.Height;
            return new SKPoint(windowX, Frame.Height - windowY);
        }
    }
}

namespace Android.Opengl
{
    public static class GLUtils
    {
        public static void TexImage2D(int target, int level, Android.Graphics.Bitmap bitmap, int border) =>
            OpenTK.Graphics.ES11.GL.TexImage2D(bitmap.Skia);
    }
}

namespace OpenTK.Platform.Android
{
    using global::Android.Content;
    using global::Android.Views;
    using OpenTK.Graphics;

    /// <summary>
    /// The GL view: Run starts rendering at a rate, and the device calls RenderFrame once per
    /// frame while it runs and is not paused.
    /// </summary>
    public class AndroidGameView : SurfaceView
    {
        private bool _frameBuffer;

        public AndroidGameView(Context context) : base(context) { }

        public event EventHandler<EventArgs> Load;

        public GLContextVersion GLContextVersion { get; set; }

        public double Rate { get; private set; }

        public bool IsRunning { get; private set; }

        public bool IsPaused { get; private set; }

        public int FramesRendered { get; private set; }

        public void MakeCurrent() { }

        public void SwapBuffers() { }

        public void Run(double updatesPerSecond)
        {
            Rate = updatesPerSecond;
            if (!_frameBuffer)
            {
                CreateFrameBuffer();
                Load?.Invoke(this, EventArgs.Empty);
            }
            IsRunning = true;
        }

        public void Pause() => IsPaused = true;

        public void Resume() => IsPaused = false;

        /// <summary>One frame, as the view's render loop would run it.</summary>
        public void RenderFrame()
        {
            if (!IsRunning || IsPaused)
                return;
            OnRenderFrame(new FrameEventArgs(1 / Rate));
            FramesRendered++;
        }

        protected virtual void CreateFrameBuffer()
        {
            _frameBuffer = true;
            OpenTK.Graphics.ES11.GL.CreateSurface(Holder.Width > 0 ? Holder.Width : 1, Holder.Height > 0 ? Holder.Height : 1);
        }

        protected virtual void OnRenderFrame(FrameEventArgs e) { }
    }
}
