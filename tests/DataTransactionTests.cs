/*
 * Runs transactions through the scopes that AdoNetSqlQuerier creates. Commands that take the scope
 * run inside its transaction. The Began, Committed and RolledBack events record what the scope
 * did. A scope left without a commit discards its work when it is disposed.
 */
using System.Collections.Generic;
using System.Data;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	[Collection("Data")]
	public class DataTransactionTests
	{
		private readonly DataFixture fixture;

		public DataTransactionTests(DataFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void CommitKeepsAndRollbackDropsRows()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier);
			List<string> events = new List<string>();

			using (IAdoNetTransactionScope scope = querier.CreateTransactionScope())
			{
				scope.Began += (s, e) => events.Add("began");
				scope.Committed += (s, e) => events.Add("committed");
				scope.BeginTransaction();
				querier.ExecuteNonQuery(scope, "INSERT INTO " + table + " (Name, Active) VALUES ('kept', 1)");
				// Given the scope, the count runs inside the transaction and sees the row that is
				// not yet committed.
				Assert.Equal(1, querier.ExecuteValue(scope, "SELECT COUNT(*) FROM " + table));
				scope.CommitTransaction();
			}

			using (IAdoNetTransactionScope scope = new AdoNetSqlTransactionScope(querier))
			{
				scope.RolledBack += (s, e) => events.Add("rolled back");
				scope.BeginTransaction(IsolationLevel.ReadCommitted);
				querier.ExecuteNonQueryBatch(scope, new[] { "INSERT INTO " + table + " (Name, Active) VALUES ('dropped', 1)" });
				// Without the scope, the query runs outside the transaction and finds no 'dropped'
				// row.
				Assert.Equal(0, querier.ExecuteValue("SELECT COUNT(*) FROM " + table + " WHERE Name = 'dropped'"));
				scope.RollbackTransaction();
			}

			// Each scope raises only the events it had handlers for, in the order the calls were
			// made.
			Assert.Equal(new[] { "began", "committed", "rolled back" }, events);
			Assert.Equal("kept", querier.ExecuteValue("SELECT Name FROM " + table));
		}

		[Fact]
		public void DisposingAnUncommittedScopeRollsBack()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string table = DataQuerierTests.CreateItems(querier);

			using (IAdoNetTransactionScope scope = querier.CreateTransactionScope())
			{
				scope.BeginTransaction();
				querier.ExecuteNonQuery(scope, "INSERT INTO " + table + " (Name, Active) VALUES ('dropped', 1)");
				// Beginning a transaction while one is open throws ArgumentException. Leaving the
				// using block with no commit then rolls back the insert.
				Assert.Throws<System.ArgumentException>(() => scope.BeginTransaction());
			}

			Assert.Equal(0, querier.ExecuteValue("SELECT COUNT(*) FROM " + table));
		}
	}
}
