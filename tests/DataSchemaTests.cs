/*
 * Tests schema queries and schema changes made through an SQL querier against a live database.
 * CreateTables makes a parent table with an identity key and an index, a child table with a named
 * foreign key, and a view, all sharing a random suffix. One test checks the querier's lookups of
 * tables, views, columns, indexes and constraints. The other alters that schema, then checks both
 * the lookups and that existing rows survive.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	[Collection("Data")]
	public class DataSchemaTests
	{
		private readonly DataFixture fixture;

		public DataSchemaTests(DataFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Creates Parent{suffix} (identity key, index on its Title column) and Child{suffix} with a named
		/// foreign key to it.
		/// </summary>
		private static string CreateTables(AdoNetSqlQuerier querier)
		{
			// Eight hex characters of a new GUID keep the names distinct, so repeated runs against
			// the same database do not collide.
			string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
			querier.ExecuteNonQueryBatch(new[]
			{
				"CREATE TABLE Parent" + suffix + " (Id INT IDENTITY(1,1) CONSTRAINT PK_Parent" + suffix + " PRIMARY KEY, Title NVARCHAR(20))",
				"CREATE TABLE Child" + suffix + " (Id INT NOT NULL, ParentId INT CONSTRAINT FK_Child" + suffix + " REFERENCES Parent" + suffix + " (Id), Name NVARCHAR(20), Note NVARCHAR(20))",
				"CREATE INDEX IX_Parent" + suffix + " ON Parent" + suffix + " (Title)",
				"CREATE VIEW View" + suffix + " AS SELECT Title FROM Parent" + suffix
			});
			return suffix;
		}

		[Fact]
		public void SchemaIsReadFromTheDatabase()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string s = CreateTables(querier);

			// The view is listed among views only, not among tables.
			Assert.Contains("Parent" + s, querier.GetTableNames());
			Assert.DoesNotContain("View" + s, querier.GetTableNames());
			Assert.Contains("View" + s, querier.GetViewNames());
			// Table lookups accept bracketed names and ignore case.
			Assert.True(querier.ContainsTable("[parent" + s + "]"));
			Assert.False(querier.ContainsTable("Missing" + s));
			// Columns come back in their declaration order.
			Assert.Equal(new[] { "Id", "ParentId", "Name", "Note" }, querier.GetTableSchema("Child" + s).Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
			// Column lookups accept bracketed names as well.
			Assert.True(querier.ContainsTableColumn("Child" + s, "[Note]"));
			Assert.False(querier.ContainsTableColumn("Child" + s, "Other"));
			// A missing table gives false rather than an exception.
			Assert.False(querier.ContainsTableColumn("Missing" + s, "Note"));

			Assert.True(querier.ContainsIndex("Parent" + s, "IX_Parent" + s));
			// Index lookups are scoped to the given table, so Child does not see Parent's index.
			Assert.False(querier.ContainsIndex("Child" + s, "IX_Parent" + s));
			Assert.True(querier.ContainsConstraint("Child" + s, "FK_Child" + s));
			Assert.True(querier.ContainsConstraint("Parent" + s, "PK_Parent" + s));
			// Called without a table, GetIndexInfos lists indexes across tables, each tagged with
			// its table name.
			SchemaIndexInfo index = querier.GetIndexInfos().Single(i => i.IndexName == "IX_Parent" + s);
			Assert.Equal("Parent" + s, index.TableName);

			Assert.True(querier.IsIdentityColumn(querier.ConnectionString, "Parent" + s, "Id"));
			Assert.False(querier.IsIdentityColumn(querier.ConnectionString, "Parent" + s, "Title"));
			// Column names match regardless of case; Child.Id is NOT NULL but is not a key.
			Assert.True(querier.IsPrimaryKeyColumn(querier.ConnectionString, "Parent" + s, "id"));
			Assert.False(querier.IsPrimaryKeyColumn(querier.ConnectionString, "Child" + s, "Id"));
			// The dump lists each table as a "Table name" line, followed by its columns indented
			// four spaces with their .NET type; here INT appears as Int32.
			Assert.Contains("Table Child" + s + Environment.NewLine + "    Id (Int32)" + Environment.NewLine + "    ParentId (Int32)", querier.DumpSchemaInformation());
		}

		[Fact]
		public void SchemaChangesAlterTheDatabase()
		{
			AdoNetSqlQuerier querier = fixture.CreateQuerier();
			string s = CreateTables(querier);

			// Dropping the same column a second time must not throw.
			querier.DropTableColumn("Child" + s, "Note");
			querier.DropTableColumn("Child" + s, "Note");
			Assert.False(querier.ContainsTableColumn("Child" + s, "Note"));

			querier.DropIndex("Parent" + s, "IX_Parent" + s);
			Assert.False(querier.ContainsIndex("Parent" + s, "IX_Parent" + s));

			// The parent row takes identity 1, which the child's ParentId refers to, so the child
			// insert satisfies the foreign key.
			querier.ExecuteNonQuery("INSERT INTO Parent" + s + " (Title) VALUES ('kept')");
			querier.ExecuteNonQuery("INSERT INTO Child" + s + " (Id, ParentId, Name) VALUES (7, 1, 'kept')");
			querier.ExecuteNonQuery("CREATE INDEX IX_Child" + s + " ON Child" + s + " (Name)");
			// Removes the newly added index as well as the foreign key, while keeping the child
			// row.
			querier.DropAllTableConstraints("Child" + s);
			Assert.False(querier.ContainsIndex("Child" + s, "IX_Child" + s));
			Assert.False(querier.ContainsConstraint("Child" + s, "FK_Child" + s));
			Assert.Equal("kept", querier.ExecuteValue("SELECT Name FROM Child" + s));

			// This succeeds: Id is NOT NULL and its only value, 7, is unique.
			querier.MakePrimaryKeyColumn(querier.ConnectionString, "Child" + s, "Id");
			Assert.True(querier.IsPrimaryKeyColumn(querier.ConnectionString, "Child" + s, "Id"));
			// Server errors surface as SqlException; here Name is nullable and Child already has a
			// key from the previous call.
			Assert.Throws<SqlException>(() => querier.MakePrimaryKeyColumn(querier.ConnectionString, "Child" + s, "Name"));
			Assert.Throws<SqlException>(() => querier.MakeIdentityColumn(querier.ConnectionString, "Child" + s, "Id"));

			// Dropping Parent's key by name and adding it again leaves the row in place.
			querier.DropConstraint("Parent" + s, "PK_Parent" + s);
			Assert.False(querier.IsPrimaryKeyColumn(querier.ConnectionString, "Parent" + s, "Id"));
			querier.MakePrimaryKeyColumn(querier.ConnectionString, "Parent" + s, "Id");
			Assert.True(querier.IsPrimaryKeyColumn(querier.ConnectionString, "Parent" + s, "Id"));
			Assert.Equal("kept", querier.ExecuteValue("SELECT Title FROM Parent" + s));
		}
	}
}
