// Stand-in for Android.Graphics: bitmaps, decoding, canvas drawing, paints, text metrics and
// typefaces, handing the real work to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly uint _argb;

        public Color(int argb)
        {
            _argb = (uint)argb;
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Argb(int a, int r, int g, int b) => new Color((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff));

        public static Color Aqua => Argb(255, 0, 255, 255);
        public static Color Black => Argb(255, 0, 0, 0);
        public static Color White => Argb(255, 255, 255, 255);
        public static Color Transparent => Argb(0, 0, 0, 0);

        public int ToArgb() => (int)_argb;

        internal SKColor ToSkia() => new SKColor(R, G, B, A);

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public interface IPathEffect { }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, SrcOver }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, SubpixelText = 128 }

    public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        internal SKRect ToSkia() => new SKRect(Left, Top, Right, Bottom);
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config
        {
            public static readonly Config Alpha8 = new Config(SKColorType.Alpha8);
            public static readonly Config Argb8888 = new Config(SKColorType.Rgba8888);

            internal readonly SKColorType ColorType;

            private Config(SKColorType colorType)
            {
                ColorType = colorType;
            }
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            internal readonly SKEncodedImageFormat Format;

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }
        }

        internal Bitmap(SKBitmap skia)
        {
            Skia = skia;
        }

        /// <summary>The pixels.</summary>
        public SKBitmap Skia { get; private set; }

        public int Width => Skia.Width;

        public int Height => Skia.Height;

        public bool IsRecycled => Skia == null;

        /// <summary>
        /// Android throws for a width or height of zero or less; this stub makes the bitmap without
        /// that check.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap(new SKBitmap(new SKImageInfo(width, height, config.ColorType, SKAlphaType.Premul)));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Skia))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            Skia?.Dispose();
            Skia = null;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null where the stream holds no image it can decode, as on a device.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var skia = SKBitmap.Decode(stream);
            return skia == null ? null : new Bitmap(skia);
        }
    }

    public class Typeface : Java.Lang.Object
    {
        internal Typeface(SKTypeface skia)
        {
            Skia = skia;
        }

        internal SKTypeface Skia { get; }

        /// <summary>
        /// Each call makes a new typeface, where Android hands back one shared instance.
        /// </summary>
        public static Typeface Monospace => new Typeface(SKTypeface.FromFamilyName("monospace"));

        /// <summary>
        /// Only the bold part of the style is kept, so Italic and BoldItalic draw upright here,
        /// unlike Android.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style) =>
            new Typeface(SKTypeface.FromFamilyName(familyName, style == TypefaceStyle.Bold || style == TypefaceStyle.BoldItalic ? SKFontStyle.Bold : SKFontStyle.Normal));

        public static Typeface CreateFromAsset(Content.Res.AssetManager assets, string path)
        {
            using (var stream = assets.Open(path))
            {
                var typeface = SKTypeface.FromStream(stream);
                if (typeface == null)
                    throw new Java.Lang.RuntimeException("native typeface cannot be made");
                return new Typeface(typeface);
            }
        }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode { Clamp, Mirror, Repeat }

        internal SKShader Skia { get; set; }

        /// <summary>
        /// Each call wraps the current shader again, so repeated calls stack their matrices, where
        /// Android's setLocalMatrix replaces the previous one.
        /// </summary>
        public void SetLocalMatrix(Matrix matrix) => Skia = Skia.WithLocalMatrix(matrix.Skia);
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Skia = SKMatrix.Identity;

        public void SetTranslate(float dx, float dy) => Skia = SKMatrix.CreateTranslation(dx, dy);
    }

    public class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode x, TileMode y)
        {
            Skia = SKShader.CreateBitmap(bitmap.Skia, Tile(x), Tile(y));
        }

        private static SKShaderTileMode Tile(TileMode mode) =>
            mode == TileMode.Repeat ? SKShaderTileMode.Repeat : mode == TileMode.Mirror ? SKShaderTileMode.Mirror : SKShaderTileMode.Clamp;
    }

    public class Paint : Java.Lang.Object
    {
        public enum Align { Left, Center, Right }

        public enum Style { Fill, Stroke, FillAndStroke }

        public class FontMetrics : Java.Lang.Object
        {
            public float Ascent;
            public float Bottom;
            public float Descent;
            public float Leading;
            public float Top;
        }

        public Paint() { }

        public Paint(Paint other)
        {
            Flags = other.Flags;
            Color = other.Color;
            TextSize = other.TextSize;
            TextAlign = other.TextAlign;
            StrokeWidth = other.StrokeWidth;
            _style = other._style;
            _typeface = other._typeface;
            _shader = other._shader;
        }

        private Style _style;
        private Typeface _typeface;
        private Shader _shader;

        public PaintFlags Flags { get; set; }
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; }
        public float StrokeWidth { get; set; }

        public bool AntiAlias { get => Flags.HasFlag(PaintFlags.AntiAlias); set => Set(PaintFlags.AntiAlias, value); }
        public bool Dither { get => Flags.HasFlag(PaintFlags.Dither); set => Set(PaintFlags.Dither, value); }
        public bool FilterBitmap { get => Flags.HasFlag(PaintFlags.FilterBitmap); set => Set(PaintFlags.FilterBitmap, value); }
        public bool SubpixelText { get => Flags.HasFlag(PaintFlags.SubpixelText); set => Set(PaintFlags.SubpixelText, value); }

        private void Set(PaintFlags flag, bool on) => Flags = on ? Flags | flag : Flags & ~flag;

        public Shader SetShader(Shader shader) => _shader = shader;

        public Typeface SetTypeface(Typeface typeface) => _typeface = typeface;

        public void SetStyle(Style style) => _style = style;

        public void ClearShadowLayer() { }

        internal SKFont Font() => new SKFont(_typeface?.Skia ?? SKTypeface.Default, TextSize) { Subpixel = SubpixelText, Edging = AntiAlias ? SKFontEdging.Antialias : SKFontEdging.Alias };

        /// <summary>
        /// Dither and FilterBitmap are not carried over, so in this stub they change nothing in
        /// what is drawn, unlike on Android.
        /// </summary>
        internal SKPaint Skia() => new SKPaint
        {
            Color = Color.ToSkia(),
            IsAntialias = AntiAlias,
            Shader = _shader?.Skia,
            Style = _style == Style.Stroke ? SKPaintStyle.Stroke : _style == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.StrokeAndFill,
            StrokeWidth = StrokeWidth,
        };

        internal SKTextAlign SkiaAlign => TextAlign == Align.Center ? SKTextAlign.Center : TextAlign == Align.Right ? SKTextAlign.Right : SKTextAlign.Left;

        public FontMetrics GetFontMetrics()
        {
            using (var font = Font())
            {
                var m = font.Metrics;
                return new FontMetrics { Ascent = m.Ascent, Bottom = m.Bottom, Descent = m.Descent, Leading = m.Leading, Top = m.Top };
            }
        }

        public float MeasureText(string text)
        {
            using (var font = Font())
                return font.MeasureText(text);
        }

        public float MeasureText(string text, int start, int end) => MeasureText(text.Substring(start, end - start));

        public float MeasureText(char[] text, int index, int count) => MeasureText(new string(text, index, count));

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using (var font = Font())
            {
                font.MeasureText(text.Substring(start, end - start), out var r);
                bounds.Left = (int)Math.Floor(r.Left);
                bounds.Top = (int)Math.Floor(r.Top);
                bounds.Right = (int)Math.Ceiling(r.Right);
                bounds.Bottom = (int)Math.Ceiling(r.Bottom);
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _skia;
        private readonly Bitmap _bitmap;
        private bool _disposed;

        public Canvas(Bitmap bitmap)
        {
            _bitmap = bitmap;
            _skia = new SKCanvas(bitmap.Skia);
        }

        /// <summary>Drawing on a recycled bitmap fails, as on a device.</summary>
        private SKCanvas _canvas
        {
            get
            {
                if (_disposed || _bitmap.IsRecycled)
                    throw new Java.Lang.RuntimeException("Canvas: trying to use a recycled bitmap");
                return _skia;
            }
        }

        /// <summary>Fills the whole bitmap with the colour, drawn over what is there (source-over).</summary>
        public void DrawARGB(int a, int r, int g, int b)
        {
            _canvas.DrawColor(new SKColor((byte)r, (byte)g, (byte)b, (byte)a), SKBlendMode.SrcOver);
            _canvas.Flush();
        }

        /// <summary>Fills the whole bitmap with the colour in the blend mode: Src and Clear replace what is there.</summary>
        public void DrawColor(Color color, PorterDuff.Mode mode)
        {
            _canvas.DrawColor(color.ToSkia(), mode == PorterDuff.Mode.Clear ? SKBlendMode.Clear : mode == PorterDuff.Mode.Src ? SKBlendMode.Src : SKBlendMode.SrcOver);
            _canvas.Flush();
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            // Sampling is always linear, even when the paint's FilterBitmap is off, where Android
            // would take the nearest pixels.
            using (var p = paint?.Skia() ?? new SKPaint())
            using (var image = SKImage.FromBitmap(bitmap.Skia))
                _canvas.DrawImage(image, src?.ToSkia() ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSkia(), new SKSamplingOptions(SKFilterMode.Linear), p);
            _canvas.Flush();
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using (var p = paint?.Skia() ?? new SKPaint())
            using (var image = SKImage.FromBitmap(bitmap.Skia))
                _canvas.DrawImage(image, left, top, p);
            _canvas.Flush();
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var font = paint.Font())
            using (var p = paint.Skia())
                _canvas.DrawText(text, x, y, paint.SkiaAlign, font, p);
            _canvas.Flush();
        }

        public void DrawText(char[] text, int index, int count, float x, float y, Paint paint) =>
            DrawText(new string(text, index, count), x, y, paint);

        public void DrawOval(float left, float top, float right, float bottom, Paint paint)
        {
            using (var p = paint.Skia())
                _canvas.DrawOval(new SKRect(left, top, right, bottom), p);
        }

        public int Width => _canvas.DeviceClipBounds.Width;

        public int Height => _canvas.DeviceClipBounds.Height;

        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            _skia.Dispose();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();

        /// <summary>Draws the shape as the view it backs would.</summary>
        public void Draw(Canvas canvas) => OnDraw(Shape, canvas, Paint);

        protected virtual void OnDraw(Shapes.Shape shape, Canvas canvas, Paint paint) => shape.Draw(canvas, paint);
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
        public abstract void Draw(Canvas canvas, Paint paint);
    }

    public class OvalShape : Shape
    {
        /// <summary>
        /// The oval fills the whole canvas, where Android's OvalShape draws within the size that
        /// ShapeDrawable gives it from its bounds.
        /// </summary>
        public override void Draw(Canvas canvas, Paint paint) => canvas.DrawOval(0, 0, canvas.Width, canvas.Height, paint);
    }
}

namespace Java.Lang
{
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}
