using System;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur during an update.
    /// </summary>
    public delegate void UpdateErrorOccurredEvent(object sender, UpdateErrorOccurredEventArgs args);

    /// <summary>
    /// Holds the row errors that an update left behind.
    /// </summary>
    public class UpdateErrorOccurredEventArgs : EventArgs
    {
        /// <inheritdoc />
        public UpdateErrorOccurredEventArgs(string[] rowErrors)
        {
            RowErrors = rowErrors;
        }

        /// <summary>
        /// The RowError texts of the failed rows.
        /// </summary>
        public string[] RowErrors { get; }
    }
}
