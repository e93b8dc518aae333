/*
 * Abstract base for fonts that rasterize whole strings, not single glyphs, onto 1024×256 (by
 * default) DynamicTexture pages; subclasses supply measuring, drawing, clearing and metrics.
 * GetTextures fills the current page in rows from left to right, splitting a string into as many
 * pieces as fit, and caches each string's list of sub-textures. When a page is full, it is
 * recorded with a timestamp and a new page is used. Pages older than MaxAge are disposed together
 * with every cached string that uses them. A cached string is re-rendered once its oldest finished
 * page reaches CacheAge. "canvas.flush" applies pending pixel changes, while "platform.resume" and
 * Dispose run Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Graphics;
using OpenTK.Graphics.ES11;
using Zero.Bus;
using Zero.Core;
using Zero.Core.Kernel;

namespace Zero.Games.Engine.Impl
{
	internal abstract class TrueTypeFontBase : IFont
	{
		protected class CacheRecord
		{
			public readonly long CreatedAt;
			public readonly DynamicTexture Texture;
 
			public CacheRecord(DynamicTexture texture, long createdAt)
			{
				Texture = texture;
				CreatedAt = createdAt;
			}
		}
		private const int MaxTexture = 4;
		/// <summary>
		/// Milliseconds, measured on _watch, after which a recorded page may be disposed.
		/// </summary>
		protected const int MaxAge = 25000;
		/// <summary>
		/// Milliseconds after which a cached string drawn on a finished page is re-rendered rather
		/// than reused.
		/// </summary>
		protected const int CacheAge = 13000;
        protected EngineContext _context;
        protected IBus _bus;
        protected DynamicTexture _texture;
		protected int _width;
		protected int _height;
 
		/// <summary>
		/// Row height on a page: ascent plus absolute descent plus one, truncated.
		/// </summary>
		protected float _maxY; 
		protected float _baseY; // Top
 
		/// <summary>
		/// Write cursor within the current page; it advances left to right and wraps down by _maxY
		/// per row.
		/// </summary>
		protected float _x;
		protected float _y;
		/// <summary>
		/// Width of a space, taken as width("a a") minus width("aa") and truncated, because bounds
		/// measurement alone does not give it.
		/// </summary>
		protected float _space;
        protected int _charSpace;
		protected int _div;
        protected FontMetric _metric;
 
		protected abstract float Zoom { get; }
 
		protected abstract void Init(string path, int size, bool bold);
 
		protected abstract Vector2 GetTextBounds(char[] chars, int index, int count);
		
		protected abstract Vector2 GetTextBounds(string text, int index, int count);
		
		protected abstract void ClearCanvas(DynamicTexture texture);

		protected abstract void Draw(char[] arr, int index, int ok);
 
		protected abstract FontMetric GetFontMetric();
		
		public TrueTypeFontBase(EngineContext context, string path = null, int size = 28, bool bold = false, int width = 1024, int height = 256)
        {
            _context = context;

			_width = width;
			_height = height;

            _bus = Container.Instance.Get<IKernel>().Get<IBus>();
            _bus.Subcribe("canvas.flush", OnFlush);
            _bus.Subcribe("platform.resume", OnResume);

			Init(path, size, bold);
			// calculate space
			var bounds1 = GetTextBounds("a a");
			var bounds2 = GetTextBounds("aa");
			_space = (int)(bounds1.X - bounds2.X);
 
			bounds1 = GetTextBounds("Aa");
			bounds2 = GetTextBounds("A");
			var m1 = bounds1.X;
			var m2 = bounds2.X;
			bounds2 = GetTextBounds("a");
			var m3 = bounds2.X;
			_charSpace = (int)(m1 - (m2 + m3));
			var metric = FontMetric;
			_baseY = metric.Ascent;
			_maxY = (int)(_baseY + Math.Abs(metric.Descent) + 1);
			var ss = _context.Ratio.X;
			_div = 1;
			var x = ss * _div;
			while(x - Math.Floor(x) > 0.1)
			{
				_div ++;
				x = ss * _div;
			}
			// Field initializers run before the constructor body, so the collections Reset clears
			// already exist here.
			Reset();
        }

		public bool Loaded { get; set; }

		public FontMetric FontMetric
		{
			get {
				if (_metric != null)
					return _metric;
                _metric = GetFontMetric();
                return _metric;
			}
		}

		protected Vector2 GetTextBounds(string text)
		{
			return GetTextBounds(text, 0, text.Length);
		}

		protected void OnResume(object obj)
		{
			Reset();
		}

		protected readonly Dictionary<string, List<Texture>> _cached = new Dictionary<string, List<Texture>>();
		protected readonly Queue<DynamicTexture> _free = new Queue<DynamicTexture>();
		protected readonly Queue<CacheRecord> _all = new Queue<CacheRecord>();
		protected readonly Dictionary<Texture, long> _map = new Dictionary<Texture, long>();
		protected readonly Stopwatch _watch = Stopwatch.StartNew();

		protected void PrepareTexture()
		{
			var utc = _watch.ElapsedMilliseconds;
			_all.Enqueue(new CacheRecord(_texture, utc));
			_map[_texture] = utc;
		}
 
		protected void FreeSomeTextures()
		{
			var now = _watch.ElapsedMilliseconds;
			while (_all.Count > 1)
			{
				var top = _all.Peek();
				var age = now - top.CreatedAt;
                if (age >= MaxAge)
				{
					var t = _all.Dequeue().Texture;
 
					var keys = new List<string>();
 
					foreach (var pair in _cached)
					{
						if (pair.Value.Any(c => c.Root == t))
						{
							keys.Add(pair.Key);
						}
					}
 
					foreach (var s in keys)
						_cached.Remove(s);
 
					t.Dispose();
				} else {
					return;
				}
			}
		}
 
        protected void OnFlush(object m)
        {
            _texture.ApplyChanges();
        }
 
        protected void Reset()
        {
			if (_texture != null) 
				_texture.Dispose();

            _texture = new DynamicTexture(_width, _height);

			ClearCanvas(_texture);

			_texture.Modify();
            
			_x = 0;
			_y = 0;
			_cached.Clear();
			foreach (var texture in _all)
				texture.Texture.Dispose();
			_all.Clear();
			_map.Clear();
			_free.Clear();
			PrepareTexture();
        }
		
		public Vector2 MeasureSize(string s)
		{
			Vector2 measured = Vector2.Zero;
			Vector2 spaceMeasured = Vector2.Zero;
			var adjust = _div*1.0f/Zoom;
			adjust = 1.0f;
			if (s.EndsWith(" ")) {
				measured = GetTextBounds (s + "a", 0, s.Length + 1);
				spaceMeasured = GetTextBounds ("a", 0, 1);
			} else {
				measured = GetTextBounds(s, 0, s.Length);
			}

			return new Vector2((measured.X - spaceMeasured.X + 1) * adjust, _maxY*adjust);
		}
 
		protected List<Texture> GetTextures(string text)
		{
			if (string.IsNullOrEmpty(text))
				return null;

			List<Texture> result;
            if (_cached.TryGetValue(text, out result))
            {
                var now = _watch.ElapsedMilliseconds;
                var aliveCount = result.Count(t => t.Root != _texture);
                var lastUsed = aliveCount == 0 ? now : result.Where(t => t.Root != _texture).Min(t => _map[t.Root]);
				var used = now - lastUsed;
				if (used >= CacheAge)
                {
                    _cached.Remove(text);
                }
                else
                {
                    return result;
                }
            }
			result = new List<Texture>();

			// array results
			var arr = text.ToCharArray();
			int count = arr.Length;
			Vector2 bounds = Vector2.Zero;

			int ok = 0;
			int i = 0;

			while (i < count)
			{
				int delta = 0;
				int step = 0;
 
				int s = 0;
                // Grows the piece one character at a time, adding _space for each trailing space
                // in it. ok ends as the longest length whose truncated width plus one still fits
                // before _width, and step as that width plus one. The loop stops once the piece
                // would run past the end of the string.
                while (_x + delta + 1 < _width)
                {
                    ok = s;
                    step = delta + 1;
                    if (++s + i > count)
                        break;

                    bounds = GetTextBounds(arr, i, s);
					var fix = 0.0f;
					for (int j = s; j >= 1; j--)
					{
						if(arr[i + j - 1] == ' '){
							fix += _space;
						}
						else
							break;
					}

                    var real = bounds.X + fix;
                    delta = (int) (real);
                }
 
				// include one char
                if (ok > 0)
				{
					bounds = GetTextBounds (arr, i, ok);

					// When a piece of an already started string begins a new row, it starts at x =
					// width(0..i+ok) − width(0..i) − width(piece) instead of 0, or at _charSpace
					// if that is negative.
					if (_x == 0 && i > 0)
					{
                        bounds = GetTextBounds(arr, i, ok);
                        
						var cw = bounds.X;
                        bounds = GetTextBounds(arr, 0, i + ok);

                        var m2 = bounds.X;

                        bounds = GetTextBounds(arr, 0, i);
                        var m3 = bounds.X;

                        var nm = m2 - (m3 + cw);

                        if (nm < 0)
                            nm = _charSpace;
                        _x = (int)nm;
                        Draw(arr, i, ok);
                    } else
                    {
                        Draw(arr, i, ok);
                    }
					
					_texture.Modify();
					
					// The sub-texture is the measured width plus three pixels wide and one row
					// high. The cursor then moves past it plus two more pixels of gap.
					step += 2;
					var tex = _texture.CreateSub(_x, _y, step, _maxY);
					result.Add(tex);
					_x += step;
					i += ok;
 
					_x += 2;
				}
 
				// Wraps to a new row if the string is unfinished or the row is full. If no further
				// row fits, the page's changes are applied, it is recorded and aged pages are
				// freed. The next page then comes from _free if that holds one, or else a new one
				// is created.
				if (i < count || _x >= _width)
				{
					_x = 0;
					_y += _maxY;
 
					if (_y + _maxY > _height)
					{
						_y = 0;
                        _texture.ApplyChanges();
                        PrepareTexture();
                        FreeSomeTextures();

                        if (_free.Count > 0)
						{
							_texture = _free.Dequeue();
						} else
						{
							_texture = new DynamicTexture(_width, _height);
						}
					}
				}
			}
 
            _cached[text] = result;
			return result;
		}
 
		public void Draw(ICanvas canvas, float x, float y, string chars, uint color, Effect effect = Effect.None)
		{
			Draw(canvas, new Vector2(x,y), chars, color, color, effect);
		}
		
		public void Draw(ICanvas canvas, Vector2 pos, string chars, uint color, Effect effect = Effect.None)
		{
			Draw(canvas, pos, chars, color, color, effect);
		}
		
		public void Draw (ICanvas canvas, Vector2 pos, string chars, uint colorA, uint colorB, Effect effect = Effect.None) {
			// Draws the pieces left to right, each advancing the pen by its own width, always with
			// Effect.AlphaBlend; a null or empty string draws nothing.
			var list = GetTextures(chars);

			if(list == null)
				return;

			var adjust = 1.0f/Zoom;
			adjust = 1.0f;
			for (int i = 0; i < list.Count; i++)
			{
				var texture = list[i];
				canvas.DrawColor(new Quad(pos,texture.Size *adjust), texture, null, colorA, colorB, Effect.AlphaBlend);
				pos.X += texture.Size.X *adjust;
			}
		}
 
		#region IDisposable implementation

		public void Dispose ()
		{
			// Reset disposes every page and cached piece, then starts a new empty page.
			Reset();
		}
 
		#endregion

		public void Reload ()
		{
		}
	}
}
