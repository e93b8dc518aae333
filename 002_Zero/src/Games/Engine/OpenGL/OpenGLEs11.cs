/*
 * Turns the engine's IOpenGL calls into OpenGL ES 1.1 fixed-function calls through OpenTK, mapping
 * the engine's capability and blending enums onto GL constants. It keeps no state of its own
 * between calls.
 */
using System;
using OpenTK.Graphics.ES11;

namespace Zero.Games.Engine.OpenGL
{
	/// <summary>
	/// The engine's GL calls on OpenGL ES 1.1: a fixed pipeline with vertex, texture-coordinate and
	/// colour arrays.
	/// </summary>
	internal class OpenGLEs11 : IOpenGL
	{
		public void Init()
		{
			// Blending and texturing stay on for every draw, and scissoring stays off until
			// Scissor is called.
			GL.Enable(All.Blend);
			GL.Enable(All.Texture2D);
			GL.Disable(All.ScissorTest);
		}

		public void Ortho(double left, double right, double bottom, double top)
		{
			GL.MatrixMode(All.Projection);
			GL.LoadIdentity();
			// The near and far planes are -1 and 1. Bottom and top are passed through as given, so
			// the canvas, which passes bottom = height and top = 0, gets its origin at the top
			// left.
			GL.Ortho((float)left, (float)right, (float)bottom, (float)top, -1, 1);
			GL.MatrixMode(All.Modelview);
			GL.LoadIdentity();
		}

		public void ViewPort(int x, int y, int w, int h)
		{
			GL.Viewport(x, y, w, h);
		}

		public void Scissor(int x, int y, int w, int h)
		{
			// Every call turns the test on, since Init leaves it off.
			GL.Enable(All.ScissorTest);
			GL.Scissor(x, y, w, h);
		}

		public void Disable(GLCap cap)
		{
			GL.Disable(ToAll(cap));
		}

		public void Enable(GLCap cap)
		{
			GL.Enable(ToAll(cap));
		}

		/// <summary>Positions always; texture coordinates and colours as the flags say.</summary>
		public void Enable(GLArrayType cap)
		{
			GL.EnableClientState(All.VertexArray);
			if ((cap & GLArrayType.TextCoord) != 0) GL.EnableClientState(All.TextureCoordArray);
			else GL.DisableClientState(All.TextureCoordArray);
			if ((cap & GLArrayType.Color) != 0) GL.EnableClientState(All.ColorArray);
			else GL.DisableClientState(All.ColorArray);
		}

		public void DrawElements(IntPtr index, int count)
		{
			// count is the number of 16-bit indices, six per quad as the canvas builds them.
			GL.DrawElements(All.Triangles, count, All.UnsignedShort, index);
		}

		public void BlendFunc(GLBlending source, GLBlending dest)
		{
			GL.BlendFunc(ToAll(source), ToAll(dest));
		}

		public void Pointer(GLArrayType type, int size, int stride, IntPtr pointer)
		{
			// size and stride pass straight through; positions and texture coordinates are read as
			// floats, colours as unsigned bytes.
			switch (type)
			{
				case GLArrayType.Pos:
					GL.VertexPointer(size, All.Float, stride, pointer);
					break;
				case GLArrayType.TextCoord:
					GL.TexCoordPointer(size, All.Float, stride, pointer);
					break;
				case GLArrayType.Color:
					GL.ColorPointer(size, All.UnsignedByte, stride, pointer);
					break;
			}
		}

		/// <summary>The colour is ABGR, as the engine's colours are.</summary>
		public void Clear(uint color)
		{
			// Each channel returned by the extension methods is scaled from 0–255 down to 0–1.
			GL.ClearColor(color.R() / 255f, color.G() / 255f, color.B() / 255f, color.A() / 255f);
			GL.Clear(All.ColorBufferBit);
		}

		public void BindTexture(uint id)
		{
			GL.BindTexture(All.Texture2D, id);
		}

		public void Dispose() { }

		private static All ToAll(GLCap cap)
		{
			// Any cap other than Blend maps to Texture2D.
			return cap == GLCap.Blend ? All.Blend : All.Texture2D;
		}

		private static All ToAll(GLBlending blending)
		{
			switch (blending)
			{
				case GLBlending.SrcAlpha: return All.SrcAlpha;
				case GLBlending.DstAlpha: return All.DstAlpha;
				case GLBlending.One: return All.One;
				case GLBlending.OneMinusSrcAlpha: return All.OneMinusSrcAlpha;
				case GLBlending.OneMinusDstAlpha: return All.OneMinusDstAlpha;
				case GLBlending.SrcColor: return All.SrcColor;
				case GLBlending.DstColor: return All.DstColor;
				case GLBlending.OneMinusDstColor: return All.OneMinusDstColor;
				case GLBlending.OneMinusSrcColor: return All.OneMinusSrcColor;
				// A factor not listed here becomes Zero.
				default: return All.Zero;
			}
		}
	}
}
