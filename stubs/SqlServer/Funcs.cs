// Part of the SQL Server stand-in: value conversions and the T-SQL functions registered in SQLite.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

static class Funcs
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static long rowVersion;
    public static bool IsNull(object v) => v is null or DBNull;
    public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
    public static string Str(object v) => v switch
    {
        null or DBNull => null,
        double d => d.ToString("R", Inv),
        float f => f.ToString(Inv),
        byte[] b => Encoding.Unicode.GetString(b),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString()
    };

    public static DateTime ToDate(object v) => v switch
    {
        string s => DateTime.Parse(s.Trim(), Inv, DateTimeStyles.AllowWhiteSpaces),
        DateTime d => d,
        _ => new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv))
    };

    static object Num(object v)
    {
        if (v is not string s) return v is bool b ? (b ? 1L : 0L) : v;
        s = s.Trim();
        if (long.TryParse(s, NumberStyles.Integer, Inv, out var l)) return l;
        if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) return d;
        // Any string that is not a number raises error 245 naming int, even when the target is
        // float or decimal; for those SQL Server reports error 8114 instead.
        throw new SqlErr(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int.");
    }

    // Converts a value to a T-SQL type, as CAST/CONVERT and variable assignment do.
    public static object Conv(SqlType t, object v, int style = 0)
    {
        if (IsNull(v)) return null;
        if (t == null) return v;
        // The style argument is never read, so CONVERT gives the same text for every style.
        // Decimal results come back as double and are not checked against P. SQL Server formats by
        // style, keeps the exact decimal and raises an overflow.
        switch (t.Kind)
        {
            case "bit": return Convert.ToDouble(v is string s && bool.TryParse(s, out var bb) ? (bb ? 1 : 0) : Num(v), Inv) != 0 ? 1L : 0L;
            case "int": case "bigint": case "smallint": case "tinyint":
                // A string such as '1.5' is truncated to 1 here, and values outside the target
                // type's range are kept. SQL Server fails on both.
                var n = Num(v); return n is double d ? (long)Math.Truncate(d) : Convert.ToInt64(n, Inv);
            case "float": case "real": return Convert.ToDouble(Num(v), Inv);
            case "decimal": return (double)Math.Round(Convert.ToDecimal(Num(v), Inv), t.S, MidpointRounding.AwayFromZero);
            case "datetime": return v is string s1 && s1.Trim() == "" ? Fmt(new DateTime(1900, 1, 1)) : Fmt(ToDate(v));
            case "date": return ToDate(v).ToString("yyyy-MM-dd", Inv);
            case "uniqueidentifier": return Str(v).ToUpperInvariant();
            case "varbinary": return v is byte[] ? v : v is string s2 ? Encoding.Unicode.GetBytes(s2) : BitConverter.GetBytes(Convert.ToInt64(v)).Reverse().ToArray();
            default:
                var str = Str(v);
                return t.Len > 0 && str.Length > t.Len ? str[..t.Len] : str;
        }
    }

    static string Part(object p) => p.ToString().ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond", var x => x
    };

    static object DateAdd(object p, object n, object d)
    {
        if (IsNull(n) || IsNull(d)) return null;
        var dt = ToDate(d); var k = Convert.ToInt32(Num(n), Inv);
        // An unrecognised date part adds days here, where SQL Server rejects it.
        dt = Part(p) switch
        {
            "year" => dt.AddYears(k), "quarter" => dt.AddMonths(3 * k), "month" => dt.AddMonths(k), "week" => dt.AddDays(7 * k),
            "hour" => dt.AddHours(k), "minute" => dt.AddMinutes(k), "second" => dt.AddSeconds(k), "millisecond" => dt.AddMilliseconds(k),
            _ => dt.AddDays(k)
        };
        return Fmt(dt);
    }

    static object DateDiff(object p, object a, object b)
    {
        if (IsNull(a) || IsNull(b)) return null;
        DateTime x = ToDate(a), y = ToDate(b);
        return Part(p) switch
        {
            "year" => y.Year - x.Year, "quarter" => (y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3,
            "month" => (y.Year - x.Year) * 12 + y.Month - x.Month, "week" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
            "hour" => (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
            "minute" => (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
            "second" => (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
            "millisecond" => (long)(y - x).TotalMilliseconds,
            _ => (long)(y.Date - x.Date).TotalDays
        };
    }
    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static object DatePart(object p, object d)
    {
        if (IsNull(d)) return null;
        var dt = ToDate(d);
        return Part(p) switch
        {
            "year" => dt.Year, "quarter" => (dt.Month - 1) / 3 + 1, "month" => dt.Month, "dayofyear" => dt.DayOfYear,
            "week" => Inv.Calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), "weekday" => (int)dt.DayOfWeek + 1,
            "hour" => dt.Hour, "minute" => dt.Minute, "second" => dt.Second, "millisecond" => dt.Millisecond, _ => (object)dt.Day
        };
    }

    static object Add(object a, object b)
    {
        if (IsNull(a) || IsNull(b)) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        object x, y;
        // A string that is not a number is joined to the other operand, so 'a' + 1 gives 'a1'; SQL
        // Server raises conversion error 245.
        try { x = Num(a); y = Num(b); } catch (SqlErr) { return Str(a) + Str(b); }
        return x is long l1 && y is long l2 ? (object)(l1 + l2) : Convert.ToDouble(x, Inv) + Convert.ToDouble(y, Inv);
    }

    public static void Register(SqliteConnection db)
    {
        db.CreateCollation("NOCASE", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
        void F(string name, Func<object[], object> f) => db.CreateFunction(name, (object[] a) => f(a.Select(x => x is DBNull ? null : x).ToArray()));
        F("tadd", a => Add(a[0], a[1]));
        F("tconv", a => Conv(SqlType.Parse((string)a[0]), a[1], a.Length > 2 && a[2] != null ? Convert.ToInt32(a[2]) : 0));
        F("tdateadd", a => DateAdd(a[0], a[1], a[2]));
        F("tdatediff", a => DateDiff(a[0], a[1], a[2]));
        F("tdatepart", a => DatePart(a[0], a[1]));
        F("tlen", a => a[0] == null ? null : Str(a[0]).TrimEnd(' ').Length);
        F("tcharindex", a => a[0] == null || a[1] == null ? null : Str(a[1]).IndexOf(Str(a[0]), Math.Max(0, (a.Length > 2 && a[2] != null ? Convert.ToInt32(a[2]) : 1) - 1), StringComparison.OrdinalIgnoreCase) + 1);
        F("tright", a => a[0] == null || a[1] == null ? null : Str(a[0]) is var s ? s[Math.Max(0, s.Length - Convert.ToInt32(a[1]))..] : null);
        F("tfloor", a => a[0] is double d ? Math.Floor(d) : a[0]);
        F("tceiling", a => a[0] is double d ? Math.Ceiling(d) : a[0]);
        F("tnewid", a => Guid.NewGuid().ToString().ToUpperInvariant());
        F("tconcat", a => string.Concat(a.Select(Str)));
        F("trv", a => BitConverter.GetBytes(Interlocked.Increment(ref rowVersion) + 2000).Reverse().ToArray());
    }
}

class SqlErr : Exception
{
    public int Number, State;
    public SqlErr(int number, string msg, int state = 1) : base(msg) { Number = number; State = state; }
}
