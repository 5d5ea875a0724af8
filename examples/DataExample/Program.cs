/*
 * Each run drops and recreates the table named in the "example" section and inserts one row per
 * product element through an updater. It then gives the querier a cache manager, runs several
 * reads that all name the table as their related object, and prints the rows, the total price and
 * the querier's query counts.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Xml;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Sql;

namespace DataExample
{
	/// <summary>
	/// Writes the products of the "example" section into a table through an updater and reads them
	/// back through a querier with a cache.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			XmlNode example = (XmlNode)ConfigurationManager.GetSection("example");
			string table = example.Attributes["table"].Value;

			AdoNetSqlQuerier querier = new AdoNetSqlQuerier();
			Console.WriteLine("Connection: " + querier.ConnectionString);
			// Dropping and recreating the table means a rerun starts empty and its IDENTITY(1,1)
			// ids count from 1 again.
			if (querier.ContainsTable(table))
				querier.ExecuteNonQuery("DROP TABLE " + table);
			querier.ExecuteNonQuery("CREATE TABLE " + table + " (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Price DECIMAL(10,2) NOT NULL)");

			using (IAdoNetUpdater updater = querier.CreateUpdater())
			{
				updater.Open("SELECT * FROM " + table);
				foreach (XmlNode product in example.SelectNodes("product"))
				{
					DataRow row = updater.AddNewRow();
					row["Name"] = product.Attributes["name"].Value;
					// The invariant culture makes a price such as "12.50" parse the same on every
					// machine, whatever its regional settings.
					row["Price"] = decimal.Parse(product.Attributes["price"].Value, CultureInfo.InvariantCulture);
					Console.WriteLine("Inserted " + row["Name"] + " with id " + updater.Update());
				}
			}

			using (DataCacheManager cacheManager = new DataCacheManager())
			{
				cacheManager.Initialize(new DataCacheManagerConfiguration());
				// The cache manager is attached only after the inserts, so the updater above runs
				// before the querier has one.
				querier.Initialize(cacheManager);
				DataCacheInformation cacheInformation = new DataCacheInformation(table);

				Print("All products", querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id", cacheInformation));
				Print("Products 2 and 3", querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id", 1, 2, cacheInformation));
				Console.WriteLine("Total price: " + querier.ExecuteValue("SELECT SUM(Price) FROM " + table, cacheInformation));
				Print("All products again", querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id", cacheInformation));

				IAdoNetStatisticInformation statistics = querier.GetStatisticInformation();
				Console.WriteLine("Queries: {0} performed, {1} from cache, {2} from database",
					statistics.NumberOfPerformedQueries, statistics.NumberOfQueriesFromCache, statistics.NumberOfQueriesFromDatabase);
			}
		}

		private static void Print(string title, DataTable table)
		{
			Console.WriteLine(title + ":");
			foreach (DataRow row in table.Rows)
				Console.WriteLine("  {0,3}  {1,-10} {2,8}", row["Id"], row["Name"], row["Price"]);
		}
	}
}
