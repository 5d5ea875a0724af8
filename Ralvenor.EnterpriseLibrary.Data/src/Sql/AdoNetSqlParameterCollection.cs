using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Ralvenor.EnterpriseLibrary.Data.Base;

namespace Ralvenor.EnterpriseLibrary.Data.Sql
{
	/// <summary>
	/// A Microsoft SQL Server-specific implementation of the <see cref="AdoNetBaseParameterCollection{TParameter}"/> class.
	/// </summary>
	[ComVisible(false)]
	public class AdoNetSqlParameterCollection : AdoNetBaseParameterCollection<SqlParameter>
	{
		/// <summary>
		/// Creates a new instance of the <see cref="AdoNetSqlParameterCollection"/>.
		/// </summary>
		public AdoNetSqlParameterCollection () { }

		/// <summary>
		/// Creates a new instance of the <see cref="AdoNetSqlParameterCollection"/>.
		/// </summary>
		/// <param name="parameters">A list of <see cref="DbParameter"/>s to use for initialization.</param>
		public AdoNetSqlParameterCollection (params DbParameter[] parameters)
			: base(parameters)
		{
		}
	}
}
