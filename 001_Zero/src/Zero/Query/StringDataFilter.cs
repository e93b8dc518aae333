/*
 * Builds the SQL for a string filter: plain comparisons bind the value as given, and IN writes a
 * quoted list straight into the SQL. Everything else becomes a LIKE whose value ends in % unless
 * it already contains one.
 */
using System;
using Zero.Extension;

namespace Zero.Query
{
    internal class StringDataFilter : IDataFilterBuilder
    {
        public DataFilterSQL Build(ZeroDataFilter df)
        {

            var filter = new DataFilterSQL(df);
            var value = df.SValue;
            // Unlike the other builders this one skips BuildNullValue, so a null or blank value
            // yields no fragment at all.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var field = df.field;
            var param = df.SQLParameterName;
            if ((df.comparison == "=" && !value.Contains("%")) || new[] { "!=", "<>", ">", "<", ">=", "<=" }.Any(df.comparison))
            {
                filter.SQLStatement = string.Format("{0} {1} {2}", field, df.comparison.Trim(), param);
                filter.JustifiedValue = value;
                return filter;
            }

            if ("IN".Equals(df.comparison, StringComparison.OrdinalIgnoreCase))
            {
                value = value.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Example: "a,'b'" splits into a and b and becomes 'a','b' inside the
                    // brackets.
                    value = value.Split(new[] { ',', '\'', '\"', '(', ')' }, StringSplitOptions.RemoveEmptyEntries).JoinAsString0("','");
                    filter.IsRawSQL = true;
                    filter.SQLStatement = string.Format("{0} IN ({1})", field, "'" + value + "'");
                    return filter;
                }
            }

           
            //like
            if (value.Contains("%"))
            {
                filter.SQLStatement = string.Format("{0} LIKE {1}", field, param);
                filter.JustifiedValue = value;
            }
            else
            {
                // Without a % the value is matched as a prefix: "abc" binds as "abc%".
                filter.SQLStatement = string.Format("{0} LIKE  {1} ", field, param);
                filter.JustifiedValue = value + "%";
            }
            return filter;
        }
    }
}
