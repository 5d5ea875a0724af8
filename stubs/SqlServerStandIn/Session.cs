// Part of the SQL Server stand-in: one client connection, with its own SQLite connection. It
// answers login, SQL batches, RPC calls (sp_executesql and stored procedures) and transaction
// requests, running each statement on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error that SQL Server would report with this number and text.</summary>
    public class SqlServerError : Exception
    {
        /// <summary>
        /// Serves one client connection. Run reads each TDS message, hands prelogin, login, SQL
        /// batches, RPC calls and transaction requests to their handlers, and sends one token reply
        /// per message. Statements are split and matched against a few SET and EXEC forms. The rest
        /// are rewritten by TSql and run on the session's own SQLite connection, and Query maps
        /// their result columns to SQL Server types. A Scope holds the variables of one batch or
        /// procedure, and _currentScope lets the registered scope_identity function read it.
        /// </summary>
        public readonly int Number;
        public SqlServerError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>Variables and reply tokens of one batch, RPC or procedure body.</summary>
    public class Scope
    {
        public readonly Dictionary<string, Parameter> Variables = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
        public bool InProcedure;
        public object ScopeIdentity;
    }

    public partial class Session : IDisposable
    {
        private const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private readonly SqliteConnection _db;
        private readonly TdsStream _tds;
        private readonly string _databaseName;
        private SqliteTransaction _transaction;
        private long _transactionId;
        private bool _formatOnly, _browseMode;

        public static void Serve(TcpClient client, string databaseFile)
        {
            try
            {
                using (client)
                using (var session = new Session(client, databaseFile))
                    session.Run();
            }
            catch (Exception x) when (x is System.IO.IOException || x is SocketException)
            {
                // The client went away.
            }
        }

        private Session(TcpClient client, string databaseFile)
        {
            _tds = new TdsStream(client.GetStream());
            _databaseName = System.IO.Path.GetFileNameWithoutExtension(databaseFile);
            _db = new SqliteConnection($"Data Source={databaseFile};Default Timeout=10;Pooling=False");
            _db.Open();
            Execute("PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; " +
                    "CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, parameters TEXT, body TEXT)");
            _db.CreateFunction("db_name", () => _databaseName);
            _db.CreateFunction("scope_identity", () => _currentScope?.ScopeIdentity, false);
            _db.CreateFunction("columnproperty", (long id, string column, string property) => ColumnProperty(id, column, property), false);
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _db.Dispose();
        }

        private void Execute(string sql)
        {
            using var command = _db.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            command.ExecuteNonQuery();
        }

        private void Run()
        {
            while (_tds.Read(out byte type, out byte[] payload, out bool reset))
            {
                if (reset) ResetSession();
                var reply = new TokenWriter();
                try
                {
                    switch (type)
                    {
                        case 0x12: Prelogin(reply); break;
                        case 0x10: Login(payload, reply); break;
                        case 0x01: Batch(payload, reply); break;
                        case 0x03: Rpc(payload, reply); break;
                        case 0x0E: TransactionRequest(payload, reply); break;
                        case 0x06: reply.Done(0xFD, 0x20, 0, 0); break;
                        default: throw new NotSupportedException($"TDS message type 0x{type:X2} is not supported by the stand-in.");
                    }
                }
                catch (Exception x) when (!(x is System.IO.IOException))
                {
                    // What the stand-in cannot answer reaches the client as an error.
                    reply = new TokenWriter();
                    // Every failure that reaches this point becomes error 50000 with severity 16.
                    // SQL Server instead reports its own error number and severity for each
                    // failure.
                    reply.Error(50000, 16, x.Message);
                    reply.Done(0xFD, DoneError, 0, 0);
                }
                _tds.Send(reply.ToArray());
            }
        }

        /// <summary>A pooled connection that is reused starts over: no transaction, no SET options.</summary>
        private void ResetSession()
        {
            if (_transaction != null) { _transaction.Rollback(); _transaction.Dispose(); _transaction = null; }
            // Only the open transaction and the two tracked SET flags are cleared. SQL Server's
            // connection reset also drops temporary tables and restores every SET option.
            _formatOnly = _browseMode = false;
        }

        private static void Prelogin(TokenWriter reply)
        {
            // VERSION, ENCRYPTION (not supported, so no TLS), INSTOPT, THREADID and MARS.
            byte[][] options = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Byte(i);
                reply.Byte(offset >> 8); reply.Byte(offset);
                reply.Byte(0); reply.Byte(options[i].Length);
                offset += options[i].Length;
            }
            reply.Byte(0xFF);
            foreach (var option in options) reply.Bytes(option);
        }

        private void Login(byte[] login, TokenWriter reply)
        {
            int packetSize = BitConverter.ToInt32(login, 8);
            reply.EnvChange(1, _databaseName, "master");
            reply.EnvChangeBytes(7, TokenWriter.Collation, new byte[0]);
            reply.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), _tds.PacketSize.ToString(CultureInfo.InvariantCulture));
            reply.LoginAck();
            reply.Done(0xFD, 0, 0, 0);
            _tds.PacketSize = packetSize;
        }

        private void TransactionRequest(byte[] payload, TokenWriter reply)
        {
            var reader = new TokenReader(payload, 0);
            reader.SkipAllHeaders();
            int request = reader.UShort();
            byte[] descriptor = BitConverter.GetBytes(_transactionId);
            switch (request)
            {
                case 5:
                    _transaction = _db.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++_transactionId);
                    reply.EnvChangeBytes(8, descriptor, new byte[0]);
                    break;
                case 7:
                case 8:
                    if (_transaction != null)
                    {
                        if (request == 7) _transaction.Commit(); else _transaction.Rollback();
                        _transaction.Dispose();
                        _transaction = null;
                    }
                    reply.EnvChangeBytes(request == 7 ? 9 : 10, new byte[0], descriptor);
                    break;
                // Only begin (5), commit (7) and rollback (8) are handled. Other transaction
                // manager requests, such as savepoints, are refused here, although SQL Server
                // supports them.
                default:
                    reply.Error(50000, 16, $"Transaction request {request} is not supported by the stand-in.");
                    reply.Done(0xFD, DoneError, 0, 0);
                    return;
            }
            reply.Done(0xFD, 0, 0, 0);
        }

        private void Batch(byte[] payload, TokenWriter reply)
        {
            var reader = new TokenReader(payload, 0);
            reader.SkipAllHeaders();
            string text = reader.Unicode((payload.Length - reader.Position) / 2);
            var scope = new Scope();
            RunBatch(text, scope, reply);
            reply.Done(0xFD, 0, 0, 0);
        }

        private void Rpc(byte[] payload, TokenWriter reply)
        {
            var reader = new TokenReader(payload, 0);
            reader.SkipAllHeaders();
            while (!reader.AtEnd)
            {
                int nameLength = reader.UShort();
                string procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Unicode(nameLength);
                reader.UShort();
                var parameters = new List<Parameter>();
                while (!reader.AtEnd && reader.Peek() != 0xFF && reader.Peek() != 0x80 && reader.Peek() != 0xFE)
                    parameters.Add(reader.ReadParameter());
                if (!reader.AtEnd) reader.Byte();

                var scope = new Scope { InProcedure = true };
                // SET options made inside a procedure or sp_executesql end with it.
                bool formatOnly = _formatOnly, browseMode = _browseMode;
                bool failed;
                if (string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var parameter in parameters.Skip(2)) scope.Variables[parameter.Name] = parameter;
                    failed = !RunBatch((string)parameters[0].Value, scope, reply);
                }
                else
                {
                    failed = !CallProcedure(procedure, parameters, scope, reply);
                }
                _formatOnly = formatOnly;
                _browseMode = browseMode;
                reply.ReturnStatus(failed ? -6 : 0);
                for (int i = 0; i < parameters.Count; i++)
                    if (parameters[i].Output) reply.ReturnValue(i, parameters[i]);
                reply.Done(0xFE, (failed ? DoneError : 0) | (reader.AtEnd ? 0 : DoneMore), 0, 0);
            }
        }

        private Scope _currentScope;

        /// <summary>Runs the statements of a batch or procedure body; false after an error, which
        /// ends the batch as SQL Server does.</summary>
        private bool RunBatch(string text, Scope scope, TokenWriter reply)
        {
            var previous = _currentScope;
            _currentScope = scope;
            int doneToken = scope.InProcedure ? 0xFF : 0xFD;
            try
            {
                IEnumerable<string> statements = Regex.IsMatch(text, @"^\s*CREATE\s+PROC", RegexOptions.IgnoreCase)
                    ? new[] { text }
                    : TSql.Split(text);
                foreach (string statement in statements)
                {
                    try
                    {
                        RunStatement(statement, scope, reply, doneToken);
                    }
                    catch (Exception x) when (x is SqliteException || x is SqlServerError || x is FormatException
                                              || x is InvalidOperationException || x is OverflowException || x is NotSupportedException)
                    {
                        int number = x is SqlServerError error ? error.Number : 50000;
                        string message = x is SqliteException sqlite ? sqlite.Message.Replace("SQLite Error " + sqlite.SqliteErrorCode + ": ", "") : x.Message;
                        reply.Error(number, 16, message);
                        reply.Done(doneToken, DoneError | DoneMore, 0, 0);
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                _currentScope = previous;
            }
        }

        private static readonly Regex SetOption = new Regex(@"^SET\s+(\w+)\s+(ON|OFF)$", RegexOptions.IgnoreCase);
        private static readonly Regex SetVariable = new Regex(@"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ExecStatement = new Regex(@"^EXEC(?:UTE)?\s+([\w.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private void RunStatement(string statement, Scope scope, TokenWriter reply, int doneToken)
        {
            Match match;
            if ((match = SetOption.Match(statement)).Success)
            {
                bool on = match.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                if (match.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) _formatOnly = on;
                else if (match.Groups[1].Value.Equals("NO_BROWSETABLE", StringComparison.OrdinalIgnoreCase)) _browseMode = on;
                // Only FMTONLY and NO_BROWSETABLE change any state. Any other ON/OFF option, such
                // as NOCOUNT or XACT_ABORT, is acknowledged and has no effect, so row counts are
                // still sent. SQL Server would apply the option.
                reply.Done(doneToken, DoneMore, 0, 0);
            }
            else if ((match = SetVariable.Match(statement)).Success)
            {
                if (!_formatOnly)
                {
                    object value = Query("SELECT " + TSql.Rewrite(match.Groups[2].Value), scope, out _).rows.FirstOrDefault()?[0];
                    if (!scope.Variables.TryGetValue(match.Groups[1].Value, out var variable))
                        throw new SqlServerError(137, $"Must declare the scalar variable \"{match.Groups[1].Value}\".");
                    variable.Value = value is DBNull ? null : value;
                }
                reply.Done(doneToken, DoneMore, 0, 0);
            }
            else if ((match = ExecStatement.Match(statement)).Success)
            {
                var arguments = TSql.SplitTopLevel(match.Groups[2].Value, ',').Where(a => a.Length > 0).Select(argument =>
                    scope.Variables.TryGetValue(argument, out var variable) ? new Parameter { Value = variable.Value, Type = variable.Type }
                        : new Parameter { Value = Query("SELECT " + TSql.Rewrite(argument), scope, out _).rows[0][0] }).ToList();
                if (!CallProcedure(match.Groups[1].Value, arguments, new Scope { InProcedure = true }, reply))
                    throw new SqlServerError(50000, "The procedure failed.");
                reply.Done(doneToken, DoneMore, 0, 0);
            }
            else if (Regex.IsMatch(statement, @"^SET\s", RegexOptions.IgnoreCase))
            {
                // Other SET statements, such as SET TRANSACTION ISOLATION LEVEL or SET DATEFORMAT,
                // are accepted and ignored here, while SQL Server applies them.
                reply.Done(doneToken, DoneMore, 0, 0);
            }
            else if (_formatOnly && !Regex.IsMatch(statement, @"^(SELECT|WITH)\b", RegexOptions.IgnoreCase))
            {
                // SET FMTONLY ON: only result metadata, no statement takes effect.
                reply.Done(doneToken, DoneMore, 0, 0);
            }
            else if (!Ddl(statement, reply, doneToken))
            {
                RunQuery(statement, scope, reply, doneToken);
            }
        }

        /// <summary>Runs a statement on SQLite and sends its result set or its row count.</summary>
        private void RunQuery(string statement, Scope scope, TokenWriter reply, int doneToken)
        {
            string sql = TSql.Rewrite(statement);
            if (TSql.UsesCatalog(sql)) RefreshCatalog();
            var (columns, rows) = Query(sql, scope, out int recordsAffected);
            if (columns.Count > 0)
            {
                reply.ColumnMetadata(columns);
                if (_browseMode) reply.BrowseInformation(columns);
                if (!_formatOnly)
                    foreach (var row in rows) reply.Row(columns, row);
                reply.Done(doneToken, DoneMore | (_formatOnly ? 0 : DoneCount), 0xC1, _formatOnly ? 0 : rows.Count);
                return;
            }
            var insert = Regex.Match(sql, @"^INSERT\s+(?:INTO\s+)?(\[[^\]]+\]|""[^""]+""|[\w.]+)", RegexOptions.IgnoreCase);
            if (insert.Success && recordsAffected > 0 && IdentityColumns(TSql.Unquote(insert.Groups[1].Value)).Count > 0)
            {
                scope.ScopeIdentity = LastInsertRowId();
            }
            int command = Regex.Match(sql, @"^(INSERT|DELETE|UPDATE)\b", RegexOptions.IgnoreCase).Groups[1].Value.ToUpperInvariant() switch
            {
                "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0
            };
            reply.Done(doneToken, DoneMore | (command != 0 ? DoneCount : 0), command, command != 0 ? recordsAffected : 0);
        }

        private long LastInsertRowId()
        {
            using var command = _db.CreateCommand();
            command.Transaction = _transaction;
            command.CommandText = "SELECT last_insert_rowid()";
            return (long)command.ExecuteScalar();
        }

        /// <summary>Runs SQL on SQLite with the scope's variables as parameters and reads the whole
        /// result, with the SQL Server type of each column.</summary>
        private (List<Column> columns, List<object[]> rows) Query(string sql, Scope scope, out int recordsAffected)
        {
            using var command = _db.CreateCommand();
            command.Transaction = _transaction;
            command.CommandText = sql;
            foreach (Match name in Regex.Matches(sql, @"(?<![@\w])@\w+"))
            {
                if (command.Parameters.Contains(name.Value)) continue;
                if (!scope.Variables.TryGetValue(name.Value, out var variable))
                    throw new SqlServerError(137, $"Must declare the scalar variable \"{name.Value}\".");
                command.Parameters.AddWithValue(name.Value, Values.ToSqlite(variable.Value));
            }
            using var reader = command.ExecuteReader();
            var columns = new List<Column>();
            var rows = new List<object[]>();
            if (reader.FieldCount > 0)
            {
                DataTable schema = reader.GetSchemaTable();
                // Declared types, or for expressions the type of the first row's value.
                string[] declaredTypes = Enumerable.Range(0, reader.FieldCount).Select(i =>
                {
                    try { return reader.GetDataTypeName(i); } catch (InvalidOperationException) { return ""; }
                }).ToArray();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    DataRow info = schema.Rows[i];
                    string baseTable = info["BaseTableName"] as string;
                    string baseColumn = info["BaseColumnName"] as string;
                    if (string.IsNullOrEmpty(baseTable) || baseTable.StartsWith("INFORMATION_SCHEMA_", StringComparison.OrdinalIgnoreCase)) baseTable = baseColumn = null;
                    var column = TSql.MapType(reader.GetName(i), baseTable == null ? declaredTypes[i] : DeclaredType(baseTable, baseColumn), rows.Select(r => r[i]));
                    column.BaseTable = baseTable;
                    column.BaseColumn = baseColumn;
                    if (baseTable != null)
                    {
                        column.Key = info["IsKey"] is true;
                        column.Identity = IdentityColumns(baseTable).Contains(baseColumn);
                        column.Nullable = info["AllowDBNull"] is true && !column.Key;
                        column.ReadOnly = column.Identity;
                    }
                    else column.ReadOnly = true;
                    columns.Add(column);
                }
            }
            recordsAffected = reader.RecordsAffected;
            return (columns, rows);
        }
    }
}
