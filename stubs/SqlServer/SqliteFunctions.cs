// SQL Server stand-in (not SQL Server): the T-SQL built-in functions that SQLite lacks or does differently.
// One SQLite function, tsql('name', args...), dispatches to the table below; the translator emits
// tsql('left', x, 3) for LEFT(x, 3). To add a function: one line in the table, one rule in SqlTranslator.
// SQLite values come in and go out as long, double, string, byte[] or DBNull.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    [SqliteFunction(Name = "tsql", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class TsqlFunction : SqliteFunction
    {
        /// <summary>An error met inside a function (SQLite cannot take exceptions): raised after the statement.</summary>
        [ThreadStatic]
        public static SqlErrorException Pending;

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        static readonly ConcurrentDictionary<string, Regex> likeCache = new ConcurrentDictionary<string, Regex>();
        /// <summary>
        /// In this table DATALENGTH gives 8 for any value that is neither text nor binary, where
        /// SQL Server gives the type's own size (4 for an int). CHAR gives a character for any
        /// code, where SQL Server returns NULL outside 0 to 255.
        /// </summary>
        static readonly Dictionary<string, Func<object[], object>> table = new Dictionary<string, Func<object[], object>>
        {
            { "add", a => Add(a[1], a[2]) },
            { "like", a => Like(a[1], a[2], a.Length > 3 ? a[3] : null) },
            { "len", a => Null(a[1]) ? null : (object)(long)Text(a[1]).TrimEnd(' ').Length },
            { "datalength", a => Null(a[1]) ? null : (object)(long)(a[1] is byte[] b ? b.Length : a[1] is string s ? s.Length * (Long(a[2]) == 1 ? 2 : 1) : 8) },
            { "left", a => Null(a[1], a[2]) ? null : Sub(Text(a[1]), 1, Long(a[2])) },
            { "right", a => Null(a[1], a[2]) ? null : Right(Text(a[1]), Long(a[2])) },
            { "substring", a => Null(a[1], a[2], a[3]) ? null : Sub(Text(a[1]), Long(a[2]), Long(a[3])) },
            { "charindex", a => Null(a[1], a[2]) ? null : (object)CharIndex(Text(a[1]), Text(a[2]), a.Length > 3 && !Null(a[3]) ? Long(a[3]) : 1) },
            { "replace", a => Null(a[1], a[2], a[3]) ? null : Replace(Text(a[1]), Text(a[2]), Text(a[3])) },
            { "upper", a => Null(a[1]) ? null : Text(a[1]).ToUpperInvariant() },
            { "lower", a => Null(a[1]) ? null : Text(a[1]).ToLowerInvariant() },
            { "replicate", a => Null(a[1], a[2]) ? null : Repeat(Text(a[1]), Long(a[2])) },
            { "space", a => Null(a[1]) ? null : Repeat(" ", Long(a[1])) },
            { "reverse", a => Null(a[1]) ? null : Reverse(Text(a[1])) },
            { "str", a => Str(a) },
            { "round", a => Null(a[1], a[2]) ? null : Round(a[1], (int)Long(a[2]), a.Length > 3 && !Null(a[3]) && Long(a[3]) != 0) },
            { "floor", a => Null(a[1]) ? null : a[1] is long ? a[1] : Math.Floor(Dbl(a[1])) },
            { "ceiling", a => Null(a[1]) ? null : a[1] is long ? a[1] : Math.Ceiling(Dbl(a[1])) },
            { "power", a => Null(a[1], a[2]) ? null : Power(a[1], Dbl(a[2])) },
            { "sign", a => Null(a[1]) ? null : a[1] is long l ? (object)(long)Math.Sign(l) : (double)Math.Sign(Dbl(a[1])) },
            { "sqrt", a => Null(a[1]) ? null : (object)Math.Sqrt(Dbl(a[1])) },
            { "getdate", a => new System.Data.SqlTypes.SqlDateTime(DateTime.Now).Value.ToString(SqlConv.DateFormat, inv) },   // datetime's 1/300 s, as a datetime parameter comes
            { "datepart", a => Null(a[2]) ? null : (object)DatePart(Text(a[1]), SqlConv.ToDate(a[2], -1)) },
            { "dateadd", a => Null(a[2], a[3]) ? null : DateAdd(Text(a[1]), Dbl(a[2]), SqlConv.ToDate(a[3], -1)).ToString(SqlConv.DateFormat, inv) },
            { "datediff", a => Null(a[2], a[3]) ? null : (object)DateDiff(Text(a[1]), SqlConv.ToDate(a[2], -1), SqlConv.ToDate(a[3], -1)) },
            { "newid", a => Guid.NewGuid().ToString("D").ToUpperInvariant() },
            { "convert", a => SqlConv.Convert(a[1], TypeInfo.Parse(Text(a[2])), Null(a[4]) ? null : TypeInfo.Parse(Text(a[4])), Null(a[3]) ? -1 : (int)Long(a[3])) },
            { "objid", a => ObjectId(Text(a[1]), Text(a[2]), (int)Long(a[3])) },
            { "objectproperty", a => ObjectProperty(a[1], a[2]) },
            { "isnumeric", a => IsNumeric(a[1]) },
            { "ascii", a => Null(a[1]) || Text(a[1]).Length == 0 ? null : (object)(long)Text(a[1])[0] },
            { "char", a => Null(a[1]) ? null : ((char)Long(a[1])).ToString() },
        };

        public override object Invoke(object[] args)
        {
            try
            {
                object r = table[(string)args[0]](args);
                return r ?? DBNull.Value;
            }
            catch (SqlErrorException e)
            {
                Pending = Pending ?? e;
            }
            catch (Exception e)
            {
                Pending = Pending ?? new SqlErrorException("Error in function " + args[0] + ": " + e.Message, 8116);
            }
            return DBNull.Value;
        }

        public static bool Has(string name)
        {
            return table.ContainsKey(name);
        }

        static bool Null(params object[] a)
        {
            foreach (object x in a)
            {
                if (x == null || x is DBNull)
                {
                    return true;
                }
            }
            return false;
        }

        static string Text(object v)
        {
            return SqlConv.ToText(v, null, -1);
        }

        static long Long(object v)
        {
            return v is long l ? l : (long)Math.Truncate(SqlConv.ToDouble(v, null));
        }

        static double Dbl(object v)
        {
            return SqlConv.ToDouble(v, null);
        }

        /// <summary>T-SQL +: joins two strings (or binaries), adds numbers, NULL when one side is NULL.</summary>
        static object Add(object a, object b)
        {
            if (Null(a, b))
            {
                return null;
            }
            if (a is string sa && b is string sb)
            {
                return sa + sb;
            }
            if (a is byte[] ba && b is byte[] bb)
            {
                var r = new byte[ba.Length + bb.Length];
                ba.CopyTo(r, 0);
                bb.CopyTo(r, ba.Length);
                return r;
            }
            if (a is long la && b is long lb)
            {
                return la + lb;
            }
            object na = a is string ? Number((string)a) : a;
            object nb = b is string ? Number((string)b) : b;
            if (na is long x && nb is long y)
            {
                return x + y;
            }
            return Dbl(na) + Dbl(nb);
        }

        static object Number(string s)
        {
            long l;
            if (long.TryParse(s.Trim(), NumberStyles.Integer, inv, out l))
            {
                return l;
            }
            return SqlConv.ToDouble(s, TypeInfo.Int);
        }

        /// <summary>T-SQL LIKE: % _ [abc] [a-z] [^a], an optional escape character, case-insensitive.</summary>
        static object Like(object value, object pattern, object escape)
        {
            if (Null(value, pattern))
            {
                return null;
            }
            string esc = Null(escape) ? "" : Text(escape);
            // The pattern always matches case-insensitively here, where SQL Server follows the
            // collation of the column or database.
            Regex re = likeCache.GetOrAdd(esc + "\u0001" + Text(pattern), k => new Regex(LikeRegex(Text(pattern), esc), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant));
            return re.IsMatch(Text(value)) ? 1L : 0L;
        }

        static string LikeRegex(string p, string esc)
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < p.Length; i++)
            {
                char c = p[i];
                if (esc.Length > 0 && c == esc[0] && i + 1 < p.Length)
                {
                    sb.Append(Regex.Escape(p[++i].ToString()));
                }
                else if (c == '%')
                {
                    sb.Append(".*");
                }
                else if (c == '_')
                {
                    sb.Append('.');
                }
                else if (c == '[' && p.IndexOf(']', i + 1) > i + 1)
                {
                    int end = p.IndexOf(']', i + 2);
                    string set = p.Substring(i + 1, end - i - 1);
                    i = end;
                    bool not = set.StartsWith("^") && set.Length > 1;
                    if (not)
                    {
                        set = set.Substring(1);
                    }
                    var cls = new StringBuilder(not ? "[^" : "[");
                    for (int j = 0; j < set.Length; j++)
                    {
                        if (set[j] == '-' && j > 0 && j < set.Length - 1)
                        {
                            cls.Append('-');
                        }
                        else
                        {
                            cls.Append(Regex.Escape(set[j].ToString()).Replace("]", "\\]").Replace("-", "\\-").Replace("^", "\\^"));
                        }
                    }
                    sb.Append(cls).Append(']');
                }
                else
                {
                    sb.Append(Regex.Escape(c.ToString()));
                }
            }
            return sb.Append('$').ToString();
        }

        static string Sub(string s, long start, long length)
        {
            if (length < 0)
            {
                throw new SqlErrorException("Invalid length parameter passed to the substring function.", 537);
            }
            long from = Math.Max(start, 1);
            long to = Math.Min(start + length, s.Length + 1);
            return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
        }

        static string Right(string s, long n)
        {
            if (n < 0)
            {
                throw new SqlErrorException("Invalid length parameter passed to the right function.", 536);
            }
            return n >= s.Length ? s : s.Substring(s.Length - (int)n);
        }

        static long CharIndex(string find, string s, long start)
        {
            if (find.Length == 0)
            {
                return 0;
            }
            int from = (int)Math.Max(start - 1, 0);
            if (from > s.Length)
            {
                return 0;
            }
            // CHARINDEX here, and REPLACE below, always compare case-insensitively, where SQL
            // Server follows the collation.
            return s.IndexOf(find, from, StringComparison.OrdinalIgnoreCase) + 1;
        }

        static string Replace(string s, string find, string with)
        {
            if (find.Length == 0)
            {
                return s;
            }
            var sb = new StringBuilder();
            int i = 0;
            while (true)
            {
                int j = s.IndexOf(find, i, StringComparison.OrdinalIgnoreCase);
                if (j < 0)
                {
                    break;
                }
                sb.Append(s, i, j - i).Append(with);
                i = j + find.Length;
            }
            return sb.Append(s, i, s.Length - i).ToString();
        }

        static string Repeat(string s, long n)
        {
            if (n < 0)
            {
                return null;
            }
            var sb = new StringBuilder();
            // There is no length cap here, unlike SQL Server, which cuts a REPLICATE result of a
            // non-max type at 8000 bytes.
            for (long i = 0; i < n; i++)
            {
                sb.Append(s);
            }
            return sb.ToString();
        }

        static string Reverse(string s)
        {
            char[] c = s.ToCharArray();
            Array.Reverse(c);
            return new string(c);
        }

        /// <summary>STR(number[, length[, decimals]]): right-aligned, '*' when it does not fit.</summary>
        static object Str(object[] a)
        {
            if (Null(a[1]))
            {
                return null;
            }
            int len = a.Length > 2 ? (int)Long(a[2]) : 10;
            int dec = a.Length > 3 ? (int)Long(a[3]) : 0;
            string s = Math.Round(Dbl(a[1]), Math.Min(dec, 15), MidpointRounding.AwayFromZero).ToString("F" + dec, inv);
            return s.Length > len ? new string('*', len) : s.PadLeft(len);
        }

        static object Round(object v, int digits, bool truncate)
        {
            if (v is long l)
            {
                if (digits >= 0)
                {
                    return l;
                }
                double f = Math.Pow(10, -digits);
                return (long)((truncate ? Math.Truncate(l / f) : Math.Round(l / f, MidpointRounding.AwayFromZero)) * f);
            }
            decimal d = (decimal)Dbl(v);
            if (digits >= 0)
            {
                int k = Math.Min(digits, 15);
                decimal p = (decimal)Math.Pow(10, k);
                return (double)(truncate ? Math.Truncate(d * p) / p : Math.Round(d, k, MidpointRounding.AwayFromZero));
            }
            decimal q = (decimal)Math.Pow(10, -digits);
            return (double)((truncate ? Math.Truncate(d / q) : Math.Round(d / q, MidpointRounding.AwayFromZero)) * q);
        }

        static object Power(object b, double e)
        {
            double r = Math.Pow(Dbl(b), e);
            return b is long ? (object)(long)r : r;
        }

        public static string Part(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new SqlErrorException("'" + p + "' is not a recognized datepart option.", 155);
            }
        }

        static long DatePart(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month + 2) / 3;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                // Sunday always counts as day 1 here, unlike SQL Server, where the weekday number
                // follows SET DATEFIRST.
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        static DateTime DateAdd(string part, double n, DateTime d)
        {
            int i = (int)Math.Truncate(n);
            switch (Part(part))
            {
                case "year": return d.AddYears(i);
                case "quarter": return d.AddMonths(3 * i);
                case "month": return d.AddMonths(i);
                case "dayofyear": case "day": case "weekday": return d.AddDays(i);
                case "week": return d.AddDays(7 * i);
                case "hour": return d.AddHours(i);
                case "minute": return d.AddMinutes(i);
                case "second": return d.AddSeconds(i);
                default: return d.AddMilliseconds(i);
            }
        }

        /// <summary>DATEDIFF counts the boundaries crossed between the two dates.</summary>
        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (Part(part))
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year - a.Year) * 4 + (b.Month + 2) / 3 - (a.Month + 2) / 3;
                case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "dayofyear": case "day": case "weekday": return (long)(b.Date - a.Date).TotalDays;
                case "week": return ((long)(b.Date - a.Date).TotalDays + (int)a.DayOfWeek - (int)b.DayOfWeek) / 7;
                case "hour": return Ticks(b, TimeSpan.TicksPerHour) - Ticks(a, TimeSpan.TicksPerHour);
                case "minute": return Ticks(b, TimeSpan.TicksPerMinute) - Ticks(a, TimeSpan.TicksPerMinute);
                case "second": return Ticks(b, TimeSpan.TicksPerSecond) - Ticks(a, TimeSpan.TicksPerSecond);
                default: return Ticks(b, TimeSpan.TicksPerMillisecond) - Ticks(a, TimeSpan.TicksPerMillisecond);
            }
        }

        static long Ticks(DateTime d, long unit)
        {
            return d.Ticks / unit;
        }

        /// <summary>The object id that sysobjects shows and OBJECT_ID returns: a stable hash, kind in the low bits.</summary>
        public static long ObjectId(string db, string name, int kind)
        {
            uint h = 2166136261;
            foreach (char c in (db + "." + name).ToLowerInvariant())
            {
                h = (h ^ c) * 16777619;
            }
            // The id comes from the names alone, so a dropped and recreated object keeps its id
            // here, whereas SQL Server assigns ids itself and a new object usually gets a new one.
            return (long)(h & 0x0FFFFFFF) * 4 + kind;
        }

        static object ObjectProperty(object id, object prop)
        {
            if (Null(id, prop))
            {
                return null;
            }
            switch (Text(prop).ToLowerInvariant())
            {
                case "isusertable": case "istable": return Long(id) % 4 == 1 ? 1L : 0L;
                case "isprocedure": return Long(id) % 4 == 2 ? 1L : 0L;
                case "isview": return Long(id) % 4 == 3 ? 1L : 0L;
                default: throw new SqlErrorException("stand-in does not support: OBJECTPROPERTY " + Text(prop));
            }
        }

        static object IsNumeric(object v)
        {
            if (Null(v))
            {
                return 0L;
            }
            double d;
            // Only what double.TryParse accepts counts as numeric here, whereas SQL Server's
            // ISNUMERIC also returns 1 for text such as '$' or ',' alone.
            return v is long || v is double || double.TryParse(Text(v).Trim(), NumberStyles.Float, inv, out d) ? 1L : 0L;
        }
    }
}
