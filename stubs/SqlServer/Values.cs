// Stand-in for SQL Server (see Program.cs): values between SQL Server and SQLite: parameters in, typed results out, T-SQL conversions (CAST/CONVERT)
// and the T-SQL functions SQLite lacks, registered on each connection.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Converts values between CLR parameters, SQLite storage and typed result columns the way
    /// T-SQL CAST/CONVERT would, and registers tsql_cast, LEN and SERVERPROPERTY as SQLite
    /// functions on a connection.
    /// </summary>
    static class Functions
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";   // the one form dates take in SQLite
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Register(SqliteConnection c)
        {
            c.CreateFunction<object, string, object, long, object>("tsql_cast", (v, type, style, tr) => Cast(v, TSql.ParseType(type), style, tr != 0), true);
            c.CreateFunction<object, object>("LEN", v => Nil(v) ? null : (object)(long)Str(v).TrimEnd(' ').Length, true);
            // Only EngineEdition gives a value, the fixed 3; every other property gives null here,
            // whereas SQL Server answers many properties such as ProductVersion.
            c.CreateFunction<string, object>("SERVERPROPERTY", p => p == "EngineEdition" ? 3L : (object)null);
        }

        static bool Nil(object v) => v == null || v is DBNull;
        static string Str(object v) => v is string s ? s : v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);

        // The input forms of CONVERT(datetime, text, style) for the script's styles 101 and 105 (120 is ISO).
        static string[] StyleFormats(long style)
        {
            switch (style % 100)
            {
                case 1: return new[] { "M/d/yyyy", "M/d/yy" };
                case 5: return new[] { "d-M-yyyy", "d-M-yy" };
                // Styles other than 1/101 and 5/105 get no formats and fall through to the ISO and
                // general parse, unlike SQL Server, which reads each style its own way.
                default: return new string[0];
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
                // Decimals become double here, so digits beyond double precision are lost, unlike
                // SQL Server's exact decimal.
                case decimal m: return (double)m;
                case string _: case byte[] _: return v;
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
                case SqlType.Int:
                    if (v is long) return v;
                    if (v is double d) return (long)Math.Truncate(d);
                    if (v is string s && long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var l)) return l;
                    break;
                case SqlType.Bit:
                    if (v is long || v is double) return Convert.ToDouble(v) != 0 ? 1L : 0L;
                    break;
                case SqlType.Decimal:
                    if (v is long) return Convert.ToDouble(v);
                    if (v is double dd) return Math.Round(dd, c.Scale, MidpointRounding.AwayFromZero);
                    if (v is string ds && decimal.TryParse(ds.Trim(), NumberStyles.Float, Inv, out var m)) return (double)Math.Round(m, c.Scale, MidpointRounding.AwayFromZero);
                    break;
                case SqlType.NVarChar: return Str(v);
                case SqlType.DateTime:
                    if (TryDate(v, style, out var dt)) return dt.ToString(DateFormat, Inv);
                    if (tryOnly) return null;
                    throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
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
                case SqlType.Int:
                    {
                        var l = (long)Cast(v, c, null, false);
                        try { return checked((int)l); }
                        catch (OverflowException) { throw new SqlError("Arithmetic overflow error converting expression to data type int.", 8115); }
                    }
                case SqlType.Bit: return (long)Cast(v, c, null, false) != 0;
                case SqlType.Decimal:
                    {
                        decimal m = v is long l ? l : v is double d ? (decimal)d : decimal.TryParse(Str(v), NumberStyles.Float, Inv, out var p) ? p : throw Failed(v, c);
                        return Math.Round(m, c.Scale, MidpointRounding.AwayFromZero);
                    }
                case SqlType.NVarChar: return Str(v);
                case SqlType.DateTime:
                    if (TryDate(v, null, out var dt)) return dt;
                    throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
                default: return v;
            }
        }
    }
}
