/*
 * Declares a disposable transaction wrapper. BeginTransaction, optionally with an IsolationLevel,
 * is followed by CommitTransaction or RollbackTransaction, each paired with an event.
 * GetConnection returns a DbConnection, and Transaction and HasTransaction expose current state.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    public interface IAdoNetTransactionScope : IDisposable
    {
        void BeginTransaction();
        void BeginTransaction(IsolationLevel isolationLevel);
        event EventHandler Began;
        event EventHandler Committed;
        event EventHandler RolledBack;
        void CommitTransaction();
        void RollbackTransaction();
        DbConnection GetConnection();
        DbConnection GetConnection(SmartConnectionString connectionString);
        DbTransaction Transaction { get; }
        bool HasTransaction { get; }
    }
}
