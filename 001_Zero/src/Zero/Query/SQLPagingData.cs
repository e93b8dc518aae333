/*
 * Extends the query data with a page number and a page size whose getters repair values of zero or
 * below. The index falls back to 1 and the size to 30, and the repaired value is stored back in
 * the field.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zero.Query
{
	public class SQLPagingData : SQLQueryData
	{
		private const int DefaultPageSize = 30;

		private int _pageIndex;
		private int _pageSize;

		public SQLPagingData()
		{
		}

		public SQLPagingData(IEnumerable<ZeroDataFilter> dataFilters)
            :base(dataFilters.ToList())
		{
		}

        public SQLPagingData(IList<ZeroDataFilter> dataFilters)
            : base(dataFilters)
		{
		}

		public SQLPagingData(params ZeroDataFilter[] dataFilters)
            : base(dataFilters)
		{
		}


		public int PageIndex
		{
			get
			{
				if (_pageIndex <=0)
				{
					_pageIndex = 1;
				}

				return _pageIndex;
			}
			set { _pageIndex = value; }
		}

		public int PageSize
		{
			get
			{
				if (_pageSize <= 0)
				{
					_pageSize = DefaultPageSize;
				}

				return _pageSize;
			}
			set { _pageSize = value; }
		}




	}
}
