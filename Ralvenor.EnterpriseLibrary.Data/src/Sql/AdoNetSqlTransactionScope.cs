/*
 * Binds the base transaction scope to SqlConnection, adding only a constructor that hands the
 * associated querier to the base class.
 */
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Ralvenor.EnterpriseLibrary.Data.Base;

namespace Ralvenor.EnterpriseLibrary.Data.Sql
{
	[ComVisible(false)]
	public sealed class AdoNetSqlTransactionScope : AdoNetBaseTransactionScope<SqlConnection>
	{
		#region Constructors

		public AdoNetSqlTransactionScope(IAdoNetQuerier associatedQuerier) :
			base(associatedQuerier)
		{
		}

		#endregion
	}
}
