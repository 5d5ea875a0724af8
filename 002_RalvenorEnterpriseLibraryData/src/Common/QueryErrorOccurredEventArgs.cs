namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Handler for query errors raised through QueryErrorOccurred.
    /// </summary>
    public delegate void QueryErrorOccurredEvent(object sender, QueryErrorOccurredEventArgs args);
}
