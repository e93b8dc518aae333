/*
 * Draws strings from per-character sub-textures supplied by a shared IFontTexture, caching for
 * each distinct string the list of textures together with a horizontal correction for each. A
 * cached entry expires CacheTime (10 s) after its last use, and the sweep that removes expired
 * entries runs at most once every CleanTime (5 s), triggered from GetTexture. When the font
 * texture resets, every cached entry is cleared, because its sub-textures were disposed.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using OpenTK.Graphics.ES11;

namespace Zero.Games.Engine.Impl
{
	internal class GlyphFont : IFont
	{
		// Texture
		class Record : List<DrawRecord>
		{
			public DateTime Expire;

			public Record()
			{
				Active();
			}

			public void Active()
			{
				Expire = DateTime.Now.AddMilliseconds(CacheTime);
			}
		}

		class DrawRecord
		{
			public Texture Texture;
			/// <summary>
			/// Horizontal offset added to the pen position just before this glyph is drawn.
			/// </summary>
			public float Pos;

			public DrawRecord(Texture texture, float pos)
			{
				Texture = texture;
				Pos = pos;
			}

		}

		private const int CacheTime = 10000;
		private const int CleanTime = 5000; 

		private Dictionary<string, Record> _records = new Dictionary<string, Record>();

		private readonly IFontTexture _fontTex;
		private readonly string _name;
		private readonly int _size;
		private readonly IFontInfo _font;
		private readonly GlyphPainter _paint;

		public GlyphFont(IFontTexture fontTex, string name, int size)
		{
			_fontTex = fontTex;
			_fontTex.OnReset += () => 
			{
				_nextClean = DateTime.Now.AddMilliseconds(CleanTime);
				_records.Clear();
			};
			_name = name;
			_size = size;
			_font = new FontInfo(name, size);
			_paint = new GlyphPainter{Font = _font};
		}
		
		private DateTime _nextClean = DateTime.Now.AddMilliseconds(CleanTime);

		public bool Loaded { get; set; }

		public void Reload()
		{
		}

		public void Dispose()
		{
			_fontTex.Dispose();
		}

		public void Draw (ICanvas canvas, float x, float y, string text, uint color, Effect effect = Effect.None) 
		{
			Draw (canvas, new Vector2 (x, y), text, color, effect);
		}

		public void Draw (ICanvas canvas, Vector2 pos, string text, uint color, Effect effect = Effect.None) 
		{
			Draw (canvas, pos, text, color, color, effect);
		}
		public void Draw (ICanvas canvas, Vector2 pos, string text, uint colorA, uint colorB, Effect effect = Effect.None) 
		{
			if(string.IsNullOrEmpty(text))
				return;

			var t = GetTexture(text);
			
			for (int i = 0; i < t.Count; i++)
			{
				var ht = t[i];
				pos.X += ht.Pos;
				canvas.DrawColor(new Quad(pos, ht.Texture.Size), ht.Texture, null, colorA, colorB, Effect.AlphaBlend);
				
				pos.X += ht.Texture.Size.X;
			}
		}
		
		private Record GetTexture(string text)
		{
			CleanCache();
			Record r;
			if (_records.ContainsKey(text))
			{
				r = _records[text];
                r.Active();
                return r;
			} else
			{
				var list = _fontTex.Get(_paint, text);
				var record = new Record();
				
				if (list.Count == 1)
					record.Add(new DrawRecord(list[0], 0));
				else {
					for (int i = 0; i < list.Count; i++)
					{
						var texture = list[i];
						var size1 = _paint.Font.MeasureSize(text.Substring(0, i + 1));
						var w1 = size1.X;
						var size2 = _paint.Font.MeasureSize(text.Substring(0, i));
						var w2 = size2.X;
						var fix = w1 - (w2 + texture.Size.X);
						record.Add(new DrawRecord(texture, fix));
					}
				}
				_records.Add(text, record);
				return record;
			}
		}

		private void CleanCache()
		{
			var now = DateTime.Now;
			if(_nextClean > now)
				return;
			
			_nextClean = now.AddMilliseconds(CleanTime);
			
			var removeList = new List<string>();
			foreach (var pair in _records)
			{
				if (pair.Value.Expire < now)
					removeList.Add(pair.Key);
			}
			foreach (var r in removeList)
			{
				_records.Remove(r);
			}
		}

		public Vector2 MeasureSize(string s)
		{
			return _font.MeasureSize(s);
		}

		public FontMetric FontMetric
		{
			get { return _font.Metric; }
		}
	}
}
