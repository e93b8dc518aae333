/*
 * Holds one group of filters joined by a shared relation, plus the SQL fragments
 * DataFilterExtension builds for them. DataFilterSQL is one such fragment, holding the parameter
 * name, field, type, size and converted value to bind. IsRawSQL is set where a builder wrote the
 * values straight into SQLStatement.
 */
using System.Collections.Generic;

namespace Zero.Query
{
    public class FilterRelationArea
    {
        public FilterRelationArea(DataFilterRelation relation = DataFilterRelation.And)
        {
            Related = relation;
            DataFilters=new List<ZeroDataFilter>();
        }

        public FilterRelationArea(IEnumerable<ZeroDataFilter> dataFilters, DataFilterRelation relation = DataFilterRelation.And)
        {
            // Copies the input, so later changes to the caller's sequence do not reach the area.
            DataFilters = new List<ZeroDataFilter>(dataFilters);
            Related = relation;
        }

        public FilterRelationArea(ZeroDataFilter dataFilters)
            : this(DataFilterRelation.And)
        {
            Add(dataFilters);
        }

        public void Add(ZeroDataFilter dataFilter)
        {
            DataFilters.Add(dataFilter);
        } 

        public void AddRange(IEnumerable<ZeroDataFilter> dataFilters)
        {
            DataFilters.AddRange(dataFilters);
        }

        public DataFilterRelation Related { get; set; }

        public List<ZeroDataFilter> DataFilters { get; private set; }

        /// <summary>
        /// Null until BuildDataFilterSQL fills it.
        /// </summary>
        public List<DataFilterSQL> SQLStatements { get; set; } 
    }

    public class DataFilterSQL
    {
        public DataFilterSQL()
        {
            IsRawSQL = false;
        }

        /// <summary>
        /// Name and field are copied at construction, so the filter's parameter name must already
        /// be assigned.
        /// </summary>
        public DataFilterSQL(ZeroDataFilter df)
            : this()
        {
            ParameterName = df.SQLParameterName;
            FieldName = df.field;
        }

        public string ParameterName { get; private set; }

        public string FieldName { get; private set; }

        public System.Data.DbType DataType { get; set; }

        public int? Size { get; set; }

        public object JustifiedValue { get; set; }

        public string SQLStatement { get; set; }

        public bool IsRawSQL { get; set; }
    }



}
