/*
 * Runs SQL through ADO.NET for any provider. Every public query overload ends in executeTable,
 * which returns a DataTable, its first row or its first value, or in executeNonQuery. Both hand
 * each statement to execute, which builds a TCommand, rewrites boolean literals and lets
 * ReplaceSpecificSql handlers change the text. It then binds the caller's parameters and runs the
 * command on a transaction scope's connection or on a fresh connection. executeTable reads and
 * stores results through the shared DataCacheManager, keyed by SQL, paging and parameter values
 * and kept apart per transaction scope hash, while executeNonQuery invalidates the cached data of
 * the named related objects afterwards. Nothing is cached until a live cache manager is given
 * through Initialize or CacheManager, and the three query counters are instance state shared by
 * all calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Ralvenor.EnterpriseLibrary.Common;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Configuration;

#endregion

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// Runs SQL text and stored procedures through ADO.NET, with paging, caching, transaction
    /// scopes, SQL tracing and error handling. The many overloads of IAdoNetQuerier forward to
    /// executeTable and executeNonQuery.
    /// </summary>
    public abstract class AdoNetBaseQuerier<TCommand, TConnection, TDataAdapter, TParameter> : IAdoNetQuerier
        where TCommand : DbCommand, new()
        where TConnection : DbConnection, new()
        where TDataAdapter : DbDataAdapter, new()
        where TParameter : DbParameter, new()
    {
        /// <summary>
        /// Takes the connection string and the command timeout from the data settings section.
        /// </summary>
        protected AdoNetBaseQuerier()
        {
            // Both settings are copied once here, so a later change to LibraryConfiguration
            // reaches this querier only if the properties are set again.
            ConnectionString = InitializeConnectionString();
            // A value of 0 or less makes CheckSetCommandTimeout leave the provider's own command
            // timeout in place.
            CommandTimeoutSeconds = LibraryConfiguration.Current.CommandTimeoutSeconds;
        }

        /// <summary>
        /// The connection string of the "ralvenor.enterpriselibrary.data" settings section.
        /// </summary>
        public static SmartConnectionString InitializeConnectionString()
        {
            // Reads the configuration on every call, unlike the constructor, which keeps its own
            // copy.
            return LibraryConfiguration.Current.ConnectionString;
        }

        //----------------------- Settings and counters -------------------------

        /// <inheritdoc />
        public SmartConnectionString ConnectionString { get; set; }

        /// <inheritdoc />
        public int CommandTimeoutSeconds { get; set; }

        /// <inheritdoc />
        public object Tag { get; set; }

        /// <inheritdoc />
        public int NumberOfPerformedQueries { get; set; }

        /// <inheritdoc />
        public int NumberOfQueriesFromCache { get; set; }

        /// <inheritdoc />
        public int NumberOfQueriesFromDatabase { get; set; }

        /// <inheritdoc />
        public IAdoNetStatisticInformation GetStatisticInformation()
        {
            // Takes a snapshot: the statistic object gets the three counter values as they stand
            // now and does not follow later queries.
            return new AdoNetBaseStatisticInformation(NumberOfPerformedQueries, NumberOfQueriesFromCache,
                NumberOfQueriesFromDatabase);
        }

        /// <inheritdoc />
        public DataCacheManager CacheManager { get; set; }

        /// <inheritdoc />
        public void Initialize(DataCacheManager cacheManager)
        {
            // Only stores the manager; activeCacheManager later ignores it once it reports
            // IsDisposed, so a disposed manager switches caching off instead of being called.
            CacheManager = cacheManager;
        }

        /// <inheritdoc />
        public abstract object LockObject { get; set; }

        /// <inheritdoc />
        public abstract string QuotePrefix { get; }

        /// <inheritdoc />
        public abstract string QuoteSuffix { get; }

        /// <inheritdoc />
        public abstract IAdoNetParameterCollection CreateParameterCollection(params DbParameter[] parameters);

        /// <inheritdoc />
        public abstract IAdoNetTransactionScope CreateTransactionScope();

        /// <inheritdoc />
        public abstract IAdoNetUpdater CreateUpdater();

        /// <inheritdoc />
        public void CheckSetCommandTimeout(DbCommand command)
        {
            // 0, the setting's default, keeps the provider's own timeout.
            if (command != null && CommandTimeoutSeconds > 0)
            {
                // Applied to every command that execute builds, so one setting covers queries,
                // stored procedures and batches alike.
                command.CommandTimeout = CommandTimeoutSeconds;
            }
        }

        //----------------------- Events -------------------------

        /// <inheritdoc />
        public event QueryErrorOccurredEvent QueryErrorOccurred;

        /// <inheritdoc />
        public event EventHandler<ReplaceSpecificSqlEventArgs> ReplaceSpecificSql;

        /// <inheritdoc />
        public void NotifyQueryErrorOccured(QueryErrorOccurredEventArgs args)
        {
            // With no subscriber, the args keep whatever ContinueMode they were created with, and
            // execute's switch acts on that value.
            QueryErrorOccurred?.Invoke(this, args);
        }

        /// <inheritdoc />
        public void NotifyReplaceSpecificSql(ReplaceSpecificSqlEventArgs eventArgs)
        {
            // Handlers may change the SQL in the args; execute builds the command from the args'
            // Sql after this call, so a handler's change is what actually runs.
            ReplaceSpecificSql?.Invoke(this, eventArgs);
        }

        //----------------------- SQL text -------------------------

        /// <summary>
        /// Quoted strings and bracketed names are matched first so that the words true and false
        /// inside them stay as they are; parameter names such as @true are skipped too.
        /// </summary>
        private static readonly Regex _booleanLiteral =
            new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|(?<![@#\w.])\b(?:true|false)\b", RegexOptions.IgnoreCase);

        /// <inheritdoc />
        public string ReplaceQueryBoolean(string sql)
        {
            return ReplaceQueryBoolean(ConnectionString, sql);
        }

        /// <inheritdoc />
        public string ReplaceQueryBoolean(SmartConnectionString connectionString, string sql)
        {
            // Null and empty text come back unchanged, so the regex and the provider lookup never
            // run on them.
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            // A connection string without a provider name is taken as one of this querier's own
            // connection type.
            var info = string.IsNullOrEmpty(connectionString?.ProviderName)
                ? new SmartConnectionString(null, typeof(TConnection).FullName).Info
                : connectionString.Info;

            // SQL Server and Oracle have no boolean literals and store booleans as 1 and 0;
            // Access understands TRUE and FALSE itself.
            switch (info.DatabaseType)
            {
                // SQL Server, SQL Server CE and Oracle share one rewrite. For example "WHERE
                // Active = true AND Name <> 'true' AND [false] = @true" becomes "WHERE Active = 1
                // AND Name <> 'true' AND [false] = @true".
                case DatabaseType.SqlServer:
                case DatabaseType.SqlServerCE:
                case DatabaseType.Oracle:
                    // Quoted strings and bracketed names are matched only so that they can be put
                    // back as they were. Any other match is a bare true or false word, compared
                    // without regard to case, and becomes 1 or 0.
                    return _booleanLiteral.Replace(sql, match =>
                        match.Value.StartsWith("'") || match.Value.StartsWith("[")
                            ? match.Value
                            : string.Equals(match.Value, "true", StringComparison.OrdinalIgnoreCase) ? "1" : "0");
                // Every other database type, Access included, gets the text back untouched.
                default:
                    return sql;
            }
        }

        /// <summary>
        /// Text with white space in it is SQL text; a bare name is a stored procedure.
        /// </summary>
        public static CommandType DetectCommandType(string spName)
        {
            // Trimming first means a stored procedure name with surrounding blanks still counts as
            // a name. "GetOrders" and " GetOrders " give StoredProcedure, "SELECT 1" gives Text,
            // and null also gives StoredProcedure.
            if (spName != null && spName.Trim().IndexOfAny(new[] {' ', '\t', '\r', '\n'}) >= 0)
            {
                // Any inner space, tab or line break means SQL text.
                return CommandType.Text;
            }
            // Only overloads taking spName let execute call this; the plain sql overloads always
            // run as CommandType.Text.
            return CommandType.StoredProcedure;
        }

        /// <inheritdoc />
        public abstract string FormatDateAndTime(DateTime dateToFormat);

        /// <inheritdoc />
        public abstract string FormatDateOnly(DateTime dateToFormat);

        /// <inheritdoc />
        public abstract string FormatTimeOnly(DateTime dateToFormat);

        //----------------------- Tracing -------------------------

        /// <summary>
        /// Traces a statement before it runs (before = true) or after it ran, with the row count
        /// of its result, when traceSqlEnabled is set.
        /// </summary>
        public static void TraceSql(string prefix, string sql, bool before, DataTable table)
        {
            // The flag is read on every call, so tracing follows the current configuration without
            // a restart.
            if (LibraryConfiguration.Current.TraceSqlEnabled)
            {
                // Before a run, no row count is known; after it, a null table counts as 0 rows,
                // which is also how non-queries are traced.
                Trace.WriteLine(before
                    ? $"[SQL] {prefix} starting: {sql}"
                    : $"[SQL] {prefix} finished ({(table == null ? 0 : table.Rows.Count)} rows): {sql}");
            }
        }

        /// <summary>
        /// Traces a statement.
        /// </summary>
        public static void TraceSql(string sql, bool before, DataTable table)
        {
            // Plain SQL is traced under the prefix "Query".
            TraceSql("Query", sql, before, table);
        }

        /// <summary>
        /// Traces a command with its parameters.
        /// </summary>
        public static void TraceSql(IDbCommand command, bool before, DataTable table)
        {
            // Commands are traced under the prefix "Command", with their parameters appended by
            // describeCommand.
            TraceSql("Command", describeCommand(command), before, table);
        }

        /// <summary>
        /// Traces a failed statement, when traceSqlEnabled is set.
        /// </summary>
        public static void TraceSqlError(string prefix, string sql, Exception x)
        {
            // Like TraceSql, this writes nothing unless traceSqlEnabled is set.
            if (LibraryConfiguration.Current.TraceSqlEnabled)
            {
                // The whole exception, stack trace included, follows the statement on a new line.
                Trace.WriteLine($"[SQL] {prefix} failed: {sql}{Environment.NewLine}{x}");
            }
        }

        /// <summary>
        /// Traces a failed statement.
        /// </summary>
        public static void TraceSqlError(string sql, Exception x)
        {
            // Used by execute when a failure comes before any command exists, so only the raw SQL
            // can be shown.
            TraceSqlError("Query", sql, x);
        }

        /// <summary>
        /// Traces a failed command with its parameters.
        /// </summary>
        public static void TraceSqlError(IDbCommand command, Exception x)
        {
            // Forwards with the prefix "Command" to the overload that takes a prefix.
            TraceSqlError("Command", command, x);
        }

        /// <summary>
        /// Traces a failed command with its parameters.
        /// </summary>
        public static void TraceSqlError(string prefix, IDbCommand command, Exception x)
        {
            // The command is turned into text first, so the failure trace and the success trace
            // show parameters in the same form.
            TraceSqlError(prefix, describeCommand(command), x);
        }

        private static string describeCommand(IDbCommand command)
        {
            // A null command is traced as the text "(null)" so that tracing never throws.
            if (command == null)
            {
                return "(null)";
            }
            // CommandText is the text after boolean replacement and after any ReplaceSpecificSql
            // handler, not what the caller passed in.
            var text = new StringBuilder(command.CommandText);
            // Parameters are listed in collection order.
            foreach (IDataParameter parameter in command.Parameters)
            {
                // A parameter value is appended with StringBuilder.Append(object), so a null value
                // shows as empty quotes.
                text.Append(", ").Append(parameter.ParameterName).Append("='").Append(parameter.Value).Append('\'');
            }
            // The finished description goes back to TraceSql or TraceSqlError as their sql text.
            return text.ToString();
        }

        //----------------------- Running commands -------------------------

        /// <summary>
        /// Runs the action on the transaction scope's connection and transaction, leaving the
        /// connection open, or else on a new connection that is closed afterwards. Failures raise
        /// QueryErrorOccurred, whose ContinueMode rethrows, ignores (the default of T is returned)
        /// or retries up to 30 times, as AdoNetBaseUpdater.Update does.
        /// </summary>
        private T execute<T>(IAdoNetTransactionScope transactionScope, SmartConnectionString connectionString,
            string sql, bool detectCommandType, IAdoNetParameterCollection spParameters,
            Func<TCommand, T> action)
        {
            // Counts failed attempts from 1 upward. It is passed in the error args so that
            // handlers can tell a first failure from a retry.
            int tryCounter = 0;
            // Each turn is one full attempt. The loop ends only through a return or a throw.
            while (true)
            {
                // Declared outside the try so that catch can trace the command and finally can
                // release it.
                TCommand command = null;
                try
                {
                    // The guard covers building and running one attempt. It is disposed before
                    // catch runs, so error handlers run outside it.
                    using (new AdoNetLockGuard(LockObject))
                    {
                        // Boolean literals are rewritten for the target database before handlers
                        // see the text. Because this happens inside the loop, every retry repeats
                        // the rewrite and raises ReplaceSpecificSql again.
                        var args = new ReplaceSpecificSqlEventArgs(ReplaceQueryBoolean(connectionString, sql));
                        NotifyReplaceSpecificSql(args);

                        // The command text is taken from the args after the handlers ran, so a
                        // handler's rewrite is what gets executed.
                        command = new TCommand
                        {
                            CommandText = args.Sql,
                            CommandType = detectCommandType ? DetectCommandType(args.Sql) : CommandType.Text
                        };
                        // Only changes the timeout when CommandTimeoutSeconds is positive.
                        CheckSetCommandTimeout(command);
                        // Statements without parameters pass null and skip binding.
                        if (spParameters != null)
                        {
                            foreach (DbParameter parameter in spParameters)
                            {
                                // The caller's DbParameter objects themselves are added, not
                                // copies, so output parameter values land on the caller's objects
                                // once the action has run.
                                command.Parameters.Add(parameter);
                            }
                        }

                        // With a scope, the scope supplies both connection and transaction and
                        // keeps the connection open for later statements in the same scope.
                        if (transactionScope != null)
                        {
                            // The connection string is passed along, so the scope hands out a
                            // connection for that database.
                            command.Connection = transactionScope.GetConnection(connectionString);
                            command.Transaction = transactionScope.Transaction;
                            // The scope's connection is left open here; closing it is up to the
                            // scope.
                            return action(command);
                        }

                        // Without a scope, each attempt opens its own connection, and the using
                        // block disposes it after the action returns or throws.
                        using (var connection = new TConnection {ConnectionString = connectionString.ConnectionString})
                        {
                            // Opening inside the try means a connection failure also reaches
                            // QueryErrorOccurred and can be retried.
                            connection.Open();
                            command.Connection = connection;
                            // The action returns its result before the connection closes, so a
                            // DataTable must be fully filled inside it.
                            return action(command);
                        }
                    }
                }
                catch (Exception x)
                {
                    // A null command means the failure came before the command was built, for
                    // example in a ReplaceSpecificSql handler.
                    if (command == null)
                    {
                        TraceSqlError(sql, x);
                    }
                    else
                    {
                        TraceSqlError(command, x);
                    }

                    // The counter is raised before the event, so the first failure reports 1.
                    var args = new QueryErrorOccurredEventArgs(x, ++tryCounter);
                    NotifyQueryErrorOccured(args);

                    // ContinueMode decides between rethrowing, swallowing and trying again. Any
                    // other value ends in ArgumentOutOfRangeException.
                    switch (args.ContinueMode)
                    {
                        case ErrorContinueMode.ForwardError:
                            // A bare throw keeps the original exception and its stack trace.
                            throw;
                        case ErrorContinueMode.IgnoreError:
                            // Swallowing gives default(T): null for executeTable's DataTable and 0
                            // for executeNonQuery's row count, which the callers here ignore.
                            return default(T);
                        case ErrorContinueMode.Retry:
                            // Failures 1 to 30 may retry; the 31st rethrows even if a handler asks
                            // for another retry, so one call makes at most 31 attempts.
                            if (tryCounter > 30)
                            {
                                throw;
                            }
                            // Leaves the switch; finally then releases this command and the loop
                            // starts a fresh attempt with a new command.
                            break;
                        default:
                            // Reached only for a ContinueMode value outside the three handled
                            // ones.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                finally
                {
                    // The caller's parameters are released, so that a retry or a later call can
                    // add them to another command.
                    if (command != null)
                    {
                        // Clearing first detaches the caller's parameters from this command. The
                        // same collection can then be added to the next command, and a DbParameter
                        // can belong to only one command's collection at a time.
                        command.Parameters.Clear();
                        // Runs on success, on ignored errors and before each retry, so no command
                        // outlives its attempt.
                        command.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// A missing or disposed cache manager gives null, which turns off both cache reads and
        /// cache writes for the call.
        /// </summary>
        private DataCacheManager activeCacheManager =>
            CacheManager != null && !CacheManager.IsDisposed ? CacheManager : null;

        /// <summary>
        /// The single path behind all table, row and value overloads. It checks the cache, runs the
        /// query through execute on a miss, stores the result, and finally turns an empty result
        /// into null unless the caller asked otherwise.
        /// </summary>
        private DataTable executeTable(IAdoNetTransactionScope transactionScope, SmartConnectionString connectionString,
            string sql, bool detectCommandType, IAdoNetParameterCollection spParameters, int startIndex, int maxCount,
            AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation)
        {
            // Read once, so the whole call works with one manager even if CacheManager is replaced
            // during the call.
            var cacheManager = activeCacheManager;
            // Whether a query is cached at all is decided by the manager from the caller's
            // DataCacheInformation.
            bool wantCache = cacheManager != null && cacheManager.CheckWantCache(dataCacheInformation);
            // Cached results are kept per transaction scope, 0 standing for no scope.
            int transactionHash = transactionScope?.GetHashCode() ?? 0;
            // Built only when caching is wanted, because it costs a string copy of the SQL and all
            // parameter values.
            string cacheKey = null;
            // Stays null if the query is ignored through ContinueMode.IgnoreError.
            DataTable table = null;

            // Counts every call, whether served from the cache or from the database.
            NumberOfPerformedQueries += 1;
            // The key covers everything that changes the result: SQL, paging and each parameter's
            // name and value. For example "SELECT * FROM Orders WHERE Id = @id", startIndex 0,
            // maxCount 10 and @id = 5 give "SELECT * FROM Orders WHERE Id = @id|0|10|@id=5".
            if (wantCache)
            {
                // Paging is part of the key, so different pages of one query are cached apart.
                var key = new StringBuilder(sql).Append('|').Append(startIndex).Append('|').Append(maxCount);
                // Parameters are read here before execute binds them; the values at call time go
                // into the key.
                if (spParameters != null)
                {
                    foreach (DbParameter parameter in spParameters)
                    {
                        // Parameter values are appended with their ToString form, so two values
                        // that print the same share one cache entry.
                        key.Append('|').Append(parameter.ParameterName).Append('=').Append(parameter.Value);
                    }
                }
                // The key is only used together with transactionHash, so one SQL text is cached
                // separately inside and outside a scope.
                cacheKey = key.ToString();
            }

            // A cache hit skips execute entirely, so no tracing, no ReplaceSpecificSql and no
            // error events happen for it.
            if (wantCache && cacheManager.GetDataTable(transactionHash, out table, cacheKey))
            {
                // Together with NumberOfQueriesFromDatabase, this adds up to
                // NumberOfPerformedQueries.
                NumberOfQueriesFromCache += 1;
            }
            else
            {
                // Counted before running, so a query that fails and is rethrown still counts as a
                // database query.
                NumberOfQueriesFromDatabase += 1;
                // execute adds the error handling, retries, locking and connection handling around
                // the fill below.
                table = execute(transactionScope, connectionString, sql, detectCommandType, spParameters, command =>
                {
                    // Traced after execute's replacements, so the trace shows the SQL that
                    // actually runs.
                    TraceSql(command, true, null);
                    // The adapter takes the command built by execute as its select command. It is
                    // disposed after the fill, while execute disposes the command itself.
                    using (var adapter = new TDataAdapter {SelectCommand = command})
                    {
                        // Provider-specific column types are used only when the caller sets
                        // ReturnProviderSpecificTypes; otherwise columns get the usual .NET types.
                        adapter.ReturnProviderSpecificTypes =
                            (executeOptions & AdoNetExecuteOption.ReturnProviderSpecificTypes) != 0;
                        // A new table for every run, so a retry never adds rows to a half-filled
                        // table from a failed attempt.
                        var result = new DataTable();
                        // A maxCount of 0 reads all rows from startIndex on.
                        adapter.Fill(startIndex, maxCount, result);
                        // The after-trace carries the filled row count.
                        TraceSql(command, false, result);
                        // This table becomes execute's result and goes into the cache below.
                        return result;
                    }
                });
                // A null result from an ignored error is never cached, so the next call tries the
                // database again.
                if (wantCache && table != null)
                {
                    // The related object names tie the entry to the tables that executeNonQuery
                    // and InvalidateData later invalidate. The table is stored before the
                    // empty-result check, so an empty result is cached too and yields null again
                    // on a cache hit.
                    cacheManager.SetDataTable(transactionHash, cacheKey, table, dataCacheInformation.RelatedObjectNames);
                }
            }

            // Empty results become null by default, so callers can test for null instead of
            // counting rows. DontNullEmptyResults keeps the empty table with its columns, which
            // GetTableSchema depends on.
            if (table != null && table.Rows.Count == 0 &&
                (executeOptions & AdoNetExecuteOption.DontNullEmptyResults) == 0)
            {
                // A null here also flows into firstRow and firstValue, which then return null.
                return null;
            }
            // A cache hit may return a table that earlier calls also received.
            return table;
        }

        /// <summary>
        /// Gives the first row for the ExecuteRow overloads, or null when executeTable returned
        /// null.
        /// </summary>
        private static DataRow firstRow(DataTable table)
        {
            // The Rows.Count check still matters when DontNullEmptyResults kept an empty table.
            return table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// Gives the first column of the first row for the ExecuteValue overloads.
        /// </summary>
        private static object firstValue(DataTable table)
        {
            // A database NULL comes back as DBNull.Value, while no table, no rows or no columns
            // give a plain null.
            return table != null && table.Rows.Count > 0 && table.Columns.Count > 0 ? table.Rows[0][0] : null;
        }

        /// <summary>
        /// Runs each statement in order on one connection, then invalidates the cached data of the
        /// related object names.
        /// </summary>
        private void executeNonQuery(IAdoNetTransactionScope transactionScope, SmartConnectionString connectionString,
            string[] sqlQueries, bool detectCommandType, IAdoNetParameterCollection spParameters,
            DataCacheInformation dataCacheInformation)
        {
            // A batch of several statements without a caller's scope is wrapped in a scope of its
            // own. A single statement, or any statement given a scope, goes straight to the loop
            // below.
            if (transactionScope == null && sqlQueries.Length > 1)
            {
                // One scope without a transaction keeps the batch on one connection.
                using (var scope = CreateTransactionScope())
                {
                    // Asking for the connection up front makes the scope open it once, so all
                    // statements of the batch reuse it.
                    scope.GetConnection(connectionString);
                    // The inner call gets null cache information, so it invalidates nothing under
                    // the inner scope's hash. The outer call invalidates after the scope is
                    // disposed, under hash 0.
                    executeNonQuery(scope, connectionString, sqlQueries, detectCommandType, spParameters, null);
                }
            }
            else
            {
                // Statements run in array order, and the first one that fails and is rethrown
                // stops the rest. An empty array runs nothing but still reaches invalidation.
                foreach (var sql in sqlQueries)
                {
                    // Each statement gets the same parameter collection; execute clears the
                    // parameters from each command afterwards, so they can be bound again for the
                    // next statement.
                    execute(transactionScope, connectionString, sql, detectCommandType, spParameters, command =>
                    {
                        TraceSql(command, true, null);
                        // The affected row count only reaches the traces and execute's return
                        // value; the public methods discard it.
                        int recordsAffected = command.ExecuteNonQuery();
                        TraceSql(command, false, null);
                        return recordsAffected;
                    });
                }
            }

            // Runs after all statements, under the caller's scope hash or 0. It does nothing when
            // dataCacheInformation is null, so writes through overloads without cache information
            // leave cached results in place.
            InvalidateData(transactionScope, dataCacheInformation);
        }

        //----------------------- Cache invalidation -------------------------

        /// <inheritdoc />
        public void InvalidateData()
        {
            // Drops all cached data for every scope. Without a live cache manager the call does
            // nothing.
            activeCacheManager?.InvalidateData().CheckCallNotifications();
        }

        /// <inheritdoc />
        public void InvalidateData(IAdoNetTransactionScope transactionScope)
        {
            // Drops the cached data of one scope only, identified by its hash, with 0 for results
            // cached outside any scope.
            activeCacheManager?.InvalidateData(transactionScope?.GetHashCode() ?? 0).CheckCallNotifications();
        }

        /// <inheritdoc />
        public void InvalidateData(DataCacheInformation dataCacheInformation)
        {
            // Passing a null scope selects the results cached outside any transaction scope.
            InvalidateData(null, dataCacheInformation);
        }

        /// <inheritdoc />
        public void InvalidateData(IAdoNetTransactionScope transactionScope, DataCacheInformation dataCacheInformation)
        {
            // Null cache information means no related names to invalidate, so nothing happens.
            if (dataCacheInformation != null)
            {
                // Only entries stored with one of these related object names under this scope hash
                // are invalidated. CheckCallNotifications is then called on what the invalidation
                // returned.
                activeCacheManager?.InvalidateData(transactionScope?.GetHashCode() ?? 0,
                    dataCacheInformation.RelatedObjectNames).CheckCallNotifications();
            }
        }

        //----------------------- Queries -------------------------

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, maxCount, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, int maxCount) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string sql, int startIndex) =>
            executeTable(transactionScope, ConnectionString, sql, false, null, startIndex, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, maxCount, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions) =>
            executeTable(transactionScope, ConnectionString, spName, true, spParameters, startIndex, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, sql, false, null, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, maxCount, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, sql, false, null, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, AdoNetExecuteOption executeOptions) =>
            executeTable(null, connectionString, sql, false, null, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql) =>
            executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, int maxCount) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string sql, int startIndex) =>
            executeTable(null, ConnectionString, sql, false, null, startIndex, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql) =>
            executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, sql, false, null, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, int maxCount) =>
            executeTable(null, connectionString, sql, false, null, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string sql, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, sql, false, null, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters) =>
            executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) =>
            executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, maxCount, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(string spName, IAdoNetParameterCollection spParameters, int startIndex, AdoNetExecuteOption executeOptions) =>
            executeTable(null, ConnectionString, spName, true, spParameters, startIndex, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, spName, true, spParameters, 0, 0, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, AdoNetExecuteOption executeOptions) =>
            executeTable(null, connectionString, spName, true, spParameters, 0, 0, executeOptions, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount, AdoNetExecuteOption executeOptions, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, spName, true, spParameters, startIndex, maxCount, executeOptions, dataCacheInformation);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, int maxCount) =>
            executeTable(null, connectionString, spName, true, spParameters, startIndex, maxCount, AdoNetExecuteOption.Default, null);

        /// <inheritdoc />
        public DataTable ExecuteTable(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, int startIndex, DataCacheInformation dataCacheInformation) =>
            executeTable(null, connectionString, spName, true, spParameters, startIndex, 0, AdoNetExecuteOption.Default, dataCacheInformation);

        /// <inheritdoc />
        public DataRow ExecuteRow(string sql, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(string sql) =>
            firstRow(executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public DataRow ExecuteRow(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(SmartConnectionString connectionString, string sql) =>
            firstRow(executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public DataRow ExecuteRow(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(string spName, IAdoNetParameterCollection spParameters) =>
            firstRow(executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public DataRow ExecuteRow(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) =>
            firstRow(executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public DataRow ExecuteRow(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(IAdoNetTransactionScope transactionScope, string sql) =>
            firstRow(executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public DataRow ExecuteRow(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstRow(executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public DataRow ExecuteRow(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters) =>
            firstRow(executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(string sql, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(string sql) =>
            firstValue(executeTable(null, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(SmartConnectionString connectionString, string sql) =>
            firstValue(executeTable(null, connectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(string spName, IAdoNetParameterCollection spParameters) =>
            firstValue(executeTable(null, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) =>
            firstValue(executeTable(null, connectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(IAdoNetTransactionScope transactionScope, string sql) =>
            firstValue(executeTable(transactionScope, ConnectionString, sql, false, null, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public object ExecuteValue(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            firstValue(executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, dataCacheInformation));

        /// <inheritdoc />
        public object ExecuteValue(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters) =>
            firstValue(executeTable(transactionScope, ConnectionString, spName, true, spParameters, 0, 0, AdoNetExecuteOption.Default, null));

        /// <inheritdoc />
        public void ExecuteNonQuery(string sql, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(null, ConnectionString, new[] { sql }, false, null, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(string sql) =>
            executeNonQuery(null, ConnectionString, new[] { sql }, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQuery(SmartConnectionString connectionString, string sql) =>
            executeNonQuery(null, connectionString, new[] { sql }, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQuery(SmartConnectionString connectionString, string sql, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(null, connectionString, new[] { sql }, false, null, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(null, ConnectionString, new[] { spName }, true, spParameters, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(string spName, IAdoNetParameterCollection spParameters) =>
            executeNonQuery(null, ConnectionString, new[] { spName }, true, spParameters, null);

        /// <inheritdoc />
        public void ExecuteNonQuery(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) =>
            executeNonQuery(null, connectionString, new[] { spName }, true, spParameters, null);

        /// <inheritdoc />
        public void ExecuteNonQuery(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(null, connectionString, new[] { spName }, true, spParameters, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(IAdoNetTransactionScope transactionScope, string sql, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(transactionScope, ConnectionString, new[] { sql }, false, null, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(IAdoNetTransactionScope transactionScope, string sql) =>
            executeNonQuery(transactionScope, ConnectionString, new[] { sql }, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQuery(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters, DataCacheInformation dataCacheInformation) =>
            executeNonQuery(transactionScope, ConnectionString, new[] { spName }, true, spParameters, dataCacheInformation);

        /// <inheritdoc />
        public void ExecuteNonQuery(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters) =>
            executeNonQuery(transactionScope, ConnectionString, new[] { spName }, true, spParameters, null);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(string[] sqlQueries) =>
            executeNonQuery(null, ConnectionString, sqlQueries, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(SmartConnectionString connectionString, string[] sqlQueries) =>
            executeNonQuery(null, connectionString, sqlQueries, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(string[] sqlQueries, DataCacheInformation cacheItemInfo) =>
            executeNonQuery(null, ConnectionString, sqlQueries, false, null, cacheItemInfo);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(SmartConnectionString connectionString, string[] sqlQueries, DataCacheInformation cacheItemInfo) =>
            executeNonQuery(null, connectionString, sqlQueries, false, null, cacheItemInfo);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(IAdoNetTransactionScope transactionScope, string[] sqlQueries) =>
            executeNonQuery(transactionScope, ConnectionString, sqlQueries, false, null, null);

        /// <inheritdoc />
        public void ExecuteNonQueryBatch(IAdoNetTransactionScope transactionScope, string[] sqlQueries, DataCacheInformation cacheItemInfo) =>
            executeNonQuery(transactionScope, ConnectionString, sqlQueries, false, null, cacheItemInfo);

        //----------------------- Schema -------------------------

        /// <summary>
        /// Removes the quote prefix and suffix around a name, so "[Orders]" gives "Orders".
        /// </summary>
        protected string TrimQuotes(string name)
        {
            // Null and empty names come back unchanged.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            // Surrounding white space is removed before quotes are checked, so " [Orders] " also
            // gives "Orders".
            name = name.Trim();
            // The length check keeps a name that is only one quote character, such as "\"" when
            // prefix and suffix are both a double quote, from being cut to a negative length.
            if (name.Length >= QuotePrefix.Length + QuoteSuffix.Length &&
                name.StartsWith(QuotePrefix, StringComparison.Ordinal) && name.EndsWith(QuoteSuffix, StringComparison.Ordinal))
            {
                // Only one outer pair is removed: "[[Orders]]" gives "[Orders]", and quote
                // characters inside the name stay.
                return name.Substring(QuotePrefix.Length, name.Length - QuotePrefix.Length - QuoteSuffix.Length);
            }
            // A name quoted on one side only is returned trimmed but otherwise unchanged.
            return name;
        }

        /// <summary>
        /// Reads one schema collection of the provider, e.g. "Views" or "Indexes".
        /// </summary>
        private DataTable getSchema(SmartConnectionString connectionString, string collectionName)
        {
            // Schema reads always open their own connection; they ignore any transaction scope,
            // the cache and QueryErrorOccurred.
            using (var connection = new TConnection {ConnectionString = connectionString.ConnectionString})
            {
                // A failure to open or read the schema goes straight to the caller, with no retry.
                connection.Open();
                // The collection is returned before the using block closes the connection, because
                // GetSchema gives back a filled, detached DataTable.
                return connection.GetSchema(collectionName);
            }
        }

        /// <inheritdoc />
        public string[] GetTableNames() => GetTableNames(ConnectionString);

        /// <inheritdoc />
        public abstract string[] GetTableNames(SmartConnectionString connectionString);

        /// <inheritdoc />
        public string[] GetViewNames() => GetViewNames(ConnectionString);

        /// <inheritdoc />
        public string[] GetViewNames(SmartConnectionString connectionString)
        {
            // Collects the names of the provider's "Views" schema collection.
            var names = new List<string>();
            // The provider must offer a "Views" collection with a TABLE_NAME column; otherwise
            // GetSchema or the row access throws.
            foreach (DataRow row in getSchema(connectionString, "Views").Rows)
            {
                // ReadField takes each name from the row's TABLE_NAME value.
                string name;
                DBHelper.ReadField(out name, row["TABLE_NAME"]);
                // Names are added without removing duplicates.
                names.Add(name);
            }
            // Sorted without regard to case, so "orders" and "Orders" sort next to each other no
            // matter how the provider ordered them.
            names.Sort(StringComparer.OrdinalIgnoreCase);
            // An empty collection gives an empty array, never null.
            return names.ToArray();
        }

        /// <inheritdoc />
        public DataColumnCollection GetTableSchema(string tableName) => GetTableSchema(ConnectionString, tableName);

        /// <inheritdoc />
        public DataColumnCollection GetTableSchema(SmartConnectionString connectionString, string tableName)
        {
            // A query for no rows still brings the columns and their types.
            return ExecuteTable(connectionString,
                "SELECT * FROM " + QuotePrefix + TrimQuotes(tableName) + QuoteSuffix + " WHERE 1 = 0",
                AdoNetExecuteOption.DontNullEmptyResults).Columns;
        }

        /// <inheritdoc />
        public bool ContainsTable(string tableName) => ContainsTable(ConnectionString, tableName);

        /// <inheritdoc />
        public bool ContainsTable(SmartConnectionString connectionString, string tableName)
        {
            // Quotes are removed first, so "[Orders]" and "Orders" find the same table.
            tableName = TrimQuotes(tableName);
            // A null list from the derived GetTableNames counts as no tables. The comparison
            // ignores case, so "ORDERS" matches "Orders".
            return Array.Exists(GetTableNames(connectionString) ?? new string[0],
                name => string.Equals(name, tableName, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc />
        public bool ContainsTableColumn(string tableName, string columnName) =>
            ContainsTableColumn(ConnectionString, tableName, columnName);

        /// <inheritdoc />
        public bool ContainsTableColumn(SmartConnectionString connectionString, string tableName, string columnName)
        {
            // The table check comes first and short-circuits, so a missing table never reaches the
            // zero-row query in GetTableSchema, which would fail. The column name has its quotes
            // removed, because DataColumnCollection holds bare names.
            return ContainsTable(connectionString, tableName) &&
                   GetTableSchema(connectionString, tableName).Contains(TrimQuotes(columnName));
        }

        /// <inheritdoc />
        public SchemaIndexInfo[] GetIndexInfos() => GetIndexInfos(ConnectionString);

        /// <inheritdoc />
        public SchemaIndexInfo[] GetIndexInfos(SmartConnectionString connectionString)
        {
            // Reads the provider's "Indexes" schema collection into SchemaIndexInfo items, one for
            // each row.
            var indexInfos = new List<SchemaIndexInfo>();
            // Each row of the collection becomes one item, so an index spread over several rows
            // yields several items.
            foreach (DataRow row in getSchema(connectionString, "Indexes").Rows)
            {
                string tableName, indexName;
                // TABLE_NAME and INDEX_NAME must exist in the collection, or the row access
                // throws.
                DBHelper.ReadField(out tableName, row["TABLE_NAME"]);
                // ReadField takes the index name from the row's INDEX_NAME value.
                DBHelper.ReadField(out indexName, row["INDEX_NAME"]);
                // OLE DB providers give the index type; SQL Server's row store indexes are
                // B-trees.
                var indexType = row.Table.Columns.Contains("TYPE")
                    ? (SchemaIndexType) ConvertHelper.ToInt32(row["TYPE"])
                    : SchemaIndexType.BTree;
                // Items keep the provider's row order; unlike GetViewNames, nothing is sorted.
                indexInfos.Add(new SchemaIndexInfo(tableName, indexName, indexType));
            }
            // No indexes give an empty array.
            return indexInfos.ToArray();
        }

        /// <inheritdoc />
        public string DumpSchemaInformation() => DumpSchemaInformation(ConnectionString);

        /// <inheritdoc />
        public string DumpSchemaInformation(SmartConnectionString connectionString)
        {
            // Builds a text dump with one "Table name" line per table, then one indented "column
            // (type)" line per column. For example, a table Orders with an Id column of type Int32
            // gives "Table Orders" and then "    Id (Int32)".
            var text = new StringBuilder();
            // A null list of table names gives an empty dump.
            foreach (var tableName in GetTableNames(connectionString) ?? new string[0])
            {
                text.Append("Table ").AppendLine(tableName);
                // Each table costs one zero-row query through GetTableSchema, run through the
                // normal execute path with its tracing and error events.
                foreach (DataColumn column in GetTableSchema(connectionString, tableName))
                {
                    // Only the short .NET type name is written, such as Int32, not the database
                    // column type.
                    text.Append("    ").Append(column.ColumnName).Append(" (").Append(column.DataType.Name).AppendLine(")");
                }
            }
            // Every line, the last one included, ends with Environment.NewLine through AppendLine.
            return text.ToString();
        }

        /// <inheritdoc />
        public void DropTableColumn(string tableName, string columnName) =>
            DropTableColumn(ConnectionString, tableName, columnName);

        /// <inheritdoc />
        public abstract void DropTableColumn(SmartConnectionString connectionString, string tableName, string columnName);

        /// <inheritdoc />
        public void DropIndex(string tableName, string indexName) => DropIndex(ConnectionString, tableName, indexName);

        /// <inheritdoc />
        public abstract void DropIndex(SmartConnectionString connectionString, string tableName, string indexName);

        /// <inheritdoc />
        public void DropConstraint(string tableName, string constraintName) =>
            DropConstraint(ConnectionString, tableName, constraintName);

        /// <inheritdoc />
        public abstract void DropConstraint(SmartConnectionString connectionString, string tableName, string constraintName);

        /// <inheritdoc />
        public void DropAllTableConstraints(string tableName) => DropAllTableConstraints(ConnectionString, tableName);

        /// <inheritdoc />
        public abstract void DropAllTableConstraints(SmartConnectionString connectionString, string tableName);

        /// <inheritdoc />
        public bool ContainsConstraint(string tableName, string constraintName) =>
            ContainsConstraint(ConnectionString, tableName, constraintName);

        /// <inheritdoc />
        public abstract bool ContainsConstraint(SmartConnectionString connectionString, string tableName, string constraintName);

        /// <inheritdoc />
        public bool ContainsIndex(string tableName, string indexName) => ContainsIndex(ConnectionString, tableName, indexName);

        /// <inheritdoc />
        public abstract bool ContainsIndex(SmartConnectionString connectionString, string tableName, string indexName);

        /// <inheritdoc />
        public abstract bool IsIdentityColumn(SmartConnectionString connectionString, string tableName, string columnName);

        /// <inheritdoc />
        public abstract void MakeIdentityColumn(SmartConnectionString connectionString, string tableName, string columnName);

        /// <inheritdoc />
        public abstract bool IsPrimaryKeyColumn(SmartConnectionString connectionString, string tableName, string columnName);

        /// <inheritdoc />
        public abstract void MakePrimaryKeyColumn(SmartConnectionString connectionString, string tableName, string columnName);
    }
}
