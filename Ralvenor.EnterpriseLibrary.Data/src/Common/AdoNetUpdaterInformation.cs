using System.Data;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Settings and error events of an updater.
    /// </summary>
    public class AdoNetUpdaterInformation
    {
        /// <summary>
        /// Handed to the data adapter: failed rows get a RowError instead of stopping the update.
        /// </summary>
        public bool ContinueUpdateOnError { get; set; }

        /// <summary>
        /// How the command builder detects conflicts in updates and deletes.
        /// </summary>
        public ConflictOption ConflictOption { get; set; } = ConflictOption.CompareAllSearchableValues;

        /// <summary>
        /// Raised after an update that left row errors.
        /// </summary>
        public event UpdateErrorOccurredEvent ErrorOccurred;

        /// <summary>
        /// Raised when the adapter reports errors before a row is written.
        /// </summary>
        public event RowUpdatingErrorOccursEvent RowUpdatingErrorOccurs;

        /// <summary>
        /// Raised when a written row failed or changed no record.
        /// </summary>
        public event RowUpdatedErrorOccurredEvent RowUpdatedErrorOccurred;

        /// <summary>
        /// Raises ErrorOccurred.
        /// </summary>
        public void NotifyErrorOccurred(object sender, UpdateErrorOccurredEventArgs args)
        {
            ErrorOccurred?.Invoke(sender, args);
        }

        /// <summary>
        /// Raises RowUpdatingErrorOccurs.
        /// </summary>
        public void NotifyRowUpdatingErrorOccurs(object sender, RowUpdatingErrorOccursEventArgs args)
        {
            RowUpdatingErrorOccurs?.Invoke(sender, args);
        }

        /// <summary>
        /// Raises RowUpdatedErrorOccurred.
        /// </summary>
        public void NotifyRowUpdatedErrorOccurred(object sender, RowUpdatedErrorOccurredEventArgs args)
        {
            RowUpdatedErrorOccurred?.Invoke(sender, args);
        }
    }
}
