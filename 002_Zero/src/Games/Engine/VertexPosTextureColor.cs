/*
 * Lays out one vertex in exactly 20 bytes: the position at offset 0, the texture coordinate at 8
 * and a packed 32-bit color at 16.
 */
using System.Runtime.InteropServices;

namespace Zero.Games.Engine
{
    [StructLayout(LayoutKind.Explicit, Size = 20)]
    internal struct VertexPosTextureColor
    {
        [FieldOffset(0)]
        public Vector2 Position;
        [FieldOffset(8)]
        public Vector2 TexCord;
        [FieldOffset(16)]
        public uint Color;

        public VertexPosTextureColor(Vector2 position, Vector2 texCord, uint color)
        {
            Position = position;
            TexCord = texCord;
            Color = color;
        }
    }
}
