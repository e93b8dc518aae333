/*
 * Builds 128-pixel icon sprites in code. Each slot's shape specs are parsed into stroke records.
 * Every pixel measures its signed distance to the nearest stroke and blends a radial background
 * into a vertical symbol gradient by that distance. Make keeps one sprite per slot in a static
 * cache. Recolor reads a cached sprite's pixels back, shifts them to a new hue and builds a fresh,
 * uncached sprite on each call. Sprite is the shared step that turns a pixel array into a texture
 * and sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter
{
    // Skill, portrait and unlock icons, drawn procedurally from strokes like ZeroFx's textures.
    public static class ZeroIcons
    {
        /// <summary>
        /// Side length of every texture in pixels; strokes and distances are in unit coordinates,
        /// so 0 to 1 spans this many pixels.
        /// </summary>
        const int Size = 128;
        // Each shape is a type letter and its numbers in unit coordinates, y up: S segment
        // (ax, ay, bx, by), B bolt (tail x, y, tip x, y), R ring (cx, cy, r), D disc (cx, cy, r).
        static readonly string[][] shapes =
        {
            new[] { "B .18 .32 .68 .82", "B .32 .18 .82 .68" },                          // 0 Zwillingsbolzen
            new[] { "B .1 .5 .92 .5", "R .5 .5 .22" },                                   // 1 Durchbohren
            new[] { "S .28 .25 .53 .5", "S .53 .5 .28 .75", "S .5 .25 .75 .5", "S .75 .5 .5 .75" }, // 2 Abtauchen
            new[] { "R .45 .45 .28", "B .92 .92 .5 .5" },                                // 3 Schattenrückruf
            new[] { "B .25 .2 .72 .82", "D .72 .3 .1" },                                 // 4 Nachtbolzen
            new[] { "B .5 .95 .5 .28", "S .2 .2 .8 .2" },                                // 5 Pfählen
            new[] { "S .25 .25 .5 .8", "S .5 .8 .75 .25", "S .75 .25 .25 .25" },         // 6 Übermut
            new[] { "R .5 .56 .28", "D .42 .55 .045", "D .58 .55 .045", "S .15 .12 .85 .12" }, // 7 portrait
            new[] { "B .18 .18 .88 .5", "B .18 .18 .72 .72", "B .18 .18 .5 .88" },       // 8 Pfeilsturm
            new[] { "B .82 .32 .2 .62", "S .55 .2 .95 .2" },                             // 9 Rückzug
            new[] { "R .5 .42 .24", "S .34 .6 .5 .9", "S .5 .9 .66 .6" },               // 10 Flammengrab
            new[] { "S .5 .92 .5 .32", "R .4 .32 .1", "S .3 .32 .3 .45" },               // 11 Jägerhaken
            new[] { "S .08 .6 .5 .4", "S .5 .4 .92 .6", "S .2 .45 .5 .3", "S .5 .3 .8 .45" } // 12 Gleiten
        };
        /// <summary>
        /// Keyed by slot index; only Make reads or writes it.
        /// </summary>
        static readonly Dictionary<int, Sprite> made = new Dictionary<int, Sprite>();

        public static Sprite Make(int slot)
        {
            // The second test uses Unity's object truth check, so a cached sprite that has been
            // destroyed is rebuilt rather than returned; slot must index shapes, 0 to 12.
            if (made.TryGetValue(slot, out Sprite cached) && cached) return cached;
            var strokes = Parse(shapes[slot]);
            var pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++) for (int x = 0; x < Size; x++)
            {
                // Pixel centres are used: x = 0 maps to 0.5/128, about 0.0039, and x = 127 to
                // about 0.996.
                Vector2 p = new Vector2((x + 0.5f) / Size, (y + 0.5f) / Size);
                float distance = float.MaxValue;
                // Distances are negative inside a stroke, so the minimum over all strokes finds
                // the nearest edge, or the deepest inside.
                foreach (var s in strokes) distance = Mathf.Min(distance, Distance(s, p));
                // About 1.5 px of antialiasing on the stroke edge.
                float ink = Mathf.Clamp01(1f - distance * Size / 1.5f);
                // r is 0 at the centre and reaches 1 at 0.625 from it (1/1.6), so the corners,
                // about 0.707 away, sit fully in Shadow.
                float r = Mathf.Clamp01(Vector2.Distance(p, new Vector2(.5f, .5f)) * 1.6f);
                Color background = Color.Lerp(ZeroFx.DeepRed * 0.55f, ZeroFx.Shadow, r);
                // The gradient runs from Crimson on the bottom row to 60% of the way toward Hot on
                // the top row.
                Color symbol = Color.Lerp(ZeroFx.Crimson, ZeroFx.Hot, p.y * 0.6f);
                Color c = Color.Lerp(background, symbol, ink);
                // Alpha is forced to 1 so the icon is opaque even where the blended colors, such
                // as the scaled DeepRed, carry another alpha.
                c.a = 1f;
                // Row-major from the bottom row, the order Texture2D.SetPixels expects for a full
                // texture.
                pixels[y * Size + x] = c;
            }
            var sprite = Sprite(pixels, "ZeroIcon" + slot);
            made[slot] = sprite;
            return sprite;
        }

        /// <summary>
        /// Keeps each pixel's saturation and brightness pattern under a new hue: saturation is
        /// scaled by <paramref name="saturation"/> and brightness by <paramref name="value"/>, capped at 1.
        /// </summary>
        public static Sprite Recolor(int slot, float hue, float saturation, float value)
        {
            // Starts from the cached sprite for the slot, building it first if needed.
            var pixels = Make(slot).texture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                // The original hue is discarded; with saturation 1 and value 1, each pixel keeps
                // its own s and v under the new hue.
                Color.RGBToHSV(pixels[i], out _, out float s, out float v);
                Color c = Color.HSVToRGB(hue, Mathf.Clamp01(s * saturation), Mathf.Clamp01(v * value));
                c.a = pixels[i].a;
                pixels[i] = c;
            }
            // The hue in the name only tells results apart; nothing caches them.
            return Sprite(pixels, "ZeroIcon" + slot + "_" + hue);
        }

        static Sprite Sprite(Color[] pixels, string name)
        {
            // No mipmaps; Clamp stops bilinear sampling from wrapping the opposite edge into the
            // border.
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = name, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            texture.SetPixels(pixels);
            // Apply uploads the pixels; without it the sprite would not show them.
            texture.Apply();
            // The rect covers the whole texture, and the pivot is its centre.
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, Size, Size), new Vector2(.5f, .5f));
        }

        static List<float[]> Parse(string[] specs)
        {
            var strokes = new List<float[]>();
            foreach (string spec in specs)
            {
                // Specs split on single spaces, so a double space would leave an empty part that
                // float.Parse rejects.
                string[] parts = spec.Split(' ');
                var n = new float[parts.Length - 1];
                // The invariant culture keeps '.' as the decimal mark whatever the device locale.
                for (int i = 0; i < n.Length; i++) n[i] = float.Parse(parts[i + 1], System.Globalization.CultureInfo.InvariantCulture);
                // Each stroke record is a float array: the type letter stored as its char code,
                // then coordinates, then a line width. Distance compares the first element against
                // the same chars.
                if (parts[0] == "B")
                {
                    // A bolt is its shaft, two head barbs 0.13 long at 35° and a short fletch.
                    Vector2 tail = new Vector2(n[0], n[1]), tip = new Vector2(n[2], n[3]);
                    // back points from the tip toward the tail, so the barbs fold back along the
                    // shaft.
                    Vector2 back = (tail - tip).normalized;
                    foreach (float turn in new[] { 35f, -35f })
                    {
                        // Rotating back by plus or minus 35 degrees about z, scaled to 0.13, gives
                        // each barb's end.
                        Vector2 barb = tip + (Vector2)(Quaternion.Euler(0f, 0f, turn) * back) * .13f;
                        strokes.Add(new[] { 'S', tip.x, tip.y, barb.x, barb.y, .035f });
                    }
                    // side is perpendicular to the shaft, 0.06 each way, so the fletch crosses the
                    // tail as a bar 0.12 long.
                    Vector2 side = new Vector2(-back.y, back.x) * .06f;
                    strokes.Add(new[] { 'S', tail.x + side.x, tail.y + side.y, tail.x - side.x, tail.y - side.y, .03f });
                    // The shaft itself, 0.04 wide, thinner than a plain segment's 0.05.
                    strokes.Add(new[] { 'S', n[0], n[1], n[2], n[3], .04f });
                }
                else if (parts[0] == "S") strokes.Add(new[] { 'S', n[0], n[1], n[2], n[3], .05f });
                else strokes.Add(new[] { parts[0][0], n[0], n[1], n[2], .045f });
            }
            return strokes;
        }

        static float Distance(float[] s, Vector2 p)
        {
            if (s[0] == 'S')
            {
                Vector2 a = new Vector2(s[1], s[2]), b = new Vector2(s[3], s[4]);
                Vector2 ab = b - a;
                // t projects p onto the segment and clamps it to the ends, so the distance is to a
                // capsule; the 1e-6 floor avoids dividing by zero when a equals b.
                float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(1e-6f, ab.sqrMagnitude));
                // Subtracting half the width measures from the stroke's edge rather than its
                // centre line.
                return Vector2.Distance(p, a + ab * t) - s[5] * 0.5f;
            }
            float d = Vector2.Distance(p, new Vector2(s[1], s[2]));
            // A ring measures from the circle of radius s[3], less half the width s[4]; a disc
            // measures from its rim, negative inside. At the centre of "R .5 .5 .22" this gives
            // 0.22 - 0.0225 = 0.1975, so no ink.
            return s[0] == 'R' ? Mathf.Abs(d - s[3]) - s[4] * 0.5f : d - s[3];
        }
    }
}
