using System.Collections.Generic;
using System.Linq;

namespace Zero.Query
{
    /// <summary>
    /// Joins each area's statements into the WHERE text: InnerOr and Or join inside an area by OR,
    /// OutOr and Or join the area to the ones before it by OR; all else is AND.
    /// </summary>
    internal class DataFilterBuilder
    {
        private readonly IList<FilterRelationArea> filterRelationAreas;

        public DataFilterBuilder(IList<FilterRelationArea> filterRelationAreas)
        {
            this.filterRelationAreas = filterRelationAreas;
        }

        public string Builder()
        {
            string result = null;
            foreach (var area in filterRelationAreas)
            {
                var inner = area.Related == DataFilterRelation.InnerOr || area.Related == DataFilterRelation.Or ? " OR " : " AND ";
                var statements = (area.SQLStatements ?? new List<DataFilterSQL>()).Where(c => c != null).Select(c => c.SQLStatement).WrapWith(inner);
                if (statements == null)
                {
                    continue;
                }

                var outer = area.Related == DataFilterRelation.OutOr || area.Related == DataFilterRelation.Or ? " OR " : " AND ";
                // The text so far is wrapped with the area that joins it, so each area joins all the ones before it.
                result = result == null ? "(" + statements + ")" : "(" + result + outer + "(" + statements + "))";
            }

            return result ?? string.Empty;
        }
    }
}
