/*
 * Turns a bool filter into an equality test against its SQL parameter, after the shared null check
 * has had its chance to emit IS NULL or IS NOT NULL instead.
 */
using System.Data;

namespace Zero.Query
{
    internal class BoolDataFilter : IDataFilterBuilder
    {
        public DataFilterSQL Build(ZeroDataFilter df)
        {
            var param = df.SValue;
            var sql = df.BuildNullValue();
            sql.DataType = DbType.Boolean;
            if (sql.SQLStatement != null)
            {
                return sql;
            }
            bool value;
            if (bool.TryParse(param, out value))
            {
                sql.JustifiedValue = value;
            }

            // Besides the words bool.TryParse accepts, "0" and "1" are also read; any other text
            // leaves JustifiedValue as it was.
            if (param == null || param == "0")
            {
                sql.JustifiedValue = false;
            }

            if (param == "1")
            {
                sql.JustifiedValue = true;
            }
            sql.SQLStatement = df.field + " = " + df.SQLParameterName;
            return sql;
        }
    }
}
