/*
 * Builds the SQL for a numeric filter. After the null check, the value goes through RemainNumeric
 * and the result is parsed as a decimal. The comparison field supplies the operator when it is one
 * of the listed ones, and an IN list is written inline. Otherwise an operator prefix in the raw
 * value text decides the comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zero.Extension;

namespace Zero.Query
{
    internal class NumericDataFilter : IDataFilterBuilder
    {
        protected static  IEnumerable<string> Comparisions = new[]{"=", "<", ">", ">=", "<=", "<>", "!="};

        public DataFilterSQL Build(ZeroDataFilter df)
        {
            var nullFilter = df.BuildNullValue();
            if (nullFilter.SQLStatement != null)
            {
                return nullFilter;
            }
            var param = df.SValue.RemainNumeric();
            decimal dec;
            if (!decimal.TryParse(param, out dec))
            {
                return null;
            }
            var filter = new DataFilterSQL(df);
            filter.JustifiedValue = dec;

            if (Comparisions.Any(df.comparison))
            {
                filter.SQLStatement = string.Format("{0} {1} {2}", df.field, df.comparison, df.SQLParameterName);
                return filter;
            }


            // The whole value must already have parsed as a decimal above, or this branch is never
            // reached. The raw value is then split on commas, quotes and brackets, and each piece
            // goes through RemainNumeric. Empty pieces are dropped and the rest are joined with
            // commas straight into the SQL text, so no parameter value is used.
            if ("IN".Equals(df.comparison, StringComparison.OrdinalIgnoreCase))
            {
                param = param.Trim();
                if (!string.IsNullOrWhiteSpace(param))
                {
                    param = df.SValue.Split(new[] { ',', '\'', '\"', '(', ')' }).Select(v => v.RemainNumeric()).Where(v => v.Length > 0).JoinAsString0(",");
                    filter.SQLStatement = string.Format("{0} IN ({1})", df.field, param);
                    filter.IsRawSQL = true;
                    return filter;
                }
            }


            // Reached when the comparison is neither a listed operator nor IN; if RemainNumeric
            // changed the text, a leading operator in the raw value chooses the comparison.
            if (param != df.SValue)
            {
                var paramValue = df.SValue;
                // The two-character prefixes are tested before "<" and ">", since "<=" also starts
                // with "<".
                if (paramValue.StartsWith("<="))
                {
                    filter.SQLStatement = string.Format("{0} <= {1}", df.field, df.SQLParameterName);
                }
                else if (paramValue.StartsWith(">="))
                {
                    filter.SQLStatement = string.Format("{0} >= {1}", df.field, df.SQLParameterName);
                }
                else if (paramValue.StartsWith("<>"))
                {
                    filter.SQLStatement = string.Format("{0} <> {1}", df.field, df.SQLParameterName);
                }
                else if (paramValue.StartsWith("<"))
                {
                    filter.SQLStatement = string.Format("{0} < {1}", df.field, df.SQLParameterName);
                }
                else if (paramValue.StartsWith(">"))
                {
                    filter.SQLStatement = string.Format("{0} > {1}", df.field, df.SQLParameterName);
                }
                else
                {
                    filter.SQLStatement = string.Format("{0} = {1}", df.field, df.SQLParameterName);
                }
                return filter;
            }
            // Same text before and after RemainNumeric means no prefix was found, so plain
            // equality is used.
            filter.SQLStatement = string.Format("{0} = {1}", df.field, df.SQLParameterName);
            return filter;
        }
    }
}
