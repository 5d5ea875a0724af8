using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Ralvenor.EnterpriseLibrary.Data.Base;

namespace Ralvenor.EnterpriseLibrary.Data.Sql
{
	/// <summary>
	/// Microsoft SQL Server (ADO.NET) implementation of the <see cref="AdoNetBaseQuerier{TCommand,TAdapter,TConnection,TParameter}"/> class.
	/// </summary>
	[ComVisible(false)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public sealed class AdoNetSqlQuerier : AdoNetBaseQuerier<SqlCommand, SqlConnection, SqlDataAdapter, SqlParameter>
	{

		/// <summary>
		/// Creates a query parameter collection.
		/// </summary>
		/// <param name="parameters">An array of parameters to initialize the collection with.</param>
		/// <returns>An implementation of <see cref="IAdoNetParameterCollection"/>.</returns>
		public override IAdoNetParameterCollection CreateParameterCollection (params System.Data.Common.DbParameter[] parameters)
		{
			return new AdoNetSqlParameterCollection(parameters);
		}

		/// <summary>
		/// Creates a transaction scope.
		/// </summary>
		/// <returns>An <see cref="IAdoNetTransactionScope"/> instance.</returns>
		public override IAdoNetTransactionScope CreateTransactionScope ()
		{
			return new AdoNetSqlTransactionScope(this);
		}

		/// <summary>
		/// Creates a query updater.
		/// </summary>
		/// <returns>An implementation of <see cref="IAdoNetUpdater"/>.</returns>
		public override IAdoNetUpdater CreateUpdater ()
		{
			return new AdoNetSqlUpdater(this);
		}

		/// <summary>
		/// Gets the lock object.
		/// </summary>
		/// <value>The lock object.</value>
		public override object LockObject
		{
			get
			{
				return null;
			}
			set
			{
				
			}
		}

		/// <summary>
		/// Gets the quote prefix string.
		/// </summary>
		/// <value></value>
		public override string QuotePrefix
		{
			get { return "["; }
		}

		/// <summary>
		/// Gets the quote suffix string.
		/// </summary>
		/// <value></value>
		public override string QuoteSuffix
		{
			get { return "]"; }
		}

		/// <summary>
		/// Escapes a name for use inside square brackets.
		/// </summary>
		/// <param name="name">The name to escape.</param>
		/// <returns>The escaped name.</returns>
		private static string escapeIdentifier (string name)
		{
			// Inside square brackets the only special character is "]", written twice, so "a]b"
			// becomes "a]]b".
			return name == null ? null : name.Replace("]", "]]");
		}

		/// <summary>
		/// Escapes a value for use inside single quotes.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <returns>The escaped value.</returns>
		private static string escapeLiteral (string value)
		{
			// Inside a single-quoted literal a quote is written twice, so "O'Neil" becomes
			// "O''Neil".
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Gets the table names.
		/// </summary>
		/// <param name="connectionString">The connectionstring.</param>
		/// <returns>The table names in an array of strings.</returns>
		public override string[] GetTableNames (SmartConnectionString connectionString)
		{
			// Only base tables are listed; views are left out. Names are not qualified by schema,
			// so tables with the same name in different schemas appear twice.
			DataTable tableNames = ExecuteTable(connectionString, @"SELECT * 
				FROM INFORMATION_SCHEMA.TABLES
				WHERE TABLE_TYPE = 'BASE TABLE'
				ORDER BY TABLE_TYPE, TABLE_NAME");
			if (tableNames == null)
			{
				return null;
			}
			List<string> resultList = new List<string>();
			foreach (DataRow row in tableNames.Rows)
			{
				string name;
				DBHelper.ReadField(out name, row["TABLE_NAME"]);
				resultList.Add(name);
			}
			// Callers get null, not an empty array, when the query returns no rows.
			if (resultList.Count > 0)
			{
				return resultList.ToArray();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Drops the table column.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">The name of the table to drop the column from.</param>
		/// <param name="columnName">The name of the column to drop.</param>
		/// <since>1.3.2</since>
		public override void DropTableColumn (SmartConnectionString connectionString, string tableName,
		                                      string columnName)
		{
			// Quotes are trimmed before the existence check and escaped again when the statement
			// is built, so the check and the ALTER use the same bare name.
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);
			// The existence check makes the drop a no-op for a missing column; it costs an extra
			// round trip, and the check and the drop are not atomic.
			if (ContainsTableColumn(connectionString, tableName, columnName))
			{
				ExecuteNonQuery(connectionString, String.Concat("ALTER TABLE [", escapeIdentifier(tableName), @"]
						DROP COLUMN [", escapeIdentifier(columnName), "]"));
			}
		}

		/// <summary>
		/// Drops the index.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="indexName">Name of the index.</param>
		public override void DropIndex (SmartConnectionString connectionString, string tableName, string indexName)
		{
			tableName = TrimQuotes(tableName);
			indexName = TrimQuotes(indexName);
			if (ContainsIndex(connectionString, tableName, indexName))
			{
				ExecuteNonQuery(connectionString, String.Concat("DROP INDEX [", escapeIdentifier(indexName), @"]
						ON [", escapeIdentifier(tableName), "]"));
			}
		}

		/// <summary>
		/// Drops all table constraints.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		public override void DropAllTableConstraints (SmartConnectionString connectionString, string tableName)
		{
			tableName = TrimQuotes(tableName);
			// One connection is opened for the schema reads, but each drop below opens its own
			// connection through DropIndex or DropConstraint.
			using (SqlConnection connection = new SqlConnection())
			{
				connection.ConnectionString = connectionString.ConnectionString;
				connection.Open();
				// A four-element restriction array of nulls returns schema rows for every table,
				// so the rows are filtered by table name in code, ignoring case.
				foreach (DataRow row in connection.GetSchema("Indexes", new string[4]).Rows)
				{
					string tname, name;
					DBHelper.ReadField(out tname, row["TABLE_NAME"]);
					DBHelper.ReadField(out name, row["CONSTRAINT_NAME"]);
					if (string.Compare(tname, tableName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						DropIndex(connectionString, tname, name);
					}
				}
				// Indexes are handled before foreign keys; each drop re-checks that the name still
				// exists, so a name already removed above is skipped.
				foreach (DataRow row in connection.GetSchema("ForeignKeys", new string[4]).Rows)
				{
					string tname, name;
					DBHelper.ReadField(out tname, row["TABLE_NAME"]);
					DBHelper.ReadField(out name, row["CONSTRAINT_NAME"]);
					if (string.Compare(tname, tableName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						DropConstraint(connectionString, tname, name);
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the specified constraint exists in the table.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="constraintName">Name of the constraint.</param>
		/// <returns>
		/// 	<c>true</c> if constraint exists; otherwise, <c>false</c>.
		/// </returns>
		public override bool ContainsConstraint (SmartConnectionString connectionString, string tableName,
		                                         string constraintName)
		{
			tableName = TrimQuotes(tableName);
			constraintName = TrimQuotes(constraintName);
			using (SqlConnection connection = new SqlConnection())
			{
				connection.ConnectionString = connectionString.ConnectionString;
				connection.Open();
				// Both index rows and foreign-key rows are searched, so any index or foreign key
				// with this name on the table counts as a constraint.
				foreach (DataRow row in connection.GetSchema("Indexes", new string[4]).Rows)
				{
					string tname, name;
					DBHelper.ReadField(out tname, row["TABLE_NAME"]);
					DBHelper.ReadField(out name, row["CONSTRAINT_NAME"]);
					if (string.Compare(tname, tableName, StringComparison.OrdinalIgnoreCase) == 0 &&
					    string.Compare(name, constraintName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}
				}
				foreach (DataRow row in connection.GetSchema("ForeignKeys", new string[4]).Rows)
				{
					string tname, name;
					DBHelper.ReadField(out tname, row["TABLE_NAME"]);
					DBHelper.ReadField(out name, row["CONSTRAINT_NAME"]);
					if (string.Compare(tname, tableName, StringComparison.OrdinalIgnoreCase) == 0 &&
					    string.Compare(name, constraintName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Determines whether the specified index exists in the table.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="indexName">Name of the index.</param>
		/// <returns>
		/// 	<c>true</c> if index exists; otherwise, <c>false</c>.
		/// </returns>
		public override bool ContainsIndex (SmartConnectionString connectionString, string tableName, string indexName)
		{
			tableName = TrimQuotes(tableName);
			indexName = TrimQuotes(indexName);
			using (SqlConnection connection = new SqlConnection())
			{
				connection.ConnectionString = connectionString.ConnectionString;
				connection.Open();
				foreach (DataRow row in connection.GetSchema("Indexes", new string[4]).Rows)
				{
					string tname, name;
					DBHelper.ReadField(out tname, row["TABLE_NAME"]);
					DBHelper.ReadField(out name, row["CONSTRAINT_NAME"]);
					if (string.Compare(tname, tableName, StringComparison.OrdinalIgnoreCase) == 0 &&
					    string.Compare(name, indexName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Drops the constraint.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="constraintName">Name of the constraint.</param>
		public override void DropConstraint (SmartConnectionString connectionString, string tableName,
		                                     string constraintName)
		{
			tableName = TrimQuotes(tableName);
			constraintName = TrimQuotes(constraintName);
			if (ContainsConstraint(connectionString, tableName, constraintName))
			{
				ExecuteNonQuery(connectionString, String.Concat("ALTER TABLE [", escapeIdentifier(tableName), @"]
						DROP CONSTRAINT [", escapeIdentifier(constraintName), "]"));
			}
		}

		/// <summary>
		/// Determines whether the table column is the table's identity column.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <returns>
		/// 	<c>true</c> if the column is the identity column; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsIdentityColumn (SmartConnectionString connectionString, string tableName,
		                                       string columnName)
		{
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);
			// Table and column names go into quoted literals, so they are escaped with
			// escapeLiteral and not bracketed. Only columns that belong to an index key are
			// joined, so an identity column that is in no index returns no row and gives false.
			object identityColumnResult = ExecuteValue(connectionString, @"SELECT COLUMNPROPERTY(t.id, c.name, 'IsIdentity') AS IsIdentity
							FROM sysindexkeys k
							INNER JOIN syscolumns c ON c.id=k.id AND c.colid=k.colid
							INNER JOIN sysindexes i ON i.id=k.id AND i.indid=k.indid
							INNER JOIN sysobjects p ON i.name=p.name AND i.id=p.parent_obj
							INNER JOIN sysobjects t ON i.id=t.id AND t.xtype='U'
							WHERE t.Name='" + escapeLiteral(tableName) + "' AND c.Name='" + escapeLiteral(columnName) + "'");
			int identValue;
			if (identityColumnResult == null)
				return false;
			// COLUMNPROPERTY returns 1 for an identity column; any other value, or text that
			// cannot be parsed, gives false.
			return (Int32.TryParse(identityColumnResult.ToString(), out identValue) && (identValue == 1));
		}

		/// <summary>
		/// Makes the specified column the table's identity column.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		public override void MakeIdentityColumn (SmartConnectionString connectionString, string tableName,
		                                         string columnName)
		{
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);
			// The seed is the current row count plus one, so a table with 5 rows starts numbering
			// at 6. This does not consider the highest existing key value.
			int tableCount = Convert.ToInt32(ExecuteValue(connectionString, "SELECT COUNT(*) FROM [" + escapeIdentifier(tableName) + "]"));
			ExecuteNonQuery(connectionString, String.Format(@"ALTER TABLE [{0}]
					ALTER COLUMN [{1}] INTEGER NOT NULL IDENTITY ({2}, 1)", escapeIdentifier(tableName), escapeIdentifier(columnName), tableCount + 1));
		}

		/// <summary>
		/// Determines whether the table's column is the table's primary key column.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <returns>
		/// 	<c>true</c> if the column is the primary key; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsPrimaryKeyColumn (SmartConnectionString connectionString, string tableName,
		                                         string columnName)
		{
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);
			// Only the first column of the table's primary key is compared, so for a composite key
			// the other columns give false.
			object primaryKeyResult = ExecuteValue(connectionString, @"SELECT ccu.COLUMN_NAME
                        FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS tc
                        INNER JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE AS ccu
    	                      ON tc.CONSTRAINT_NAME = ccu.CONSTRAINT_NAME
                        WHERE tc.TABLE_NAME = '" + escapeLiteral(tableName) + @"'
                        AND tc.CONSTRAINT_TYPE = 'PRIMARY KEY'");
			return (primaryKeyResult != null) &&
			       String.Equals(columnName, primaryKeyResult.ToString(), StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Makes the specified the table's primary key column.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		public override void MakePrimaryKeyColumn (SmartConnectionString connectionString, string tableName,
		                                           string columnName)
		{
			tableName = TrimQuotes(tableName);
			columnName = TrimQuotes(columnName);
			// The constraint name is "pk_" followed by the escaped table name, so table "Orders"
			// gets constraint [pk_Orders].
			ExecuteNonQuery(connectionString, String.Format(@"ALTER TABLE [{0}] ADD CONSTRAINT [pk_{0}] PRIMARY KEY ([{1}])",
			                                                escapeIdentifier(tableName), escapeIdentifier(columnName)));
		}

		/// <summary>
		/// Formats the date and time as a SQL query date.
		/// </summary>
		/// <param name="dateToFormat">The date to format.</param>
		/// <returns></returns>
		public override string FormatDateAndTime (DateTime dateToFormat)
		{
			return DBHelper.FormatSqlServerDateAndTime(dateToFormat);
		}

		/// <summary>
		/// Formats the date as a SQL query date.
		/// </summary>
		/// <param name="dateToFormat">The date to format.</param>
		/// <returns>A text string form of the date.</returns>
		public override string FormatDateOnly (DateTime dateToFormat)
		{
			return DBHelper.FormatSqlServerDateOnly(dateToFormat);
		}

		/// <summary>
		/// Formats the time as a SQL query time.
		/// </summary>
		/// <param name="dateToFormat">The date to format.</param>
		/// <returns>A text string form of the time only.</returns>
		public override string FormatTimeOnly (DateTime dateToFormat)
		{
			return DBHelper.FormatSqlServerTimeOnly(dateToFormat);
		}
	}
}
