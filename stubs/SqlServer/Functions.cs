// Stands in for Microsoft SQL Server: the T-SQL built-in functions the callers use, added to each
// SQLite connection. Dates are kept as text, "yyyy-MM-dd HH:mm:ss.fff".
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Register(SqliteConnection conn, string database)
        {
            conn.CreateFunction("getdate", (object[] a) => (object)DateTime.Now.ToString(DateTimeFormat, Inv), false);
            conn.CreateFunction("sysdatetime", (object[] a) => (object)DateTime.Now.ToString(DateTimeFormat, Inv), false);
            conn.CreateFunction("getutcdate", (object[] a) => (object)DateTime.UtcNow.ToString(DateTimeFormat, Inv), false);
            conn.CreateFunction("db_name", (object[] a) => (object)database, true);
            conn.CreateFunction("newid", (object[] a) => (object)Guid.NewGuid().ToString().ToUpperInvariant(), false);
            // Gives fixed answers for three property names and null for any other, where SQL
            // Server reports the running instance and knows many more properties.
            conn.CreateFunction("serverproperty", (object[] a) => ServerProperty(Str(a[0])), true);
            conn.CreateFunction("len", (object[] a) => IsNull(a[0]) ? null : (object)(long)Str(a[0]).TrimEnd(' ').Length, true);
            // Every string counts two bytes per character, as for nvarchar, where SQL Server gives
            // one byte per character for varchar and char.
            conn.CreateFunction("datalength", (object[] a) => IsNull(a[0]) ? null : (object)(long)(a[0] is byte[] b ? b.Length : Str(a[0]).Length * 2), true);
            conn.CreateFunction("charindex", (object[] a) => CharIndex(a), true);
            conn.CreateFunction("dateadd", (object[] a) => DateAdd(a), true);
            conn.CreateFunction("datediff", (object[] a) => DateDiff(a), true);
            conn.CreateFunction("datepart", (object[] a) => DatePart(Str(a[0]), a[1]), true);
            conn.CreateFunction("year", (object[] a) => DatePart("yy", a[0]), true);
            conn.CreateFunction("month", (object[] a) => DatePart("mm", a[0]), true);
            conn.CreateFunction("day", (object[] a) => DatePart("dd", a[0]), true);
            conn.CreateFunction("tsql_convert", (object[] a) => Convert(Str(a[0]), a[1]), true);
        }

        static bool IsNull(object v) { return v == null || v is DBNull; }

        static string Str(object v) { return IsNull(v) ? null : System.Convert.ToString(v, Inv); }

        static object ServerProperty(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "engineedition": return 3L;
                case "productversion": return "15.0.2000.5";
                case "edition": return "Developer Edition";
                default: return null;
            }
        }

        static object CharIndex(object[] a)
        {
            if (IsNull(a[0]) || IsNull(a[1])) return null;
            int start = a.Length > 2 && !IsNull(a[2]) ? Math.Max(1, System.Convert.ToInt32(a[2])) : 1;
            string s = Str(a[1]);
            if (start > s.Length) return 0L;
            return (long)(s.IndexOf(Str(a[0]), start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }

        /// <summary>A stored or given value as a date and time, or null when it is none.</summary>
        public static DateTime? ToDateTime(object v)
        {
            if (IsNull(v)) return null;
            if (v is DateTime d) return d;
            if (v is long || v is double) return new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(v));
            DateTime r;
            string s = Str(v).Trim();
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out r)) return r;
            if (DateTime.TryParseExact(s, new[] { "yyyyMMdd", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss" }, Inv, DateTimeStyles.None, out r)) return r;
            return null;
        }

        static object DateAdd(object[] a)
        {
            DateTime? d = ToDateTime(a[2]);
            if (d == null || IsNull(a[1])) return null;
            double n = System.Convert.ToDouble(a[1], Inv);
            DateTime v;
            switch (Part(Str(a[0])))
            {
                case "year": v = d.Value.AddYears((int)n); break;
                case "quarter": v = d.Value.AddMonths(3 * (int)n); break;
                case "month": v = d.Value.AddMonths((int)n); break;
                case "week": v = d.Value.AddDays(7 * (int)n); break;
                case "hour": v = d.Value.AddHours((int)n); break;
                case "minute": v = d.Value.AddMinutes((int)n); break;
                case "second": v = d.Value.AddSeconds((int)n); break;
                case "millisecond": v = d.Value.AddMilliseconds((int)n); break;
                default: v = d.Value.AddDays((int)n); break;
            }
            return v.ToString(DateTimeFormat, Inv);
        }

        static object DateDiff(object[] a)
        {
            DateTime? x = ToDateTime(a[1]), y = ToDateTime(a[2]);
            if (x == null || y == null) return null;
            DateTime p = x.Value, q = y.Value;
            switch (Part(Str(a[0])))
            {
                // Quarter and week fall to the day count here, where SQL Server counts the quarter
                // and week boundaries crossed.
                case "year": return (long)(q.Year - p.Year);
                case "month": return (long)((q.Year - p.Year) * 12 + q.Month - p.Month);
                case "hour": return (long)(new DateTime(q.Year, q.Month, q.Day, q.Hour, 0, 0) - new DateTime(p.Year, p.Month, p.Day, p.Hour, 0, 0)).TotalHours;
                case "minute": return (long)(q.AddSeconds(-q.Second).AddMilliseconds(-q.Millisecond) - p.AddSeconds(-p.Second).AddMilliseconds(-p.Millisecond)).TotalMinutes;
                case "second": return (long)(q.AddMilliseconds(-q.Millisecond) - p.AddMilliseconds(-p.Millisecond)).TotalSeconds;
                case "millisecond": return (long)(q - p).TotalMilliseconds;
                default: return (long)(q.Date - p.Date).TotalDays;
            }
        }

        static object DatePart(string part, object value)
        {
            DateTime? d = ToDateTime(value);
            if (d == null) return null;
            // Quarter, week, day of year and millisecond fall to the day of the month here, where
            // SQL Server returns the part asked for.
            switch (Part(part))
            {
                case "year": return (long)d.Value.Year;
                case "month": return (long)d.Value.Month;
                case "hour": return (long)d.Value.Hour;
                case "minute": return (long)d.Value.Minute;
                case "second": return (long)d.Value.Second;
                case "weekday": return (long)d.Value.DayOfWeek + 1;
                default: return (long)d.Value.Day;
            }
        }

        static string Part(string p)
        {
            switch ((p ?? "").Trim('\'').ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "wk": case "ww": case "week": return "week";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                case "dw": case "weekday": return "weekday";
                default: return "day";
            }
        }

        /// <summary>CONVERT(type, value) and CAST(value AS type).</summary>
        static object Convert(string type, object v)
        {
            if (IsNull(v)) return null;
            string t = type.ToLowerInvariant();
            int paren = t.IndexOf('(');
            if (paren >= 0) t = t.Substring(0, paren);
            // A blank string converts to zero, or to 1900-01-01 for a date.
            if (v is string blank && blank.Trim().Length == 0 && t.Trim() != "time" && !t.Contains("char") && !t.Contains("text")) v = 0L;
            switch (t.Trim())
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    // A numeric string with a fraction, such as '1.5', truncates to 1 here, where
                    // SQL Server refuses to convert it to an integer type.
                    return v is string s1 ? (object)(long)decimal.Parse(s1.Trim(), NumberStyles.Float, Inv) : (long)System.Convert.ToDouble(v, Inv);
                case "bit":
                    // Any string but "1" or "true" gives 0. SQL Server gives 1 for '2' and raises
                    // a conversion error for a string it cannot read.
                    return v is string s2 ? (s2.Trim() == "1" || s2.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : 0L) : (System.Convert.ToDouble(v, Inv) != 0 ? 1L : 0L);
                case "float": case "real": case "decimal": case "numeric": case "money":
                    return System.Convert.ToDouble(v, Inv);
                case "date":
                    return ToDateTime(v)?.ToString("yyyy-MM-dd", Inv);
                case "datetime": case "datetime2": case "smalldatetime":
                    return ToDateTime(v)?.ToString(DateTimeFormat, Inv);
                case "time":
                    return ToDateTime(v)?.ToString("HH:mm:ss", Inv);
                default:
                    return Str(v);
            }
        }
    }
}
