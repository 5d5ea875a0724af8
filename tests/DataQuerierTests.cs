/*
 * Runs AdoNetSqlQuerier against the shared test server. Each test uses CreateItems to make its own
 * table with a random suffix, so tests never depend on one another's rows. The tests cover
 * returning tables, rows and single values, empty results, stored procedures, paging, batches,
 * retrying after errors, and the rewriting of SQL text before it runs. Names turns a result table
 * into its Name column, so a result can be compared with an array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Ralvenor.EnterpriseLibrary.Data;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	[Collection("Data")]
	public class DataQuerierTests
	{
		private readonly DataFixture fixture;

		public DataQuerierTests(DataFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Creates a table with the names as rows: Id 1, 2, ... and Active true for every other row.
		/// </summary>
		internal static string CreateItems(AdoNetSqlQuerier querier, params string[] names)
		{
			// The suffix is 8 hex characters from a new Guid, so every test gets its own table in
			// the shared database.
			string table = "Items" + Guid.NewGuid().ToString("N").Substring(0, 8);
			querier.ExecuteNonQuery("CREATE TABLE " + table + " (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(50) NOT NULL, Active BIT NOT NULL)");
			for (int i = 0; i < names.Length; i++)
				querier.ExecuteNonQuery("INSERT INTO " + table + " (Name, Active) VALUES (@name, @active)",
					querier.CreateParameterCollection(new SqlParameter("@name", names[i]), new SqlParameter("@active", i % 2 == 0)));
			return table;
		}

		internal static string[] Names(DataTable table)
		{
			return table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray();
		}

		[Fact]
		public void SettingsGiveConnectionStringTimeoutAndTracing()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			TextWriterTraceListener listener = new TextWriterTraceListener(new System.IO.StringWriter());
			Trace.Listeners.Add(listener);
			try
			{
				Assert.Equal("Data Source=127.0.0.1,14333;User ID=sa;Password=x", querier.ConnectionString.ConnectionString);
				Assert.Equal(30, querier.CommandTimeoutSeconds);
				querier.ExecuteValue("SELECT 42");
				listener.Flush();
				// ExecuteValue writes a trace line that gives the row count and the SQL text.
				Assert.Contains("[SQL] Command finished (1 rows): SELECT 42", listener.Writer.ToString());
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
		}

		[Fact]
		public void QueriesReturnTablesRowsAndValues()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier, "apple", "pear", "plum");

			Assert.Equal(new[] { "apple", "pear", "plum" }, Names(querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id")));
			Assert.Equal("pear", querier.ExecuteRow("SELECT Name FROM " + table + " WHERE Id = 2")["Name"]);
			// COUNT(*) comes back as a boxed int, so it equals the int 3.
			Assert.Equal(3, querier.ExecuteValue("SELECT COUNT(*) FROM " + table));
			Assert.Equal(new[] { "plum" }, Names(querier.ExecuteTable(new SmartConnectionString(querier.ConnectionString.ConnectionString), "SELECT Name FROM " + table + " WHERE Id > 2")));
			Assert.Null(querier.ExecuteRow("SELECT * FROM " + table + " WHERE Id > 3"));
			// When no row matches, ExecuteRow and ExecuteValue both give null and throw no
			// exception.
			Assert.Null(querier.ExecuteValue("SELECT Name FROM " + table + " WHERE Id > 3"));
		}

		[Fact]
		public void EmptyResultsAreNullOnlyWithoutDontNullEmptyResults()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier);

			// On an empty table, None gives null and DontNullEmptyResults gives a table with no
			// rows.
			Assert.Null(querier.ExecuteTable("SELECT * FROM " + table, AdoNetExecuteOption.None));
			Assert.Empty(querier.ExecuteTable("SELECT * FROM " + table, AdoNetExecuteOption.DontNullEmptyResults).Rows);
			// The overload with no option returns an empty table, so its default behaves like
			// DontNullEmptyResults and not like None.
			Assert.Empty(querier.ExecuteTable("SELECT * FROM " + table).Rows);
		}

		[Fact]
		public void StoredProceduresRunWithTheirParameters()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier, "apple", "pear", "plum");
			querier.ExecuteNonQuery("CREATE PROCEDURE Get" + table + " @minId INT AS SELECT Name FROM " + table + " WHERE Id >= @minId ORDER BY Id");

			// Only the procedure name and its parameters are passed, and the querier runs it with
			// them.
			DataTable result = querier.ExecuteTable("Get" + table, querier.CreateParameterCollection(new SqlParameter("@minId", 2)));
			Assert.Equal(new[] { "pear", "plum" }, Names(result));
			Assert.Equal("plum", querier.ExecuteValue("Get" + table, querier.CreateParameterCollection(new SqlParameter("@minId", 3))));
			// When @minId is not supplied, the server rejects the call with a SqlException.
			Assert.Throws<SqlException>(() => querier.ExecuteTable("Get" + table, querier.CreateParameterCollection()));
		}

		[Fact]
		public void PagingReturnsTheWindowOfRows()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier, "a", "b", "c", "d", "e");

			// Rows are counted from zero, so start 1 with count 2 gives the second and third rows,
			// "b" and "c".
			Assert.Equal(new[] { "b", "c" }, Names(querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id", 1, 2)));
			// When no count is given, the window runs to the end, so start 3 gives "d" and "e".
			Assert.Equal(new[] { "d", "e" }, Names(querier.ExecuteTable("SELECT * FROM " + table + " ORDER BY Id", 3)));
		}

		[Fact]
		public void NonQueriesAndBatchesRunInOrder()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier, "a");

			querier.ExecuteNonQuery("UPDATE " + table + " SET Name = 'b'");
			querier.ExecuteNonQueryBatch(new[]
			{
				"INSERT INTO " + table + " (Name, Active) VALUES ('c', 0)",
				"UPDATE " + table + " SET Name = CONCAT(Name, '!') WHERE Name = 'c'",
				"DELETE FROM " + table + " WHERE Name = 'b'"
			});

			// Traced in order: "a" becomes "b", then "c" is inserted, then it becomes "c!", and
			// the row "b" is deleted. That leaves only "c!".
			Assert.Equal(new[] { "c!" }, Names(querier.ExecuteTable("SELECT * FROM " + table)));
		}

		[Fact]
		public void QueryErrorsFollowTheContinueMode()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = "Missing" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// When no handler is attached, the query error is thrown to the caller.
			Assert.Throws<SqlException>(() => querier.ExecuteTable("SELECT * FROM " + table));

			List<int> attempts = new List<int>();
			querier.QueryErrorOccurred += (sender, args) =>
			{
				attempts.Add(args.TryCount);
				Assert.IsType<SqlException>(args.Exception);
				args.ContinueMode = ErrorContinueMode.IgnoreError;
			};
			// IgnoreError turns the failed query into a null result after one attempt, with
			// TryCount 1.
			Assert.Null(querier.ExecuteTable("SELECT * FROM " + table));
			Assert.Equal(new[] { 1 }, attempts);

			AdoNetSqlQuerier retrying = fixture.CreateQuerier();
			retrying.QueryErrorOccurred += (sender, args) =>
			{
				// The missing table is made before the next attempt.
				querier.ExecuteNonQuery("CREATE TABLE " + table + " (Id INT)");
				args.ContinueMode = ErrorContinueMode.Retry;
			};
			// The retry finds the table that the handler created and returns its empty result.
			Assert.Empty(retrying.ExecuteTable("SELECT * FROM " + table).Rows);

			AdoNetSqlQuerier failing = fixture.CreateQuerier();
			int tries = 0;
			failing.QueryErrorOccurred += (sender, args) => { tries = args.TryCount; args.ContinueMode = ErrorContinueMode.Retry; };
			Assert.Throws<SqlException>(() => failing.ExecuteValue("SELECT * FROM NoSuchTable"));
			// Retry is requested every time, yet the last attempt the handler sees has TryCount
			// 31. After that the querier throws the SqlException.
			Assert.Equal(31, tries);
		}

		[Fact]
		public void BooleanLiteralsAndReplaceSpecificSqlRewriteEveryCommand()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = CreateItems(querier, "apple", "pear", "plum");

			// Only the bare keywords true and false become 1 and 0. Text in quotes, names in
			// brackets and parameters such as @true are kept as they are.
			Assert.Equal("SELECT 1, 0, 'true', [false], @true", querier.ReplaceQueryBoolean("SELECT true, FALSE, 'true', [false], @true"));
			Assert.Equal(new[] { "apple", "plum" }, Names(querier.ExecuteTable("SELECT * FROM " + table + " WHERE Active = true ORDER BY Id")));

			// The handler also rewrites the SQL of an updater created later from this querier.
			querier.ReplaceSpecificSql += (sender, args) => args.Sql = args.Sql.Replace("#table#", table);
			Assert.Equal(3, querier.ExecuteValue("SELECT COUNT(*) FROM #table#"));
			using (var updater = querier.CreateUpdater())
			{
				// The only inactive row is "pear", so the rewritten query returns it.
				updater.Open("SELECT * FROM #table# WHERE Active = false");
				Assert.Equal("pear", updater.Row["Name"]);
			}
		}

		[Fact]
		public void SqlTextHelpersFormatForSqlServer()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			DateTime date = new DateTime(2024, 3, 1, 14, 5, 9);

			// The date and time goes out with milliseconds, the date alone as yyyyMMdd, and the
			// time alone as HH:mm:ss, each one quoted.
			Assert.Equal("'2024-03-01T14:05:09.000'", querier.FormatDateAndTime(date));
			Assert.Equal("'20240301'", querier.FormatDateOnly(date));
			Assert.Equal("'14:05:09'", querier.FormatTimeOnly(date));
			Assert.Equal("[", querier.QuotePrefix);
			Assert.Equal("]", querier.QuoteSuffix);

			SqlCommand command = new SqlCommand();
			querier.CommandTimeoutSeconds = 0;
			// A timeout of 0 leaves the command at 30, the timeout read from the settings. A value
			// of 5 is applied as it is.
			querier.CheckSetCommandTimeout(command);
			Assert.Equal(30, command.CommandTimeout);
			querier.CommandTimeoutSeconds = 5;
			querier.CheckSetCommandTimeout(command);
			Assert.Equal(5, command.CommandTimeout);

			string table = CreateItems(querier, "x");
			querier.ExecuteNonQuery("ALTER TABLE " + table + " ADD Created DATETIME");
			querier.ExecuteNonQuery("UPDATE " + table + " SET Created = " + querier.FormatDateAndTime(date));
			// The DATETIME value read back equals the original date, so the formatted literal
			// keeps every part of it.
			Assert.Equal(date, querier.ExecuteValue("SELECT Created FROM " + table + " WHERE Created = " + querier.FormatDateAndTime(date)));
		}
	}
}
