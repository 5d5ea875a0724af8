namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for errors that occur during an update.
    /// </summary>
    public delegate void UpdateErrorOccurredEvent(object sender, UpdateErrorOccurredEventArgs args);
}
