/*
 * Flags; Default equals DontNullEmptyResults (1), so Default | ReturnProviderSpecificTypes is 3.
 */
using System;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    [Flags]
    public enum AdoNetExecuteOption
    {
        None = 0,
        Default = 1,
        DontNullEmptyResults = 1,
        ReturnProviderSpecificTypes = 2,
    }
}
