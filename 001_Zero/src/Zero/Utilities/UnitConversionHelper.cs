/*
 * Converts weights and volumes between metric and imperial units, computes IATA volume weight and
 * rounds chargeable weight. Each public nullable conversion returns null for null input. Otherwise
 * it multiplies or divides by one of the static factors and passes the result to the private Rand
 * helper. Rand rounds half away from zero to the number of decimals given by the caller or by the
 * DecimalPoint defaults. The IATA path converts cubic metres to cubic centimetres and divides by
 * 6000.
 */
using System;

namespace Zero.Utilities
{
    public class UnitConversionHelper
    {
        public static readonly decimal KG2LBFactor = 2.2046M;
        public static readonly decimal CBM2CBFFactor = 35.31467M;
        public static readonly decimal Feet2InchFactor = 12M;
        /// <summary>
        /// 1728 cubic inches per cubic foot.
        /// </summary>
        public static readonly decimal CubicFeet2CubicInchFactor = 12M * 12 * 12;
        /// <summary>
        /// Cubic centimetres per kilogram of volume weight, used as the divisor in
        /// CalIATAVolumeWeightByCBCM.
        /// </summary>
        public static readonly decimal CBM2WeightFactor = 6000M;


        /// <summary>
        /// Example: 10 kg gives 22.046, rounded to one decimal (DecimalPoint.LB) as 22.0.
        /// </summary>
        public static decimal? KG2LB(decimal? weightKg, short decimalPoint = DecimalPoint.LB)
        {
            if (weightKg == null) return null;
            
            return Rand(weightKg.Value * KG2LBFactor, RandMode.Normal, decimalPoint);
        }

        /// <summary>
        /// Divides by the same factor as KG2LB, so 22.046 lb gives 10.00 at the default two
        /// decimals. Because KG2LB rounds to one decimal, a round trip need not return the start:
        /// 10 kg becomes 22.0 lb, which converts back to 9.98 kg.
        /// </summary>
        public static decimal? LB2KG(decimal? weightLb, short decimalPoint = DecimalPoint.KG)
        {
            if (weightLb == null) return null;
            
            return Rand(weightLb.Value / KG2LBFactor, RandMode.Normal, decimalPoint);
        }

        /// <summary>
        /// Example: 1 m³ gives 35.31467 ft³, rounded to 35.3.
        /// </summary>
        public static decimal? CBM2CBF(decimal? cbm, short decimalPoint = DecimalPoint.CBF)
        {
            if (cbm == null) return null;
            
            return Rand(cbm.Value * CBM2CBFFactor, RandMode.Normal, decimalPoint);
        }

        public static decimal? CBF2CBM(decimal? cbf, short decimalPoint = DecimalPoint.CBM)
        {
            if (cbf == null) return null;

            return Rand(cbf.Value / CBM2CBFFactor, RandMode.Normal, decimalPoint);
        }

        /// <summary>
        /// Divides by 1728, so 1728 cubic inches gives 1. The default rounding uses
        /// DecimalPoint.CBM, which is three decimals.
        /// </summary>
        public static decimal? CubicInch2CBF(decimal? cbi, short decimalPoint = DecimalPoint.CBM)
        {
            if (cbi == null) return null;

            return Rand(cbi.Value / CubicFeet2CubicInchFactor, RandMode.Normal, decimalPoint);
        }

        /// <summary>
        /// 按精度舍入
        /// </summary>
        /// <param name="value"></param>
        /// <param name="randMode"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private static decimal Rand(decimal value, RandMode randMode, short point)
        {
            // Ceiling and Floor scale by 10^point, take the whole part and scale back. For 2.341
            // at two decimals, 234.1 becomes 2.35 under Ceiling and 2.34 under Floor. Normal turns
            // 2.345 into 2.35. The public methods here pass only Normal.
            switch (randMode)
            {
                case RandMode.Ceiling:
                    return Math.Ceiling(value * (int)Math.Pow(10, point)) / (int)Math.Pow(10, point);
                case RandMode.Normal:
                    return Math.Round(value, point, MidpointRounding.AwayFromZero);
                case RandMode.Floor:
                    return Math.Floor(value * (int)Math.Pow(10, point)) / (int)Math.Pow(10, point);
                default:
                    throw new ArgumentOutOfRangeException(nameof(randMode));
            }
        }

        /// <summary>
        /// This rounds Up IATA Volume Weight: > 0.5; =0.5; < 0.5
        /// </summary>
        /// <param name="cbcm">所有件数的体积: 单位为立方厘米</param>
        /// <returns></returns>
        public static decimal? CalIATAVolumeWeightByCBCM(decimal? cbcm)
        {
            if (cbcm == null) return null;
            
            // Example: 1,000,000 cm³ / 6000 = 166.666..., which rounds to 166.67 with
            // DecimalPoint.TUE (two decimals).
            return Rand(cbcm.Value / CBM2WeightFactor, RandMode.Normal, DecimalPoint.TUE);
        }

        /// <param name="cbm">体积 单位为立方米</param>
        /// <returns></returns>
        public static decimal? CalIATAVolumeWeightByCBM(decimal? cbm)
        {
            if (cbm == null) return null;
            
            // A cubic metre holds 100^3 = 1,000,000 cm³, so 1 m³ ends as 166.67 through the method
            // above.
            return CalIATAVolumeWeightByCBCM(cbm.Value * (int)Math.Pow(100, 3));
        }

        public enum RandMode
        {
            Ceiling, Normal, Floor
        }

        public static class DecimalPoint
        {
            public const int KG = 2;
            public const int LB = 1;
            public const int CBM = 3;
            public const int CBF = 1;
            public const int TUE = 2;
        }

        /// <summary>
        /// 根据重量转成重量吨
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double FormatChargeableWeight(double? value)
        {
            // Null, zero and negative values all return 0.
            if (value != null && value > 0)
            {
                var val = value.Value;
                // The whole part, so the remainder lies in [0, 1).
                var intVal = (int)Math.Truncate(val);
                var remainder = val - intVal;
                // A remainder of exactly 0.5 takes neither branch, so the value keeps its half:
                // 2.5 stays 2.5, while 2.7 becomes 3 and 2.3 becomes 2.
                if (remainder > 0.5)
                {
                    val = intVal + 1;
                }
                else if (remainder < 0.5)
                {
                    val = intVal;
                }

                // Formatting with one decimal and parsing back yields a double, so 3 is written as
                // "3.0" and read back as 3.
                return Convert.ToDouble(val.ToString("##.0"));
            }

            return Convert.ToDouble("0.0");
        }
    }
}
