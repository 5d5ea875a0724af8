// Part of the SQL Server stand-in: the T-SQL it turns into SQLite, and the result column types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        /// <summary>Splits a batch into statements: at semicolons, and before the SET statements that
        /// SqlClient and the updater append without one (SET FMTONLY OFF, SET @ID = ...).</summary>
        public static List<string> Split(string text)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int end = SkipQuoted(text, i);
                if (end > i) { current.Append(text, i, end - i); i = end - 1; continue; }
                if (c == '(') depth++;
                if (c == ')') depth--;
                bool split = depth == 0 && (c == ';' ||
                    (i == 0 || !char.IsLetterOrDigit(text[i - 1]) && text[i - 1] != '_' && text[i - 1] != '@') &&
                    Regex.IsMatch(text.Substring(i, Math.Min(60, text.Length - i)), @"^SET\s+(@\w+\s*=|\w+\s+(ON|OFF)\b)", RegexOptions.IgnoreCase));
                if (split)
                {
                    if (current.ToString().Trim().Length > 0) statements.Add(current.ToString().Trim());
                    current.Clear();
                    if (c == ';') continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0) statements.Add(current.ToString().Trim());
            return statements;
        }

        /// <summary>The end of a quoted string, bracketed name or comment starting at i, else i.</summary>
        private static int SkipQuoted(string text, int i)
        {
            char c = text[i];
            if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
            {
                int end = text.IndexOf('\n', i);
                return end < 0 ? text.Length : end;
            }
            if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return end < 0 ? text.Length : end + 2;
            }
            char close = c == '\'' ? '\'' : c == '"' ? '"' : c == '[' ? ']' : '\0';
            if (close == '\0') return i;
            for (int j = i + 1; j < text.Length; j++)
            {
                if (text[j] != close) continue;
                if (j + 1 < text.Length && text[j + 1] == close) { j++; continue; }
                return j + 1;
            }
            return text.Length;
        }

        /// <summary>Splits at the separator outside parentheses, quotes and brackets.</summary>
        public static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int end = SkipQuoted(text, i);
                if (end > i) { current.Append(text, i, end - i); i = end - 1; continue; }
                char c = text[i];
                if (c == '(') depth++;
                if (c == ')') depth--;
                if (c == separator && depth == 0) { parts.Add(current.ToString().Trim()); current.Clear(); continue; }
                current.Append(c);
            }
            parts.Add(current.ToString().Trim());
            return parts;
        }

        public static string Unquote(string name)
        {
            name = name.Trim();
            int dot = name.LastIndexOf('.');
            if (dot >= 0 && !(name.StartsWith("[") && name.IndexOf(']') > dot)) name = name.Substring(dot + 1);
            return name.Trim('[', ']', '"');
        }

        public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        /// <summary>Rewrites what SQLite does not speak: N'' literals, INFORMATION_SCHEMA views,
        /// schema-qualified names and (MAX) sizes.</summary>
        public static string Rewrite(string sql)
        {
            var text = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                int end = SkipQuoted(sql, i);
                if (end > i)
                {
                    // N'text' is a Unicode literal; SQLite's strings are Unicode already.
                    if (sql[i] == '\'' && text.Length > 0 && (text[^1] == 'N' || text[^1] == 'n') &&
                        (text.Length == 1 || !char.IsLetterOrDigit(text[^2]) && text[^2] != '_'))
                        text.Length--;
                    text.Append(sql, i, end - i);
                    i = end - 1;
                    continue;
                }
                text.Append(sql[i]);
            }
            string result = Regex.Replace(text.ToString(), @"\bINFORMATION_SCHEMA\.", "INFORMATION_SCHEMA_", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"(?:\[dbo\]|\bdbo|\bsys)\.(?=[\[\w])", "", RegexOptions.IgnoreCase);
            return Regex.Replace(result, @"\(\s*MAX\s*\)", "(-1)", RegexOptions.IgnoreCase);
        }

        public static bool UsesCatalog(string sql) =>
            Regex.IsMatch(sql, @"\b(INFORMATION_SCHEMA_\w+|sysobjects|sysindexes|sysindexkeys|syscolumns)\b", RegexOptions.IgnoreCase);

        /// <summary>The SQL Server type of a result column, from its declared type or else its values.</summary>
        public static Column MapType(string name, string declared, IEnumerable<object> values)
        {
            var column = new Column { Name = name };
            var match = Regex.Match(declared ?? "", @"^\s*(\w+)(?:\s+\w+)*\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+))?\s*\))?", RegexOptions.IgnoreCase);
            string type = match.Groups[1].Value.ToUpperInvariant();
            int size = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
            var sample = values.Where(v => v != null && !(v is DBNull)).ToList();
            switch (type)
            {
                case "INT": case "INTEGER": case "SMALLINT": case "TINYINT":
                    // An integer column holding a value outside the int range goes out as bigint
                    // here, so its type depends on the rows, while SQL Server keeps the declared
                    // type whatever the values.
                    column.Type = sample.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? SqlType.BigInt : SqlType.Int; break;
                case "BIGINT": column.Type = SqlType.BigInt; break;
                case "BIT": case "BOOLEAN": column.Type = SqlType.Bit; break;
                case "FLOAT": case "REAL": case "DOUBLE": column.Type = SqlType.Float; break;
                case "DECIMAL": case "NUMERIC":
                    column.Type = SqlType.Decimal;
                    column.Precision = (byte)(size > 0 ? size : 18);
                    column.Scale = (byte)(match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0);
                    break;
                case "MONEY": case "SMALLMONEY": column.Type = SqlType.Decimal; column.Precision = 19; column.Scale = 4; break;
                // DATETIME2, SMALLDATETIME and DATE all go out as datetime here, whereas SQL
                // Server sends each in its own type, with its own range and precision.
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": column.Type = SqlType.DateTime; break;
                case "UNIQUEIDENTIFIER": column.Type = SqlType.Guid; break;
                case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB":
                    column.Type = SqlType.VarBinary;
                    column.Max = size < 0 || size > 8000 || type == "IMAGE" || sample.Any(v => v is byte[] b && b.Length > 8000);
                    break;
                // A column with no declared type, such as an expression, is typed from its first
                // non-null value here, where SQL Server derives the type from the expression
                // itself.
                case "":
                    var first = sample.FirstOrDefault();
                    column.Type = first is double ? SqlType.Float : first is string ? SqlType.NVarChar : first is byte[] ? SqlType.VarBinary
                        : sample.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)) ? SqlType.BigInt : SqlType.Int;
                    column.Max = sample.Any(v => v is string s && s.Length > 4000 || v is byte[] b && b.Length > 8000);
                    break;
                // Any other declared type, such as CHAR, VARCHAR, TIME or XML, goes out as
                // nvarchar here rather than in the type SQL Server would use for it.
                default:
                    column.Type = SqlType.NVarChar;
                    column.Max = size < 0 || size > 4000 || type == "TEXT" || type == "NTEXT" || sample.Any(v => Values.ToText(v).Length > 4000);
                    break;
            }
            return column;
        }
    }
}
