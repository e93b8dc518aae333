/*
 * Turns filter areas into SQL fragments. First every filter gets a unique positional parameter
 * name. Then each area's filters go to a builder chosen by their type string, except that two date
 * filters on one field merge into a single BETWEEN. The fragments land in each area's
 * SQLStatements, and DataFilterBuilder then assembles them into the final text. BuildNullValue is
 * the shared first step the type builders call to turn a null value into IS NULL or IS NOT NULL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Zero.Extension;

namespace Zero.Query
{
     public static  class DataFilterExtension
    {
         /// <summary>
         /// Keyed by ZeroDataFilter.type; a type not listed here makes the lookup in
         /// BuildDataFilterSQL throw KeyNotFoundException, and "guid" reuses the string builder.
         /// </summary>
         static  readonly  Dictionary<string, IDataFilterBuilder> dataBuilders;

         static  DataFilterExtension()
         {
              dataBuilders=new Dictionary<string, IDataFilterBuilder>
                  {
                      {"string",new StringDataFilter()},
                      {"bool",new BoolDataFilter()},
                      {"numeric",new NumericDataFilter()},
                      {"date",new DateDataFilter()},
                      {"guid",new StringDataFilter()},
                  };
         }
        public static void BuildDataFilterSQL(this IList<FilterRelationArea> filterRelationAreas)
        {
            // Names must be assigned first, because every builder and BuildTowDate copy
            // SQLParameterName into their fragments.
            filterRelationAreas.AssignSQLParamName();
                

            foreach (var filterRelationArea in filterRelationAreas)
            {
                 // The list is replaced on every call, so building the same areas twice does not
                 // duplicate fragments.
                 filterRelationArea.SQLStatements = new List<DataFilterSQL>();
                 var otherFilters = filterRelationArea.DataFilters.ToList();
                // Only date fields that occur more than once are grouped; a lone date filter goes
                // through DateDataFilter like any other type.
                var dataFiltersWithDateGroup = filterRelationArea.DataFilters.Where(c => c.type == "date").GroupBy(c=>c.field).Where(g=>g.Count()>1);

                foreach (var dateGroup in dataFiltersWithDateGroup)
                {
                    // Example: a from filter and a to filter on one field form a group of 2 and
                    // become a range; a third filter on that field throws.
                    if (dateGroup.Count() != 2)
                    {
                        throw new Exception("Query condition error. Same field has More than 2 query value.");
                    }
                    var dateFilter = BuildTowDate(dateGroup.First(), dateGroup.Last());
                    if (dateFilter != null)
                    {
                        filterRelationArea.SQLStatements.AddRange(dateFilter);
                    }
                    // The pair is removed even when BuildTowDate returned null for an unparsable
                    // date, so neither filter then yields SQL.
                    otherFilters.RemoveAll( c=>dateGroup.Contains(c));
                }
                otherFilters.ForEach(d =>
                                   {
                                       filterRelationArea.SQLStatements.Add(dataBuilders[d.type].Build(d));

                                   });
            }
        }

        public static string GeneratorDataFilterSQL(this FilterRelationArea filterRelationArea)
        {
            return GeneratorDataFilterSQL(new[] {filterRelationArea});
        }

        public static string GeneratorDataFilterSQL(this IList<FilterRelationArea> filterRelationAreas)
        {
            BuildDataFilterSQL(filterRelationAreas);
            var builder = new DataFilterBuilder(filterRelationAreas);
            return builder.Builder();
        }

        internal static void AssignSQLParamName(this SQLQueryData pd)
        {
            if (pd.DataFilterRelationAreas == null || !pd.DataFilterRelationAreas.Any())
            {
                return;
            }
            AssignSQLParamName(pd.DataFilterRelationAreas);
        }

        internal static void AssignSQLParamName(this IList<FilterRelationArea> filterRelationAreas)
        {
            if (filterRelationAreas == null || !filterRelationAreas.Any())
            {
                return;
            }
            // The counter runs across all areas, so names stay unique within one statement: two
            // areas of two filters each get @p0, @p1, @p2 and @p3.
            var p = 0;
            foreach (var filterRelationArea in filterRelationAreas)
            {
                foreach (var filter in filterRelationArea.DataFilters)
                {
                    filter.SQLParameterName = string.Format("@p{0}", p++);
                }
            }
        }


        /// <summary>
        /// beginDate is the first filter of the group in list order, not necessarily the earlier
        /// date. Both fragments carry their own parameter, but only the first holds the BETWEEN
        /// text; the second has no SQLStatement and only supplies the end value.
        /// </summary>
        static List<DataFilterSQL> BuildTowDate(ZeroDataFilter beginDate, ZeroDataFilter endDate)
        {
           var  field = beginDate.field;

            DateTime dtStart,dtEnd;
            if (!DateTime.TryParse(beginDate.SValue,out dtStart)||!DateTime.TryParse(endDate.SValue,out dtEnd))
            {
                return null;
            }

            var filter1 = new DataFilterSQL(beginDate);
            var filter2 = new DataFilterSQL(endDate);

            filter1.JustifiedValue = dtStart.ToStartDate();
            filter2.JustifiedValue = dtEnd.ToEndDate();

            filter1.SQLStatement = string.Format("{0} BETWEEN {1} AND {2}", field, beginDate.SQLParameterName,
                                                 endDate.SQLParameterName);

            return  new List<DataFilterSQL>{filter1,filter2};
        }

        internal static DataFilterSQL BuildNullValue( this ZeroDataFilter df)
        {

            if (string.IsNullOrWhiteSpace(df.field))
            {
                throw new Exception("query item's field is null.");
            }

            var nullFilter = new DataFilterSQL(df);
            // A non-null value leaves SQLStatement null, which the builders read as the signal to
            // build their own comparison.
            if (df.value != null)
            {
               return  nullFilter;
            }


            // Only the exact comparison "!=" yields IS NOT NULL; "<>" or any other operator gives
            // IS NULL.
            nullFilter.SQLStatement = !string.IsNullOrEmpty(df.comparison) && df.comparison.Equals("!=")
                                          ? string.Format("{0} IS NOT NULL", df.field)
                                          : string.Format("{0} IS NULL", df.field);
            return nullFilter;
        }



     }
}
