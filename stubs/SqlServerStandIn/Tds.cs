// Part of the SQL Server stand-in: TDS packet framing and the tokens it writes and reads (MS-TDS).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server column types the stand-in sends and receives.</summary>
    public enum SqlType { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, Guid, VarBinary }

    /// <summary>A column of a result: its wire type and the base table details for browse mode.</summary>
    public class Column
    {
        public string Name;
        public SqlType Type;
        public byte Precision = 18, Scale;
        public bool Max, Nullable = true, Identity, ReadOnly, Key;
        public string BaseTable, BaseColumn;
    }

    /// <summary>A parameter read from an RPC request.</summary>
    public class Parameter
    {
        public string Name;
        public bool Output;
        public object Value;
        public Column Type;
    }

    /// <summary>Reads whole messages and writes replies split into packets.</summary>
    public class TdsStream
    {
        private readonly Stream _stream;
        private byte _packetId;
        public int PacketSize = 4096;

        public TdsStream(Stream stream) { _stream = stream; }

        /// <summary>Reads packets up to the end of message; returns false when the client left.
        /// resetConnection tells that the client asked for a reset of the session first.</summary>
        public bool Read(out byte type, out byte[] payload, out bool resetConnection)
        {
            var body = new MemoryStream();
            type = 0;
            resetConnection = false;
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8)) { payload = null; return false; }
                type = header[0];
                resetConnection |= (header[1] & 0x08) != 0;
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[length - 8];
                if (!ReadExactly(data, data.Length)) { payload = null; return false; }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            payload = body.ToArray();
            return true;
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = _stream.Read(buffer, offset, count - offset);
                if (read <= 0) return false;
                offset += read;
            }
            return true;
        }

        /// <summary>Sends a tabular result message (type 4) in packets of the negotiated size.</summary>
        public void Send(byte[] message)
        {
            int chunk = PacketSize - 8, offset = 0;
            do
            {
                int length = Math.Min(chunk, message.Length - offset);
                bool last = offset + length >= message.Length;
                var packet = new byte[length + 8];
                // Every reply packet is typed as a tabular result and header bytes 4 and 5 stay
                // zero, whereas SQL Server puts its session id in those bytes.
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = ++_packetId;
                Buffer.BlockCopy(message, offset, packet, 8, length);
                _stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < message.Length);
            _stream.Flush();
        }
    }

    /// <summary>Builds the token stream of one reply.</summary>
    public class TokenWriter
    {
        /// <summary>
        /// One collation is sent for every string column and return value, whatever the column's
        /// own, unlike SQL Server, which sends each column's collation.
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        public readonly MemoryStream Buffer = new MemoryStream();
        private readonly BinaryWriter _w;

        public TokenWriter() { _w = new BinaryWriter(Buffer, Encoding.Unicode); }

        public void Byte(int value) => _w.Write((byte)value);
        public void UShort(int value) => _w.Write((ushort)value);
        public void Int(int value) => _w.Write(value);
        public void Long(long value) => _w.Write(value);
        public void Bytes(byte[] value) => _w.Write(value);
        public void BVarChar(string value) { value ??= ""; Byte(value.Length); _w.Write(Encoding.Unicode.GetBytes(value)); }
        public void UsVarChar(string value) { value ??= ""; UShort(value.Length); _w.Write(Encoding.Unicode.GetBytes(value)); }

        /// <summary>Writes a token whose content follows a 2-byte length.</summary>
        private void WithLength(int token, Action<TokenWriter> content)
        {
            var inner = new TokenWriter();
            content(inner);
            Byte(token);
            UShort((int)inner.Buffer.Length);
            Bytes(inner.Buffer.ToArray());
        }

        public void EnvChange(int type, string newValue, string oldValue) =>
            WithLength(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue) =>
            WithLength(0xE3, t => { t.Byte(type); t.Byte(newValue.Length); t.Bytes(newValue); t.Byte(oldValue.Length); t.Bytes(oldValue); });

        public void LoginAck() => WithLength(0xAD, t =>
        {
            t.Byte(1);
            // The TDS version and server version here are fixed bytes, where SQL Server reports
            // the version it actually runs.
            t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            t.BVarChar("Microsoft SQL Server");
            t.Bytes(new byte[] { 11, 0, 0x08, 0x34 });
        });

        public void Done(int token, int status, int command, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(rowCount);
        }

        /// <summary>
        /// Errors always carry state 1, the server name StandIn and an empty procedure name, unlike
        /// SQL Server, which fills in the real state, server and procedure.
        /// </summary>
        public void Error(int number, int severity, string message, int line = 1) => WithLength(0xAA, t =>
        {
            t.Int(number);
            t.Byte(1);
            t.Byte(severity);
            t.UsVarChar(message);
            t.BVarChar("StandIn");
            t.BVarChar("");
            t.Int(line);
        });

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ReturnValue(int ordinal, Parameter parameter)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(parameter.Name);
            Byte(0x01);
            Int(0);
            UShort(0x0001);
            TypeInfo(parameter.Type);
            Value(parameter.Type, parameter.Value);
        }

        public void ColumnMetadata(IList<Column> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (var column in columns)
            {
                Int(0);
                // fNullable, usUpdateable (unknown, as SQL Server sends for table columns, or read-only) and fIdentity.
                UShort((column.Nullable ? 0x0001 : 0) | (column.ReadOnly ? 0 : 0x0008) | (column.Identity ? 0x0010 : 0));
                TypeInfo(column);
                BVarChar(column.Name);
            }
        }

        /// <summary>TABNAME and COLINFO, sent in browse mode so the client knows base tables and keys.</summary>
        public void BrowseInformation(IList<Column> columns)
        {
            var tables = new List<string>();
            foreach (var column in columns)
                if (column.BaseTable != null && !tables.Contains(column.BaseTable)) tables.Add(column.BaseTable);
            WithLength(0xA4, t => { foreach (var table in tables) { t.Byte(1); t.UsVarChar(table); } });
            WithLength(0xA5, t =>
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    var column = columns[i];
                    bool differentName = column.BaseColumn != null && column.BaseColumn != column.Name;
                    t.Byte(i + 1);
                    t.Byte(column.BaseTable == null ? 0 : tables.IndexOf(column.BaseTable) + 1);
                    t.Byte((column.BaseTable == null ? 0x04 : 0) | (column.Key ? 0x08 : 0) | (differentName ? 0x20 : 0));
                    if (differentName) t.BVarChar(column.BaseColumn);
                }
            });
        }

        public void Row(IList<Column> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) Value(columns[i], values[i]);
        }

        /// <summary>A column that is not nullable is sent in the fixed-length type, as SQL Server
        /// does; SqlClient reads it that way.</summary>
        private static bool Fixed(Column column) => !column.Nullable &&
            (column.Type == SqlType.Int || column.Type == SqlType.BigInt || column.Type == SqlType.Bit || column.Type == SqlType.Float || column.Type == SqlType.DateTime);

        public void TypeInfo(Column column)
        {
            if (Fixed(column))
            {
                Byte(column.Type switch { SqlType.Int => 0x38, SqlType.BigInt => 0x7F, SqlType.Bit => 0x32, SqlType.Float => 0x3E, _ => 0x3D });
                return;
            }
            switch (column.Type)
            {
                case SqlType.Int: Byte(0x26); Byte(4); break;
                case SqlType.BigInt: Byte(0x26); Byte(8); break;
                case SqlType.Bit: Byte(0x68); Byte(1); break;
                case SqlType.Float: Byte(0x6D); Byte(8); break;
                // Decimals always use the 17-byte length whatever the precision, where SQL Server
                // sizes them by precision as 5, 9, 13 or 17 bytes.
                case SqlType.Decimal: Byte(0x6A); Byte(17); Byte(column.Precision); Byte(column.Scale); break;
                case SqlType.DateTime: Byte(0x6F); Byte(8); break;
                case SqlType.Guid: Byte(0x24); Byte(16); break;
                case SqlType.NVarChar: Byte(0xE7); UShort(column.Max ? 0xFFFF : 8000); Bytes(Collation); break;
                case SqlType.VarBinary: Byte(0xA5); UShort(column.Max ? 0xFFFF : 8000); break;
            }
        }

        /// <summary>Writes a value in the column's wire format, converting it from SQLite's storage.</summary>
        public void Value(Column column, object value)
        {
            bool isNull = value == null || value is DBNull;
            bool prefix = !Fixed(column);
            switch (column.Type)
            {
                case SqlType.Int:
                case SqlType.BigInt:
                    if (isNull) { Byte(0); break; }
                    if (column.Type == SqlType.Int) { if (prefix) Byte(4); Int((int)Values.ToLong(value)); }
                    else { if (prefix) Byte(8); Long(Values.ToLong(value)); }
                    break;
                case SqlType.Bit:
                    if (isNull) { Byte(0); break; }
                    if (prefix) Byte(1);
                    Byte(Values.ToLong(value) != 0 ? 1 : 0);
                    break;
                case SqlType.Float:
                    if (isNull) { Byte(0); break; }
                    if (prefix) Byte(8);
                    _w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case SqlType.Decimal:
                    if (isNull) { Byte(0); break; }
                    decimal number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), column.Scale);
                    var magnitude = BigInteger.Abs(new BigInteger(number * (decimal)Math.Pow(10, column.Scale)));
                    byte[] digits = new byte[16];
                    byte[] raw = magnitude.ToByteArray();
                    Array.Copy(raw, digits, Math.Min(raw.Length, 16));
                    Byte(17); Byte(number < 0 ? 0 : 1); Bytes(digits);
                    break;
                case SqlType.DateTime:
                    if (isNull) { Byte(0); break; }
                    DateTime date = Values.ToDateTime(value);
                    if (prefix) Byte(8);
                    Int((date.Date - Epoch1900).Days);
                    Int((int)Math.Round(date.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                    break;
                case SqlType.Guid:
                    if (isNull) { Byte(0); break; }
                    Byte(16); Bytes(value is byte[] guidBytes ? guidBytes : Guid.Parse(value.ToString()).ToByteArray());
                    break;
                case SqlType.NVarChar:
                case SqlType.VarBinary:
                    byte[] data = isNull ? null : column.Type == SqlType.NVarChar
                        ? Encoding.Unicode.GetBytes(Values.ToText(value))
                        : value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString());
                    if (column.Max)
                    {
                        // PLP: total length, one chunk, terminator.
                        if (data == null) { Long(-1); break; }
                        Long(data.Length);
                        if (data.Length > 0) { Int(data.Length); Bytes(data); }
                        Int(0);
                    }
                    else if (data == null) UShort(0xFFFF);
                    else { UShort(data.Length); Bytes(data); }
                    break;
            }
        }

        public byte[] ToArray() => Buffer.ToArray();
    }

    /// <summary>Reads the parameters of an RPC request.</summary>
    public class TokenReader
    {
        private readonly byte[] _data;
        public int Position;

        public TokenReader(byte[] data, int position) { _data = data; Position = position; }

        public bool AtEnd => Position >= _data.Length;
        public byte Peek() => _data[Position];
        public byte Byte() => _data[Position++];
        public ushort UShort() { ushort value = BitConverter.ToUInt16(_data, Position); Position += 2; return value; }
        public int Int() { int value = BitConverter.ToInt32(_data, Position); Position += 4; return value; }
        public long Long() { long value = BitConverter.ToInt64(_data, Position); Position += 8; return value; }
        public byte[] Bytes(int count) { var value = new byte[count]; Array.Copy(_data, Position, value, 0, count); Position += count; return value; }
        public string Unicode(int chars) { string value = Encoding.Unicode.GetString(_data, Position, chars * 2); Position += chars * 2; return value; }
        public string BVarChar() => Unicode(Byte());
        public string UsVarChar() => Unicode(UShort());

        /// <summary>Skips ALL_HEADERS at the start of a batch, RPC or transaction request.</summary>
        public void SkipAllHeaders() => Position += BitConverter.ToInt32(_data, Position);

        public Parameter ReadParameter()
        {
            var parameter = new Parameter { Name = BVarChar() };
            parameter.Output = (Byte() & 0x01) != 0;
            byte type = Byte();
            var column = new Column { Name = parameter.Name };
            int maxLength = 0, scale = 0;
            bool unicode = false;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    maxLength = Byte(); break;
                case 0x6A: case 0x6C:
                    maxLength = Byte(); column.Precision = Byte(); column.Scale = Byte(); break;
                case 0x29: case 0x2A: case 0x2B:
                    scale = Byte(); break;
                case 0x28:
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    maxLength = UShort(); Bytes(5); unicode = type == 0xE7 || type == 0xEF; break;
                case 0xA5: case 0xAD:
                    maxLength = UShort(); break;
                // Parameter types outside this list, which SQL Server accepts, such as the
                // fixed-length integers, xml and table-valued parameters, throw here.
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by the stand-in");
            }
            column.Max = maxLength == 0xFFFF;
            switch (type)
            {
                case 0x26:
                    column.Type = maxLength == 8 ? SqlType.BigInt : SqlType.Int;
                    int length = Byte();
                    parameter.Value = length == 0 ? null : length == 1 ? (object)(long)Byte() : length == 2 ? (long)BitConverter.ToInt16(Bytes(2), 0)
                        : length == 4 ? (long)Int() : (object)Long();
                    break;
                case 0x68:
                    column.Type = SqlType.Bit;
                    parameter.Value = Byte() == 0 ? null : (object)(long)Byte();
                    break;
                case 0x6D:
                    column.Type = SqlType.Float;
                    length = Byte();
                    parameter.Value = length == 0 ? null : length == 4 ? BitConverter.ToSingle(Bytes(4), 0) : (object)BitConverter.ToDouble(Bytes(8), 0);
                    break;
                case 0x6E:
                    column.Type = SqlType.Decimal; column.Precision = 19; column.Scale = 4;
                    length = Byte();
                    parameter.Value = length == 0 ? null : length == 4 ? Int() / 10000m : (object)((((long)Int() << 32) | (uint)Int()) / 10000m);
                    break;
                case 0x6A: case 0x6C:
                    column.Type = SqlType.Decimal;
                    length = Byte();
                    if (length == 0) break;
                    bool positive = Byte() == 1;
                    var magnitude = new BigInteger(Bytes(length - 1).AsSpan(), isUnsigned: true);
                    decimal number = (decimal)magnitude / (decimal)Math.Pow(10, column.Scale);
                    parameter.Value = positive ? number : -number;
                    break;
                case 0x6F:
                    column.Type = SqlType.DateTime;
                    length = Byte();
                    if (length == 8) parameter.Value = new DateTime(1900, 1, 1).AddDays(Int()).AddTicks((long)((uint)Int() * (TimeSpan.TicksPerSecond / 300.0)));
                    else if (length == 4) parameter.Value = new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
                    break;
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    column.Type = SqlType.DateTime;
                    length = Byte();
                    if (length == 0) break;
                    long time = 0;
                    int timeLength = type == 0x28 ? 0 : type == 0x2B ? length - 5 : type == 0x2A ? length - 3 : length;
                    byte[] timeBytes = Bytes(timeLength);
                    for (int i = timeLength - 1; i >= 0; i--) time = (time << 8) | timeBytes[i];
                    int days = 0;
                    if (type != 0x29) { byte[] d = Bytes(3); days = d[0] | (d[1] << 8) | (d[2] << 16); }
                    if (type == 0x2B) Bytes(2);
                    parameter.Value = new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                    break;
                case 0x24:
                    column.Type = SqlType.Guid;
                    length = Byte();
                    if (length == 16) parameter.Value = new Guid(Bytes(16));
                    break;
                default:
                    column.Type = unicode || type == 0xA7 || type == 0xAF ? SqlType.NVarChar : SqlType.VarBinary;
                    byte[] data;
                    if (column.Max)
                    {
                        long total = Long();
                        if (total == -1) { data = null; }
                        else
                        {
                            var chunks = new MemoryStream();
                            for (int chunk = Int(); chunk != 0; chunk = Int()) chunks.Write(Bytes(chunk));
                            data = chunks.ToArray();
                        }
                    }
                    else
                    {
                        int dataLength = UShort();
                        data = dataLength == 0xFFFF ? null : Bytes(dataLength);
                    }
                    // Non-Unicode strings are decoded as Latin-1 here, ignoring the collation
                    // bytes skipped above, whereas SQL Server uses the code page of that
                    // collation.
                    if (data != null)
                        parameter.Value = column.Type == SqlType.VarBinary ? data
                            : unicode ? Encoding.Unicode.GetString(data) : (object)Encoding.Latin1.GetString(data);
                    break;
            }
            parameter.Type = column;
            return parameter;
        }
    }

    /// <summary>Conversions between SQLite's stored values and SQL Server's.</summary>
    public static class Values
    {
        /// <summary>Dates are stored as text that sorts and compares like the dates.</summary>
        public const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";

        private static readonly string[] DateFormats =
            { DateFormat, "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "HH:mm:ss" };

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime date) return date;
            return DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static long ToLong(object value) => value is string text ? long.Parse(text, CultureInfo.InvariantCulture) : Convert.ToInt64(value, CultureInfo.InvariantCulture);

        public static string ToText(object value) => value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>The value as SQLite stores it.</summary>
        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTime date: return date.ToString(DateFormat, CultureInfo.InvariantCulture);
                case Guid guid: return guid.ToString();
                // Decimals are stored as doubles, so unlike SQL Server's decimal they keep only
                // about 15 to 17 significant digits and may not come back exactly.
                case decimal number: return (double)number;
                case float number: return (double)number;
                case bool flag: return flag ? 1L : 0L;
                default: return value;
            }
        }
    }
}
