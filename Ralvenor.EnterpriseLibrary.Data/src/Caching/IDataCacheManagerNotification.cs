/*
 * Two callbacks shaped as (sender, args) handlers, for invalidation and scavenging.
 */
using System;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    public interface IDataCacheManagerNotification
    {
        void OnInvalidatedData(object sender, InvalidatedDataEventArgs args);
        void OnScavenged(object sender, EventArgs args);
    }
}
