/*
 * Gathers textured quads, each with a top and a bottom colour, into one shared vertex array. It
 * sends them to IOpenGL as a single indexed draw whenever the texture, effect or clip changes, the
 * array fills, the screen is cleared, or the frame ends. RenderFrame sets the projection, clip and
 * per-frame defaults before running the caller's drawing. Every draw becomes a DrawRecord in
 * absolute coordinates, which is also appended to each registered recorder so it can be replayed
 * later with Draw(records).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zero.Games.Engine.OpenGL;

namespace Zero.Games.Engine
{
	/// <summary>
	/// The renderer: draws textured quads in design units through IOpenGL, batching quads that share
	/// a texture, an effect and a clip, and records what it draws for components that cache.
	/// </summary>
	internal class OpenGLCanvas : IGraphicsDevice, ICanvas
	{
		/// <summary>
		/// 512 quads need 2048 vertices, so every index fits in a ushort.
		/// </summary>
		private const int MaxQuads = 512;

		private readonly IOpenGL _gl;
		private readonly EngineContext _context;
		private readonly List<IList<DrawRecord>> _recorders = new List<IList<DrawRecord>>();
		private readonly VertexPosTextureColor[] _vertices = new VertexPosTextureColor[MaxQuads * 4];
		private readonly ushort[] _indices = new ushort[MaxQuads * 6];
		private int _quads;
		private uint _batchTexture;
		private Effect _batchEffect;
		private ViewPort _batchViewPort;
		private bool _initialized;
		private int _instructions;

		public OpenGLCanvas(IOpenGL gl, EngineContext context)
		{
			_gl = gl;
			_context = context;
			for (var i = 0; i < MaxQuads; i++)
			{
				// Each quad's vertices run top-left, top-right, bottom-left, bottom-right and are
				// split into the triangles 0-1-2 and 1-3-2; quad 1 therefore gets 4,5,6,5,7,6.
				_indices[i * 6] = (ushort)(i * 4);
				_indices[i * 6 + 1] = (ushort)(i * 4 + 1);
				_indices[i * 6 + 2] = (ushort)(i * 4 + 2);
				_indices[i * 6 + 3] = (ushort)(i * 4 + 1);
				_indices[i * 6 + 4] = (ushort)(i * 4 + 3);
				_indices[i * 6 + 5] = (ushort)(i * 4 + 2);
			}
		}

		public Vector2 Resolution
		{
			get { return _context.ActualResolution; }
		}

		public ViewPort ViewPort { get; set; }

		public int Alpha { get; set; }

		public Vector2 Add { get; set; }

		/// <summary>Draw calls of the last frame.</summary>
		public int Intructions
		{
			get { return _instructions; }
		}

		public void RenderFrame(Action<ICanvas> action)
		{
			if (!_initialized)
			{
				_gl.Init();
				_initialized = true;
			}
			// The surface is held at the screen's size in design units (AndroidGameWindow.FixSize),
			// so one unit is one surface pixel.
			var pixels = Resolution;
			_gl.ViewPort(0, 0, (int)pixels.X, (int)pixels.Y);
			// bottom = height and top = 0 make y grow downward from the top-left corner.
			_gl.Ortho(0, Resolution.X, Resolution.Y, 0);
			ViewPort = new ViewPort(Vector2.Zero, Resolution);
			_batchViewPort = ViewPort;
			_gl.Scissor(0, 0, (int)pixels.X, (int)pixels.Y);
			Add = Vector2.Zero;
			Alpha = 255;
			_instructions = 0;
			action(this);
			// Draws whatever the action left waiting in the batch.
			Flush();
		}

		public void Reload()
		{
			_initialized = false;
		}

		public void Clear(uint color = 0xff000000)
		{
			// Quads queued before the clear must reach the screen before it, not be painted over
			// it afterwards.
			Flush();
			_gl.Clear(color);
		}

		public void Draw(float x, float y, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None)
		{
			Draw(new Quad(new Vector2(x, y), texture.Size), texture, null, color, effect);
		}

		public void Draw(Vector2 pos, Texture texture, uint color = 0xffffffff, Effect effect = Effect.None)
		{
			Draw(new Quad(pos, texture.Size), texture, null, color, effect);
		}

		public void Draw(IShape shape, Texture texture, IShape source = null, uint color = 0xffffffff, Effect effect = Effect.None, byte alpha = 255)
		{
			DrawColor(shape, texture, source, color, color, effect, alpha);
		}

		public void DrawFullScreen(Texture texture, uint color = 0xffffffff, Effect effect = Effect.None)
		{
			// The quad starts at minus the current offset because DrawColor adds ViewPort.Pos +
			// Add, which puts the quad at the screen's corner.
			Draw(new Quad(-(ViewPort.Pos + Add), Resolution), texture, null, color, effect);
		}

		/// <summary>
		/// colorA tints the top edge and colorB the bottom; source, in the texture's pixels, picks a
		/// part of it. Both are faded by the canvas's and the call's alpha.
		/// </summary>
		public void DrawColor(IShape shape, Texture texture, IShape source = null, uint colorA = 0xffffffff, uint colorB = 0xffffffff, Effect effect = Effect.None, byte alpha = 255)
		{
			if (texture == null)
				return;
			var dest = new Quad();
			shape.ToQuad(dest);
			dest.Translate(ViewPort.Pos + Add);
			// Integer arithmetic: canvas Alpha 255 and alpha 128 give fade 128, and a colour alpha
			// of 255 then becomes 255 * 128 / 255 = 128.
			var fade = Alpha * alpha / 255;
			var record = new DrawRecord
			{
				Texture = texture,
				Source = SourceCoord(texture, source),
				Dest = dest,
				ColorA = colorA.A(colorA.A() * fade / 255),
				ColorB = colorB.A(colorB.A() * fade / 255),
				Effect = effect,
				ViewPort = ViewPort
			};
			Emit(record);
		}

		public void Draw(IList<DrawRecord> records)
		{
			// Records already hold absolute coordinates and their clip, so they are replayed as
			// stored, ignoring the current offset and Alpha. They are also copied into the current
			// recorders again.
			for (var i = 0; i < records.Count; i++)
				Emit(records[i]);
		}

		public void AddRecorder(IList<DrawRecord> logs)
		{
			_recorders.Add(logs);
		}

		public void RemoveRecorder(IList<DrawRecord> logs)
		{
			_recorders.Remove(logs);
		}

		private static Quad SourceCoord(Texture texture, IShape source)
		{
			if (source == null)
				return texture.Coord;
			var q = new Quad();
			source.ToQuad(q);
			var coord = texture.Coord;
			// The scale is texture coordinates per source pixel. If the texture spans 0 to 0.5
			// across and is 128 pixels wide, x scales by 0.5/128, so source x 64 lands at 0.25.
			var scale = new Vector2((coord.TopRight.X - coord.TopLeft.X) / texture.Size.X, (coord.BottomLeft.Y - coord.TopLeft.Y) / texture.Size.Y);
			return new Quad
			{
				TopLeft = coord.TopLeft + q.TopLeft * scale,
				TopRight = coord.TopLeft + q.TopRight * scale,
				BottomLeft = coord.TopLeft + q.BottomLeft * scale,
				BottomRight = coord.TopLeft + q.BottomRight * scale
			};
		}

		private void Emit(DrawRecord record)
		{
			// Recorders receive every record before batching, including records replayed from
			// another list.
			foreach (var recorder in _recorders)
				recorder.Add(record);

			var texture = record.Texture;
			if (!texture.Loaded)
				texture.Reload();
			var id = texture.Id;
			// The _quads > 0 test lets the first quad of a batch take on its state without an
			// empty flush.
			if (_quads > 0 && (id != _batchTexture || record.Effect != _batchEffect || !Same(record.ViewPort, _batchViewPort) || _quads == MaxQuads))
				Flush();
			_batchTexture = id;
			_batchEffect = record.Effect;
			_batchViewPort = record.ViewPort;

			var v = _quads * 4;
			_vertices[v] = new VertexPosTextureColor(record.Dest.TopLeft, record.Source.TopLeft, record.ColorA);
			_vertices[v + 1] = new VertexPosTextureColor(record.Dest.TopRight, record.Source.TopRight, record.ColorA);
			_vertices[v + 2] = new VertexPosTextureColor(record.Dest.BottomLeft, record.Source.BottomLeft, record.ColorB);
			_vertices[v + 3] = new VertexPosTextureColor(record.Dest.BottomRight, record.Source.BottomRight, record.ColorB);
			_quads++;
		}

		private static bool Same(ViewPort a, ViewPort b)
		{
			return a.Pos == b.Pos && a.Size == b.Size;
		}

		private void Flush()
		{
			if (_quads == 0)
				return;
			var clip = _batchViewPort;
			// GL counts scissor y from the bottom. With height 480, a clip at y 100 that is 50
			// tall becomes y 330; sizes round up to whole pixels.
			_gl.Scissor((int)clip.Pos.X, (int)(Resolution.Y - (clip.Pos.Y + clip.Size.Y)),
				(int)Math.Ceiling(clip.Size.X), (int)Math.Ceiling(clip.Size.Y));

			_gl.Enable(GLCap.Texture2D);
			_gl.BindTexture(_batchTexture);
			if (_batchEffect == Effect.Add)
				_gl.BlendFunc(GLBlending.SrcAlpha, GLBlending.One);
			else
				_gl.BlendFunc(GLBlending.SrcAlpha, GLBlending.OneMinusSrcAlpha);

			// The arrays are pinned so the collector cannot move them while GL reads them through
			// raw pointers, and both are released even if a call throws.
			var vertices = GCHandle.Alloc(_vertices, GCHandleType.Pinned);
			var indices = GCHandle.Alloc(_indices, GCHandleType.Pinned);
			try
			{
				var pointer = vertices.AddrOfPinnedObject();
				_gl.Enable(GLArrayType.TextCoord | GLArrayType.Color);
				// Each vertex is 20 bytes: two position floats at offset 0, two texture floats at
				// 8, and four colour bytes at 16.
				_gl.Pointer(GLArrayType.Pos, 2, 20, pointer);
				_gl.Pointer(GLArrayType.TextCoord, 2, 20, pointer + 8);
				_gl.Pointer(GLArrayType.Color, 4, 20, pointer + 16);
				_gl.DrawElements(indices.AddrOfPinnedObject(), _quads * 6);
			}
			finally
			{
				vertices.Free();
				indices.Free();
			}
			_instructions++;
			_quads = 0;
		}
	}
}
