namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    /// <summary>
    ///     Settings of a DataCacheManager.
    /// </summary>
    public class DataCacheManagerConfiguration
    {
        /// <summary>
        ///     Seconds between two scavenger runs.
        /// </summary>
        public int BackgroundScavengerIntervalSeconds { get; set; } = 60;

        /// <summary>
        ///     Seconds an item stays in the cache before the scavenger removes it.
        /// </summary>
        public int ObjectInCacheMaxLiveTimeSeconds { get; set; } = 300;

        /// <summary>
        ///     Whether a cache hit returns a copy of the cached table instead of the table itself.
        /// </summary>
        public bool CopyReturnedDataTables { get; set; } = true;
    }
}
