using System.Collections.Generic;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Sql;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// Hands out one querier per connection string.
	/// </summary>
	public static class CSManager
	{
		private static readonly Dictionary<SmartConnectionString, IAdoNetQuerier> _queriers = new Dictionary<SmartConnectionString, IAdoNetQuerier>();

		/// <summary>
		/// Gets the querier for the connection string, creating it on first use.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns>A querier whose ConnectionString is the given one.</returns>
		public static IAdoNetQuerier CheckGet (SmartConnectionString connectionString)
		{
			lock (_queriers)
			{
				IAdoNetQuerier querier;
				if (!_queriers.TryGetValue(connectionString, out querier))
				{
					querier = new AdoNetSqlQuerier();
					querier.ConnectionString = connectionString;
					_queriers[connectionString] = querier;
				}
				return querier;
			}
		}
	}
}
