/*
 * Declares the drawing layer. A graphics device renders a frame by passing an ICanvas to a
 * callback; the canvas draws textures at points or onto shapes turned into quads, with uint
 * colours, blend effects and alpha, and can record and replay DrawRecord lists. Fonts measure text
 * and draw it onto a canvas.
 */
namespace Zero.Games.Engine {
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Graphics;

    /// <summary>
    /// Font details backed by an Android Paint, with an integer size.
    /// </summary>
    public interface IFontInfo {
        FontMetric Metric { get; }

        Vector2 MeasureSize(string text);

        Paint Paint { get; }

        int Size { get; }
    }

    public interface IFontFactory {
        /// <summary>
        /// size defaults to 28 when omitted.
        /// </summary>
        IFont Create(string name, int size = 28);
    }

    /// <summary>
    /// Blend modes passed with each draw; None is the default of every canvas and font draw method.
    /// </summary>
    public enum Effect {
        None,
        NonPremultiplied,
        Add,
        AlphaBlend,
        MaskOverlay,
        Foreground,
    }

    /// <summary>
    /// Shapes reach the canvas as quads; ToQuad has one form taking a Quad argument and one
    /// returning a Quad.
    /// </summary>
    public interface IShape {
        void Translate(Vector2 v);

        void ToQuad(Quad quad);

        Quad ToQuad();
    }

    /// <summary>
    /// RenderFrame hands the canvas to a callback instead of exposing it as a property.
    /// </summary>
    public interface IGraphicsDevice {
        Vector2 Resolution {
            get;
        }

        void RenderFrame(Action<ICanvas> action);
        void Reload();
    }

    public interface ICanvas {
        /// <summary>
        /// color defaults to 0xffffffff on every draw overload, and the shape overloads also take a
        /// byte alpha defaulting to 255.
        /// </summary>
        void Draw(float x, float y, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None);

        void Draw(Vector2 pos, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None);

        void Draw(IShape shape, Texture texture, IShape source = null, uint color = 0xffffffff, Effect effect = Effect.None, byte alpha = 255);

        /// <summary>
        /// Takes two colours, matching the ColorA and ColorB fields of DrawRecord.
        /// </summary>
        void DrawColor(IShape shape, Texture texture, IShape source = null, uint colorA = 0xffffffff, uint colorB = 0xffffffff, Effect effect = Effect.None, byte alpha = 255);

        void Draw(IList<DrawRecord> records);

        void Clear(uint color = 0xff000000);

        ViewPort ViewPort {
            get;
            set;
        }

        int Alpha {
            get;
            set;
        }

        Vector2 Add {
            get;
            set;
        }

        int Intructions {
            get;
        }

        /// <summary>
        /// Recorders use the same IList&lt;DrawRecord&gt; type that Draw accepts, so a recorded
        /// list can be passed straight back to Draw for replay.
        /// </summary>
        void AddRecorder(IList<DrawRecord> logs);
        void RemoveRecorder(IList<DrawRecord> logs);

        void DrawFullScreen(Texture texture, uint color = 0xffffffff, Effect effect = Effect.None);
    }

    /// <summary>
    /// Fonts are resources, so they carry Loaded and Reload from IResource; the two-colour Draw
    /// mirrors ICanvas.DrawColor.
    /// </summary>
    public interface IFont : IResource {
        void Draw(ICanvas canvas, float x, float y, string text, uint color, Effect effect = Effect.None);

        void Draw(ICanvas canvas, Vector2 pos, string text, uint color, Effect effect = Effect.None);

        void Draw(ICanvas canvas, Vector2 pos, string text, uint colorA, uint colorB, Effect effect = Effect.None);

        Vector2 MeasureSize(string s);

        FontMetric FontMetric {
            get;
        }
    }

    public delegate void Setter(object value);

    /// <summary>
    /// Holds everything one textured quad draw needs: texture, source and destination quads, two
    /// colours, effect and viewport. As a struct with public fields, each copy is independent.
    /// </summary>
    public struct DrawRecord {
        public Texture Texture;
        public Quad Source;
        public Quad Dest;
        public uint ColorA;
        public uint ColorB;
        public Effect Effect;
        public ViewPort ViewPort;
    }
}
