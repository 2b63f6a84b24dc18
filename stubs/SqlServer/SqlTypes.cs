// SQL Server stand-in (not SQL Server): the SQL Server data types as the engine knows them, and the value
// conversions between SQLite storage (long, double, string, byte[], null), T-SQL's CAST/CONVERT rules and
// the .NET values of result columns and output parameters.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>A SQL Server type: the wire type plus what the declared name says (length, precision, scale).</summary>
    internal sealed class TypeInfo
    {
        public SqlType Type;
        public byte Precision;
        public byte Scale;
        public int Length = -1;      // characters or bytes; -1 when unlimited or not given
        public bool Unicode = true;  // nchar/nvarchar/ntext (DATALENGTH, conversion to binary)
        public string Name;          // the declared name as SQLite keeps it, e.g. "nvarchar(50)"
        public bool RowVersion;      // timestamp/rowversion: a number the database sets on each insert and update

        public bool IsString => Type == SqlType.NVarChar;
        public bool IsInteger => Type == SqlType.TinyInt || Type == SqlType.SmallInt || Type == SqlType.Int || Type == SqlType.BigInt || Type == SqlType.Bit;
        public bool IsNumeric => IsInteger || Type == SqlType.Decimal || Type == SqlType.Money || Type == SqlType.Float || Type == SqlType.Real;
        public bool IsExact => Type == SqlType.Decimal || Type == SqlType.Money;

        static readonly ConcurrentDictionary<string, TypeInfo> cache = new ConcurrentDictionary<string, TypeInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly Regex declared = new Regex(@"^\s*([a-z_ ]+?)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

        public static readonly TypeInfo Int = Parse("int");
        public static readonly TypeInfo BigInt = Parse("bigint");
        public static readonly TypeInfo Bit = Parse("bit");
        public static readonly TypeInfo Float = Parse("float");
        public static readonly TypeInfo Money = Parse("money");
        public static readonly TypeInfo DateTime = Parse("datetime");
        public static readonly TypeInfo NVarChar = Parse("nvarchar");
        public static readonly TypeInfo VarBinary = Parse("varbinary");
        public static readonly TypeInfo Guid = Parse("uniqueidentifier");


        /// <summary>Reads a declared type name ("nvarchar(50)", "decimal(18, 2)"); null when it is no SQL Server type.</summary>
        public static TypeInfo Parse(string decl)
        {
            if (string.IsNullOrEmpty(decl))
            {
                return null;
            }
            return cache.GetOrAdd(decl, d =>
            {
                Match m = declared.Match(d);
                if (!m.Success)
                {
                    return null;
                }
                string name = m.Groups[1].Value.ToLowerInvariant();
                string a = m.Groups[2].Value;
                int n = a.Length > 0 && char.IsDigit(a[0]) ? int.Parse(a) : -1;
                var t = new TypeInfo { Length = n, Name = n >= 0 ? name + "(" + a + (m.Groups[3].Success ? "," + m.Groups[3].Value : "") + ")" : name };
                switch (name)
                {
                    case "tinyint": t.Type = SqlType.TinyInt; break;
                    case "smallint": t.Type = SqlType.SmallInt; break;
                    case "int": case "integer": t.Type = SqlType.Int; break;
                    case "bigint": t.Type = SqlType.BigInt; break;
                    case "bit": t.Type = SqlType.Bit; break;
                    case "decimal": case "numeric": case "dec":
                        t.Type = SqlType.Decimal;
                        t.Precision = (byte)(n > 0 ? n : 18);
                        t.Scale = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0;
                        t.Length = -1;
                        break;
                    case "money": t.Type = SqlType.Money; t.Precision = 19; t.Scale = 4; break;
                    case "smallmoney": t.Type = SqlType.Money; t.Precision = 10; t.Scale = 4; break;
                    case "float": case "double": case "double precision": t.Type = SqlType.Float; t.Length = -1; break;
                    case "real": t.Type = SqlType.Real; break;
                    // date, time, datetime2 and smalldatetime all become this one datetime type,
                    // kept as text to the millisecond, unlike SQL Server, where each keeps its own
                    // range and precision and a time holds no date.
                    case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": t.Type = SqlType.DateTime; t.Length = -1; break;
                    case "char": case "varchar": case "text": t.Type = SqlType.NVarChar; t.Unicode = false; break;
                    // xml is plain nvarchar here, unlike SQL Server, where xml is a type of its
                    // own.
                    case "nchar": case "nvarchar": case "ntext": case "xml": t.Type = SqlType.NVarChar; break;
                    case "sysname": t.Type = SqlType.NVarChar; t.Length = 128; break;
                    case "binary": case "varbinary": case "image": t.Type = SqlType.VarBinary; break;
                    case "timestamp": case "rowversion": t.Type = SqlType.VarBinary; t.Length = 8; t.RowVersion = true; break;
                    case "uniqueidentifier": t.Type = SqlType.UniqueIdentifier; break;
                    default: return null;
                }
                return t;
            });
        }

        /// <summary>The type of an RPC parameter as it came.</summary>
        public static TypeInfo Of(SqlType type, byte precision, byte scale, int size)
        {
            switch (type)
            {
                case SqlType.Decimal: return Parse("decimal(" + (precision > 0 ? precision : 18) + "," + scale + ")");
                case SqlType.NVarChar: return Parse(size > 0 && size < 8000 ? "nvarchar(" + size + ")" : "nvarchar");
                case SqlType.VarBinary: return Parse(size > 0 && size < 8000 ? "varbinary(" + size + ")" : "varbinary");
                default: return Parse(DefaultName(type));
            }
        }

        public static string DefaultName(SqlType type)
        {
            switch (type)
            {
                case SqlType.NVarChar: return "nvarchar";
                case SqlType.VarBinary: return "varbinary";
                case SqlType.UniqueIdentifier: return "uniqueidentifier";
                case SqlType.DateTime: return "datetime";
                default: return type.ToString().ToLowerInvariant();
            }
        }

        /// <summary>The declared type a new column of this type gets (SELECT INTO).</summary>
        public string ColumnDecl()
        {
            if (Type == SqlType.Decimal)
            {
                return "decimal(" + Precision + "," + Scale + ")";
            }
            if (Type == SqlType.NVarChar)
            {
                return Length > 0 ? "nvarchar(" + Length + ")" : "nvarchar";
            }
            return Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Value conversions. Storage values are what SQLite holds: long, double, string, byte[] or null.</summary>
    internal static class SqlConv
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        static readonly DateTime baseDate = new DateTime(1900, 1, 1);

        /// <summary>A .NET value (RPC parameter, reader value) as SQLite stores it.</summary>
        public static object FromClr(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case string s: return s;
                case bool b: return b ? 1L : 0L;
                case byte _: case short _: case int _: case long _: case sbyte _: case ushort _: case uint _: return System.Convert.ToInt64(v);
                // A decimal becomes a double here, so past about 15 significant digits it is no
                // longer exact, unlike SQL Server's decimal, which holds up to 38 digits exactly.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case double d: return d;
                // Dates are kept to the millisecond here, unlike SQL Server's datetime, which
                // rounds to steps of .000, .003 and .007 seconds.
                case DateTime t: return t.ToString(DateFormat, inv);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case byte[] b: return b;
                case char c: return c.ToString();
                default: return System.Convert.ToString(v, inv);
            }
        }

        /// <summary>T-SQL CAST/CONVERT of a storage value to a type; from is the source type when known.</summary>
        public static object Convert(object v, TypeInfo to, TypeInfo from = null, int style = -1)
        {
            if (v == null || v is DBNull)
            {
                return null;
            }
            if (to.RowVersion && v is byte[] rv)
            {
                long n = 0;   // a timestamp is kept as its number, as its column holds it
                foreach (byte x in rv)
                {
                    n = (n << 8) | x;
                }
                return n;
            }
            if (v is long && from != null && from.Type == SqlType.VarBinary)
            {
                v = ToBytes(v, null);   // a timestamp column holds its number
            }
            if (v is byte[] bin && to.IsNumeric)
            {
                long r = 0;
                foreach (byte x in bin)
                {
                    r = (r << 8) | x;
                }
                return to.Type == SqlType.Money ? r / 10000.0 : to.IsInteger ? (object)r : (double)r;
            }
            switch (to.Type)
            {
                case SqlType.TinyInt:
                case SqlType.SmallInt:
                case SqlType.Int:
                case SqlType.BigInt:
                    // There is no range check here, so 300 cast to tinyint comes back as 300,
                    // where SQL Server raises an arithmetic overflow error. Text such as '1.5' or
                    // '1e5' is truncated to an integer, where SQL Server fails to convert it to
                    // int.
                    return (long)Math.Truncate(ToDouble(v, to));
                case SqlType.Bit:
                    if (v is string bs && (bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || bs.Trim().Equals("false", StringComparison.OrdinalIgnoreCase)))
                    {
                        return bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : 0L;
                    }
                    return ToDouble(v, to) != 0 ? 1L : 0L;
                case SqlType.Decimal:
                case SqlType.Money:
                    if (v is long l)
                    {
                        return l;
                    }
                    // Precision is not checked here, so a value with more integer digits than
                    // decimal(p, s) allows is returned, where SQL Server raises an arithmetic
                    // overflow error.
                    return (double)Math.Round((decimal)ToDouble(v, to), to.Scale, MidpointRounding.AwayFromZero);
                case SqlType.Float:
                case SqlType.Real:
                    return ToDouble(v, to);
                case SqlType.DateTime:
                    return ToDate(v, style).ToString(DateFormat, inv);
                case SqlType.UniqueIdentifier:
                    if (v is byte[] gb && gb.Length == 16)
                    {
                        return new Guid(gb).ToString("D").ToUpperInvariant();
                    }
                    Guid g;
                    if (!System.Guid.TryParse(ToText(v, from, -1), out g))
                    {
                        throw new SqlErrorException("Conversion failed when converting from a character string to uniqueidentifier.", 8169);
                    }
                    return g.ToString("D").ToUpperInvariant();
                case SqlType.VarBinary:
                    byte[] bytes = ToBytes(v, from);
                    if (to.Length > 0 && bytes.Length > to.Length)
                    {
                        Array.Resize(ref bytes, to.Length);
                    }
                    return bytes;
                default:
                    if (from != null && from.Type == SqlType.UniqueIdentifier && to.Length > 0 && to.Length < 36)
                    {
                        throw new SqlErrorException("Insufficient result space to convert uniqueidentifier value to char.", 8170);
                    }
                    string s = ToText(v, from, style);
                    return to.Length > 0 && s.Length > to.Length ? s.Substring(0, to.Length) : s;
            }
        }

        public static double ToDouble(object v, TypeInfo to)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                case string s:
                    double r;
                    string t = s.Trim();
                    if (t.Length == 0)
                    {
                        // This applies to decimal targets too, where SQL Server refuses '' with a
                        // conversion error instead of reading it as 0.
                        return 0;   // as SQL Server reads '' as a number
                    }
                    if (t.StartsWith("$"))
                    {
                        t = t.Substring(1);
                    }
                    if (double.TryParse(t, NumberStyles.Float, inv, out r))
                    {
                        return r;
                    }
                    throw new SqlErrorException("Conversion failed when converting the nvarchar value '" + s + "' to data type " + (to?.Name ?? "numeric") + ".", 245);
                default:
                    throw new SqlErrorException("Conversion failed when converting a value of binary type to data type " + (to?.Name ?? "numeric") + ".", 245);
            }
        }

        /// <summary>A value as text, the way CONVERT(varchar, value, style) writes it.</summary>
        public static string ToText(object v, TypeInfo from, int style)
        {
            switch (v)
            {
                case string s:
                    if (from != null && from.Type == SqlType.DateTime)
                    {
                        return FormatDate(ToDate(s, -1), style < 0 ? 0 : style);
                    }
                    return s;
                case long l:
                    if (from != null && from.IsExact && from.Scale > 0)
                    {
                        return ((double)l).ToString("F" + (from.Type == SqlType.Money ? (style == 2 ? 4 : 2) : from.Scale), inv);
                    }
                    return l.ToString(inv);
                case double d:
                    if (from != null && from.Type == SqlType.Money)
                    {
                        return d.ToString(style == 2 ? "F4" : style == 1 ? "#,0.00" : "F2", inv);
                    }
                    if (from != null && from.Type == SqlType.Decimal)
                    {
                        return d.ToString("F" + from.Scale, inv);
                    }
                    // A float becomes round-trip text with all its digits, unlike SQL Server's
                    // CONVERT style 0 for float, which gives at most six significant digits and
                    // switches to scientific notation (1234567 gives 1.23457e+006).
                    return d.ToString("R", inv);
                case byte[] b:
                    return from == null || from.Unicode ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(28591).GetString(b);
                default:
                    return System.Convert.ToString(v, inv);
            }
        }

        static byte[] ToBytes(object v, TypeInfo from)
        {
            switch (v)
            {
                case byte[] b:
                    return b;
                case long l:
                    byte[] r = BitConverter.GetBytes(l);
                    Array.Reverse(r);
                    return from != null && from.IsInteger && from.Type != SqlType.BigInt ? new[] { r[4], r[5], r[6], r[7] } : r;
                case string s:
                    if (from != null && from.Type == SqlType.UniqueIdentifier)
                    {
                        return System.Guid.Parse(s).ToByteArray();
                    }
                    return from == null || from.Unicode ? Encoding.Unicode.GetBytes(s) : Encoding.GetEncoding(28591).GetBytes(s);
                default:
                    throw new SqlErrorException("Implicit conversion to varbinary is not allowed.", 257);
            }
        }

        static readonly string[] dateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyy/MM/dd",
            "yyyy/MM/dd HH:mm:ss", "yyyy.MM.dd", "yyyy-M-d", "yyyy-M-d H:m:s", "yyyy/M/d", "yyyy/M/d H:m:s", "yyyy.M.d"
        };

        /// <summary>A storage value read as a date (text in many forms, or a number of days since 1900-01-01).</summary>
        public static DateTime ToDate(object v, int style)
        {
            DateTime d;
            switch (v)
            {
                case long l: return baseDate.AddDays(l);
                case double x: return baseDate.AddDays(x);
                case string s:
                    string t = s.Trim();
                    if (DateTime.TryParseExact(t, dateFormats, inv, DateTimeStyles.AllowWhiteSpaces, out d))
                    {
                        return d;
                    }
                    if (style == 103 || style == 104 || style == 105)
                    {
                        if (DateTime.TryParseExact(t, new[] { "dd/MM/yyyy", "dd.MM.yyyy", "dd-MM-yyyy", "d/M/yyyy" }, inv, DateTimeStyles.None, out d))
                        {
                            return d;
                        }
                    }
                    if (DateTime.TryParse(t, inv, DateTimeStyles.AllowWhiteSpaces, out d))
                    {
                        return d;
                    }
                    break;
            }
            throw new SqlErrorException("Conversion failed when converting date and/or time from character string.", 241);
        }

        /// <summary>A date as CONVERT(varchar, date, style) writes it.</summary>
        public static string FormatDate(DateTime d, int style)
        {
            switch (style)
            {
                case 1: return d.ToString("MM/dd/yy", inv);
                case 101: return d.ToString("MM/dd/yyyy", inv);
                case 2: return d.ToString("yy.MM.dd", inv);
                case 102: return d.ToString("yyyy.MM.dd", inv);
                case 3: return d.ToString("dd/MM/yy", inv);
                case 103: return d.ToString("dd/MM/yyyy", inv);
                case 4: return d.ToString("dd.MM.yy", inv);
                case 104: return d.ToString("dd.MM.yyyy", inv);
                case 5: return d.ToString("dd-MM-yy", inv);
                case 105: return d.ToString("dd-MM-yyyy", inv);
                case 8: case 108: return d.ToString("HH:mm:ss", inv);
                case 10: return d.ToString("MM-dd-yy", inv);
                case 110: return d.ToString("MM-dd-yyyy", inv);
                case 11: return d.ToString("yy/MM/dd", inv);
                case 111: return d.ToString("yyyy/MM/dd", inv);
                case 12: return d.ToString("yyMMdd", inv);
                case 112: return d.ToString("yyyyMMdd", inv);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", inv);
                case 21: case 25: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", inv);
                case 23: return d.ToString("yyyy-MM-dd", inv);
                case 126: case 127: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", inv);
                case 0: case 100: return d.ToString("MMM ", inv) + d.Day.ToString(inv).PadLeft(2) + d.ToString(" yyyy ", inv) + d.ToString("h:mmtt", inv).PadLeft(7);
                default: throw new SqlErrorException(style + " is not a valid style number when converting from datetime to a character string.", 281);
            }
        }

        /// <summary>A storage value as the .NET value of a result column or output parameter of that type.</summary>
        public static object ToClr(object v, SqlType type, byte scale)
        {
            if (v == null || v is DBNull)
            {
                return DBNull.Value;
            }
            switch (type)
            {
                case SqlType.TinyInt: return (byte)ToLong(v);
                case SqlType.SmallInt: return (short)ToLong(v);
                case SqlType.Int: return (int)ToLong(v);
                case SqlType.BigInt: return ToLong(v);
                case SqlType.Bit: return v is string bs ? (bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase)) : ToDouble(v, null) != 0;
                case SqlType.Decimal:
                case SqlType.Money:
                    decimal m = v is long l ? l : v is string ms ? decimal.Parse(ms.Trim(), NumberStyles.Float, inv) : (decimal)ToDouble(v, null);
                    return Math.Round(m, scale, MidpointRounding.AwayFromZero);
                case SqlType.Float: return ToDouble(v, null);
                case SqlType.Real: return (float)ToDouble(v, null);
                case SqlType.DateTime: return ToDate(v, -1);
                case SqlType.UniqueIdentifier: return v is byte[] gb ? new Guid(gb) : System.Guid.Parse((string)v);
                case SqlType.VarBinary: return v is byte[] b ? b : ToBytes(v, null);
                default: return ToText(v, null, -1);
            }
        }

        static long ToLong(object v)
        {
            return v is long l ? l : (long)Math.Truncate(ToDouble(v, null));
        }
    }
}
