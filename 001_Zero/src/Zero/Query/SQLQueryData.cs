/*
 * Describes one SELECT: its clause texts and the filter areas that DataFilterExtension turns into
 * WHERE conditions. Clauses can be set directly or through the fluent With methods, which return
 * the same instance. Loose filters without a field are dropped, and the rest join the first area,
 * which is created on demand; whole areas can also be appended. The Where and OrderBy setters
 * strip a leading keyword, so callers may pass either form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zero.Extension;

namespace Zero.Query
{
    [Serializable]
    public class SQLQueryData
    {
        private string _select;
        private string _where;
        private string _orderBy;

        public SQLQueryData()
        {
            DataFilterRelationAreas = new List<FilterRelationArea>();
        }

        public SQLQueryData( params ZeroDataFilter[] dataFilters):this(dataFilters.ToList())
        {
        }

        public SQLQueryData(IEnumerable<ZeroDataFilter> dataFilters):this(dataFilters.ToList() )
        {
        }

        public SQLQueryData(IList<ZeroDataFilter>dataFilters)
            : this()
        {
            AddDataFilers(dataFilters);
        }

        public string Select
        {
            get
            {
                // A null or blank select list reads back as "*", and that default is stored.
                if (string.IsNullOrWhiteSpace(_select))
                {
                    _select = string.Intern("*");
                }
                return _select;
            }
            set { _select = value; }
        }

        public string From { get; set; }

        public string Where
        {
            get { return _where; }
            set
            {
                // The contains test looks anywhere in the text, but the regex removes the keyword
                // only at the start; example: "where a = 1" becomes " a = 1".
                if (!string.IsNullOrEmpty(value) && value.ToUpper().Contains(string.Intern("WHERE")))
                {
                    _where = Regex.Replace(value, @"^\s*WHERE\b", "", RegexOptions.IgnoreCase);
                    return;
                }
                _where = value;
            }
        }

        public string Having { get; set; }

        public string GroupBy { get; set; }

        public string OrderBy
        {
            get { return _orderBy; }
            set
            {
                // Same scheme as Where: "ORDER BY name DESC" is stored as " name DESC".
                if (!string.IsNullOrEmpty(value) && value.ToUpper().Contains(string.IsInterned("ORDER BY")))
                {
                    _orderBy = Regex.Replace(value, @"^\s*ORDER\s+BY\b", "", RegexOptions.IgnoreCase);
                    return;
                }
                _orderBy = value;
            }
        }

        

        public List<FilterRelationArea>  DataFilterRelationAreas { get; set; } 

        public SQLQueryData WithSelect(string select)
        {
            Select = select;
            return this;
        }

        public SQLQueryData WithFrom(string from)
        {
            From = from;
            return this;
        }

        public SQLQueryData WithWhere(string where)
        {
            Where = where;
            return this;
        }

        public SQLQueryData WithOrderBy(string orderBy)
        {
            OrderBy = orderBy;
            return this;
        }

         
        private void AddDataFilers(IEnumerable<ZeroDataFilter> dfs)
        {
           
               // Filters with a null or blank field are dropped here, before BuildNullValue would
               // throw on them.
               var allDfs= dfs.Where(c=>!string.IsNullOrWhiteSpace(c.field)).ToList();
               if (allDfs.Count>0)
               {
                    // New filters always go into the first area, so they share its relation.
                    if(DataFilterRelationAreas.Any())
                    {
                         DataFilterRelationAreas.First().AddRange(allDfs);
                    }
                    else
                    {
                         DataFilterRelationAreas.Add(new FilterRelationArea(allDfs));
                    }

               }
        }

        public SQLQueryData WithDataFilter(params ZeroDataFilter[] dataFilters)
        {
            AddDataFilers(dataFilters.ToList());
             return this;
        }

        public SQLQueryData WithDataFilter(params FilterRelationArea[] filterRelationAreas)
        {
            // Areas are appended as given, with no field check on their filters.
            if (filterRelationAreas.Length>0)
            {
                DataFilterRelationAreas.AddRange(filterRelationAreas);
            }
            return this;
        }
    }
}
