using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using Ralvenor.EnterpriseLibrary.Data.Caching.BackendStorage;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    /// <summary>
    ///     Manages data caching.
    /// </summary>
    public class DataCacheManager : IDisposable
    {
        /// <summary>
        /// Guards the storage, all counters, the notification list and the timer field; every read
        /// and write of them goes through this lock.
        /// </summary>
        private readonly object _thisLock = new object();
        private Timer _backgroundScavengerTimer;
        private DataCacheManagerConfiguration _configuration;
        private int _hitCount;
        private bool _isActive = true;
        /// <summary>
        /// A long rather than a bool so it can be read with Interlocked.Read and set with
        /// Interlocked.Exchange; 1 means running and 0 means idle.
        /// </summary>
        private long _isScavengeRunning;
        private int _missCount;
        private int _addCount;
        private int _removeCount;
        private DateTime _lastScavengeRunTime;

        /// <summary>
        /// Volatile so the unlocked null test in RegisterNotification sees a list created by
        /// another thread.
        /// </summary>
        private volatile List<IDataCacheManagerNotification> _notifications;
        private int _scavengeRunCount;
        private DataCacheBackendStorageBase _storage;

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheManager()
        {
            // The default storage is bound to this manager, because the storage reads item
            // lifetimes from its Owner.
            _storage = new DefaultDataCacheBackendStorage {Owner = this};
        }

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheManager(DataCacheBackendStorageBase storage)
        {
            if (storage == null)
                throw new ArgumentNullException(nameof(storage));
            // A storage may belong to only one manager, since it reads the lifetime setting
            // through its single Owner.
            if (storage.Owner != null)
                throw new Exception(
                    "Storage owner is non-NULL. Cannot assign a storage to more than one cache manager.");

            _storage = storage;
            _storage.Owner = this;
        }

        private bool _isDisposed;

        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        public void Initialize(DataCacheManagerConfiguration configuration)
        {
            checkThrowIsDisposed();

            // This must be called before StartScavenge, GetDataTable or
            // ObjectInCacheMaxLiveTimeSeconds, because each of them reads _configuration.
            _configuration = configuration;
        }

        /// <summary>
        ///     Makes sure to free resources when garbage collected.
        /// </summary>
        ~DataCacheManager()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization.
            doDispose();
        }

        /// <summary>
        ///     Disposes of this instance.
        /// </summary>
        public void Dispose()
        {
            doDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Invalidates all data, clears the cache completely.
        /// </summary>
        public DataCacheManagerInvalidateResult InvalidateData()
        {
            checkThrowIsDisposed();
            // Transaction hash 0 is the bucket used when no transaction is given.
            return InvalidateData(0);
        }

        /// <summary>
        ///     Invalidates all data, clears the cache backend storage.
        /// </summary>
        public DataCacheManagerInvalidateResult InvalidateData(int transactionHash)
        {
            Trace.WriteLine($"[Cache] About to invalidate data with transaction hash '{transactionHash}'.");
            checkThrowIsDisposed();

            IDataCacheManagerNotification[] notificationArray;

            lock (_thisLock)
            {
                // The count is read before clearing, so _removeCount grows by exactly what was
                // dropped. On an empty cache nothing is cleared and no listeners are returned.
                var totalItemsInCacheCount = _storage.TotalItemsInCacheCount;
                if (totalItemsInCacheCount > 0)
                {
                    _storage.Clear();
                    _removeCount += totalItemsInCacheCount;

                    // Listeners are copied inside the lock, so the result holds a fixed list even
                    // if someone registers or unregisters later.
                    if (_notifications != null && _notifications.Count > 0)
                        notificationArray = _notifications.ToArray();
                    else
                        notificationArray = null;
                }
                else
                {
                    notificationArray = null;
                }
            } // lock

            Trace.WriteLine(
                $"[Cache] Finished invalidating data with transaction hash '{transactionHash}'.");

            return new DataCacheManagerInvalidateResult(transactionHash, notificationArray, null);
        }

        /// <summary>
        ///     Invalidates all data, related to the given object name (e.g. a SQL object name).
        /// </summary>
        public DataCacheManagerInvalidateResult InvalidateData(IList<string> relatedObjectNames)
        {
            checkThrowIsDisposed();
            return InvalidateData(0, relatedObjectNames);
        }

        /// <summary>
        ///     Invalidates all data, related to the given object name (e.g. a SQL object name), using the given transactionHash.
        /// </summary>
        public DataCacheManagerInvalidateResult InvalidateData(int transactionHash,
            IList<string> relatedObjectNames)
        {
            checkThrowIsDisposed();

            // A null or empty name list removes nothing and returns no listeners.
            if (relatedObjectNames != null && relatedObjectNames.Count > 0)
            {
                Trace.WriteLine(
                    $"[Cache] About to invalidate data with transaction hash '{transactionHash}' with {relatedObjectNames.Count} related objects.");
                IDataCacheManagerNotification[] notificationArray;

                lock (_thisLock)
                {
                    // Only entries in this transaction's bucket are searched; other transactions
                    // keep their data.
                    _removeCount += _storage.InvalidateData(transactionHash, relatedObjectNames);

                    Trace.WriteLine(
                        $"[Cache] Finished invalidating data with transaction hash '{transactionHash}' with {relatedObjectNames.Count} related objects.");

                    if (_notifications != null && _notifications.Count > 0)
                        notificationArray = _notifications.ToArray();
                    else
                        notificationArray = null;
                } // lock

                return new DataCacheManagerInvalidateResult(transactionHash, notificationArray, relatedObjectNames);
            }
            return new DataCacheManagerInvalidateResult(transactionHash, null, relatedObjectNames);
        }

        /// <summary>
        ///     Starts scavenging for the cache.
        /// </summary>
        public void StartScavenge()
        {
            checkThrowIsDisposed();

            if (_storage.SupportsCleanupOldEntries)
            {
                Trace.WriteLine("[Cache] Constructing asynchronous cache back-end.");
                // The interval is in seconds and the timer wants milliseconds, so 60 becomes
                // 60000. The first run comes after one full interval, not at once. A timer from an
                // earlier start is disposed, so only the new one fires.
                _backgroundScavengerTimer?.Dispose();
                _backgroundScavengerTimer = new Timer(doScavenge, null,
                    _configuration.BackgroundScavengerIntervalSeconds*1000,
                    _configuration.BackgroundScavengerIntervalSeconds*1000);
            }
            else
            {
                Trace.WriteLine("[Cache] Cache back-end does not support scavening. Not starting.");
            }
        }

        /// <summary>
        ///     Stops scavenging for the cache.
        /// </summary>
        public void StopScavenge()
        {
            checkThrowIsDisposed();

            lock (_thisLock)
            {
                if (_backgroundScavengerTimer != null)
                {
                    // Polls every 100 ms until a running scavenge clears its flag; Monitor.Wait lets
                    // go of _thisLock meanwhile, so the scavenge and its listeners can take it.
                    while (IsScavengeRunning)
                    {
                        // wait for scavenge to finish.
                        Monitor.Wait(_thisLock, 100);
                    }
                    // The field is cleared before Dispose, so no other code sees a timer that is
                    // being disposed; a StopScavenge that ran during the wait may have cleared it.
                    var timerToDispose = _backgroundScavengerTimer;
                    _backgroundScavengerTimer = null;
                    timerToDispose?.Dispose();
                }
            }
        }

        /// <summary>
        ///     Registers a new notification.
        /// </summary>
        public void RegisterNotification(IDataCacheManagerNotification notification)
        {
            checkThrowIsDisposed();

            // Double-checked creation: the unlocked test avoids taking the lock once the list
            // exists, and the locked test stops two threads from each creating a list.
            if (_notifications == null)
                lock (_thisLock)
                {
                    if (_notifications == null)
                        _notifications = new List<IDataCacheManagerNotification>();
                }

            lock (_thisLock)
            {
                // Registering the same listener twice has no effect.
                if (!_notifications.Contains(notification))
                    _notifications.Add(notification);
            }
        }

        void checkThrowIsDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(DataCacheManager));
        }

        /// <summary>
        ///     Unregisters a notification.
        /// </summary>
        public void UnregisterNotification(IDataCacheManagerNotification notification)
        {
            // Does nothing if no listener was ever registered.
            if (_notifications != null)
                lock (_thisLock)
                {
                    _notifications.Remove(notification);
                }
        }

        /// <summary>
        ///     Whether the cache manager is active or not.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // The flag changes only after start or stop returns, so if either throws, the
                // previous state is kept.
                if (_isActive != value)
                {
                    if (value)
                        StartScavenge();
                    else
                        StopScavenge();
                    _isActive = value;
                }
            }
        }

        /// <summary>
        ///     Returns status information about the cache manager.
        /// </summary>
        public DataCacheManagerStatusInformation StatusInformation
        {
            get
            {
                lock (_thisLock)
                {
                    // Built under the lock, so all counters come from one consistent moment.
                    return new DataCacheManagerStatusInformation(_hitCount, _missCount, _storage.TotalItemsInCacheCount,
                        _addCount, _removeCount, _scavengeRunCount, _lastScavengeRunTime);
                }
            }
        }

        /// <summary>
        ///     Gets the object in cache maximum live time (seconds).
        /// </summary>
        public int ObjectInCacheMaxLiveTimeSeconds
        {
            get { return _configuration.ObjectInCacheMaxLiveTimeSeconds; }
        }

        void doDispose()
        {
            // A second call does nothing. StopScavenge runs first because it throws once
            // _isDisposed is true.
            if (!IsDisposed)
            {
                StopScavenge();
                _isDisposed = true;
                _isActive = false;
                _backgroundScavengerTimer = null;
                _storage = null;
                _notifications = null;
                _configuration = null;
            }
        }

        /// <summary>
        ///     Fills a <see cref="DataTable" /> from the given SQL query.
        /// </summary>
        internal bool GetDataTable<T>(int transactionHash, out T result, string sql) where T : DataTable
        {
            checkThrowIsDisposed();

            // When the cache is inactive or the SQL is null or empty, the call returns false
            // without counting a miss.
            if (_isActive && !string.IsNullOrEmpty(sql))
            {
                lock (_thisLock)
                {
                    // The key is the SQL text itself, so the same text in the same transaction
                    // always finds the same slot, and no other text shares it.
                    DataItemHolder<object> dataItemHolder;
                    if (_storage.GetDataTable(transactionHash, sql, out dataItemHolder))
                    {
                        var cloningDataTable = (T) dataItemHolder.Item;
                        // With copying on, the caller gets an independent table and cannot change
                        // the cached one; otherwise the cached instance itself is shared.
                        if (_configuration.CopyReturnedDataTables)
                            result = (T) cloningDataTable.Copy();
                        else
                            result = cloningDataTable;
                        ++_hitCount;
                        return true;
                    }
                    result = null;
                    ++_missCount;
                    return false;
                } // lock
            }
            result = null;
            return false;
        }

        /// <summary>
        ///     Saves a <see cref="DataTable" /> in the cache.
        /// </summary>
        internal void SetDataTable(int transactionHash, string sql, object data,
            IList<string> relatedObjectNames)
        {
            checkThrowIsDisposed();

            if (_isActive && !string.IsNullOrEmpty(sql))
            {
                lock (_thisLock)
                {
                    // The same SQL in the same transaction replaces the earlier entry, yet
                    // _addCount still grows by one.
                    var dataItemHolder = new DataItemHolder<object>(data, transactionHash, relatedObjectNames);
                    _storage.SetDataTable(transactionHash, sql, dataItemHolder);
                    ++_addCount;
                } // lock
            }
        }

        void cleanupOldEntries()
        {
            checkThrowIsDisposed();

            lock (_thisLock)
            {
                // Skipped on an empty cache, so no trace lines are written and _removeCount is
                // unchanged.
                if (_storage.SupportsCleanupOldEntries && _storage.TotalItemsInCacheCount > 0)
                {
                    Trace.WriteLine("[Cache] Started to clean up old entries.");
                    var removeCount = _storage.CleanupOldEntries();
                    _removeCount += removeCount;
                    Trace.WriteLine(string.Format("[Cache] Finished to clean up old entries, removed {0} items.",
                        removeCount));
                }
            }
        }


        /// <summary>
        ///     Whether a scavenge operation is running or not.
        /// </summary>
        /// <remarks>Backed by <see cref="Interlocked" />.</remarks>
        public bool IsScavengeRunning
        {
            get { return Interlocked.Read(ref _isScavengeRunning) == 1; }
            private set { Interlocked.Exchange(ref _isScavengeRunning, value ? 1 : 0); }
        }

        /// <summary>
        ///     Gets whether this instance is disposed or not.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        void doScavenge(object state)
        {
            checkThrowIsDisposed();

            // Skips a timer callback that fires while an earlier run is still going, so runs do
            // not overlap.
            if (IsScavengeRunning)
            {
                Trace.WriteLine("[Cache] Scavenging is already running, not starting again.");
                return;
            }

            IsScavengeRunning = true;
            try
            {
                Trace.WriteLine("[Cache] Started scavenge.");
                IDataCacheManagerNotification[] notificationArray;

                lock (_thisLock)
                {
                    ++_scavengeRunCount;

                    // cleanupOldEntries takes _thisLock again; Monitor locks are reentrant on the
                    // same thread, so this does not block.
                    cleanupOldEntries();
                    _lastScavengeRunTime = DateTime.Now;
                    if (_notifications != null && _notifications.Count > 0)
                        notificationArray = _notifications.ToArray();
                    else
                        notificationArray = null;
                }

                Trace.WriteLine("[Cache] Finished scavenge.");

                // Listeners are called outside the lock, so they can call back into this manager
                // without holding it.
                if (notificationArray != null)
                {
                    foreach (var notification in notificationArray)
                        notification.OnScavenged(this, EventArgs.Empty);

                    Trace.WriteLine("[Cache] Finished notifying about scavenge.");
                }
            }
            finally
            {
                // Cleared in finally so a throwing cleanup or listener does not leave StopScavenge
                // waiting forever.
                IsScavengeRunning = false;
            }
        }

        /// <summary>
        ///     Checks whether we should use the cache or not.
        /// </summary>
        public bool CheckWantCache(DataCacheInformation dataCacheInformation)
        {
            checkThrowIsDisposed();

            if (_isActive)
            {
                // With no cache information, the cache is not used.
                if (dataCacheInformation == null)
                    return false;

                bool wantCache;
                switch (dataCacheInformation.Usage)
                {
                    case DataCacheUsage.Default:
                        wantCache = true;
                        break;
                    case DataCacheUsage.BypassCache:
                        wantCache = false;
                        break;
                    case DataCacheUsage.UseCache:
                        wantCache = true;
                        break;
                    default:
                        // Any Usage value other than the three handled ones is rejected.
                        throw new ArgumentOutOfRangeException(nameof(dataCacheInformation));
                }

                return wantCache;
            }
            return false;
        }
    }

    /// <summary>
    ///     Class for holding status information about a <see cref="DataCacheManager" />.
    /// </summary>
    public class DataCacheManagerStatusInformation
    {
        readonly int _hitCount;
        readonly int _itemsInCacheCount;
        readonly DateTime _lastScavengeRunTime;
        readonly int _missCount;
        readonly int _addCount;
        readonly int _removeCount;
        readonly int _scavengeRunCount;

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheManagerStatusInformation(int hitCount, int missCount, int itemsInCacheCount, int addCount,
            int removeCount,
            int scavengeRunCount, DateTime lastScavengeRunTime)
        {
            _hitCount = hitCount;
            _missCount = missCount;
            _itemsInCacheCount = itemsInCacheCount;
            _addCount = addCount;
            _removeCount = removeCount;
            _scavengeRunCount = scavengeRunCount;
            _lastScavengeRunTime = lastScavengeRunTime;
        }

        /// <summary>
        ///     The cache hit count.
        /// </summary>
        public int HitCount
        {
            get { return _hitCount; }
        }

        /// <summary>
        ///     The cache miss count.
        /// </summary>
        public int MissCount
        {
            get { return _missCount; }
        }

        /// <summary>
        ///     The number of items in this cache.
        /// </summary>
        public int ItemsInCacheCount
        {
            get { return _itemsInCacheCount; }
        }

        /// <summary>
        ///     Gets the add count.
        /// </summary>
        public int AddCount
        {
            get { return _addCount; }
        }

        /// <summary>
        ///     Gets the remove count.
        /// </summary>
        public int RemoveCount
        {
            get { return _removeCount; }
        }

        /// <summary>
        ///     Gets the scavenge run count.
        /// </summary>
        public int ScavengeRunCount
        {
            get { return _scavengeRunCount; }
        }

        /// <summary>
        ///     Gets the time of the latest scavenge run.
        /// </summary>
        public DateTime LastScavengeRunTime
        {
            get { return _lastScavengeRunTime; }
        }
    }

    /// <summary>
    ///     Holds cached data.
    /// </summary>
    public class DataItemHolder<T>
    {
        readonly T _item;
        readonly DateTime _dateCreated;
        readonly int _transactionHash;
        readonly IList<string> _relatedObjectNames;

        /// <summary>
        ///     Creates a new intance,
        /// </summary>
        public DataItemHolder(T item, int transactionHash, IList<string> relatedObjectNames)
        {
            _item = item;
            // DateTime.Now is local time; CheckIfRemove compares against local time as well.
            _dateCreated = DateTime.Now;
            _transactionHash = transactionHash;
            _relatedObjectNames = relatedObjectNames;
        }

        /// <summary>
        ///     Gets the item held.
        /// </summary>
        public T Item
        {
            get { return _item; }
        }

        /// <summary>
        ///     Gets a list of related objects, typically the objects used in the StoreProcedure/SQL query when generating the
        ///     dataset.
        /// </summary>
        public IList<string> RelatedObjectNames
        {
            get { return _relatedObjectNames; }
        }

        /// <summary>
        ///     Gets the transaction hash.
        /// </summary>
        public int TransactionHash
        {
            get { return _transactionHash; }
        }

        /// <summary>
        ///     Checks wheter the given collection of object names match.
        /// </summary>
        public bool HasRelatedObjectNamesMatch(IList<string> relatedObjectNames)
        {
            // Returns true if any one name is shared; a null or empty list on either side yields
            // false.
            if (relatedObjectNames != null && relatedObjectNames.Count > 0)
            {
                if (_relatedObjectNames != null && _relatedObjectNames.Count > 0)
                {
                    foreach (var relatedObjectName in relatedObjectNames)
                    {
                        if (_relatedObjectNames.Contains(relatedObjectName))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///     Checks whether this item is to be removed because of TimeOut.
        /// </summary>
        internal bool CheckIfRemove(DataCacheManager dataCacheManager)
        {
            // Example: created at 10:00:00 with a lifetime of 300 seconds, the item is removed
            // only after 10:05:00.
            var timeOutDate = _dateCreated.AddSeconds(dataCacheManager.ObjectInCacheMaxLiveTimeSeconds);
            return timeOutDate < DateTime.Now;
        }
    }
}
