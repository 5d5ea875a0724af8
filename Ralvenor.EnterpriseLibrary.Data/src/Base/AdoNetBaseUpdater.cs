/*
 * Abstract base for an editable result set. A derived class implements the Open overloads that
 * fill DataSet through DataAdapter, callers change rows in the first table, and Update writes
 * those changes back through the adapter. Setup runs in a fixed order: associateWithQuerier copies
 * the connection string, cache manager and lock object from a querier, Initialize sets the cache
 * invalidation names and takes a lock guard, and Open loads the data last. Update retries,
 * rethrows or ignores a failure according to the error handlers, then invalidates the related
 * cache entries. Dispose releases the data objects first and the lock guard last.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Properties;

#endregion

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// Represents some helper to work specific with ADO.net
    /// </summary>
    public abstract class AdoNetBaseUpdater<TCommand, TConnection, TDataAdapter, TParameter> : IAdoNetUpdater
        where TCommand : DbCommand, new()
        where TConnection : DbConnection, new()
        where TDataAdapter : DbDataAdapter, new()
        where TParameter : DbParameter, new()
    {
        /// <inheritdoc />
        protected AdoNetBaseUpdater(IAdoNetQuerier associatedQuerier)
        {
            // Sets a default connection string from the querier type. associateWithQuerier
            // replaces it with the querier's own right afterwards, and throws
            // NullReferenceException for a null querier.
            ConnectionString = AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.InitializeConnectionString();
            associateWithQuerier(associatedQuerier);
        }

        /// <inheritdoc />
        protected AdoNetBaseUpdater(IAdoNetQuerier associatedQuerier,
            AdoNetUpdaterInformation updaterInformation)
        {
            ConnectionString = AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.InitializeConnectionString();
            associateWithQuerier(associatedQuerier);
            // Updater information drives ContinueUpdateOnError, the row-error notifications and
            // the command builder's ConflictOption; without it, Update and
            // ApplySettingsToCommandBuilder use defaults.
            _updaterInformation = updaterInformation;
        }

        /// <inheritdoc />
        ~AdoNetBaseUpdater()
        {
            doDispose(false);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation)
        {
            associateWithQuerier(associatedQuerier);
            // Association must come first because it may set LockObject, which Initialize checks
            // before it takes the lock guard. Initialize also replaces the querier's cache manager
            // with the one passed in, even when that is null.
            Initialize(cacheManager, cacheInformation);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string query)
        {
            associateWithQuerier(associatedQuerier);
            Initialize(cacheManager, cacheInformation);
            // Open runs last, once the connection string, cache settings and lock guard are in
            // place.
            Open(query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string query)
        {
            associateWithQuerier(associatedQuerier);
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters)
        {
            associateWithQuerier(associatedQuerier);
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters)
        {
            associateWithQuerier(associatedQuerier);
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, string query)
        {
            associateWithQuerier(associatedQuerier);
            // Overloads without cache arguments skip Initialize. The querier's cache manager is
            // kept, no related object names are set and no lock guard is taken.
            Open(query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string query)
        {
            associateWithQuerier(associatedQuerier);
            Open(connectionString, query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, string spName, IAdoNetParameterCollection spParameters)
        {
            associateWithQuerier(associatedQuerier);
            Open(spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters)
        {
            associateWithQuerier(associatedQuerier);
            Open(connectionString, spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation,
            AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Initialize(cacheManager, cacheInformation);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string query,
            AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Initialize(cacheManager, cacheInformation);
            Open(query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation,
            SmartConnectionString connectionString, string query, AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation,
            string spName, IAdoNetParameterCollection spParameters, AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation,
            SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier,
            string query, AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Open(query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier,
            SmartConnectionString connectionString, string query, AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Open(connectionString, query);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier,
            string spName, IAdoNetParameterCollection spParameters, AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Open(spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier,
            SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation)
        {
            associateWithQuerier(associatedQuerier);
            _updaterInformation = updaterInformation;
            Open(connectionString, spName, spParameters);
        }

        /// <inheritdoc />
        public void Construct(IAdoNetQuerier associatedQuerier)
        {
            // Only associates the querier; DataSet stays unset until Open is called.
            associateWithQuerier(associatedQuerier);
        }

        /// <inheritdoc />
        public event QueryErrorOccurredEvent QueryErrorOccurred;

        /// <summary>
        /// Notifies a QueryErrorOccurred
        /// </summary>
        /// <param name="args">body of arguments</param>
        protected virtual void OnQueryErrorOccurred(QueryErrorOccurredEventArgs args)
        {
            QueryErrorOccurred?.Invoke(this, args);
            // The querier receives the same args object after the updater's own handlers, and
            // Update reads ContinueMode from it only after both have run.
            _associatedQuerier?.NotifyQueryErrorOccured(args);
        }

        //----------------------- Querying and updating -------------------------

        private void associateWithQuerier(IAdoNetQuerier querier)
        {
            _associatedQuerier = querier;
            ConnectionString = querier.ConnectionString;
            _cacheManager = querier.CacheManager;

            // A querier without a lock object leaves the current LockObject as it is.
            if (querier.LockObject != null)
            {
                LockObject = querier.LockObject;
            }
        }

        /// <summary>
        /// Associates the AdoNetBaseUpdater instance with a transaction scope
        /// </summary>
        protected void AssociateWithTransactionScope(IAdoNetTransactionScope transactionScope)
        {
            _associatedTransactionScope = transactionScope;
        }

        /// <inheritdoc />
        public void Open(string query)
        {
            // Uses the connection string copied from the querier during association.
            Open(ConnectionString, query);
        }

        /// <inheritdoc />
        public void Open(string spName, IAdoNetParameterCollection spParameters)
        {
            Open(ConnectionString, spName, spParameters);
        }

        /// <inheritdoc />
        public abstract void Open(SmartConnectionString connectionString, string query);

        /// <inheritdoc />
        public abstract void Open(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters);

        /// <inheritdoc />
        public abstract void Open(IAdoNetTransactionScope transactionScope, string query);

        /// <inheritdoc />
        public abstract void Open(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);

        /// <inheritdoc />
        public abstract void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string query);

        /// <inheritdoc />
        public abstract void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters);

        /// <inheritdoc />
        public abstract void Open(DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters);

        /// <inheritdoc />
        public abstract void Open(DataCacheInformation cacheInformation, string sql);

#pragma warning disable CS1574, CS1584
        /// <inheritdoc />
        public void Initialize(DataCacheManager cacheManager, DataCacheInformation cacheInformation)
#pragma warning restore CS1574, CS1584
        {
            // Replaces the cache manager outright, so passing null turns off cache invalidation in
            // Update. With no cache information, the related object names become null.
            _cacheManager = cacheManager;
            _relatedObjectNames = cacheInformation?.RelatedObjectNames;
            
            if (LockObject != null)
            {
                // The guard stays in a field until Dispose releases it, after every other
                // resource.
                _lockGuard = lockCheck();
            }
        }

        /// <inheritdoc />
        public void Initialize(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope)
        {
            // This overload keeps the current cache manager and instead ties the updater to the
            // transaction scope. The scope then decides whether Close and Dispose leave the
            // connection alone.
            _relatedObjectNames = cacheInformation?.RelatedObjectNames;
            AssociateWithTransactionScope(transactionScope);

            if (LockObject != null)
            {
                _lockGuard = lockCheck();
            }
        }

        /// <inheritdoc />
        public DataRow NewRow()
        {
            // Table is null before Open or when DataSet has no table, and this line then throws
            // NullReferenceException. The new row stays detached until AddRow adds it.
            return Table.NewRow();
        }

        /// <inheritdoc />
        public void AddRow(DataRow row)
        {
            Table.Rows.Add(row);
        }

        /// <inheritdoc />
        public DataRow AddNewRow()
        {
            DataRow row = Table.NewRow();
            AddRow(row);
            return row;
        }

        /// <inheritdoc />
        public DataRow CheckGetOrAddNewRow()
        {
            // Returns the first row of the first table if there is one; otherwise it adds a new
            // empty row and returns that. Callers can therefore treat a missing record and an
            // existing one alike.
            if (!HasRow)
            {
                return AddNewRow();
            }
            return Row;
        }

        /// <inheritdoc />
        public void Close()
        {
            // While a transaction scope is associated, the connection is left open for that scope;
            // Dispose follows the same rule.
            if (Connection != null && AssociatedTransactionScope == null)
            {
                Connection.Close();
            }
        }

        /// <inheritdoc />
        public int Update(IdentityControl identityControl)
        {
            return Update(identityControl, null);
        }

        /// <summary>
        /// This method is called before the update runs.
        /// Implement this method and register appropriate
        /// events on the data adapter to change the SQL sentence
        /// that will be executed
        /// </summary>
        protected internal virtual void OnBeforeUpdate()
        {
        }

        /// <inheritdoc />
        public int Update(IdentityControl identityControl, string hintTableName)
        {
            // tryUpdateCounter counts failed attempts. The loop ends with a break after a success
            // or an ignored error, and with a throw in every other case.
            int tryUpdateCounter = 0;
            while (true)
            {
                try
                {
                    if (_updaterInformation != null)
                    {
                        // When ContinueUpdateOnError is true, DbDataAdapter.Update stores a
                        // failing row's error in its RowError instead of throwing, and
                        // checkHandleRowErrors collects those errors afterwards.
                        DataAdapter.ContinueUpdateOnError = _updaterInformation.ContinueUpdateOnError;
                    }

                    // Called on every attempt, retries included, so a derived class sees it once
                    // per try.
                    OnBeforeUpdate();

                    // Kept in a protected field so derived code that runs during
                    // DataAdapter.Update can tell whether an identity value is wanted.
                    _identityControlForNextUpdate = identityControl;

                    DataAdapter.Update(DataSet);

                    // Runs after a successful adapter update. It reports row errors but does not
                    // throw, so the success trace and cache invalidation still follow.
                    checkHandleRowErrors(DataSet);

                    traceUpdateSql("Updated successfully.", false);
                }
                catch (Exception x)
                {
                    // The SQL text is traced when _query is set; otherwise the command is traced,
                    // which covers the stored procedure path.
                    if (_query == null)
                    {
                        traceUpdateSqlError(_command, x);
                    }
                    else
                    {
                        traceUpdateSqlError(_query, x);
                    }

                    // The pre-increment makes the first failure count as attempt 1.
                    var args = new QueryErrorOccurredEventArgs(x, ++tryUpdateCounter);
                    OnQueryErrorOccurred(args);

                    bool ignoreError = false;
                    switch (args.ContinueMode)
                    {
                        case ErrorContinueMode.ForwardError:
                            // A bare throw rethrows the original exception with its stack trace.
                            throw;
                        case ErrorContinueMode.IgnoreError:
                            ignoreError = true;
                            break;
                        case ErrorContinueMode.Retry:
                            // Retries stop at the 31st failure. Failures 1 to 30 loop again; at
                            // failure 31 the counter exceeds 30 and the exception is rethrown, so
                            // there are at most 31 attempts.
                            if (tryUpdateCounter > 30)
                            {
                                throw;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    if (ignoreError)
                    {
                        // An ignored error leaves the loop as if the update had worked, so cache
                        // invalidation and the return value below still run.
                        break;
                    }

                    continue;
                }
                break;
            }

            // Runs after a success or an ignored error. Cache entries for the related object names
            // are invalidated, keyed by the transaction scope's hash code, or by 0 when there is
            // no scope. A missing or disposed cache manager skips this step.
            var cacheManager = _cacheManager;
            if (cacheManager != null && !cacheManager.IsDisposed)
            {
                _cacheManager.InvalidateData(
                    _associatedTransactionScope?.GetHashCode() ?? 0,
                    _relatedObjectNames)
                    .CheckCallNotifications();
            }

            int result;
            // Only IdentityControl.Get returns _lastIdentityValue, which this class only reads;
            // every other mode returns 0.
            if (identityControl == IdentityControl.Get)
            {
                result = _lastIdentityValue;
            }
            else
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Scans every row of every table and traces each non-empty RowError as an exception. Only
        /// when updater information is set does it raise one notification carrying all the
        /// messages; otherwise the errors are only traced, and the rows keep their RowError.
        /// </summary>
        private void checkHandleRowErrors(DataSet dataSet)
        {
            if (dataSet != null)
            {
                List<string> rowErrors = new List<string>();
                foreach (DataTable table in dataSet.Tables)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string rowError = row.RowError;
                        if (!string.IsNullOrEmpty(rowError))
                        {
                            rowErrors.Add(rowError);
                            Exception x = new Exception(rowError);
                            if (_query == null)
                            {
                                traceUpdateSqlError(_command, x);
                            }
                            else
                            {
                                traceUpdateSqlError(_query, x);
                            }
                        }
                    }
                }

                if (rowErrors.Count > 0 && _updaterInformation != null)
                {
                    UpdateErrorOccurredEventArgs args = new UpdateErrorOccurredEventArgs(rowErrors.ToArray());
                    _updaterInformation.NotifyErrorOccurred(this, args);
                }
            }
        }

        /// <inheritdoc />
        public int Update()
        {
            // Defaults to fetching the identity value.
            return Update(IdentityControl.Get);
        }

        /// <inheritdoc />
        public int Update(string hintTableName)
        {
            return Update(IdentityControl.Get, hintTableName);
        }

        /// <inheritdoc />
        public void Update(ref int id, string hintTableName)
        {
            // An id of 0 or less marks a new record, so the identity value is fetched into id. A
            // positive id, such as 42, is kept and no identity value is requested.
            if (id <= 0)
            {
                id = Update(IdentityControl.Get, hintTableName);
            }
            else
            {
                Update(IdentityControl.DontGet, hintTableName);
            }
        }

        /// <inheritdoc />
        public int UpdateBatchSize
        {
            // Forwards to the adapter, so DataAdapter must already be set, which normally happens
            // in Open.
            get => DataAdapter.UpdateBatchSize;

            set => DataAdapter.UpdateBatchSize = value;
        }

        /// <inheritdoc />
        public DataRow this[int index] => Table.Rows[index];

        /// <inheritdoc />
        public DataTable Table
        {
            get
            {
                // Only the first table is used; a DataSet with several tables exposes just
                // Tables[0].
                if (DataSet != null && DataSet.Tables.Count > 0)
                {
                    return DataSet.Tables[0];
                }
                return null;
            }
        }

        /// <inheritdoc />
        public DataRow Row
        {
            get
            {
                var table = Table;
                // The first row of the first table, or null when there is no table or the table
                // has no rows.
                if (table?.Rows != null && table.Rows.Count > 0)
                {
                    return table.Rows[0];
                }

                return null;
            }
        }

        /// <inheritdoc />
        public bool HasRow => Row != null;

        /// <inheritdoc />
        public DataRowCollection Rows => Table?.Rows;

        /// <inheritdoc />
        public SmartConnectionString ConnectionString { get; set; }

        /// <inheritdoc />
        public DbConnection Connection { get; set; }

        /// <inheritdoc />
        public DbDataAdapter DataAdapter { get; set; }

        /// <inheritdoc />
        public DataSet DataSet { get; set; }

        /// <inheritdoc />
        public abstract object LockObject { get; set; }

        /// <inheritdoc />
        public DbCommandBuilder CommandBuilder { get; set; }

        /// <inheritdoc />
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            doDispose(true);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer; every field is set to null, so a second call does
        /// nothing. The finalizer touches none of them: they may be finalized already, and only
        /// the thread that took the lock guard may release it.
        /// </summary>
        private void doDispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Data objects go first and the lock guard last, so the guard is held until the
            // command, adapter, builder and connection have been released.
            if (DataSet != null)
            {
                DataSet.Dispose();
                DataSet = null;
            }
            if (_command != null)
            {
                _command.Dispose();
                _command = null;
            }
            if (DataAdapter != null)
            {
                DataAdapter.Dispose();
                DataAdapter = null;
            }
            if (CommandBuilder != null)
            {
                CommandBuilder.Dispose();
                CommandBuilder = null;
            }
            if (Connection != null)
            {
                // While a transaction scope is associated, the connection is not disposed and only
                // the reference is dropped, which matches Close.
                if (AssociatedTransactionScope == null)
                {
                    Connection.Dispose();
                }
                Connection = null;
            }
            if (_lockGuard != null)
            {
                _lockGuard.Dispose();
                _lockGuard = null;
            }
        }

        /// <inheritdoc />
        public IAdoNetQuerier AssociatedQuerier => _associatedQuerier;

        /// <inheritdoc />
        public IAdoNetTransactionScope AssociatedTransactionScope => _associatedTransactionScope;
        
        /// <summary>
        /// Handles the RowUpdating event of the data adapter involved in the querier.
        /// Implement any derived querier behaviour by overriding the method
        /// </summary>
        protected void HandleRowUpdating(RowUpdatingEventArgs e)
        {
            // Reports only when the adapter attached an error and updater information is set;
            // otherwise the event has no effect here.
            if (e.Errors != null && _updaterInformation != null)
            {
                RowUpdatingErrorOccursEventArgs args = new RowUpdatingErrorOccursEventArgs(e);
                _updaterInformation.NotifyRowUpdatingErrorOccurs(this, args);
            }
        }

        /// <summary>
        /// Handles the RowUpdated event of the data adapter involved in the querier.
        /// Implement any derived querier behaviour by overriding the method
        /// </summary>
        protected void HandleRowUpdated(RowUpdatedEventArgs e)
        {
            // A row update also counts as an error when it affected zero or fewer rows, such as an
            // UPDATE whose WHERE clause matched nothing, even though no exception was raised.
            if(e.Errors != null || e.RecordsAffected <= 0)
            {
                if (_updaterInformation != null)
                {
                    RowUpdatedErrorOccurredEventArgs args = new RowUpdatedErrorOccurredEventArgs(e);
                    _updaterInformation.NotifyRowUpdatedErrorOccurred(this, args);
                }
            }
        }

        /// <summary>
        /// If needed, setup the command builder with additional settings
        /// </summary>
        protected void ApplySettingsToCommandBuilder()
        {
            // Quote characters are set only when they are non-empty, so a provider returning null
            // or "" keeps the builder's own. CommandBuilder must already exist here.
            if (!string.IsNullOrEmpty(QuotePrefix))
            {
                CommandBuilder.QuotePrefix = QuotePrefix;
            }
            if (!string.IsNullOrEmpty(QuoteSuffix))
            {
                CommandBuilder.QuoteSuffix = QuoteSuffix;
            }

            // Without updater information, the ConflictOption comes from the shared default
            // AdoNetUpdaterInformation.
            CommandBuilder.ConflictOption = _updaterInformation?.ConflictOption ?? _defaultUpdaterInformation.ConflictOption;
        }

        /// <summary>
        /// Replaces any specific sql syntax
        /// </summary>
        protected void OnReplaceSpecificSql(ReplaceSpecificSqlEventArgs eventArgs)
        {
            // Needs an associated querier; with none set, this throws NullReferenceException.
            _associatedQuerier.NotifyReplaceSpecificSql(eventArgs);
        }

        /// <inheritdoc />
        public abstract string QuotePrefix { get; }

        /// <inheritdoc />
        public abstract string QuoteSuffix { get; }

        private void traceUpdateSql(string query, bool before)
        {
            // Row is the first row of the first table, so the trace shows that row's dump.
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSql("UPDATE of row '" + DumpBuilder.Dump(Row) + "' based upon query", query, before, GetTableFromDataSet(DataSet));
        }

        /// <summary>
        /// Gets the table stored in the dataset, or null
        /// </summary>
        protected static DataTable GetTableFromDataSet(DataSet dataSet)
        {
            // Same rule as the Table property, but usable from static code without an instance.
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                return dataSet.Tables[0];
            }
            return null;
        }

        private void traceUpdateSqlError(string query, Exception x)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSqlError("UPDATE of row '" + DumpBuilder.Dump(Row) + "' based upon query", query, x);
        }

        private void traceUpdateSqlError(IDbCommand cmd, Exception x)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSqlError("UPDATE of row '" + DumpBuilder.Dump(Row) + "' based upon SP", cmd, x);
        }

        /// <summary>
        /// Traces a statement through the querier's SQL tracing.
        /// </summary>
        protected static void TraceSql(string sql, bool before, DataTable table)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSql(sql, before, table);
        }

        /// <summary>
        /// Traces a command through the querier's SQL tracing.
        /// </summary>
        protected static void TraceSql(IDbCommand command, bool before, DataTable table)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSql(command, before, table);
        }

        /// <summary>
        /// Traces a failed statement through the querier's SQL tracing.
        /// </summary>
        protected static void TraceSqlError(string sql, Exception x)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSqlError(sql, x);
        }

        /// <summary>
        /// Traces a failed command through the querier's SQL tracing.
        /// </summary>
        protected static void TraceSqlError(IDbCommand command, Exception x)
        {
            AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.TraceSqlError(command, x);
        }

        /// <summary>
        /// Tells SQL text from a stored procedure name, as the querier does.
        /// </summary>
        protected static CommandType DetectCommandType(string spName)
        {
            return AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter>.DetectCommandType(spName);
        }

        private AdoNetLockGuard lockCheck()
        {
            return new AdoNetLockGuard(LockObject);
        }

        /// <summary>
        /// Enlists the command only when the scope has begun a transaction. With no scope, or no
        /// transaction yet, the command keeps its current Transaction.
        /// </summary>
        protected void CheckSetCommandTransaction(IAdoNetTransactionScope transactionScope, DbCommand command)
        {
            if (command != null && transactionScope != null && transactionScope.HasTransaction)
            {
                command.Transaction = transactionScope.Transaction;
            }
        }

        #region - Member Variables -

        private IAdoNetQuerier _associatedQuerier;
        private IAdoNetTransactionScope _associatedTransactionScope;

        private const string Tablename = "Table1";
        /// <summary>
        /// a sql query
        /// </summary>
        protected string _query;
        /// <summary>
        /// a Command object
        /// </summary>
        protected DbCommand _command;
        /// <summary>
        /// the last added identity value
        /// </summary>
        protected int _lastIdentityValue;
        /// <summary>
        /// Set at the start of each Update attempt, before the adapter runs.
        /// </summary>
        protected IdentityControl _identityControlForNextUpdate;

        /// <summary>
        /// Either the querier's cache manager or the one passed to Initialize; null turns off
        /// invalidation in Update.
        /// </summary>
        private DataCacheManager _cacheManager;
        /// <summary>
        /// Names whose cache entries Update invalidates; null when no cache information was given.
        /// </summary>
        private IList<string> _relatedObjectNames;
        private AdoNetUpdaterInformation _updaterInformation;
        /// <summary>
        /// Created by Initialize when a lock object exists, and released by Dispose.
        /// </summary>
        private AdoNetLockGuard _lockGuard;
        /// <summary>
        /// Shared fallback, used only for ConflictOption when no updater information is set.
        /// </summary>
        private static readonly AdoNetUpdaterInformation _defaultUpdaterInformation = new AdoNetUpdaterInformation();
        #endregion
    }
}
