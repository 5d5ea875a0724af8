/*
 * Wraps a SQL Server connection in a fill-then-update unit. An Open overload runs a query or
 * command through an SqlDataAdapter into a fresh DataSet, and an SqlCommandBuilder derives the
 * insert, update and delete commands used when changes are written back. The overloads taking a
 * connection end in one of two workers: a text-query worker, and a command worker that also takes
 * an optional transaction scope. Before each fill, the SQL passes through the connection's boolean
 * rewrite and then the ReplaceSpecificSql event. Before an update, OnBeforeUpdate installs cloned
 * commands that return the new identity in @ID, and the RowUpdated handler stores it after each
 * insert.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Ralvenor.EnterpriseLibrary.Common;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Sql
{
    /// <summary>
    /// The generic arguments fix the base updater to the SqlClient types, which is why the casts
    /// below to SqlDataAdapter, SqlCommandBuilder and SqlConnection are made.
    /// </summary>
    [ComVisible(false)]
    public sealed class AdoNetSqlUpdater : AdoNetBaseUpdater<SqlCommand, SqlConnection, SqlDataAdapter, SqlParameter>
    {
        #region Constructors

        /// <summary>
        /// Constructors taking a cache manager call Initialize before any Open, so cache settings
        /// are set when the first fill runs; those without one skip Initialize entirely.
        /// </summary>
        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation) :
            base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
        }

        /// <summary>
        /// Overloads given a query or procedure name open at once, so construction runs the
        /// statement and fills DataSet, and any database error comes out of the constructor.
        /// </summary>
        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string query) :
            base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string query) :
            base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters) :
            base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) :
            base(associatedQuerier)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, string query) :
            base(associatedQuerier)
        {
            Open(query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string query) : base(associatedQuerier)
        {
            Open(connectionString, query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, string spName, IAdoNetParameterCollection spParameters) :
            base(associatedQuerier)
        {
            Open(spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters) :
            base(associatedQuerier)
        {
            Open(connectionString, spName, spParameters);
        }

        /// <summary>
        /// The updaterInformation variants differ only in handing that object to the base
        /// constructor; the Initialize-then-Open order is unchanged.
        /// </summary>
        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string query, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string query, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, DataCacheManager cacheManager, DataCacheInformation cacheInformation, SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Initialize(cacheManager, cacheInformation);
            Open(connectionString, spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, string query, AdoNetUpdaterInformation updaterInformation) :
            base(associatedQuerier, updaterInformation)
        {
            Open(query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string query,
            AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(connectionString, query);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, string spName, IAdoNetParameterCollection spParameters,
            AdoNetUpdaterInformation updaterInformation) : base(associatedQuerier, updaterInformation)
        {
            Open(spName, spParameters);
        }

        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier, SmartConnectionString connectionString, string spName,
            IAdoNetParameterCollection spParameters, AdoNetUpdaterInformation updaterInformation)
            : base(associatedQuerier, updaterInformation)
        {
            Open(connectionString, spName, spParameters);
        }

        /// <summary>
        /// This constructor creates no connection, adapter or DataSet itself; those appear only
        /// when an Open overload runs.
        /// </summary>
        public AdoNetSqlUpdater(IAdoNetQuerier associatedQuerier) : base(associatedQuerier) { }
        #endregion


        #region Overrides

        /// <summary>
        /// Null goes into the scope slot of Initialize, the slot the scoped overloads below fill
        /// with their transaction scope.
        /// </summary>
        public override void Open(DataCacheInformation cacheInformation, string sql)
        {
            Initialize(cacheInformation, null);
            Open(sql);
        }

        public override void Open(DataCacheInformation cacheInformation, string spName, IAdoNetParameterCollection spParameters)
        {
            Initialize(cacheInformation, null);
            Open(spName, spParameters);
        }


        public override void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters)
        {
            Initialize(cacheInformation, transactionScope);
            Open(transactionScope, spName, spParameters);
        }

        public override void Open(DataCacheInformation cacheInformation, IAdoNetTransactionScope transactionScope, string query)
        {
            Initialize(cacheInformation, transactionScope);
            Open(transactionScope, query);
        }

        /// <summary>
        /// Associates with the scope first, then fills on the scope's own connection rather than
        /// opening a separate one.
        /// </summary>
        public override void Open(IAdoNetTransactionScope transactionScope, string spName, IAdoNetParameterCollection spParameters)
        {
            AssociateWithTransactionScope(transactionScope);
            Open(transactionScope, transactionScope.GetConnection(), spName, spParameters);
        }

        public override void Open(IAdoNetTransactionScope transactionScope, string query)
        {
            AssociateWithTransactionScope(transactionScope);
            // The null fourth argument routes a plain query into the command worker as a command
            // with no parameters; DetectCommandType there picks the command type from the text.
            Open(transactionScope, transactionScope.GetConnection(), query, null);
        }

        public override void Open(SmartConnectionString connectionString, string query)
        {
            // A new SqlConnection is created on every call and not opened here; Fill opens a
            // closed connection and closes it again afterwards.
            Open(new SqlConnection(connectionString.ConnectionString), query);
        }

        /// <summary>
        /// Text-query worker. _query keeps the caller's text as passed, while the adapter gets the
        /// rewritten text. The rewrite and fill sit in the try block, so a failure is traced with
        /// whatever text had been reached before it is rethrown.
        /// </summary>
        public void Open(DbConnection connection, string query)
        {
            IAdoNetQuerier associatedQuerier = AssociatedQuerier;
            if (associatedQuerier != null)
            {
                // Each open counts as one performed query and one query from the database.
                associatedQuerier.NumberOfPerformedQueries += 1;
                associatedQuerier.NumberOfQueriesFromDatabase += 1;
            }

            // ConnectionString is rebuilt from the connection and tagged with the SqlConnection
            // type name before the rewrite, which looks it up through CSManager.CheckGet.
            ConnectionString = new SmartConnectionString(connection.ConnectionString, typeof(SqlConnection).FullName);
            _query = query;

            TraceSql(query, true, GetTableFromDataSet(DataSet));

            try
            {
                // Two rewrites in order: the connection's boolean replacement, then any
                // ReplaceSpecificSql handler, which may change args.Sql. The result of the last
                // one is what runs.
                query = CSManager.CheckGet(ConnectionString).ReplaceQueryBoolean(query);

                var args = new ReplaceSpecificSqlEventArgs(query);
                OnReplaceSpecificSql(args);

                query = args.Sql;

                // Connection is set only after both rewrites succeed. The cast on the next line
                // throws InvalidCastException if the DbConnection passed in is not an
                // SqlConnection.
                Connection = connection;

                // Both row events are hooked on each new adapter; RowUpdated is where inserted
                // identity values are read back.
                DataAdapter = new SqlDataAdapter(query, (SqlConnection)Connection);
                ((SqlDataAdapter)DataAdapter).RowUpdating += dataAdapter_RowUpdating;
                ((SqlDataAdapter)DataAdapter).RowUpdated += dataAdapter_RowUpdated;

                // The builder derives write commands from the adapter's select, which
                // SqlCommandBuilder supports only for a single-table select returning a primary
                // key or unique column.
                CommandBuilder = new SqlCommandBuilder((SqlDataAdapter)DataAdapter);
                ApplySettingsToCommandBuilder();

                // A fresh DataSet replaces any previous one, so rows from an earlier Open are not
                // carried over.
                DataSet = new DataSet();

                DataAdapter.Fill(DataSet);
            }
            catch (Exception ex)
            {
                TraceSqlError(query, ex);
                throw;
            }

            // The closing trace runs only after a successful fill, because the catch rethrows.
            TraceSql(query, false, GetTableFromDataSet(DataSet));
        }

        protected internal override void OnBeforeUpdate()
        {
            base.OnBeforeUpdate();

            // Cloning leaves the builder's cached command untouched; appending to it directly
            // would add the SET text and another @ID parameter every time this method runs.
            var insc = ((SqlCommandBuilder)CommandBuilder).GetInsertCommand().Clone();
            insc.CommandText += " SET @ID = SCOPE_IDENTITY() ";
            SqlParameter param1 = new SqlParameter()
            {
                Direction = ParameterDirection.Output,
                Size = 4,
                SqlDbType = SqlDbType.Int,
                ParameterName = "@ID",
                DbType = DbType.Int32
            };
            insc.Parameters.Add(param1);
            // With the adapter's commands assigned explicitly, the adapter uses these rather than
            // the ones the builder would supply.
            DataAdapter.InsertCommand = insc;

            // The update command gets the same @ID output, but RowUpdated reads @ID only for
            // inserts.
            var updc = ((SqlCommandBuilder)CommandBuilder).GetUpdateCommand().Clone();
            updc.CommandText += " SET @ID = SCOPE_IDENTITY() ";
            SqlParameter param2 = new SqlParameter()
            {
                Direction = ParameterDirection.Output,
                Size = 4,
                SqlDbType = SqlDbType.Int,
                ParameterName = "@ID",
                DbType = DbType.Int32
            };
            updc.Parameters.Add(param2);
            DataAdapter.UpdateCommand = updc;

            // Delete needs no identity, so it is only cloned.
            var delc = (SqlCommand)((SqlCommandBuilder)CommandBuilder).GetDeleteCommand().Clone();
            DataAdapter.DeleteCommand = delc;


            // The adapter now holds the cloned commands; the builder is kept, so that a later
            // Update or a retry clones its commands again.
        }

        /// <summary>
        /// As in the text overload, a new unopened SqlConnection is made per call, but the command
        /// worker opens it and leaves it open.
        /// </summary>
        public override void Open(SmartConnectionString connectionString, string spName, IAdoNetParameterCollection spParameters)
        {
            Open(new SqlConnection(connectionString.ConnectionString), spName, spParameters);
        }

        public void Open(DbConnection connection, string spName, IAdoNetParameterCollection spParameters)
        {
            // A null scope leaves the command outside any transaction.
            Open(null, connection, spName, spParameters);
        }

        /// <summary>
        /// Command worker. Unlike the text worker, the rewrite and command setup run outside the
        /// try, so only failures in Fill are traced before being rethrown; earlier errors propagate
        /// untraced.
        /// </summary>
        public void Open(IAdoNetTransactionScope transactionScope, DbConnection connection, string spName, IAdoNetParameterCollection spParameters)
        {
            IAdoNetQuerier associatedQuerier = AssociatedQuerier;
            if (associatedQuerier != null)
            {
                associatedQuerier.NumberOfPerformedQueries += 1;
                associatedQuerier.NumberOfQueriesFromDatabase += 1;
            }

            ConnectionString = new SmartConnectionString(connection.ConnectionString, typeof(SqlConnection).FullName);
            Connection = connection;

            // The name or text is rewritten the same way as in the text worker, and the command
            // type is then detected from the final string.
            spName = CSManager.CheckGet(ConnectionString).ReplaceQueryBoolean(spName);
            var args = new ReplaceSpecificSqlEventArgs(spName);
            OnReplaceSpecificSql(args);

            spName = args.Sql;

            _command = new SqlCommand(spName, (SqlConnection)Connection)
            {
                CommandType = DetectCommandType(spName)
            };
            CheckSetCommandTransaction(transactionScope, _command);
            if (spParameters != null)
            {
                // Each item is cast to SqlParameter, so another parameter type throws
                // InvalidCastException. A parameter already held by another SqlParameterCollection
                // is rejected with ArgumentException.
                foreach (SqlParameter parameter in spParameters)
                {
                    _command.Parameters.Add(parameter);
                }
            }

            // Fill leaves an already-open connection open, so a connection opened here stays open
            // after the method returns. A scope connection that is already open is used as it is.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            DataAdapter = new SqlDataAdapter((SqlCommand)_command);
            ((SqlDataAdapter)DataAdapter).RowUpdating += dataAdapter_RowUpdating;
            ((SqlDataAdapter)DataAdapter).RowUpdated += dataAdapter_RowUpdated;

            CommandBuilder = new SqlCommandBuilder((SqlDataAdapter)DataAdapter);
            ApplySettingsToCommandBuilder();

            // The scope is applied to each of the adapter's four commands once the builder exists,
            // in addition to the command above.
            CheckSetCommandTransaction(transactionScope, DataAdapter.DeleteCommand);
            CheckSetCommandTransaction(transactionScope, DataAdapter.InsertCommand);
            CheckSetCommandTransaction(transactionScope, DataAdapter.SelectCommand);
            CheckSetCommandTransaction(transactionScope, DataAdapter.UpdateCommand);

            DataSet = new DataSet();

            TraceSql(_command, true, GetTableFromDataSet(DataSet));
            try
            {
                DataAdapter.Fill(DataSet);
            }
            catch (Exception ex)
            {
                TraceSqlError(_command, ex);
                throw;
            }

            TraceSql(_command, false, GetTableFromDataSet(DataSet));
        }

        private void dataAdapter_RowUpdating(object sender, SqlRowUpdatingEventArgs e)
        {
            HandleRowUpdating(e);
        }

        private void dataAdapter_RowUpdated(object sender, SqlRowUpdatedEventArgs e)
        {
            HandleRowUpdated(e);

            if (e.StatementType == StatementType.Insert)
            {
                object id = e.Command.Parameters["@ID"].Value;
                _lastIdentityValue = ConvertHelper.ToInt32(id, 0);
            }
        }

        /// <summary>
        /// Square brackets are SQL Server's identifier delimiters; a column Order Date is quoted as
        /// [Order Date].
        /// </summary>
        public override string QuotePrefix
        {
            get { return "["; }
        }

        public override string QuoteSuffix
        {
            get { return "]"; }
        }

        /// <summary>
        /// The getter always returns null and the setter discards its value.
        /// </summary>
        public override object LockObject
        {
            get { return null; }
            set { }
        }

        #endregion
    }
}
