// Part of the SQL Server stand-in: T-SQL definitions (tables with IDENTITY and named constraints,
// ALTER TABLE, procedures) kept in SQLite, and the SQL Server catalog views answered from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public partial class Session
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Name = @"(\[[^\]]+\]|""[^""]+""|[\w.]+)";

        /// <summary>Handles the definitions SQLite does not take as they are; false for others.</summary>
        private bool Ddl(string statement, TokenWriter reply, int doneToken)
        {
            Match match;
            if ((match = Regex.Match(statement, @"^CREATE\s+PROC(?:EDURE)?\s+" + Name + @"\s*(.*?)\bAS\b(.*)$", Options)).Success)
            {
                Execute(_ => { }, "INSERT INTO __procedures (name, parameters, body) VALUES (@name, @parameters, @body)",
                    ("@name", TSql.Unquote(match.Groups[1].Value)), ("@parameters", match.Groups[2].Value.Trim().Trim('(', ')')), ("@body", match.Groups[3].Value));
            }
            else if ((match = Regex.Match(statement, @"^DROP\s+PROC(?:EDURE)?\s+" + Name + @"\s*$", Options)).Success)
            {
                Execute(_ => { }, "DELETE FROM __procedures WHERE name = @name", ("@name", TSql.Unquote(match.Groups[1].Value)));
            }
            else if ((match = Regex.Match(statement, @"^CREATE\s+TABLE\s+" + Name + @"\s*\((.*)\)(?:\s*ON\s+\[?PRIMARY\]?)?\s*$", Options)).Success)
            {
                string table = TSql.Unquote(match.Groups[1].Value);
                Execute("CREATE TABLE " + TSql.Quote(table) + " (" + string.Join(", ", TableItems(table, match.Groups[2].Value)) + ")");
            }
            else if ((match = Regex.Match(statement, @"^CREATE\s+(UNIQUE\s+)?(?:(?:NON)?CLUSTERED\s+)?INDEX\s+(.*)$", Options)).Success)
            {
                // SQLite keeps index names in one namespace for the whole database, so a second
                // index that reuses a name already taken on another table fails here, while SQL
                // Server only needs index names to be unique within their table.
                Execute("CREATE " + match.Groups[1].Value + "INDEX " + TSql.Rewrite(match.Groups[2].Value));
            }
            else if ((match = Regex.Match(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(CONSTRAINT\s+.*)$", Options)).Success)
            {
                string table = TSql.Unquote(match.Groups[1].Value);
                var items = StoredItems(table);
                string item = ConstraintItem(table, match.Groups[2].Value, null);
                var primaryKey = Regex.Match(item, @"PRIMARY\s+KEY\s*\(([^)]*)\)", Options);
                if (primaryKey.Success)
                {
                    if (items.Any(i => Regex.IsMatch(i, @"^CONSTRAINT\s+\S+\s+PRIMARY\s+KEY", Options)))
                        throw new SqlServerError(1779, $"Table '{table}' already has a primary key defined on it.");
                    foreach (string column in primaryKey.Groups[1].Value.Split(',').Select(TSql.Unquote))
                        if (!NotNullColumns(table).Contains(column))
                            throw new SqlServerError(8111, $"Cannot define PRIMARY KEY constraint on nullable column in table '{table}'.");
                }
                items.Add(item);
                Rebuild(table, items);
            }
            else if (Regex.IsMatch(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+DROP\s+INDEX\b", Options))
            {
                // SQL Server takes ALTER TABLE ... DROP INDEX only on memory optimized tables, and
                // this stand-in has only ordinary ones.
                throw new SqlServerError(10794, "The operation 'ALTER TABLE DROP INDEX' is supported only with memory optimized tables.");
            }
            else if ((match = Regex.Match(statement, @"^DROP\s+INDEX\s+" + Name + @"\s+ON\s+" + Name + @"\s*$", Options)).Success)
            {
                string index = TSql.Unquote(match.Groups[1].Value), table = TSql.Unquote(match.Groups[2].Value);
                if (!PlainIndexes(table).Any(i => i.name.Equals(index, StringComparison.OrdinalIgnoreCase)))
                {
                    // The index of a primary key or unique constraint goes only with its constraint.
                    var key = Regex.Match(StoredSql(table), @"CONSTRAINT\s+" + Regex.Escape(TSql.Quote(index)) + @"\s+(PRIMARY|UNIQUE)\b", Options);
                    if (key.Success)
                        throw new SqlServerError(3723, $"An explicit DROP INDEX is not allowed on index '{table}.{index}'. It is being used for {key.Groups[1].Value.ToUpperInvariant()} KEY constraint enforcement.");
                    throw new SqlServerError(3701, $"Cannot drop the index '{table}.{index}', because it does not exist or you do not have permission.");
                }
                Execute("DROP INDEX " + TSql.Quote(index));
            }
            else if ((match = Regex.Match(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+DROP\s+CONSTRAINT\s+" + Name + @"\s*$", Options)).Success)
            {
                string table = TSql.Unquote(match.Groups[1].Value), name = TSql.Unquote(match.Groups[2].Value);
                var items = StoredItems(table);
                int index = items.FindIndex(i => Regex.IsMatch(i, @"^CONSTRAINT\s+" + Regex.Escape(TSql.Quote(name)) + @"\s", Options));
                if (index < 0)
                    throw new SqlServerError(3728, $"'{name}' is not a constraint.");
                items.RemoveAt(index);
                Rebuild(table, items);
            }
            else if ((match = Regex.Match(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(?!COLUMN\b)(.*)$", Options)).Success)
            {
                string table = TSql.Unquote(match.Groups[1].Value);
                Execute("ALTER TABLE " + TSql.Quote(table) + " ADD COLUMN " + string.Join(", ", TableItems(table, match.Groups[2].Value)));
            }
            else return false;
            reply.Done(doneToken, DoneMore, 0, 0);
            return true;
        }

        private void Execute(Action<SqliteDataReader> read, string sql, params (string name, object value)[] parameters)
        {
            using var command = _db.CreateCommand();
            command.Transaction = _transaction;
            command.CommandText = sql;
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            while (reader.Read()) read(reader);
        }

        /// <summary>Turns the column and constraint list of CREATE TABLE into SQLite's: IDENTITY becomes
        /// an INTEGER (the row id when it is the key) marked for the catalog, and every constraint a
        /// named table constraint, as SQL Server names them.</summary>
        private List<string> TableItems(string table, string body)
        {
            var columns = new List<string>();
            var constraints = new List<string>();
            foreach (string raw in TSql.SplitTopLevel(body, ','))
            {
                string item = Regex.Replace(TSql.Rewrite(raw), @"\s+(NON)?CLUSTERED\b", "", Options);
                if (Regex.IsMatch(item, @"^(CONSTRAINT|PRIMARY|UNIQUE|FOREIGN|CHECK)\b", Options))
                {
                    constraints.Add(ConstraintItem(table, item, null));
                    continue;
                }
                var name = Regex.Match(item, @"^" + Name);
                string column = TSql.Unquote(name.Value);
                string rest = item.Substring(name.Length);
                bool identity = Regex.IsMatch(rest, @"\bIDENTITY\b", Options);
                rest = Regex.Replace(rest, @"\s*\bIDENTITY\b(\s*\(\s*\d+\s*,\s*\d+\s*\))?", "", Options);
                if (identity) rest = Regex.Replace(rest, @"^\s*(INT|BIGINT|SMALLINT|INTEGER)\b", " INTEGER /*IDENTITY*/", Options);
                // Column constraints: [CONSTRAINT name] PRIMARY KEY | UNIQUE | REFERENCES t (c) | CHECK (...)
                var inline = new Regex(@"(?:\s+CONSTRAINT\s+" + Name + @")?\s+(PRIMARY\s+KEY|UNIQUE|REFERENCES\s+" + Name + @"\s*(\([^)]*\))?(?:\s+ON\s+(?:DELETE|UPDATE)\s+(?:CASCADE|NO\s+ACTION|SET\s+NULL))*|CHECK\s*(\((?>[^()]+|\((?<d>)|\)(?<-d>))*\)))", Options);
                foreach (Match constraint in inline.Matches(rest))
                {
                    string kind = constraint.Groups[2].Value.ToUpperInvariant();
                    string definition = kind.StartsWith("PRIMARY") ? "PRIMARY KEY (" + TSql.Quote(column) + ")"
                        : kind == "UNIQUE" ? "UNIQUE (" + TSql.Quote(column) + ")"
                        : kind.StartsWith("CHECK") ? constraint.Groups[2].Value
                        : "FOREIGN KEY (" + TSql.Quote(column) + ") " + constraint.Groups[2].Value.Trim();
                    constraints.Add(ConstraintItem(table, definition, constraint.Groups[1].Success ? TSql.Unquote(constraint.Groups[1].Value) : null, column));
                }
                columns.Add(TSql.Quote(column) + inline.Replace(rest, ""));
            }
            return columns.Concat(constraints).ToList();
        }

        /// <summary>A named table constraint; without a name it gets SQL Server's kind of name.</summary>
        private static string ConstraintItem(string table, string definition, string name, string column = null)
        {
            var named = Regex.Match(definition, @"^CONSTRAINT\s+" + Name + @"\s+(.*)$", Options);
            if (named.Success) { name = TSql.Unquote(named.Groups[1].Value); definition = named.Groups[2].Value; }
            definition = Regex.Replace(TSql.Rewrite(definition), @"\s+(NON)?CLUSTERED\b", "", Options).Trim();
            if (name == null)
            {
                string prefix = definition.StartsWith("PRIMARY", StringComparison.OrdinalIgnoreCase) ? "PK"
                    : definition.StartsWith("UNIQUE", StringComparison.OrdinalIgnoreCase) ? "UQ"
                    : definition.StartsWith("FOREIGN", StringComparison.OrdinalIgnoreCase) ? "FK" : "CK";
                // Unnamed constraints are named here as PK__table, or as UQ, FK or CK with the
                // table and the column or eight random hex digits. SQL Server shortens the table
                // and column parts and ends every generated name, a primary key's too, with a hex
                // suffix, so names made here do not match the ones it would make.
                name = prefix + "__" + table + (prefix == "PK" ? "" : "__" + (column ?? Guid.NewGuid().ToString("N").Substring(0, 8)));
            }
            return "CONSTRAINT " + TSql.Quote(name) + " " + definition;
        }

        private string StoredSql(string table)
        {
            string sql = null;
            Execute(r => sql = r.GetString(0), "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", ("@name", table));
            return sql ?? throw new SqlServerError(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
        }

        /// <summary>The column and constraint items of a stored table definition.</summary>
        private List<string> StoredItems(string table)
        {
            string sql = StoredSql(table);
            int open = sql.IndexOf('('), close = sql.LastIndexOf(')');
            return TSql.SplitTopLevel(sql.Substring(open + 1, close - open - 1), ',');
        }

        /// <summary>SQLite cannot add or drop constraints: the table is made anew with the new items,
        /// its rows copied over and its indexes made again.</summary>
        private void Rebuild(string table, List<string> items)
        {
            var indexes = new List<string>();
            Execute(r => indexes.Add(r.GetString(0)), "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @name COLLATE NOCASE AND sql IS NOT NULL", ("@name", table));
            if (_transaction == null) Execute("PRAGMA foreign_keys=OFF");
            // Views on the table are left as they are while it is made anew.
            Execute("PRAGMA legacy_alter_table=ON");
            try
            {
                Execute("CREATE TABLE [__rebuild] (" + string.Join(", ", items) + ")");
                Execute($"INSERT INTO [__rebuild] SELECT * FROM {TSql.Quote(table)}");
                Execute($"DROP TABLE {TSql.Quote(table)}");
                Execute($"ALTER TABLE [__rebuild] RENAME TO {TSql.Quote(table)}");
                foreach (string index in indexes) Execute(index);
            }
            finally
            {
                Execute("PRAGMA legacy_alter_table=OFF");
                if (_transaction == null) Execute("PRAGMA foreign_keys=ON");
            }
        }

        /// <summary>The type a table column was declared with, sizes included.</summary>
        private string DeclaredType(string table, string column)
        {
            string type = null;
            Execute(r => type = r.GetString(0), "SELECT type FROM pragma_table_info(@table) WHERE name = @column COLLATE NOCASE", ("@table", table), ("@column", column));
            return type;
        }

        /// <summary>The NOT NULL columns of a table; SQL Server makes every IDENTITY column NOT NULL.</summary>
        private HashSet<string> NotNullColumns(string table)
        {
            var columns = IdentityColumns(table);
            Execute(r => { if (r.GetInt64(1) != 0) columns.Add(r.GetString(0)); }, "SELECT name, \"notnull\" FROM pragma_table_info(@name)", ("@name", table));
            return columns;
        }

        /// <summary>The IDENTITY columns of a table, marked in its stored definition.</summary>
        private HashSet<string> IdentityColumns(string table)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string sql = null;
            Execute(r => sql = r.GetString(0), "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", ("@name", table));
            if (sql != null)
                foreach (Match match in Regex.Matches(sql, Name + @"\s+INTEGER\s*/\*IDENTITY\*/", Options))
                    columns.Add(TSql.Unquote(match.Groups[1].Value));
            return columns;
        }

        /// <summary>Indexes made with CREATE INDEX, with their columns.</summary>
        private List<(string name, bool unique, List<string> columns)> PlainIndexes(string table)
        {
            var indexes = new List<(string name, bool unique, List<string> columns)>();
            Execute(r => indexes.Add((r.GetString(0), r.GetInt64(1) != 0, new List<string>())),
                "SELECT name, \"unique\" FROM pragma_index_list(@name) WHERE origin = 'c'", ("@name", table));
            foreach (var index in indexes)
                Execute(r => index.columns.Add(r.GetString(0)), "SELECT name FROM pragma_index_info(@name) ORDER BY seqno", ("@name", index.name));
            return indexes;
        }

        private readonly Dictionary<long, string> _objectTables = new Dictionary<long, string>();

        /// <summary>
        /// Only IsIdentity is answered, with 1 or 0 for a table id from the last catalog refresh.
        /// Every other property, and any id not in that refresh, gives null, while SQL Server's
        /// COLUMNPROPERTY also answers properties such as AllowsNull and Precision.
        /// </summary>
        private object ColumnProperty(long id, string column, string property) =>
            property.Equals("IsIdentity", StringComparison.OrdinalIgnoreCase) && _objectTables.TryGetValue(id, out string table)
                ? (IdentityColumns(table).Contains(column) ? 1L : 0L)
                : null;

        /// <summary>Fills temporary tables with what SQL Server's INFORMATION_SCHEMA views and sys*
        /// tables would show of the SQLite schema.</summary>
        private void RefreshCatalog()
        {
            const string text = "NVARCHAR(128)";
            var tables = new Dictionary<string, string[]>
            {
                ["INFORMATION_SCHEMA_TABLES"] = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" },
                ["INFORMATION_SCHEMA_VIEWS"] = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "CHECK_OPTION", "IS_UPDATABLE" },
                ["INFORMATION_SCHEMA_TABLE_CONSTRAINTS"] = new[] { "CONSTRAINT_CATALOG", "CONSTRAINT_SCHEMA", "CONSTRAINT_NAME", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "CONSTRAINT_TYPE", "IS_DEFERRABLE", "INITIALLY_DEFERRED" },
                ["INFORMATION_SCHEMA_CONSTRAINT_COLUMN_USAGE"] = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "CONSTRAINT_CATALOG", "CONSTRAINT_SCHEMA", "CONSTRAINT_NAME" },
                ["INFORMATION_SCHEMA_COLUMNS"] = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION INT", "IS_NULLABLE", "DATA_TYPE" },
                ["sysobjects"] = new[] { "id INT", "name", "xtype", "type", "uid INT", "parent_obj INT" },
                ["sysindexes"] = new[] { "id INT", "indid INT", "name", "keycnt INT" },
                ["sysindexkeys"] = new[] { "id INT", "indid INT", "colid INT", "keyno INT" },
                ["syscolumns"] = new[] { "id INT", "colid INT", "name" },
            };
            foreach (var table in tables)
            {
                Execute($"DROP TABLE IF EXISTS temp.{table.Key}");
                Execute($"CREATE TEMP TABLE {table.Key} (" + string.Join(", ", table.Value.Select(c => c.Contains(' ') ? c : c + " " + text)) + ")");
            }
            void Insert(string table, params object[] values) =>
                Execute(_ => { }, $"INSERT INTO temp.{table} VALUES (" + string.Join(", ", values.Select((v, i) => "@v" + i)) + ")",
                    values.Select((v, i) => ("@v" + i, v)).ToArray());

            var objects = new List<(string name, string type, string sql)>();
            Execute(r => objects.Add((r.GetString(0), r.GetString(1), r.GetString(2))),
                "SELECT name, type, sql FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE '\\_\\_%' ESCAPE '\\' ORDER BY name");
            string db = _databaseName;
            _objectTables.Clear();
            long nextId = 1000;
            for (int t = 0; t < objects.Count; t++)
            {
                var (table, type, sql) = objects[t];
                long id = t + 1;
                _objectTables[id] = table;
                Insert("INFORMATION_SCHEMA_TABLES", db, "dbo", table, type == "view" ? "VIEW" : "BASE TABLE");
                Insert("sysobjects", id, table, type == "view" ? "V" : "U", type == "view" ? "V" : "U", 1, 0);
                if (type == "view") { Insert("INFORMATION_SCHEMA_VIEWS", db, "dbo", table, "NONE", "NO"); continue; }

                var columns = new List<string>();
                Execute(r =>
                {
                    columns.Add(r.GetString(0));
                    Insert("syscolumns", id, columns.Count, r.GetString(0));
                    // DATA_TYPE holds the declared type as SQLite keeps it, in its own case and
                    // with sizes, and only these seven columns exist. SQL Server gives just the
                    // type name here, such as nvarchar for NVARCHAR(50), and has more columns,
                    // such as CHARACTER_MAXIMUM_LENGTH.
                    Insert("INFORMATION_SCHEMA_COLUMNS", db, "dbo", table, r.GetString(0), columns.Count, r.GetInt64(2) != 0 ? "NO" : "YES", r.GetString(1));
                }, "SELECT name, type, \"notnull\" FROM pragma_table_info(@name) ORDER BY cid", ("@name", table));

                var indexes = new List<(string name, List<string> columns)>();
                foreach (Match constraint in Regex.Matches(sql, @"CONSTRAINT\s+" + Name + @"\s+(PRIMARY\s+KEY|UNIQUE|FOREIGN\s+KEY|CHECK)\s*\(([^)]*)\)", Options))
                {
                    string name = TSql.Unquote(constraint.Groups[1].Value);
                    string kind = Regex.Replace(constraint.Groups[2].Value.ToUpperInvariant(), @"\s+", " ");
                    Insert("INFORMATION_SCHEMA_TABLE_CONSTRAINTS", db, "dbo", name, db, "dbo", table, kind, "NO", "NO");
                    Insert("sysobjects", nextId++, name, kind == "PRIMARY KEY" ? "PK" : kind == "UNIQUE" ? "UQ" : kind == "CHECK" ? "C" : "F",
                        kind == "PRIMARY KEY" ? "K" : kind == "UNIQUE" ? "K" : kind == "CHECK" ? "C" : "F", 1, id);
                    if (kind == "CHECK") continue;
                    var keyColumns = constraint.Groups[3].Value.Split(',').Select(TSql.Unquote).ToList();
                    foreach (string column in keyColumns)
                        Insert("INFORMATION_SCHEMA_CONSTRAINT_COLUMN_USAGE", db, "dbo", table, column, db, "dbo", name);
                    if (kind == "PRIMARY KEY") indexes.Insert(0, (name, keyColumns));
                    else if (kind == "UNIQUE") indexes.Add((name, keyColumns));
                }
                indexes.AddRange(PlainIndexes(table).Select(i => (i.name, i.columns)));
                for (int i = 0; i < indexes.Count; i++)
                {
                    Insert("sysindexes", id, i + 1, indexes[i].name, indexes[i].columns.Count);
                    for (int k = 0; k < indexes[i].columns.Count; k++)
                        Insert("sysindexkeys", id, i + 1, columns.FindIndex(c => c.Equals(indexes[i].columns[k], StringComparison.OrdinalIgnoreCase)) + 1, k + 1);
                }
            }
        }

        /// <summary>Runs a stored procedure made with CREATE PROCEDURE, or sp_indexes_managed, which
        /// SqlClient's GetSchema("Indexes") calls. Arguments bind by name, else by position.</summary>
        private bool CallProcedure(string procedure, List<Parameter> arguments, Scope scope, TokenWriter reply)
        {
            string name = TSql.Unquote(procedure);
            string parameters = null, body = null;
            if (name.Equals("sp_indexes_managed", StringComparison.OrdinalIgnoreCase))
            {
                RefreshCatalog();
                parameters = "@Catalog NVARCHAR(128), @Owner NVARCHAR(128), @Table NVARCHAR(128), @Name NVARCHAR(128)";
                // type_desc says CLUSTERED for whichever index RefreshCatalog lists first for a
                // table: the primary key if there is one, else the first unique constraint or
                // CREATE INDEX index. CLUSTERED and NONCLUSTERED are removed from definitions, so
                // SQL Server, which reports what was declared, can differ for a NONCLUSTERED
                // primary key or a table without one.
                body = "SELECT DB_NAME() AS constraint_catalog, 'dbo' AS constraint_schema, x.name AS constraint_name, DB_NAME() AS table_catalog, " +
                       "'dbo' AS table_schema, o.name AS table_name, x.name AS index_name, CASE WHEN x.indid = 1 THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS type_desc " +
                       "FROM sysobjects o JOIN sysindexes x ON x.id = o.id WHERE (@Table IS NULL OR o.name = @Table) AND (@Name IS NULL OR x.name = @Name) " +
                       "ORDER BY table_name, index_name";
            }
            else
            {
                Execute(r => { parameters = r.GetString(0); body = r.GetString(1); }, "SELECT parameters, body FROM __procedures WHERE name = @name", ("@name", name));
            }
            if (body == null)
            {
                reply.Error(2812, 16, $"Could not find stored procedure '{name}'.");
                return false;
            }
            var declared = TSql.SplitTopLevel(parameters, ',').Where(p => p.Length > 0).Select(p =>
                Regex.Match(p, @"^(@\w+)\s+[\w(), ]+?(?:\s*=\s*(.+?))?(\s+OUT(?:PUT)?)?\s*$", Options)).ToList();
            for (int i = 0; i < declared.Count; i++)
            {
                string parameterName = declared[i].Groups[1].Value;
                var argument = arguments.FirstOrDefault(a => string.Equals(a.Name, parameterName, StringComparison.OrdinalIgnoreCase))
                               ?? (i < arguments.Count && string.IsNullOrEmpty(arguments[i].Name) ? arguments[i] : null);
                if (argument == null && !declared[i].Groups[2].Success)
                {
                    reply.Error(201, 16, $"Procedure or function '{name}' expects parameter '{parameterName}', which was not supplied.");
                    return false;
                }
                scope.Variables[parameterName] = argument ?? new Parameter
                {
                    Name = parameterName,
                    Value = declared[i].Groups[2].Value.Trim().Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : declared[i].Groups[2].Value.Trim().Trim('\'')
                };
            }
            return RunBatch(body, scope, reply);
        }
    }
}
