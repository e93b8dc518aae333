/*
 * Extensions for DateTime that give day boundaries, Unix seconds and the quarter, and that convert
 * values into a fixed UTC offset or into a system time zone looked up by id.
 */
using System;
using System.Linq;

namespace Zero.Extension {
    public static class DateTimeExtension {
        public static DateTime ToStartDate(this DateTime source) {
            return new DateTime(source.Year, source.Month, source.Day);
        }

        public static DateTime ToEndDate(this DateTime source) {
            var ret = source.ToStartDate();
            ret = ret.AddDays(1);
            // The start of the next day minus 2 ms gives 23:59:59.998 on the same day as the
            // input.
            ret = ret.AddMilliseconds(-2);
            return ret;
        }


        /// <summary>
        /// 转换为Unix时间戳 (距UTC 1970年1月1日的秒数).
        /// </summary>
        /// <param name="value">要转换的System.DateTime.</param>
        /// <returns>
        /// 用秒表示的距离1/1/1970的时间间隔.
        /// </returns>
        public static int ToUnixTimestamp(this DateTime value) {
            // ToUniversalTime treats a value of Unspecified kind as local time; the seconds are
            // truncated toward zero before the cast to int.
            return (int) Math.Truncate(value.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        public static int GetQuarter(this DateTime dateTime) {
            // Three months make one quarter: May gives (5 - 1) / 3 = 1, plus 1 is quarter 2.
            return Math.Abs((dateTime.Month - 1) / 3) + 1;
        }

        public static DateTime ToUTC(this DateTime dateTime, int offset) {
            if (offset > 12 || offset < -12)
                throw new ZeroException("Timezone UTC offset is invalid, allow range [-12,12]");

            // Converts by the fixed offset, ignoring daylight saving and any zone's history.
            var tz = TimeZoneInfo.CreateCustomTimeZone("UTC" + offset, TimeSpan.FromHours(offset), null, null);
            // ConvertTime reads the input's Kind: Utc and Local values convert from their own
            // zone, and Unspecified ones are treated as local.
            return TimeZoneInfo.ConvertTime(dateTime, tz);
        }

        public static DateTime ToVietnam(this DateTime dateTime) => dateTime.ToUTC(7);

        public static DateTime ToEasternStandard(this DateTime dateTime) => dateTime.GetDateTimeBySystemTimeZoneId("Eastern Standard Time");

        public static DateTime ToPacificStandard(this DateTime dateTime) => dateTime.GetDateTimeBySystemTimeZoneId("Pacific Standard Time");

        public static DateTime GetDateTimeBySystemTimeZoneId(this DateTime dateTime, string id) {
            // Throws when the machine's time zone data does not know the id.
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, id);
        }
    }
}
