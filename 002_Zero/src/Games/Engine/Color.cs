/*
 * Packs and unpacks 32-bit colors with alpha in the top byte, then blue, green and red in the
 * lowest byte, so Red is 0xff0000ff. It offers channel accessors, constructors, a scaling of color
 * by alpha and a linear blend of two colors.
 */
using System.Runtime.CompilerServices;

namespace Zero.Games.Engine
{
    public static class Color
    {
        public static uint White = 0xffffffff;
        public static uint Black = 0xff000000;
        public static uint Red = 0xff0000ff;
        public static uint Green = 0xff00ff00;
        public static uint Blue = 0xffff0000;

        /// <summary>
        /// Replaces only the alpha byte, keeping red, green and blue.
        /// </summary>
        public static uint A(this uint color, int alpha)
        {
            return FromArgb(alpha, R(color), G(color), B(color));
            
        }

        public static byte A(this uint color)
        {
            return (byte)((color >> 24) & 0xff);
        }
        public static byte R(this uint color)
        {
            return (byte)((color) & 0xff);
        }
        public static byte G(this uint color)
        {
            return (byte)((color >> 8) & 0xff);
        }

        public static byte B(this uint color)
        {
            return (byte)((color >> 16) & 0xff);
        }
    
        /// <summary>
        /// Scales each color channel by alpha/255 and keeps the original alpha, e.g. red 200 with
        /// alpha 128 becomes 25600 / 255 = 100.
        /// </summary>
        public static uint Alpha(this uint x, int alpha)
        {
            var a = A(x);
            var r = R(x);
            var g = G(x);
            var b = B(x);

            return FromArgb(a, r * alpha / 255, g * alpha / 255, b * alpha / 255);
        }

        public static uint FromRgb(int r, int g, int b)
        {
            unchecked
            {
                // Each channel is masked to its low 8 bits, so 256 becomes 0; alpha is forced to
                // 0xff.
                return (uint)((0xff000000) | ((b & 0xff) << 16) | ((g & 0xff) << 8) | (r & 0xff));
            }
        }
        public static uint FromArgb(int a, int r, int g, int b)
        {
            unchecked
            {
                // Alpha is shifted without masking, so it is expected in 0–255; 128 gives
                // 0x80000000.
                return (uint)(((a << 24)) | ((b & 0xff) << 16) | ((g & 0xff) << 8) | (r & 0xff));
            }
        }

        /// <summary>
        /// Blends the color channels with weight step for x and 255 - step for y: step 255 returns
        /// x, 0 returns y, and red 200 over 0 at step 128 gives 100; alpha is always 0xff.
        /// </summary>
        public static uint Step(this uint x, uint y, int step)
        {
            var rx = R(x);
            var gx = G(x);
            var bx = B(x);
            
            var ry = R(y);
            var gy = G(y);
            var by = B(y);

            return FromRgb((rx * step + ry * (255 - step)) / 255, (gx * step + gy * (255 - step)) / 255, (bx * step + by * (255 - step)) / 255);
        }
    }
}
