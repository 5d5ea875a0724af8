using System;
using System.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur while a row is being updated.
    /// </summary>
    public delegate void RowUpdatingErrorOccursEvent(
        object sender, RowUpdatingErrorOccursEventArgs args);

    /// <summary>
    /// Carries the data adapter's RowUpdating arguments of the failing row.
    /// </summary>
    public class RowUpdatingErrorOccursEventArgs : EventArgs
    {
        /// <inheritdoc />
        public RowUpdatingErrorOccursEventArgs(RowUpdatingEventArgs rowUpdatingEventArgs)
        {
            RowUpdatingEventArgs = rowUpdatingEventArgs;
        }

        /// <summary>
        /// The adapter's arguments, with the row, the command and the errors.
        /// </summary>
        public RowUpdatingEventArgs RowUpdatingEventArgs { get; }
    }
}
