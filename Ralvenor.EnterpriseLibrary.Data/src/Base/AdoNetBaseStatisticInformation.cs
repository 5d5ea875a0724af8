/*
 * Holds a fixed snapshot of three query counts passed to the constructor: queries performed,
 * queries answered from the cache and queries answered from the database. The fields are readonly,
 * so the values cannot change after construction; only an override of the virtual getters can
 * report something else.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// represents some statistical information
    /// </summary>
    public class AdoNetBaseStatisticInformation : IAdoNetStatisticInformation
    {
        private readonly int _numberOfPerformedQueries;
        private readonly int _numberOfQueriesFromCache;
        private readonly int _numberOfQueriesFromDatabase;

        /// <inheritdoc />
        public AdoNetBaseStatisticInformation(int numberOfPerformedQueries, int numberOfQueriesFromCache,
            int numberOfQueriesFromDatabase)
        {
            _numberOfPerformedQueries = numberOfPerformedQueries;
            _numberOfQueriesFromCache = numberOfQueriesFromCache;
            _numberOfQueriesFromDatabase = numberOfQueriesFromDatabase;
        }

        /// <inheritdoc />
        public virtual int NumberOfPerformedQueries => _numberOfPerformedQueries;

        /// <inheritdoc />
        public virtual int NumberOfQueriesFromCache => _numberOfQueriesFromCache;

        /// <inheritdoc />
        public virtual int NumberOfQueriesFromDatabase => _numberOfQueriesFromDatabase;
    }
}
