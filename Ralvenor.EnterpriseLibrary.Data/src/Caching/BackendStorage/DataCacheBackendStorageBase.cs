using System.Collections.Generic;

namespace Ralvenor.EnterpriseLibrary.Data.Caching.BackendStorage
{
    /// <summary>
    ///     Base class for implementing cache back-end storage.
    /// </summary>
    public abstract class DataCacheBackendStorageBase
    {
        /// <summary>
        ///     Gets or sets the data cache manager owner to this cache storage.
        /// </summary>
        public DataCacheManager Owner { get; set; }

        /// <summary>
        ///     Gets a count of total items in the cache back-end storage.
        /// </summary>
        public abstract int TotalItemsInCacheCount { get; }

        /// <summary>
        ///     Get whether the back-end storage supports cleaning up old entries.
        /// </summary>
        public abstract bool SupportsCleanupOldEntries { get; }

        /// <summary>
        ///     Clears the cache.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        ///     Invalidates all data, related to the given object name (e.g. a SQL object name), using the given transactionHash.
        /// </summary>
        public abstract int InvalidateData(int transactionHash, IList<string> relatedObjectNames);

        /// <summary>
        ///     Returns data from the Cache, using the transactionHash and the key.
        /// </summary>
        public abstract bool GetDataTable(int transactionHash, string key, out DataItemHolder<object> result);

        /// <summary>
        ///     Inserts data into the cache, using the transactionHash and the key.
        /// </summary>
        public abstract void SetDataTable(int transactionHash, string key, DataItemHolder<object> dataItemHolder);

        /// <summary>
        ///     Cleans up all old entries from the cache, using the given clean-up intervals.
        /// </summary>
        public abstract int CleanupOldEntries();

        /// <summary>
        ///     Gets a Int32 value from a lower/upper pair.
        /// </summary>
        /// <param name="value">The value - can be Int64 or larger.</param>
        public static int GetLower(long value)
        {
            // Keeps the low 32 bits; for 0x100000002 this returns 2.
            return (int) (value & 0xFFFFFFFF);
        }

        /// <summary>
        ///     Gets a Int32 value from a lower/upper pair.
        /// </summary>
        /// <param name="value">The value - can be Int64 or larger.</param>
        public static int GetUpper(long value)
        {
            // Shifts out the low 32 bits; for 0x100000002 this returns 1.
            return (int) (value >> 32);
        }

        /// <summary>
        ///     Makes a Int64 value by combining two Int32's.
        /// </summary>
        /// <param name="upper">Upper-half value of the Int64.</param>
        /// <param name="lower">Lower-half value of the Int64.</param>
        /// <returns>The Int64 made from two Int32.</returns>
        public static long MakeLong(int upper, int lower)
        {
            // Example: upper 1 and lower 2 give 4294967298, which is 0x100000002. The lower half
            // is taken unsigned, so a negative one leaves the upper half as it is.
            return ((long) upper << 32) | (uint) lower;
        }
    }
}
