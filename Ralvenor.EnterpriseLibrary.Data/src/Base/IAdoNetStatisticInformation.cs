/*
 * Exposes the three query counters of IAdoNetQuerier without setters.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    public interface IAdoNetStatisticInformation
    {
        int NumberOfPerformedQueries { get; }
        int NumberOfQueriesFromCache { get; }
        int NumberOfQueriesFromDatabase { get; }
    }
}
