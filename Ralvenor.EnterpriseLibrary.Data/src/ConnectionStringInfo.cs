using Ralvenor.EnterpriseLibrary.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// Information derived from a <see cref="SmartConnectionString"/>.
	/// </summary>
	public class ConnectionStringInfo
	{
		private readonly DatabaseType _databaseType;

		/// <summary>
		/// Creates a new instance of the <see cref="ConnectionStringInfo"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string to describe.</param>
		public ConnectionStringInfo (SmartConnectionString connectionString)
		{
			// The provider name decides, e.g. "System.Data.SqlClient" or the connection type's
			// full name "System.Data.SqlClient.SqlConnection"; without one the type is unknown.
			string providerName = connectionString == null ? null : connectionString.ProviderName;
			if (string.IsNullOrEmpty(providerName))
			{
				_databaseType = DatabaseType.Unknown;
			}
			else if (providerName.IndexOf("SqlServerCe", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				_databaseType = DatabaseType.SqlServerCE;
			}
			else if (providerName.IndexOf("SqlClient", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				_databaseType = DatabaseType.SqlServer;
			}
			else if (providerName.IndexOf("OleDb", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				_databaseType = DatabaseType.Access;
			}
			else if (providerName.IndexOf("Oracle", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				_databaseType = DatabaseType.Oracle;
			}
		}

		/// <summary>
		/// Gets the type of database the connection string points at.
		/// </summary>
		public DatabaseType DatabaseType
		{
			get { return _databaseType; }
		}
	}
}
