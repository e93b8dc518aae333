using System;
using System.Text;

namespace Zero.Extension
{
    /// <summary>
    /// Converts between numbers or text and Guids by padding their decimal digits to 32 characters.
    /// For example, 42 gives 00000000-0000-0000-0000-000000000042.
    /// </summary>
    public class GuidExtension
    {
        /// <summary>
        /// diploid
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Guid ToGuid(uint source)
        {
            // The padded text must be valid hex. Decimal digits always are, and uint.MaxValue has
            // only 10 digits, so this always fits.
            return new Guid(source.ToString().PadLeft(32, '0'));
        }

        /// <summary>
        /// diploid
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Guid ToGuid(ulong source)
        {
            return new Guid(source.ToString().PadLeft(32, '0'));
        }

        /// <summary>
        /// 将Str转为Guid
        ///  [(1)NUMBER To Guid] (2)Str to Guid
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Guid? ToGuid(string source)
        {
            ulong number;

            if (ulong.TryParse(source, out number))
            {
                // Only the digit text matters, so the uint and ulong branches produce the same
                // Guid for the same number.
                if (number <= uint.MaxValue)
                {
                    return ToGuid((uint)number);
                }

                return ToGuid(number);
            }

            if (string.IsNullOrWhiteSpace(source))
                return null;

            string serialNumber = string.Empty;

            foreach (char s in source)
            {
                // Each character becomes its decimal code with no separators. For example, "AB"
                // gives "6566". Inputs longer than 16 characters exceed 32 digits, and then the
                // Guid constructor throws FormatException.
                serialNumber += ((int)s).ToString();
            }

            return new Guid(serialNumber.PadLeft(32, '0'));
        }

        /// <summary>
        /// To uint
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static uint ToInt(Guid source)
        {
            ulong number;

            // Only Guids whose 32 hex characters are all decimal digits parse. Any letter a–f
            // makes the conversion throw.
            if (ulong.TryParse(source.ToString("N"), out number))
            {
                if (number <= uint.MaxValue)
                {
                    return (uint)number;
                }

                throw new ZeroException(string.Format("Convert [ {0} ] to uint overflow", source));
            }
            else
            {
                throw new ZeroException(string.Format("Convert [ {0} ] to uint failed", source));
            }
        }

        /// <summary>
        /// To ulong
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ulong ToLong(Guid source)
        {
            ulong number;

            if (ulong.TryParse(source.ToString("N"), out number))
            {
                return number;
            }

            throw new ZeroException(string.Format("Convert [ {0} ] to ulong failed", source));
        }

        /// <summary>
        /// Guid to ascii
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string ASCIIToString(Guid source)
        {
            string targetStr = string.Empty;
            string aa = source.ToString("N").TrimStart('0');
            string word = string.Empty;
            for (int i = 0; i < aa.Length; i += word.Length)
            {
                // Reads the digits as decimal codes: three for one that begins with 1 (100 to 127),
                // else two. For example, "65100" gives "Ad".
                word = aa.Substring(i, aa[i] == '1' ? 3 : 2);
                targetStr += Encoding.ASCII.GetString(new byte[] { (byte)Convert.ToInt32(word) });
            }

            return targetStr;
        }
    }
}
