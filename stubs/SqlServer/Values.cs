// Values between SQL Server and SQLite: parameters in, typed results out, T-SQL conversions (CAST/CONVERT)
// and the T-SQL functions SQLite lacks, registered on each connection.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";   // the one form dates take in SQLite
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Register(SqliteConnection c)
        {
            c.CreateFunction<object, string, object, long, object>("tsql_cast", (v, type, style, tr) => Cast(v, TSql.ParseType(type), style, tr != 0), true);
            c.CreateFunction<object, object>("LEN", v => Nil(v) ? null : (object)(long)Str(v).TrimEnd(' ').Length, true);
            c.CreateFunction<object, object, object>("CHARINDEX", (a, b) => CharIndex(a, b, 1L), true);
            c.CreateFunction<object, object, object, object>("CHARINDEX", CharIndex, true);
            c.CreateFunction<object, object, object>("tsql_left", (s, n) => Nil(s) || Nil(n) ? null : new string(Str(s).Take((int)Convert.ToInt64(n)).ToArray()), true);
            c.CreateFunction<object, object, object>("tsql_right", (s, n) => Nil(s) || Nil(n) ? null : Str(s).Substring(Math.Max(0, Str(s).Length - (int)Convert.ToInt64(n))), true);
            c.CreateFunction<object, object, object>("REPLICATE", (s, n) => Nil(s) || Nil(n) ? null : string.Concat(Enumerable.Repeat(Str(s), (int)Math.Max(0, Convert.ToInt64(n)))), true);
            c.CreateFunction<object, object>("SPACE", n => Nil(n) ? null : new string(' ', (int)Math.Max(0, Convert.ToInt64(n))), true);
            c.CreateFunction<object, object>("REVERSE", s => Nil(s) ? null : new string(Str(s).Reverse().ToArray()), true);
            c.CreateFunction<object>("NEWID", () => Guid.NewGuid().ToString());
            c.CreateFunction<string, object>("SERVERPROPERTY", p =>
                p == "EngineEdition" ? 3L : p == "ProductVersion" ? "11.0.2100.60" : p == "Edition" ? "Enterprise Edition" : p == "ProductLevel" ? "RTM" : (object)null);
            c.CreateFunction<object, object>("YEAR", d => Date(d, x => (long)x.Year), true);
            c.CreateFunction<object, object>("MONTH", d => Date(d, x => (long)x.Month), true);
            c.CreateFunction<object, object>("DAY", d => Date(d, x => (long)x.Day), true);
            c.CreateFunction<string, object, object>("DATEPART", (p, d) => Date(d, x => DatePart(p, x)), true);
            c.CreateFunction<string, object, object>("DATENAME", (p, d) => Date(d, x =>
                Part(p) == "month" ? x.ToString("MMMM", Inv) : Part(p) == "weekday" ? x.DayOfWeek.ToString() : (object)DatePart(p, x).ToString(Inv)), true);
            c.CreateFunction<string, object, object, object>("DATEADD", (p, n, d) => Nil(n) ? null : Date(d, x => DateAdd(p, Convert.ToInt64(n), x).ToString(DateFormat, Inv)), true);
            c.CreateFunction<string, object, object, object>("DATEDIFF", (p, a, b) => Date(a, x => Date(b, y => DateDiff(p, x, y))), true);
        }

        static bool Nil(object v) => v == null || v is DBNull;
        static string Str(object v) => v is string s ? s : v is double d ? d.ToString("R", Inv) : v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, Inv);
        static object Date(object v, Func<DateTime, object> f) => TryDate(v, null, out var d) ? f(d) : null;

        static object CharIndex(object find, object s, object start)
        {
            if (Nil(find) || Nil(s)) return null;
            int from = Nil(start) ? 0 : Math.Max(0, (int)Convert.ToInt64(start) - 1);
            var str = Str(s);
            if (from > str.Length) return 0L;
            return (long)(str.IndexOf(Str(find), from, StringComparison.OrdinalIgnoreCase) + 1);
        }

        static string Part(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "yy": case "yyyy": return "year";
                case "qq": case "q": return "quarter";
                case "mm": case "m": return "month";
                case "dy": case "y": return "dayofyear";
                case "dd": case "d": return "day";
                case "wk": case "ww": return "week";
                case "dw": case "w": return "weekday";
                case "hh": return "hour";
                case "mi": case "n": return "minute";
                case "ss": case "s": return "second";
                case "ms": return "millisecond";
                default: return p.ToLowerInvariant();
            }
        }

        static long DatePart(string p, DateTime d)
        {
            switch (Part(p))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                case "week": return Inv.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: throw new SqlError("'" + p + "' is not a recognized datepart option.", 155);
            }
        }

        static DateTime DateAdd(string p, long n, DateTime d)
        {
            switch (Part(p))
            {
                case "year": return d.AddYears((int)n);
                case "quarter": return d.AddMonths((int)n * 3);
                case "month": return d.AddMonths((int)n);
                case "dayofyear": case "day": case "weekday": return d.AddDays(n);
                case "week": return d.AddDays(7 * n);
                case "hour": return d.AddHours(n);
                case "minute": return d.AddMinutes(n);
                case "second": return d.AddSeconds(n);
                case "millisecond": return d.AddMilliseconds(n);
                default: throw new SqlError("'" + p + "' is not a recognized dateadd option.", 155);
            }
        }

        static object DateDiff(string p, DateTime a, DateTime b)
        {
            DateTime Trunc(DateTime d, long ticks) => new DateTime(d.Ticks / ticks * ticks);
            switch (Part(p))
            {
                case "year": return (long)(b.Year - a.Year);
                case "quarter": return (long)(b.Year * 4 + (b.Month - 1) / 3 - a.Year * 4 - (a.Month - 1) / 3);
                case "month": return (long)(b.Year * 12 + b.Month - a.Year * 12 - a.Month);
                case "dayofyear": case "day": case "weekday": return (long)(b.Date - a.Date).TotalDays;
                case "week": return (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours;
                case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes;
                case "second": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds;
                case "millisecond": return (long)(b - a).TotalMilliseconds;
                default: throw new SqlError("'" + p + "' is not a recognized datediff option.", 155);
            }
        }

        static string[] StyleFormats(long style)
        {
            switch (style % 100)
            {
                case 1: return new[] { "M/d/yyyy", "M/d/yy" };
                case 2: return new[] { "yyyy.M.d", "yy.M.d" };
                case 3: return new[] { "d/M/yyyy", "d/M/yy" };
                case 4: return new[] { "d.M.yyyy", "d.M.yy" };
                case 5: return new[] { "d-M-yyyy", "d-M-yy" };
                case 10: return new[] { "M-d-yyyy", "M-d-yy" };
                case 11: return new[] { "yyyy/M/d", "yy/M/d" };
                case 12: return new[] { "yyyyMMdd", "yyMMdd" };
                default: return new string[0];
            }
        }

        static string StyleOut(long style)
        {
            switch (style)
            {
                case 101: return "MM/dd/yyyy"; case 102: return "yyyy.MM.dd"; case 103: return "dd/MM/yyyy"; case 104: return "dd.MM.yyyy";
                case 105: return "dd-MM-yyyy"; case 110: return "MM-dd-yyyy"; case 111: return "yyyy/MM/dd"; case 112: return "yyyyMMdd";
                case 108: return "HH:mm:ss"; case 23: return "yyyy-MM-dd"; case 120: case 20: return "yyyy-MM-dd HH:mm:ss";
                case 126: case 127: return "yyyy-MM-ddTHH:mm:ss.fff";
                case 121: case 21: case 25: return DateFormat;
                default: return null;
            }
        }

        static readonly string[] Iso = { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss" };

        public static bool TryDate(object v, object style, out DateTime d)
        {
            d = default;
            if (v is string s)
            {
                s = s.Trim();
                if (style is long st)
                {
                    var f = StyleFormats(st);
                    var all = f.Concat(f.SelectMany(x => new[] { x + " H:mm:ss", x + " H:mm", x + " H:mm:ss.FFFFFFF", x + " h:mm:ss tt", x + " h:mm tt" })).ToArray();
                    if (all.Length > 0 && DateTime.TryParseExact(s, all, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
                }
                return DateTime.TryParseExact(s, Iso, Inv, DateTimeStyles.AllowWhiteSpaces, out d) || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
            }
            if (v is long || v is double) { d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v)); return true; }
            return false;
        }

        // A CLR value (parameter or TVP cell) as SQLite stores it.
        public static object ToDb(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, Inv);
                case DateTimeOffset o: return o.DateTime.ToString(DateFormat, Inv);
                case Guid g: return g.ToString();
                case decimal m: return (double)m;
                case float f: return (double)f;
                case double _: case string _: case byte[] _: return v;
                case TimeSpan ts: return ts.ToString();
                default: return Convert.ToInt64(v, Inv);
            }
        }

        static SqlError Failed(object v, Column c) => new SqlError("Conversion failed when converting the " + (v is string ? "nvarchar" : v is double ? "float" : "int")
            + " value '" + Str(v) + "' to data type " + c.Type.ToString().ToLowerInvariant() + ".", 245);

        // T-SQL CAST/CONVERT of a SQLite value to type c (the result again as SQLite stores it).
        public static object Cast(object v, Column c, object style, bool tryOnly)
        {
            if (Nil(v)) return null;
            if (c == null) return v;
            if (style is DBNull) style = null;
            switch (c.Type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt:
                    if (v is long) return v;
                    if (v is double d) return (long)Math.Truncate(d);
                    if (v is string s && long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l)) return l;
                    break;
                case SqlType.Bit:
                    if (v is long || v is double) return Convert.ToDouble(v) != 0 ? 1L : 0L;
                    if (v is string b)
                    {
                        b = b.Trim();
                        if (b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (b == "0" || b.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    }
                    break;
                case SqlType.Decimal: case SqlType.Money:
                    if (v is long) return Convert.ToDouble(v);
                    if (v is double dd) return Math.Round(dd, c.Scale, MidpointRounding.AwayFromZero);
                    if (v is string ds && decimal.TryParse(ds.Trim(), NumberStyles.Float, Inv, out var m)) return (double)Math.Round(m, c.Scale, MidpointRounding.AwayFromZero);
                    break;
                case SqlType.Float: case SqlType.Real:
                    if (v is long || v is double) return Convert.ToDouble(v);
                    if (v is string fs && double.TryParse(fs.Trim(), NumberStyles.Float, Inv, out var fd)) return fd;
                    break;
                case SqlType.NVarChar: case SqlType.VarChar:
                    if (style is long st && StyleOut(st) is string fmt && TryDate(v is string ? v : null, null, out var sd)) return sd.ToString(fmt, Inv);
                    return Str(v);
                case SqlType.DateTime: case SqlType.DateTime2: case SqlType.Date:
                    if (TryDate(v, style, out var dt)) return (c.Type == SqlType.Date ? dt.Date : dt).ToString(DateFormat, Inv);
                    if (tryOnly) return null;
                    throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
                case SqlType.UniqueIdentifier:
                    if (v is string gs && Guid.TryParse(gs, out var g)) return g.ToString();
                    if (v is byte[] gb && gb.Length == 16) return new Guid(gb).ToString();
                    break;
                case SqlType.VarBinary:
                    return v is string bs ? Encoding.UTF8.GetBytes(bs) : v;
                default: return v;
            }
            if (tryOnly) return null;
            throw Failed(v, c);
        }

        // A SQLite value as the CLR value of a result column of type c.
        public static object FromDb(object v, Column c)
        {
            if (Nil(v)) return null;
            switch (c.Type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt:
                    {
                        var l = (long)Cast(v, c, null, false);
                        try
                        {
                            return c.Type == SqlType.Int ? checked((int)l) : c.Type == SqlType.SmallInt ? checked((short)l) : c.Type == SqlType.TinyInt ? (object)checked((byte)l) : l;
                        }
                        catch (OverflowException) { throw new SqlError("Arithmetic overflow error converting expression to data type " + c.Type.ToString().ToLowerInvariant() + ".", 8115); }
                    }
                case SqlType.Bit: return (long)Cast(v, c, null, false) != 0;
                case SqlType.Decimal: case SqlType.Money:
                    {
                        decimal m = v is long l ? l : v is double d ? (decimal)d : decimal.TryParse(Str(v), NumberStyles.Float, Inv, out var p) ? p : throw Failed(v, c);
                        return Math.Round(m, c.Scale, MidpointRounding.AwayFromZero);
                    }
                case SqlType.Float: return Convert.ToDouble(Cast(v, c, null, false));
                case SqlType.Real: return (float)Convert.ToDouble(Cast(v, c, null, false));
                case SqlType.NVarChar: case SqlType.VarChar: return Str(v);
                case SqlType.DateTime: case SqlType.DateTime2: case SqlType.Date:
                    if (TryDate(v, null, out var dt)) return c.Type == SqlType.Date ? dt.Date : dt;
                    throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
                case SqlType.UniqueIdentifier: return Guid.Parse((string)Cast(v, c, null, false));
                case SqlType.VarBinary: return v is byte[] ? v : Encoding.UTF8.GetBytes(Str(v));
                default: return v;
            }
        }
    }
}
