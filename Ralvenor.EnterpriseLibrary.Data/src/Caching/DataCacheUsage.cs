/*
 * Three cache choices; Default is 0, so unset fields hold it.
 */
using Ralvenor.EnterpriseLibrary.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    public enum DataCacheUsage
    {
        Default,
        BypassCache,
        UseCache
    }
}
