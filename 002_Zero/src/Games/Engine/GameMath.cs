/*
 * Game math helpers: whole-degree sine and cosine read from tables that the static constructor
 * fills once, and a zero test with tolerance Epsilon.
 */
using System;

namespace Zero.Games.Engine
{
    public static class GameMath
    {
        public const float Epsilon = 0.001f;
        public const double EpsDouble = 0.0000001;

        private static readonly float[] SinTable;
        private static readonly float[] CosTable;

        static GameMath()
        {            
            SinTable = new float[360];
            CosTable = new float[360];
            for (int i = 0; i < 360; i++)
            {
                SinTable[i] = (float) Math.Sin(i * Math.PI / 180);
                CosTable[i] = (float) Math.Cos(i * Math.PI/180);
            }            
        }

        public static float Sin(int angle)
        {
            // Any int angle is folded into 0..359: -90 % 360 is -90, plus 360 gives 270, so
            // Sin(-90) reads SinTable[270], which is -1.
            angle %= 360;
            if (angle < 0) angle += 360;
            return SinTable[angle];
        }

        public static float Cos(int angle)
        {
            angle %= 360;
            if (angle < 0) angle += 360;
            return CosTable[angle];
        }

        public static bool IsZero(float v)
        {
            return Math.Abs(v) < Epsilon;
        }
    }
}
