/*
 * Builds the SQL for a single date filter: a null value becomes an IS NULL check, and a parsed
 * date is matched to the second when it has a time of day, otherwise to the calendar day.
 */
using System;


namespace Zero.Query
{
    internal class DateDataFilter : IDataFilterBuilder
    {

        public DataFilterSQL Build(ZeroDataFilter df)
        {
            var filter = df.BuildNullValue();
            if (filter.SQLStatement != null)
            {
                return filter;
            }
            DateTime date;
            if (DateTime.TryParse(df.SValue, out date))
            {
                filter.JustifiedValue = date;
                // A value at exactly midnight counts as date-only, so it matches the whole day.
                if (date.TimeOfDay > TimeSpan.Zero)
                {
                    filter.SQLStatement= string.Format("DATEDIFF(ss,{0},{1}) = 0", df.field, df.SQLParameterName);
                }
                else
                {
                    filter.SQLStatement = string.Format("DATEDIFF(dd,{0},{1}) = 0", df.field, df.SQLParameterName);
                }
                return filter;
            }
            return null;
        }
    }
}
