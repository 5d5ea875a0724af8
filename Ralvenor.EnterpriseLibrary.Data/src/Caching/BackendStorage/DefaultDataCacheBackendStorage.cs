using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralvenor.EnterpriseLibrary.Data.Caching.BackendStorage
{
    /// <summary>
    ///     Default back-end storage. All data is stored in memory.
    /// </summary>
    public class DefaultDataCacheBackendStorage : DataCacheBackendStorageBase
    {
        /// <summary>
        /// Outer key is the transaction hash; inner key is the SQL text.
        /// </summary>
        readonly Dictionary<int, Dictionary<string, DataItemHolder<object>>>
            _dataTableCache
                = new Dictionary<int, Dictionary<string, DataItemHolder<object>>>();

        /// <summary>
        ///     Gets a count of total items in the cache back-end storage.
        /// </summary>
        public override int TotalItemsInCacheCount
        {
            get
            {
                var totalItemsInCacheCount = 0;
                foreach (var keyValuePair in _dataTableCache)
                    totalItemsInCacheCount += keyValuePair.Value.Count;
                return totalItemsInCacheCount;
            }
        }

        /// <summary>
        ///     Get whether the back-end storage supports cleaning up old entries.
        /// </summary>
        public override bool SupportsCleanupOldEntries
        {
            get { return true; }
        }

        /// <summary>
        ///     Clears the cache.
        /// </summary>
        public override void Clear()
        {
            _dataTableCache.Clear();
        }

        /// <summary>
        ///     Invalidates all data, related to the given object name (e.g. a SQL object name), using the given transactionHash.
        /// </summary>
        public override int InvalidateData(int transactionHash, IList<string> relatedObjectNames)
        {
            var invalidateCount = 0;
            var restultKeyList = new List<string>();

            Dictionary<string, DataItemHolder<object>> innerCache;
            // An unknown transaction removes nothing and returns 0.
            if (_dataTableCache.TryGetValue(transactionHash, out innerCache) && innerCache != null)
            {
                foreach (var relatedObjectName in relatedObjectNames)
                {
                    // Matching keys are only collected here, because removing from a Dictionary
                    // while enumerating its Keys throws; an item that matches several names is
                    // collected once.
                    foreach (var key in innerCache.Keys)
                    {
                        var item = innerCache[key];
                        if (item.RelatedObjectNames != null &&
                            item.RelatedObjectNames.Contains(relatedObjectName) && !restultKeyList.Contains(key))
                        {
                            restultKeyList.Add(key);
                            ++invalidateCount;
                        }
                    }
                }
            }

            var removeCount = 0;
            if (invalidateCount > 0)
            {
                foreach (var removeCandidate in restultKeyList)
                {
                    // A bucket emptied here stays in the outer dictionary until CleanupOldEntries
                    // removes it.
                    _dataTableCache[transactionHash].Remove(removeCandidate);
                    removeCount++;
                }
            }

            return removeCount;
        }

        /// <summary>
        ///     Returns data from the Cache, using the transactionHash and the key.
        /// </summary>
        public override bool GetDataTable(int transactionHash, string key, out DataItemHolder<object> result)
        {
            Dictionary<string, DataItemHolder<object>> cache;
            if (_dataTableCache.TryGetValue(transactionHash, out cache) && cache != null)
            {
                DataItemHolder<object> data;
                if (cache.TryGetValue(key, out data))
                {
                    result = data;
                    return true;
                }
                result = null;
                return false;
            }
            result = null;
            return false;
        }

        /// <summary>
        ///     Inserts data into the cache, using the transactionHash and the key.
        /// </summary>
        public override void SetDataTable(int transactionHash, string key, DataItemHolder<object> dataItemHolder)
        {
            Dictionary<string, DataItemHolder<object>> cache;
            if (!_dataTableCache.TryGetValue(transactionHash, out cache) || cache == null)
            {
                cache = new Dictionary<string, DataItemHolder<object>>();
                _dataTableCache[transactionHash] = cache;
            }

            cache[key] = dataItemHolder;
        }

        /// <summary>
        ///     Cleans up all old entries from the cache, using the given clean-up intervals.
        /// </summary>
        public override int CleanupOldEntries()
        {
            var removeCount = 0;
            var removeTransactionIdList = new List<int>();

            // Expired keys are collected first and removed afterwards, since a Dictionary cannot
            // change while being enumerated.
            foreach (var transactionKey in _dataTableCache.Keys)
            {
                var removeKeyList = new List<string>();
                var cache = _dataTableCache[transactionKey];
                foreach (var key in cache.Keys)
                {
                    // Owner supplies the lifetime, so this needs a storage bound to a manager with
                    // a configuration.
                    if (cache[key].CheckIfRemove(Owner))
                        removeKeyList.Add(key);
                }
                foreach (var key in removeKeyList)
                    if (cache.Remove(key))
                    {
                        ++removeCount;
                        Trace.WriteLine($"[Cache] Removed old cache item with key '{key}'.");
                    }
                    else
                    {
                        Trace.TraceWarning($"[Cache] UNABLE to remove old cache item with key '{key}'.");
                    }

                // Buckets left empty, whether just emptied or already empty, are dropped after the
                // loop.
                if (cache.Count <= 0)
                    removeTransactionIdList.Add(transactionKey);
            }

            foreach (var transactionKey in removeTransactionIdList)
                if (_dataTableCache.Remove(transactionKey))
                {
                    // A dropped bucket is no item, so it does not add to the count.
                    Trace.WriteLine($"[Cache] Removed old DT cache item with key '{transactionKey}'.");
                }
                else
                {
                    Trace.TraceWarning($"[Cache] UNABLE to remove old DT cache item with key '{transactionKey}'.");
                }

            return removeCount;
        }
    }
}
