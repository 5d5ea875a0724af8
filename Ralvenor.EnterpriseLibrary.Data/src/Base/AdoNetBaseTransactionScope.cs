using System;
using System.Data;
using System.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// represents a basic implementation of IAdoNetTransactionScope
    /// </summary>
    public abstract class AdoNetBaseTransactionScope<TConnection> : IAdoNetTransactionScope
        where TConnection : DbConnection, new()
    {
        /// <inheritdoc />
        protected AdoNetBaseTransactionScope(IAdoNetQuerier associatedQuerier)
        {
            _querier = associatedQuerier;
        }

        /// <inheritdoc />
        ~AdoNetBaseTransactionScope()
        {
            doDispose(false);
        }

        /// <inheritdoc />
        public event EventHandler Began;

        /// <inheritdoc />
        public event EventHandler Committed;

        /// <inheritdoc />
        public event EventHandler RolledBack;

        /// <inheritdoc />
        protected virtual void OnBegan(EventArgs eventArgs)
        {
            Began?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        protected virtual void OnCommitted(EventArgs eventArgs)
        {
            Committed?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        protected virtual void OnRolledBack(EventArgs eventArgs)
        {
            RolledBack?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        public IAdoNetQuerier Querier => _querier;

        /// <inheritdoc />
        public virtual void BeginTransaction()
        {
            // Only one transaction per scope; a second Begin throws.
            if (_transaction != null)
            {
                throw new ArgumentException();
            }
            _transaction = GetConnection().BeginTransaction();
            OnBegan(EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual void BeginTransaction(IsolationLevel isolationLevel)
        {
            if (_transaction != null)
            {
                throw new ArgumentException();
            }
            _transaction = GetConnection().BeginTransaction(isolationLevel);
            OnBegan(EventArgs.Empty);
        }

        /// <inheritdoc />
        public DbConnection GetConnection()
        {
            return GetConnection(Querier.ConnectionString);
        }

        /// <inheritdoc />
        public DbConnection GetConnection(SmartConnectionString connectionString)
        {
            // The connection is created and opened lazily on first use and then reused; later
            // connection strings are ignored.
            if (_connection == null)
            {
                _connection = new TConnection {ConnectionString = connectionString.ConnectionString};
                _connection.Open();
            }
            return _connection;
        }

        /// <inheritdoc />
        public DbTransaction Transaction => _transaction;

        /// <inheritdoc />
        public bool HasTransaction => _transaction != null;

        /// <inheritdoc />
        public virtual void CommitTransaction()
        {
            // Commit or rollback without a begun transaction throws.
            if (_transaction == null)
            {
                throw new ArgumentNullException();
            }
            _transaction.Commit();
            // Marks the commit so that dispose does not roll it back.
            _wasCommitted = true;
            OnCommitted(EventArgs.Empty);
        }

        /// <inheritdoc />
        public virtual void RollbackTransaction()
        {
            if (_transaction == null)
            {
                throw new ArgumentNullException();
            }
            _transaction.Rollback();
            // Marks the rollback so that dispose does not roll back a completed transaction.
            _wasRolledBack = true;
            OnRolledBack(EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            doDispose(true);
            GC.SuppressFinalize(this);
        }

        private void doDispose(bool disposing)
        {
            // The finalizer leaves the transaction and the connection alone, as they may be
            // finalized already; the server rolls back what the lost connection left open.
            if (!disposing)
            {
                return;
            }

            // A transaction that was neither committed nor rolled back is rolled back on dispose;
            // the field is cleared first so a repeated dispose does nothing.
            if (_transaction != null)
            {
                var tmpTran = _transaction;
                _transaction = null;
                if (!_wasCommitted && !_wasRolledBack)
                {
                    tmpTran.Rollback();
                }

                tmpTran.Dispose();
            }

            // The scope owns its connection and disposes it after the transaction.
            if (_connection != null)
            {
                var tmpConnection = _connection;
                _connection = null;
                tmpConnection.Dispose();
            }
        }

        private TConnection _connection;
        private DbTransaction _transaction;

        private readonly IAdoNetQuerier _querier;
        private bool _wasCommitted;
        private bool _wasRolledBack;
    }
}
