// Stands in for SQL Server: the built-in functions, collations and LIKE of T-SQL, registered into SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// T-SQL functions and comparisons for SQLite; dates are kept as text "yyyy-MM-dd HH:mm:ss.fff".
    /// </summary>
    internal static class SqliteFunctions
    {
        #region Constants
        /// <summary>Collation of text columns: case-insensitive, trailing spaces ignored (SQL Server's default).</summary>
        public const string TextCollation = "TSQL_CI";

        /// <summary>Collation of date columns: compares as dates whatever the text form.</summary>
        public const string DateCollation = "TSQL_DATE";

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        #endregion

        #region Registration
        /// <summary>
        /// Registers every function and collation for the connections opened from now on.
        /// </summary>
        public static void Register()
        {
            foreach (var t in typeof(SqliteFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                if (typeof(SqliteFunction).IsAssignableFrom(t)) SqliteFunction.RegisterFunction(t);
        }
        #endregion

        #region Values
        /// <summary>Date as stored here.</summary>
        public static string FormatDate(DateTime d) { return d.ToString(DateFormat, Inv); }

        /// <summary>Whether a text is exactly in the stored date form.</summary>
        public static bool IsStoredDate(string s)
        {
            return s.Length == 23 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' && s[16] == ':' && s[19] == '.'
                   && char.IsDigit(s[0]) && char.IsDigit(s[22]);
        }

        /// <summary>
        /// Reads a date from a stored value: text in any usual form, or a number of days since 1900-01-01 (as SQL Server converts).
        /// </summary>
        public static bool TryDate(object v, out DateTime d)
        {
            d = default(DateTime);
            if (v is long || v is double) { d = Epoch1900.AddDays(Convert.ToDouble(v)); return true; }
            if (v is DateTime) { d = (DateTime)v; return true; }
            var s = v as string;
            if (s == null) return false;
            s = s.Trim();
            if (DateTime.TryParseExact(s, new[] { DateFormat, "yyyyMMdd", "yyyyMMdd HH:mm:ss" }, Inv, DateTimeStyles.None, out d)) return true;
            // Dates are read by invariant-culture rules whatever SET DATEFORMAT or SET LANGUAGE
            // says, so '01/02/2020' is always January 2, where SQL Server's reading depends on
            // those settings.
            return DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        private static bool TryNumber(object v, out double d)
        {
            d = 0;
            if (v is long || v is double) { d = Convert.ToDouble(v); return true; }
            var s = v as string;
            return s != null && double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d);
        }

        /// <summary>Text of a value as SQL Server converts it to nvarchar.</summary>
        public static string ToText(object v)
        {
            if (v is double) return ((double)v).ToString("R", Inv);
            if (v is byte[]) return Encoding.Unicode.GetString((byte[])v);
            return Convert.ToString(v, Inv);
        }

        private static object Arg(object a) { return a is DBNull ? null : a; }
        #endregion

        #region Collations
        /// <summary>Text: case-insensitive, trailing spaces ignored.</summary>
        [SqliteFunction(Name = TextCollation, FuncType = FunctionType.Collation)]
        private sealed class TextCompare : SqliteFunction
        {
            public override int Compare(string a, string b)
            {
                // Ordering is by upper-cased code units, so ORDER BY over punctuation or non-ASCII
                // letters can come out in another order than under SQL Server's case-insensitive
                // collations.
                return string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Dates: compared as dates (texts that are no date come after, compared as text).</summary>
        [SqliteFunction(Name = DateCollation, FuncType = FunctionType.Collation)]
        private sealed class DateCompare : SqliteFunction
        {
            public override int Compare(string a, string b)
            {
                if (IsStoredDate(a) && IsStoredDate(b)) return string.CompareOrdinal(a, b);
                DateTime da, db;
                bool ha = TryDate(a, out da), hb = TryDate(b, out db);
                if (ha && hb) return da.CompareTo(db);
                if (ha != hb) return ha ? -1 : 1;
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }
        #endregion

        #region LIKE
        private static readonly Dictionary<string, Regex> likeCache = new Dictionary<string, Regex>();

        /// <summary>
        /// T-SQL LIKE: % _ [set] [^set], case-insensitive, optional ESCAPE character.
        /// </summary>
        private static object Like(object[] args)
        {
            object pattern = Arg(args[0]), value = Arg(args[1]);
            if (pattern == null || value == null) return null;
            string esc = args.Length > 2 ? ToText(Arg(args[2])) : null;
            string p = ToText(pattern), key = p + "\u0001" + esc;
            Regex re;
            lock (likeCache)
            {
                if (!likeCache.TryGetValue(key, out re))
                {
                    var sb = new StringBuilder("^");
                    for (int i = 0; i < p.Length; i++)
                    {
                        char c = p[i];
                        if (!string.IsNullOrEmpty(esc) && c == esc[0] && i + 1 < p.Length) { sb.Append(Regex.Escape(p[++i].ToString())); continue; }
                        if (c == '%') sb.Append(".*");
                        else if (c == '_') sb.Append('.');
                        else if (c == '[' && p.IndexOf(']', i + 1) > i)
                        {
                            int end = p.IndexOf(']', i + 2 < p.Length && p[i + 1] == ']' ? i + 2 : i + 1);
                            string set = p.Substring(i + 1, end - i - 1);
                            bool neg = set.StartsWith("^", StringComparison.Ordinal);
                            if (neg) set = set.Substring(1);
                            sb.Append(neg ? "[^" : "[").Append(set.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]")).Append(']');
                            i = end;
                        }
                        else sb.Append(Regex.Escape(c.ToString()));
                    }
                    re = new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                    likeCache[key] = re;
                }
            }
            return re.IsMatch(ToText(value)) ? 1L : 0L;
        }

        [SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Like2 : SqliteFunction { public override object Invoke(object[] args) { return Like(args); } }

        [SqliteFunction(Name = "like", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class Like3 : SqliteFunction { public override object Invoke(object[] args) { return Like(args); } }
        #endregion

        #region Functions
        /// <summary>GETDATE(): local time.</summary>
        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class GetDate : SqliteFunction { public override object Invoke(object[] args) { return FormatDate(DateTime.Now); } }

        /// <summary>NEWID(): new uniqueidentifier (upper case, as SQL Server shows it).</summary>
        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        private sealed class NewId : SqliteFunction { public override object Invoke(object[] args) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

        /// <summary>DATEADD('part', n, date).</summary>
        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime d;
                double n;
                if (Arg(args[1]) == null || !TryDate(Arg(args[2]), out d) || !TryNumber(Arg(args[1]), out n)) return null;
                int i = (int)Math.Truncate(n);
                switch (ToText(args[0]).ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": return FormatDate(d.AddYears(i));
                    case "quarter": case "qq": case "q": return FormatDate(d.AddMonths(3 * i));
                    case "month": case "mm": case "m": return FormatDate(d.AddMonths(i));
                    case "week": case "wk": case "ww": return FormatDate(d.AddDays(7 * i));
                    case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": case "weekday": case "dw": return FormatDate(d.AddDays(i));
                    case "hour": case "hh": return FormatDate(d.AddHours(i));
                    case "minute": case "mi": case "n": return FormatDate(d.AddMinutes(i));
                    case "second": case "ss": case "s": return FormatDate(d.AddSeconds(i));
                    case "millisecond": case "ms": return FormatDate(d.AddMilliseconds(i));
                    // An unknown datepart gives NULL here, where SQL Server rejects the statement
                    // with an error.
                    default: return null;
                }
            }
        }

        /// <summary>CONVERT('type', value [, style]) (CAST to date types comes here too).</summary>
        [SqliteFunction(Name = "CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object v = Arg(args[1]);
                if (v == null) return null;
                string type = ToText(args[0]).ToLowerInvariant();
                int style = args.Length > 2 && Arg(args[2]) != null ? Convert.ToInt32(args[2], Inv) : 0;
                DateTime d;
                double n;
                switch (type)
                {
                    case "int": case "bigint": case "smallint": case "tinyint": case "bit":
                        if (!TryNumber(v, out n)) return null;
                        // Text such as '1.5' converts to 1 here, and text that is no number gives
                        // NULL; SQL Server fails both conversions to an integer type with a
                        // conversion error.
                        return type == "bit" ? (n != 0 ? 1L : 0L) : (long)Math.Truncate(n);
                    case "float": case "real": case "decimal": case "numeric": case "money":
                        return TryNumber(v, out n) ? (object)n : null;
                    case "datetime": case "smalldatetime": case "datetime2": case "date":
                        if (!TryDate(v, out d)) return null;
                        return FormatDate(type == "date" ? d.Date : d);
                    case "varbinary": case "binary": case "image":
                        // Text always becomes its UTF-16 bytes here; SQL Server gives UTF-16 bytes
                        // only for nvarchar and code-page bytes for varchar.
                        return v is byte[] ? v : Encoding.Unicode.GetBytes(ToText(v));
                    default:
                        if (style != 0 && v is string && TryDate(v, out d))
                        {
                            switch (style)
                            {
                                case 101: return d.ToString("MM/dd/yyyy", Inv);
                                case 103: return d.ToString("dd/MM/yyyy", Inv);
                                case 108: return d.ToString("HH:mm:ss", Inv);
                                case 111: return d.ToString("yyyy/MM/dd", Inv);
                                case 112: return d.ToString("yyyyMMdd", Inv);
                                case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                                case 121: return d.ToString(DateFormat, Inv);
                                case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                                case 23: return d.ToString("yyyy-MM-dd", Inv);
                            }
                        }
                        // Without a style, or with a style not listed above, a date keeps the
                        // stored form 'yyyy-MM-dd HH:mm:ss.fff'; SQL Server's style 0 gives 'mon
                        // dd yyyy hh:miAM' and an unknown style raises an error.
                        return ToText(v);
                }
            }
        }

        /// <summary>YEAR(date).</summary>
        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Year : SqliteFunction { public override object Invoke(object[] args) { DateTime d; return TryDate(Arg(args[0]), out d) ? (object)(long)d.Year : null; } }

        /// <summary>MONTH(date).</summary>
        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Month : SqliteFunction { public override object Invoke(object[] args) { DateTime d; return TryDate(Arg(args[0]), out d) ? (object)(long)d.Month : null; } }

        /// <summary>DAY(date).</summary>
        [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Day : SqliteFunction { public override object Invoke(object[] args) { DateTime d; return TryDate(Arg(args[0]), out d) ? (object)(long)d.Day : null; } }

        /// <summary>LEN(text): length without trailing spaces.</summary>
        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Len : SqliteFunction { public override object Invoke(object[] args) { var v = Arg(args[0]); return v == null ? null : (object)(long)ToText(v).TrimEnd(' ').Length; } }

        /// <summary>CHARINDEX(find, text [, start]): 1-based position, 0 when missing (case-insensitive).</summary>
        [SqliteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object f = Arg(args[0]), s = Arg(args[1]);
                if (f == null || s == null) return null;
                int start = args.Length > 2 && Arg(args[2]) != null ? Math.Max(1, Convert.ToInt32(args[2], Inv)) : 1;
                string text = ToText(s);
                if (start > text.Length) return 0L;
                return (long)(text.IndexOf(ToText(f), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        /// <summary>SPACE(n).</summary>
        [SqliteFunction(Name = "SPACE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Space : SqliteFunction { public override object Invoke(object[] args) { var v = Arg(args[0]); return v == null ? null : new string(' ', Math.Max(0, Convert.ToInt32(v, Inv))); } }

        /// <summary>ISNUMERIC(value).</summary>
        [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class IsNumeric : SqliteFunction { public override object Invoke(object[] args) { double n; return TryNumber(Arg(args[0]), out n) ? 1L : 0L; } }

        /// <summary>LEFT(text, n).</summary>
        [SqliteFunction(Name = "TSQL_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object s = Arg(args[0]), n = Arg(args[1]);
                if (s == null || n == null) return null;
                string text = ToText(s);
                // A negative length gives an empty text here, while SQL Server's LEFT raises an
                // invalid length error.
                return text.Substring(0, Math.Max(0, Math.Min(text.Length, Convert.ToInt32(n, Inv))));
            }
        }

        /// <summary>RIGHT(text, n).</summary>
        [SqliteFunction(Name = "TSQL_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Right : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object s = Arg(args[0]), n = Arg(args[1]);
                if (s == null || n == null) return null;
                string text = ToText(s);
                // A negative length gives an empty text here, while SQL Server's RIGHT raises an
                // invalid length error.
                int len = Math.Max(0, Math.Min(text.Length, Convert.ToInt32(n, Inv)));
                return text.Substring(text.Length - len);
            }
        }

        /// <summary>
        /// a + b as SQL Server does it: numbers add, texts join, a date plus a number moves by days, NULL gives NULL.
        /// </summary>
        private static object AddOrSubtract(object[] args, int sign)
        {
            object a = Arg(args[0]), b = Arg(args[1]);
            if (a == null || b == null) return null;
            if (a is long && b is long) return (long)a + sign * (long)b;
            bool aText = a is string, bText = b is string;
            double x, y;
            DateTime d;
            if (sign > 0 && aText && bText) return (string)a + (string)b;
            if (sign > 0 && (a is byte[] || b is byte[])) return Concat(a, b);
            if (TryNumber(a, out x) && TryNumber(b, out y))
            {
                double r = x + sign * y;
                return !(a is double || b is double) && r == Math.Floor(r) && Math.Abs(r) < long.MaxValue && !(aText && ((string)a).Contains(".")) && !(bText && ((string)b).Contains(".")) ? (object)(long)r : r;
            }
            if (aText && TryNumber(b, out y) && TryDate(a, out d)) return FormatDate(d.AddDays(sign * y));
            if (bText && sign > 0 && TryNumber(a, out x) && TryDate(b, out d)) return FormatDate(d.AddDays(x));
            // Text that is no number plus a number is joined as text here, and subtracting such
            // values gives NULL; SQL Server converts the text to the number's type and fails with
            // a conversion error in both cases.
            return sign > 0 ? ToText(a) + ToText(b) : null;
        }

        private static byte[] Concat(object a, object b)
        {
            byte[] x = a as byte[] ?? Encoding.Unicode.GetBytes(ToText(a)), y = b as byte[] ?? Encoding.Unicode.GetBytes(ToText(b));
            var r = new byte[x.Length + y.Length];
            Buffer.BlockCopy(x, 0, r, 0, x.Length);
            Buffer.BlockCopy(y, 0, r, x.Length, y.Length);
            return r;
        }

        [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Add : SqliteFunction { public override object Invoke(object[] args) { return AddOrSubtract(args, 1); } }

        [SqliteFunction(Name = "TSQL_SUB", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Sub : SqliteFunction { public override object Invoke(object[] args) { return AddOrSubtract(args, -1); } }
        #endregion
    }
}
