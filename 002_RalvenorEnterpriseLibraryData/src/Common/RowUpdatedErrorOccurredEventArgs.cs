namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur after a row has been updated.
    /// </summary>
    public delegate void RowUpdatedErrorOccurredEvent(
        object sender, RowUpdatedErrorOccurredEventArgs args);
}
