using System.Collections.Generic;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    /// <summary>
    ///     The outcome of an invalidation: the listeners to tell, called by CheckCallNotifications
    ///     outside the cache manager's lock.
    /// </summary>
    public class DataCacheManagerInvalidateResult
    {
        private readonly int _transactionHash;
        private readonly IDataCacheManagerNotification[] _notifications;
        private readonly IList<string> _relatedObjectNames;

        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public DataCacheManagerInvalidateResult(int transactionHash, IDataCacheManagerNotification[] notifications,
            IList<string> relatedObjectNames)
        {
            _transactionHash = transactionHash;
            _notifications = notifications;
            _relatedObjectNames = relatedObjectNames;
        }

        /// <summary>
        ///     Calls OnInvalidatedData on each listener, if any.
        /// </summary>
        public void CheckCallNotifications()
        {
            if (_notifications == null)
                return;

            var args = new InvalidatedDataEventArgs(_transactionHash, _relatedObjectNames);
            foreach (var notification in _notifications)
                notification.OnInvalidatedData(this, args);
        }
    }
}
