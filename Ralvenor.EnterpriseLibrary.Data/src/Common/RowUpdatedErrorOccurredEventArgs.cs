using System;
using System.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur after a row has been updated.
    /// </summary>
    public delegate void RowUpdatedErrorOccurredEvent(
        object sender, RowUpdatedErrorOccurredEventArgs args);

    /// <summary>
    /// Carries the data adapter's RowUpdated arguments of a row that failed or changed no record.
    /// </summary>
    public class RowUpdatedErrorOccurredEventArgs : EventArgs
    {
        /// <inheritdoc />
        public RowUpdatedErrorOccurredEventArgs(RowUpdatedEventArgs rowUpdatedEventArgs)
        {
            RowUpdatedEventArgs = rowUpdatedEventArgs;
        }

        /// <summary>
        /// The adapter's arguments, with the row, the records affected and the errors.
        /// </summary>
        public RowUpdatedEventArgs RowUpdatedEventArgs { get; }
    }
}
