/*
 * Carries paging, sorting, field and filter options from a caller; unset values fall back to
 * defaults on read.
 */
namespace Zero.Query
{
    /// <summary>
    /// Used for ZeroApplicationService method parameters to send paging/sorting request to the application layer.
    /// </summary>
    public class ZeroPagingRequest
    {
        /// <summary>
        /// Const.
        /// </summary>
        public const int DefaultMaxResultCount = 30;

        /// <summary>
        /// Default: 30.
        /// </summary>
        public int MaxResultCount
        {
            get
            {
                // Only exactly 0 maps to the default of 30; a negative count is returned as set.
                if (_maxResultCount == 0)
                {
                    return DefaultMaxResultCount;
                }
                else
                {
                    return _maxResultCount;
                }
            }
            // Setting 0 restores the default.
            set { _maxResultCount = value; }
        }
        /// <summary>
        /// Default: 0.
        /// </summary>
        public int SkipCount { get; set; }
        /// <summary>
        /// A. field1-asc
        /// B. field1-desc
        /// C. field1-asc, field2-desc
        /// </summary>
        public string Sorting { get; set; }
        /// <summary>
        /// A. field1
        /// B. field2
        /// A. field1_, field2_
        /// </summary>
        public string Fields { get; set; }
        public ZeroDataFilter[] Filters
        {
            // An unset or null filter array reads as an empty array, which is then kept.
            get { return _filters ?? (_filters = new ZeroDataFilter[0]); }
            set { _filters = value; }
        }

        /// <summary>
        /// Zero means unset here; MaxResultCount substitutes the default for it.
        /// </summary>
        private int _maxResultCount;
        private ZeroDataFilter[] _filters;
    }
}
