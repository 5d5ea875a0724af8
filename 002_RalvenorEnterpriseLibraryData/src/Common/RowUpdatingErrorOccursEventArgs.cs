namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur while a row is being updated.
    /// </summary>
    public delegate void RowUpdatingErrorOccursEvent(
        object sender, RowUpdatingErrorOccursEventArgs args);
}
