/*
 * Packs single-character glyph images into horizontal rows on one shared DynamicTexture and hands
 * out one sub-texture per glyph, cached separately for each GlyphPainter. Get walks a string
 * character by character. Each uncached character is measured, given a slot by Allocate, drawn by
 * the painter and cut out with CreateSub. The texture is marked modified once per call if anything
 * new was drawn. Reset throws away every slot and sub-texture, builds a fresh texture and raises
 * OnReset so that holders of old sub-textures can drop them.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Zero.Bus;
using Zero.Core;
using Zero.Core.Kernel;

namespace Zero.Games.Engine.Impl
{
	internal class GlyphPainter
	{
		public IFontInfo Font { get; set; }
		/// <summary>
		/// Canvas.DrawText positions text by its baseline, so y is shifted by the metric's Ascent
		/// to turn the slot position from Allocate into a baseline position.
		/// </summary>
		public void Draw(Canvas canvas, string c, uint color, float x, float y)
		{
			canvas.DrawText(c, x, y + Font.Metric.Ascent, Font.Paint);
		}
	}

	/// <summary>
	/// Shelf-packs single glyphs on one shared texture, with one cache per GlyphPainter.
	/// </summary>
	internal class FontTexture : IFontTexture
	{
		/// <summary>
		/// One packing row: Height is the row's top y, FontHeight is the only glyph height the row
		/// accepts, and Width is the next free x.
		/// </summary>
		private class Record
		{
			public float Height;
			public float FontHeight;
			public float Width;
		}

		public event Action OnReset;
		
		private readonly int _width;
		private readonly int _height;

		private DynamicTexture _texture;

		private IBus _bus;
		private readonly Action _unsubscribe;

		protected readonly IList<Texture> Empty = new List<Texture>();

		/// <summary>
		/// Pixels of gap left after each glyph horizontally and after each row vertically.
		/// </summary>
		private const int CharSpace = 2;

		private float _alocatedHeight = 0;
		private readonly IList<Record> _alocateds = new List<Record>();
		/// <summary>
		/// Cached sub-textures keyed by painter and then by single-character string; each painter
		/// has its own set, because the same character draws differently per font.
		/// </summary>
		private readonly Dictionary<GlyphPainter, IDictionary<string, Texture>> _paints = new Dictionary<GlyphPainter, IDictionary<string, Texture>>();

		public FontTexture(int width, int height)
		{
			_width = width;
			_height = height;
		
			_bus = Container.Instance.Get<IKernel>().Get<IBus>();
			// "canvas.flush" pushes pending pixel changes to the texture; "platform.pause" runs a
			// full Reset. The combined delegate removes both subscriptions in Dispose.
			_unsubscribe = _bus.Subcribe("canvas.flush", OnFlush);
			_unsubscribe += _bus.Subcribe("platform.pause", OnResume);
            
			Reset();
		}

		void OnResume(object obj)
		{
			Reset();
		}

		protected void OnFlush(object m)
        {
            _texture.ApplyChanges();
        }

		public void Dispose()
		{
			_unsubscribe();
			Clean();
			_texture.Dispose();
		}

		public void Reset()
		{
			Clean();
			_texture = new DynamicTexture(_width, _height);
            // Fills the new texture with fully transparent pixels so that unused areas draw
            // nothing.
            _texture.Canvas.DrawARGB(0, 0, 0 ,0);
			_texture.Modify();
			
			if(OnReset != null)
				OnReset();
		}

		private void Clean()
		{
			System.Diagnostics.Debug.WriteLine("SmartFont Texture clean");
			_alocateds.Clear();
			
			foreach (var pair in _paints)
			{
				foreach (var pair2 in pair.Value)
				{
					pair2.Value.Dispose();
				}
			}
			if(_texture != null)
				_texture.Dispose();

			_paints.Clear();
			_alocatedHeight = 0;
		}

		private bool Allocate(Vector2 size, ref float x, ref float y)
		{
			Record record = null;
			var h = size.Y;
			var w = size.X;
			var fontHeight = size.Y;
			for(int i = 0, count = _alocateds.Count; i < count; i ++) 
			{  
				record = _alocateds[i];
				if(record.FontHeight == h && record.Width + w < _texture.Size.X)
					break;
				record = null;
			}
			
			// A new row is opened only if the glyph height still fits below the already allocated
			// height; the row cursor then advances by the height plus CharSpace.
			if(record == null && _alocatedHeight + fontHeight < _texture.Size.Y)
			{
				record = new Record{FontHeight = h,Width = 0, Height = _alocatedHeight};
				_alocatedHeight += h + CharSpace;
				_alocateds.Add(record);
			}
			
			if(record != null)
			{
				x = record.Width;
				y = record.Height;
				record.Width += w + CharSpace;
				return true;
			}

			return false;
		}

		public void PrepareFor(GlyphPainter p, string s)
		{
			if (_texture.Size.Y - _alocatedHeight < 50)
			{
				Reset();
			}
		}

		public IList<Texture> Get(GlyphPainter paint, string s)
		{
			PrepareFor(paint, s);
			var list = new List<Texture>();
			bool changed = false;
			for (int i = 0; i < s.Length; i++)
			{
				bool ch = false;
				var tex = GetOrAdd(paint, s[i].ToString(), out ch);
				if (!changed & ch)
					changed = true;
				if (tex == null)
					return Empty;

				list.Add(tex);
			}

			if (changed)
			{
				_texture.Modify();
				_texture.ApplyChanges();
			}
			return list;
		}
		
		private Texture GetOrAdd(GlyphPainter paint, string s, out bool changed)
		{
			var drawStr = s;
            changed = false;
            
            var value = _paints.GetOrAdd(paint, p => new Dictionary<string, Texture>());

			if(value.ContainsKey(drawStr))
				return value[drawStr];
	 
			float x = 0;
			float y = 0;

			var size = paint.Font.MeasureSize(drawStr);
			var width = size.X;
			// Slot height is at least the metric's MaxHeight, so glyphs of one font usually share
			// a height and therefore share rows.
			var height = Math.Max(size.Y, paint.Font.Metric.MaxHeight);

			if (!Allocate(new Vector2(width, height), ref x, ref y))
			{
				System.Console.WriteLine("SmartFont unable allocate space for {0}", s);
				return null;
			}
			changed = true;

			paint.Draw(_texture.Canvas, drawStr, 0xffffffff, x, y);

			var tex = _texture.CreateSub(x, y, width, height);
            value.Add(drawStr, tex);
			return tex;
		}
	}
}
