/*
 * Runs IAdoNetUpdater, which loads rows with a query, changes them as a DataTable and writes the
 * changes back. Update returns the new identity value unless IdentityControl.DontGet is passed.
 * The tests cover retrying through QueryErrorOccurred, writing inside a transaction scope,
 * clearing cached results after an update, and reporting row errors when ContinueUpdateOnError is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	[Collection("Data")]
	public class DataUpdaterTests
	{
		private readonly DataFixture fixture;

		public DataUpdaterTests(DataFixture fixture)
		{
			this.fixture = fixture;
		}

		private static string[] Names(AdoNetSqlQuerier querier, string table)
		{
			return DataQuerierTests.Names(querier.ExecuteTable("SELECT Name FROM " + table + " ORDER BY Id"));
		}

		[Fact]
		public void UpdaterInsertsEditsAndDeletesRows()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier, "old");

			using (IAdoNetUpdater updater = querier.CreateUpdater())
			{
				updater.Open("SELECT * FROM " + table);
				// The table already holds "old", so the existing row comes back and no new one is
				// added.
				Assert.Equal("old", updater.CheckGetOrAddNewRow()["Name"]);

				DataRow first = updater.AddNewRow();
				first["Name"] = "first";
				first["Active"] = true;
				// "first" becomes Id 2, and Update returns that new identity.
				Assert.Equal(2, updater.Update());

				DataRow second = updater.NewRow();
				second["Name"] = "second";
				second["Active"] = false;
				updater.AddRow(second);
				int id = 0;
				// The identity of the inserted "second" row is written to id, which is 3.
				updater.Update(ref id, table);
				Assert.Equal(3, id);

				updater[0]["Name"] = "edited";
				// With DontGet no identity is read back, so Update returns 0.
				Assert.Equal(0, updater.Update(IdentityControl.DontGet));
			}
			Assert.Equal(new[] { "edited", "first", "second" }, Names(querier, table));

			querier.ExecuteNonQuery("CREATE PROCEDURE Get" + table + " @id INT AS SELECT * FROM " + table + " WHERE Id > @id");
			using (IAdoNetUpdater updater = querier.CreateUpdater())
			{
				// The procedure returns the rows with Id greater than 1, which are "first" and
				// "second".
				updater.Open("Get" + table, querier.CreateParameterCollection(new SqlParameter("@id", 1)));
				updater.UpdateBatchSize = 10;
				// The rows are copied into a list first, so the loop does not enumerate the
				// collection it is changing.
				foreach (DataRow row in updater.Rows.Cast<DataRow>().ToList())
					row.Delete();
				updater.Update();
			}
			Assert.Equal(new[] { "edited" }, Names(querier, table));
		}

		[Fact]
		public void RetryAfterAFailedUpdateSucceedsAndTracesSuccess()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier, "a");
			TextWriterTraceListener listener = new TextWriterTraceListener(new System.IO.StringWriter());
			Trace.Listeners.Add(listener);
			try
			{
				using (IAdoNetUpdater updater = querier.CreateUpdater())
				{
					updater.Open("SELECT * FROM " + table);
					DataRow row = updater.AddNewRow();
					// Name is left empty, so the first insert fails on the NOT NULL column.
					row["Active"] = true;
					List<int> attempts = new List<int>();
					updater.QueryErrorOccurred += (sender, args) =>
					{
						attempts.Add(args.TryCount);
						row["Name"] = "fixed";
						args.ContinueMode = ErrorContinueMode.Retry;
					};

					// The handler fills in Name and asks for a retry. The second attempt inserts
					// the row as Id 2.
					Assert.Equal(2, updater.Update());
					Assert.Equal(new[] { 1 }, attempts);
					updater[0]["Name"] = "b";
					updater.Update();
					// The later edit succeeds on its first attempt, so the handler is not called
					// again.
					Assert.Equal(new[] { 1 }, attempts);
				}
				listener.Flush();
				string trace = listener.Writer.ToString();
				// One success trace for each successful attempt, none for the failed one.
				Assert.Equal(2, trace.Split('\n').Count(line => line.Contains("Updated successfully.")));
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// updater[0] is the row first loaded with Id 1, so that row now reads "b".
			Assert.Equal(new[] { "b", "fixed" }, Names(querier, table));
		}

		[Fact]
		public void UpdaterOnATransactionScopeWritesInsideTheTransaction()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier, "a");

			// The rollback pass runs first and leaves the table unchanged. The commit pass then
			// changes the same first row.
			foreach (bool commit in new[] { false, true })
			{
				using (IAdoNetTransactionScope scope = querier.CreateTransactionScope())
				using (IAdoNetUpdater updater = querier.CreateUpdater())
				{
					scope.BeginTransaction();
					updater.Open(scope, "SELECT * FROM " + table + " ORDER BY Id");
					updater.Row["Name"] = commit ? "committed" : "rolled back";
					DataRow added = updater.AddNewRow();
					added["Name"] = "added";
					added["Active"] = false;
					updater.Update();
					if (commit)
						scope.CommitTransaction();
					else
						scope.RollbackTransaction();
				}
				Assert.Equal(commit ? new[] { "committed", "added" } : new[] { "a" }, Names(querier, table));
			}
		}

		[Fact]
		public void UpdateInvalidatesTheRelatedCachedData()
		{
			using (DataCacheManager manager = new DataCacheManager())
			{
				manager.Initialize(new DataCacheManagerConfiguration());
				AdoNetSqlQuerier querier = fixture.CreateQuerier();
				string table = DataQuerierTests.CreateItems(querier, "a");
				querier.Initialize(manager);
				DataCacheInformation cached = new DataCacheInformation(table);
				// The first count is stored in the cache under this table's DataCacheInformation.
				Assert.Equal(1, querier.ExecuteValue("SELECT COUNT(*) FROM " + table, cached));

				using (IAdoNetUpdater updater = querier.CreateUpdater())
				{
					// Opening with the same cache information ties the update to that cache entry.
					updater.Open(cached, "SELECT * FROM " + table);
					DataRow row = updater.AddNewRow();
					row["Name"] = "b";
					row["Active"] = true;
					updater.Update();
				}

				// A count of 2 shows that the update cleared the cached 1 instead of returning it
				// again.
				Assert.Equal(2, querier.ExecuteValue("SELECT COUNT(*) FROM " + table, cached));
			}
		}

		[Fact]
		public void UpdaterInformationReportsRowErrorsWhenContinuing()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier, "a");
			// ContinueUpdateOnError makes Update report failed rows through the events instead of
			// stopping at the first one.
			AdoNetUpdaterInformation information = new AdoNetUpdaterInformation { ContinueUpdateOnError = true, ConflictOption = ConflictOption.OverwriteChanges };
			List<string> errors = new List<string>();
			information.ErrorOccurred += (sender, args) => errors.AddRange(args.RowErrors);
			information.RowUpdatedErrorOccurred += (sender, args) => errors.Add("row " + args.RowUpdatedEventArgs.StatementType);

			using (AdoNetSqlUpdater updater = new AdoNetSqlUpdater(querier, "SELECT * FROM " + table, information))
			{
				// The rows are deleted after the updater has loaded them. The edit of "gone" then
				// matches no row, and the insert without a Name breaks NOT NULL.
				querier.ExecuteNonQuery("DELETE FROM " + table);
				updater.Row["Name"] = "gone";
				updater.AddNewRow()["Active"] = true;
				updater.Update();
			}

			Assert.Equal("row Update", errors[0]);
			Assert.Contains("row Insert", errors);
			// The update error comes first, and the two events add four entries in all.
			Assert.Equal(4, errors.Count);
		}
	}
}
