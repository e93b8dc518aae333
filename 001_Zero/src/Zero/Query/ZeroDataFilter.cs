/*
 * One filter condition: a field, a value, a type key that picks the SQL builder, and a comparison
 * operator text. The typed constructors set the type from the value's CLR type and map the
 * FilterComparision enum to its operator string. SValue converts the value to a string for the
 * builders, and DataFilterExtension fills in the internal parameter name later.
 */
using System;

namespace Zero.Query
{
    public class ZeroDataFilter
    {

        public ZeroDataFilter()
        {
            
        }

        public ZeroDataFilter(String field, string value, string type, string comparison)
        {
            this.field = field;
            this.value = value;
            this.type = type;
            this.comparison = comparison;
        }

        public ZeroDataFilter(string field, string value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            this.field = field;
            this.value = value;
            type = "string";
            comparison = GetComparison(filterComparision);
        }

        public ZeroDataFilter(string field, int value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            this.field = field;
            this.value = value;
            type = "numeric";
            comparison = GetComparison(filterComparision);
        }

        public ZeroDataFilter(string field, bool value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            this.field = field;
            this.value = value;
            type = "bool";
            comparison = GetComparison(filterComparision);

        }

        public ZeroDataFilter(string field, DateTime value, FilterComparision filterComparision = FilterComparision.Equal)
        {
            this.field = field;
            this.value = value;
            type = "date";
            comparison = GetComparison(filterComparision);
        }


        /// <summary>
        /// Declared with new rather than override, so it is used only where the static type is
        /// ZeroDataFilter, as in DataFilterComparer; it hashes the concatenated field, type,
        /// comparison and value text.
        /// </summary>
        public new int GetHashCode()
        {
                   return    (field+type+comparison+value).GetHashCode();
        }
        


        internal static string GetComparison(FilterComparision comparison)
        {
            switch (comparison)
            {
                case FilterComparision.GE:
                    return ">=";
                case FilterComparision.GT:
                    return ">";
                case FilterComparision.LE:
                    return "<=";
                case FilterComparision.LT:
                    return "<";
                case FilterComparision.Equal:
                    return "=";
                 case FilterComparision.NotEqual:
                    return "!=";
                // Any other enum member falls back to "=".
                default:
                    return "=";

            }
        }

        public string field { get; set; }


        public string type { get; set; }

        public string comparison { get; set; }

        public object value { get; set; }


        /// <summary>
        /// A null value gives default(T); otherwise Convert.ChangeType runs, which throws when the
        /// value cannot be converted to T.
        /// </summary>
        public  T GetValue<T>()
        {
            if (value==null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }


        /// <summary>
        /// A DateTime value comes back formatted with the current culture, and the date builders
        /// then parse that text again.
        /// </summary>
        public string SValue
        {
            get
            {
                return  this.GetValue<string>();
            }
        }

        internal string SQLParameterName { get; set; }
    }
}
