using System;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for query errors raised through QueryErrorOccurred.
    /// </summary>
    public delegate void QueryErrorOccurredEvent(object sender, QueryErrorOccurredEventArgs args);

    /// <summary>
    /// Describes a failed query attempt; a handler sets ContinueMode to say what happens next.
    /// </summary>
    public class QueryErrorOccurredEventArgs : EventArgs
    {
        /// <inheritdoc />
        public QueryErrorOccurredEventArgs(Exception exception, int tryCount)
        {
            Exception = exception;
            TryCount = tryCount;
        }

        /// <summary>
        /// The exception of the failed attempt.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// The number of the failed attempt, starting at 1.
        /// </summary>
        public int TryCount { get; }

        /// <summary>
        /// ForwardError (the default) rethrows, IgnoreError goes on without a result, Retry runs
        /// the query again.
        /// </summary>
        public ErrorContinueMode ContinueMode { get; set; }
    }
}
