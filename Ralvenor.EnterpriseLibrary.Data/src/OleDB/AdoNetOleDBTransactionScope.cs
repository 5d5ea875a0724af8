/*
 * Binds the generic transaction scope base to OleDb connections, passing the querier straight to
 * the base constructor and adding nothing else.
 */
using System.Data.OleDb;
using System.Runtime.InteropServices;
using Ralvenor.EnterpriseLibrary.Data.Base;

namespace Ralvenor.EnterpriseLibrary.Data.OleDB {
  [ComVisible(false)]
  public sealed class AdoNetOleDBTransactionScope : AdoNetBaseTransactionScope<OleDbConnection> {
    public AdoNetOleDBTransactionScope(IAdoNetQuerier associatedQuerier) : base(associatedQuerier) {
    }
  }
}
