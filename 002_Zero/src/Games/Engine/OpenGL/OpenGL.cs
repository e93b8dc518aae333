/*
 * Declares a thin OpenGL wrapper: setup, orthographic projection, viewport and scissor rectangles,
 * capability switches, blend functions, vertex array pointers, indexed drawing, clearing and
 * texture binding, using small engine enums in place of raw GL constants.
 */
namespace Zero.Games.Engine.OpenGL {
    using System;

    /// <summary>
    /// Vertex array kinds passed to Enable and Pointer.
    /// </summary>
    [Flags]
    internal enum GLArrayType {
        Pos = 0,
        TextCoord = 1,
        Color = 2,
    }

    internal enum GLBlending {
        SrcAlpha,
        DstAlpha,
        One,
        OneMinusSrcAlpha,
        OneMinusDstAlpha,
        SrcColor,
        DstColor,
        OneMinusDstColor,
        OneMinusSrcColor,
        Zero,
    }

    internal enum GLCap {
        Blend,
        Texture2D,
    }

    internal interface IOpenGL : IDisposable {
        void Init();

        void Ortho(double left, double right, double bottom, double top);

        void ViewPort(int x, int y, int w, int h);

        void Scissor(int x, int y, int w, int h);

        void Disable(GLCap cap);

        void Enable(GLCap cap);

        void Enable(GLArrayType cap);

        /// <summary>
        /// Index data is passed as a raw IntPtr plus a count.
        /// </summary>
        void DrawElements(IntPtr index, int count);

        void BlendFunc(GLBlending source, GLBlending dest);

        /// <summary>
        /// Takes the component size, stride and a raw pointer for the chosen array kind.
        /// </summary>
        void Pointer(GLArrayType type, int size, int stride, IntPtr pointer);

        /// <summary>
        /// Takes a packed uint colour, like ICanvas.Clear.
        /// </summary>
        void Clear(uint color);

        void BindTexture(uint id);
    }
}
