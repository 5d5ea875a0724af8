using System.Collections.Generic;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    /// <summary>
    ///     Tells a query whether to use the cache and which database objects its result depends on.
    /// </summary>
    public class DataCacheInformation
    {
        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheInformation()
        {
        }

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheInformation(params string[] relatedObjectNames)
        {
            RelatedObjectNames = relatedObjectNames;
        }

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheInformation(DataCacheUsage usage, params string[] relatedObjectNames)
        {
            Usage = usage;
            RelatedObjectNames = relatedObjectNames;
        }

        public DataCacheUsage Usage { get; set; }

        /// <summary>
        ///     Typically the tables and views the query reads; a change to any of them invalidates the
        ///     cached result.
        /// </summary>
        public IList<string> RelatedObjectNames { get; set; }
    }
}
