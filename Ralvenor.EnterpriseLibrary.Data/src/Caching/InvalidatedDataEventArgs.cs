using System;
using System.Collections.Generic;

namespace Ralvenor.EnterpriseLibrary.Data.Caching
{
    /// <summary>
    ///     Tells a listener which cached data was invalidated; null related names mean all data.
    /// </summary>
    public class InvalidatedDataEventArgs : EventArgs
    {
        /// <summary>
        ///     Creates a new instance.
        /// </summary>
        public InvalidatedDataEventArgs(int transactionHash, IList<string> relatedObjectNames)
        {
            TransactionHash = transactionHash;
            RelatedObjectNames = relatedObjectNames;
        }

        public int TransactionHash { get; }
        public IList<string> RelatedObjectNames { get; }
    }
}
