/*
 * Declares the contract of an ADO.NET query object. It runs SQL text, or a name with an
 * IAdoNetParameterCollection, and returns a DataTable, a DataRow, an object value or nothing. It
 * also reads and alters schema and formats dates and times as strings. Most operations come in
 * overloads that differ in their first argument (an IAdoNetTransactionScope, a
 * SmartConnectionString, or neither) and in optional trailing arguments for a row window,
 * AdoNetExecuteOption flags and a DataCacheInformation. Cache state hangs on a DataCacheManager,
 * three counters record queries, and the QueryErrorOccurred and ReplaceSpecificSql events pair
 * with the public Notify methods that take their argument types.
 */
using System;
using System.Data;
using System.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// Besides the members below, an implementer must also provide everything
    /// IAdoNetParameterCreator declares.
    /// </summary>
    public interface IAdoNetQuerier : IAdoNetParameterCreator
    {
        /// <summary>
        /// Returns the counters as an IAdoNetStatisticInformation, whose properties have no
        /// setters, so a holder of that object cannot change them through it.
        /// </summary>
        IAdoNetStatisticInformation GetStatisticInformation();
        /// <summary>
        /// An untyped slot: no other member here takes or returns it, so its meaning is left to the
        /// code that sets it.
        /// </summary>
        object Tag { get; set; }
        /// <summary>
        /// All three counters have setters, so any holder of the querier can change them, for
        /// example reset them to 0 before a measured run. No signature here ties
        /// NumberOfPerformedQueries to the sum of the other two.
        /// </summary>
        int NumberOfPerformedQueries { get; set; }
        int NumberOfQueriesFromCache { get; set; }
        int NumberOfQueriesFromDatabase { get; set; }
        /// <summary>
        /// Initialize takes a DataCacheManager as its only argument. The CacheManager property
        /// below exposes a DataCacheManager with both a getter and a setter.
        /// </summary>
        void Initialize(DataCacheManager cacheManager);
        DataCacheManager CacheManager { get; set; }
        IAdoNetUpdater CreateUpdater();
        /// <summary>
        /// Handlers receive the exception and TryCount, which starts at 1. ContinueMode starts at
        /// ForwardError because it is value 0 of ErrorContinueMode, so a handler that leaves it
        /// alone asks for the error to be rethrown; Retry asks for another run.
        /// </summary>
        event QueryErrorOccurredEvent QueryErrorOccurred;
        /// <summary>
        /// Uses the generic EventHandler rather than a dedicated delegate like QueryErrorOccurred.
        /// NotifyReplaceSpecificSql takes the same ReplaceSpecificSqlEventArgs type.
        /// </summary>
        event EventHandler<ReplaceSpecificSqlEventArgs> ReplaceSpecificSql;
        /// <summary>
        /// There are four overloads, with or without an IAdoNetTransactionScope and with or without
        /// a DataCacheInformation. This is the same optional pair the Execute methods accept.
        /// </summary>
        void InvalidateData();
        void InvalidateData(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope);
        void InvalidateData(DataCacheInformation dataCacheInformation);
        void InvalidateData(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, DataCacheInformation dataCacheInformation);
        /// <summary>
        /// This group takes an IAdoNetTransactionScope first and SQL text. It covers all twelve
        /// mixes of a row window (none, startIndex, or startIndex with maxCount), an optional
        /// AdoNetExecuteOption and an optional trailing DataCacheInformation. Throughout
        /// ExecuteTable, maxCount never appears without startIndex.
        /// </summary>
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, int startIndex);
        /// <summary>
        /// These are the same twelve mixes for a name plus an IAdoNetParameterCollection inside a
        /// transaction scope. Here the variants with AdoNetExecuteOption come after those without
        /// it.
        /// </summary>
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions);
        /// <summary>
        /// Without a scope or connection string, the SQL-text overloads again cover all twelve
        /// mixes. SmartConnectionString overloads are interleaved with them.
        /// </summary>
        DataTable ExecuteTable(string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(string sql, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql, int startIndex, AdoNetExecuteOption executeOptions);
        /// <summary>
        /// Of the twelve mixes, the SmartConnectionString overloads for SQL text lack four:
        /// startIndex alone, startIndex with options (with or without a DataCacheInformation), and
        /// startIndex with maxCount and options but no DataCacheInformation. A caller with a
        /// connection string and only a startIndex must therefore also pass a DataCacheInformation.
        /// </summary>
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(string sql, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql);
        DataTable ExecuteTable(string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql, int startIndex, int maxCount);
        DataTable ExecuteTable(string sql, int startIndex, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string sql, int startIndex);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount);
        DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, DataCacheInformation dataCacheInformation);
        /// <summary>
        /// Named calls without a scope or connection string cover all twelve mixes, with the
        /// variants without options listed first.
        /// </summary>
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex);
        /// <summary>
        /// The SmartConnectionString overloads for a named call have the same four gaps as those
        /// for SQL text.
        /// </summary>
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount);
        DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation);
        /// <summary>
        /// ExecuteRow returns a DataRow rather than a table. It, ExecuteValue and ExecuteNonQuery
        /// each have twelve overloads: SQL text or a name with an IAdoNetParameterCollection, with
        /// or without a trailing DataCacheInformation, under a SmartConnectionString, an
        /// IAdoNetTransactionScope or neither. None of them takes a row window or an
        /// AdoNetExecuteOption.
        /// </summary>
        DataRow ExecuteRow(string sql, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(string sql);
        DataRow ExecuteRow(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(SmartConnectionString connectionString, string sql);
        DataRow ExecuteRow(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(string spName, IAdoNetParameterCollection spParameters);
        DataRow ExecuteRow(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
        DataRow ExecuteRow(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql);
        DataRow ExecuteRow(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        DataRow ExecuteRow(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
        /// <summary>
        /// Returns a plain object, so callers must cast the result to the type they expect.
        /// </summary>
        object ExecuteValue(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation);
        object ExecuteValue(string sql, DataCacheInformation dataCacheInformation);
        object ExecuteValue(string sql);
        object ExecuteValue(SmartConnectionString connectionString, string sql);
        object ExecuteValue(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        object ExecuteValue(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        object ExecuteValue(string spName, IAdoNetParameterCollection spParameters);
        object ExecuteValue(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
        object ExecuteValue(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation);
        object ExecuteValue(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql);
        object ExecuteValue(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        object ExecuteValue(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
        /// <summary>
        /// Returns void, so no affected-row count reaches the caller. It still accepts a
        /// DataCacheInformation, like the reading methods do.
        /// </summary>
        void ExecuteNonQuery(string sql, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(string sql);
        void ExecuteNonQuery(SmartConnectionString connectionString, string sql);
        void ExecuteNonQuery(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(string spName, IAdoNetParameterCollection spParameters);
        void ExecuteNonQuery(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);
        void ExecuteNonQuery(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string sql);
        void ExecuteNonQuery(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation);
        void ExecuteNonQuery(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);
        /// <summary>
        /// Takes an array of SQL strings and no parameter collection, so each statement must carry
        /// its values in its text. The cache argument is named cacheItemInfo but has the same
        /// DataCacheInformation type. The six overloads combine no target, a connection string or a
        /// transaction scope with or without that argument.
        /// </summary>
        void ExecuteNonQueryBatch(string[] sqlQueries);
        void ExecuteNonQueryBatch(SmartConnectionString connectionString, string[] sqlQueries);
        void ExecuteNonQueryBatch(string[] sqlQueries, DataCacheInformation cacheItemInfo);
        void ExecuteNonQueryBatch(SmartConnectionString connectionString, string[] sqlQueries, DataCacheInformation cacheItemInfo);
        void ExecuteNonQueryBatch(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string[] sqlQueries);
        void ExecuteNonQueryBatch(Ralvenor.EnterpriseLibrary.Data.Base.IAdoNetTransactionScope transactionScope, string[] sqlQueries, DataCacheInformation cacheItemInfo);
        /// <summary>
        /// Returns its result as one string. Like most schema members, it comes with and without a
        /// leading SmartConnectionString.
        /// </summary>
        string DumpSchemaInformation();
        string DumpSchemaInformation(SmartConnectionString connectionString);
        /// <summary>
        /// DataColumnCollection has no public constructor in System.Data, so the result is the
        /// Columns collection of some DataTable. Each column's Table property reaches that table.
        /// </summary>
        DataColumnCollection GetTableSchema(string tableName);
        DataColumnCollection GetTableSchema(SmartConnectionString connectionString, string tableName);
        /// <summary>
        /// The Contains members answer with bool, so a caller can test a column, index or
        /// constraint before calling the matching Drop member, which returns void.
        /// </summary>
        bool ContainsTableColumn(string tableName, string columnName);
        bool ContainsTableColumn(SmartConnectionString connectionString, string tableName, string columnName);
        void DropTableColumn(SmartConnectionString connectionString, string tableName, string columnName);
        void DropTableColumn(string tableName, string columnName);
        void DropIndex(string tableName, string indexName);
        void DropIndex(SmartConnectionString connectionString, string tableName, string indexName);
        void DropConstraint(string tableName, string constraintName);
        void DropConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
        /// <summary>
        /// Only the four identity and primary-key members require a SmartConnectionString. The Is
        /// members answer with bool and the Make members return void.
        /// </summary>
        bool IsIdentityColumn(SmartConnectionString connectionString, string tableName, string columnName);
        void MakeIdentityColumn(SmartConnectionString connectionString, string tableName, string columnName);
        bool IsPrimaryKeyColumn(SmartConnectionString connectionString, string tableName, string columnName);
        void MakePrimaryKeyColumn(SmartConnectionString connectionString, string tableName, string columnName);
        /// <summary>
        /// Takes only a table name, with no list of constraint names.
        /// </summary>
        void DropAllTableConstraints(string tableName);
        void DropAllTableConstraints(SmartConnectionString connectionString, string tableName);
        bool ContainsTable(string tableName);
        bool ContainsTable(SmartConnectionString connectionString, string tableName);
        bool ContainsConstraint(string tableName, string constraintName);
        bool ContainsConstraint(SmartConnectionString connectionString, string tableName, string constraintName);
        bool ContainsIndex(string tableName, string indexName);
        bool ContainsIndex(SmartConnectionString connectionString, string tableName, string indexName);
        /// <summary>
        /// Table and view names come back as string arrays. Index details come back as
        /// SchemaIndexInfo items.
        /// </summary>
        string[] GetTableNames();
        string[] GetTableNames(SmartConnectionString connectionString);
        string[] GetViewNames();
        string[] GetViewNames(SmartConnectionString connectionString);
        SchemaIndexInfo[] GetIndexInfos();
        SchemaIndexInfo[] GetIndexInfos(SmartConnectionString connectionString);
        /// <summary>
        /// QuotePrefix and QuoteSuffix are the only read-only properties of the interface.
        /// </summary>
        string QuotePrefix { get; }
        string QuoteSuffix { get; }
        /// <summary>
        /// DbCommand.CommandTimeout is measured in seconds, the same unit named by
        /// CommandTimeoutSeconds.
        /// </summary>
        void CheckSetCommandTimeout(DbCommand command);
        /// <summary>
        /// Has the same SmartConnectionString type that the connection-string overloads take.
        /// </summary>
        SmartConnectionString ConnectionString { get; set; }
        int CommandTimeoutSeconds { get; set; }
        /// <summary>
        /// Both overloads return a string. .NET strings are immutable, so callers must use the
        /// returned value, as the sql argument itself cannot change.
        /// </summary>
        string ReplaceQueryBoolean(SmartConnectionString connectionString, string sql);
        string ReplaceQueryBoolean(string sql);
        /// <summary>
        /// The params array lets callers pass DbParameter objects one by one; a call with none
        /// passes an empty array. The result has the type that the spParameters arguments take.
        /// </summary>
        IAdoNetParameterCollection CreateParameterCollection(params DbParameter[] parameters);
        /// <summary>
        /// The scope is IDisposable, so a using block disposes it. It can be passed as the first
        /// argument to ExecuteTable, ExecuteRow, ExecuteValue, ExecuteNonQuery,
        /// ExecuteNonQueryBatch and InvalidateData.
        /// </summary>
        IAdoNetTransactionScope CreateTransactionScope();
        /// <summary>
        /// All three take a full DateTime, even FormatTimeOnly and FormatDateOnly, and return a
        /// string.
        /// </summary>
        string FormatDateAndTime(DateTime dateToFormat);
        string FormatDateOnly(DateTime dateToFormat);
        string FormatTimeOnly(DateTime dateToFormat);
        /// <summary>
        /// The reference has a setter and can be replaced. Code that locks on it should read it
        /// once and lock that same reference, so that enter and exit use one object.
        /// </summary>
        object LockObject { get; set; }
        /// <summary>
        /// Both Notify methods are public and take the argument types of the ReplaceSpecificSql and
        /// QueryErrorOccurred events.
        /// </summary>
        void NotifyReplaceSpecificSql(ReplaceSpecificSqlEventArgs eventArgs);
        void NotifyQueryErrorOccured(QueryErrorOccurredEventArgs args);
    }
}
