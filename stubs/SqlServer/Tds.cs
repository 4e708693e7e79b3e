// Part of the SQL Server stand-in: the TDS protocol (packets, login, tokens, typed values).
using System.Globalization;
using System.Net.Sockets;
using System.Text;

// A column or parameter type: Kind is int, bigint, smallint, tinyint, bit, float, real, decimal,
// nvarchar, varbinary, datetime, date or uniqueidentifier; P/S are precision/scale, Len a char length.
record SqlType(string Kind, int P = 0, int S = 0, int Len = 0)
{
    /// <summary>
    /// Unknown type names give null here, where SQL Server raises an error. char and nchar become
    /// nvarchar, so values are not space-padded. time, datetime2 and datetimeoffset all become
    /// datetime, losing their precision and offset.
    /// </summary>
    public static SqlType Parse(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        decl = decl.Trim().ToLowerInvariant();
        var i = decl.IndexOf('(');
        var name = (i < 0 ? decl : decl[..i]).Trim();
        var args = i < 0 ? Array.Empty<string>() : decl[(i + 1)..].TrimEnd(')').Split(',').Select(a => a.Trim()).ToArray();
        int A(int k, int d) => args.Length > k && int.TryParse(args[k], out var v) ? v : d;
        return name switch
        {
            "int" or "integer" => new("int"),
            "bigint" or "smallint" or "tinyint" or "bit" or "float" or "real" or "uniqueidentifier" or "date" => new(name),
            "double" => new("float"),
            "decimal" or "numeric" => new("decimal", A(0, 18), A(1, 0)),
            "money" or "smallmoney" => new("decimal", 19, 4),
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml" => new("nvarchar", 0, 0, A(0, args.Length > 0 ? -1 : (name.EndsWith("text") || name == "xml" ? -1 : 30))),
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => new("varbinary"),
            "datetime" or "datetime2" or "smalldatetime" or "datetimeoffset" or "time" => new("datetime"),
            _ => null
        };
    }
    public bool IsString => Kind == "nvarchar";
    public bool IsInt => Kind is "int" or "bigint" or "smallint" or "tinyint" or "bit";
}

class Tw : MemoryStream
{
    public void U8(int v) => WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
    public void U64(long v) { U32(v & 0xFFFFFFFF); U32(v >> 32); }
    public void Str(string s) => Write(Encoding.Unicode.GetBytes(s));
    public void BStr(string s) { U8(s.Length); Str(s); }
    public void UsStr(string s) { U16(s.Length); Str(s); }
}

class Tds
{
    public const byte DoneTok = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly NetworkStream s;
    public Tw W = new();
    public Tds(NetworkStream s) { this.s = s; }

    bool Fill(byte[] b, int n) { int o = 0; while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) return false; o += r; } return true; }

    public (byte type, byte status, byte[] data) Read()
    {
        var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, st = 0;
        do
        {
            if (!Fill(h, 8)) return (0, 0, null);
            if (ms.Length == 0) { type = h[0]; st = h[1]; }
            var b = new byte[((h[2] << 8) | h[3]) - 8];
            if (!Fill(b, b.Length)) return (0, 0, null);
            ms.Write(b);
        } while ((h[1] & 1) == 0);
        return (type, st, ms.ToArray());
    }

    public void Flush(byte type = 4)
    {
        var d = W.ToArray(); W = new Tw(); int o = 0; byte id = 1;
        do
        {
            int n = Math.Min(4088, d.Length - o);
            var p = new byte[n + 8];
            // Bytes 4 and 5, which carry the SPID in SQL Server's packet headers, stay zero.
            p[0] = type; p[1] = (byte)(o + n >= d.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(d, o, p, 8, n); s.Write(p); o += n;
        } while (o < d.Length);
    }

    public void PreLoginReply()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
        byte[] opts = { 0, 1, 2, 3, 4 }; int[] lens = { 6, 1, 1, 4, 1 }; int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++) { W.U8(opts[i]); W.U8(off >> 8); W.U8(off); W.U8(0); W.U8(lens[i]); off += lens[i]; }
        W.U8(0xFF);
        W.Write(new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }); W.U8(2); W.U8(0); W.U32(0); W.U8(0);
        Flush();
    }

    public void LoginReply(string db)
    {
        EnvChange(1, db, "master");
        W.U8(0xE3); W.U16(3 + 5); W.U8(7); W.U8(5); W.Write(Collation); W.U8(0);
        // The packet size is always 4096, matching Flush, whatever size the client asked for at
        // login; SQL Server uses the requested size.
        EnvChange(4, "4096", "4096");
        W.U8(0xAD); var name = "Microsoft SQL Server";
        W.U16(1 + 4 + 1 + name.Length * 2 + 4); W.U8(1); W.Write(new byte[] { 0x74, 0, 0, 4 }); W.BStr(name); W.Write(new byte[] { 16, 0, 7, 0xD0 });
        Done(DoneTok, 0, 0, 0);
        Flush();
    }

    void EnvChange(int type, string nv, string ov)
    {
        W.U8(0xE3); W.U16(3 + (nv.Length + ov.Length) * 2); W.U8(type); W.BStr(nv); W.BStr(ov);
    }

    public void TranEnv(int type, long desc)
    {
        W.U8(0xE3); W.U16(11); W.U8(type);
        if (type == 8) { W.U8(8); W.U64(desc); W.U8(0); } else { W.U8(0); W.U8(8); W.U64(desc); }
    }

    public void Done(byte tok, int status, int curCmd, long count)
    {
        W.U8(tok); W.U16(status); W.U16(curCmd); W.U64(count);
    }

    public void Error(int number, string msg, int cls = 16, byte tok = 0xAA)
    {
        var srv = "stub"; W.U8(tok);
        W.U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
        W.U32(number); W.U8(1); W.U8(cls); W.UsStr(msg); W.BStr(srv); W.BStr(""); W.U32(1);
    }

    public void ReturnStatus(int v) { W.U8(0x79); W.U32(v); }

    public void ReturnValue(int ordinal, string name, SqlType t, object v)
    {
        W.U8(0xAC); W.U16(ordinal); W.BStr(name); W.U8(1); W.U32(0); W.U16(1); TypeInfo(t); Value(t, v);
    }

    public void ColMetadata(IList<string> names, IList<SqlType> types)
    {
        W.U8(0x81); W.U16(names.Count);
        for (int i = 0; i < names.Count; i++) { W.U32(0); W.U16(1 | 8); TypeInfo(types[i]); W.BStr(names[i] ?? ""); }
    }

    public void Row(IList<SqlType> types, object[] row)
    {
        W.U8(0xD1);
        for (int i = 0; i < types.Count; i++) Value(types[i], row[i]);
    }

    static int IntSize(string k) => k switch { "bigint" => 8, "smallint" => 2, "tinyint" => 1, _ => 4 };

    void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case "int": case "bigint": case "smallint": case "tinyint": W.U8(0x26); W.U8(IntSize(t.Kind)); break;
            case "bit": W.U8(0x68); W.U8(1); break;
            case "float": W.U8(0x6D); W.U8(8); break;
            case "real": W.U8(0x6D); W.U8(4); break;
            // Decimals always go out with precision 38 whatever P is, whereas SQL Server reports
            // the declared precision.
            case "decimal": W.U8(0x6A); W.U8(17); W.U8(38); W.U8(t.S); break;
            // A date is sent as the datetime type, so clients see a midnight time instead of SQL
            // Server's date type.
            case "datetime": case "date": W.U8(0x6F); W.U8(8); break;
            case "uniqueidentifier": W.U8(0x24); W.U8(16); break;
            case "varbinary": W.U8(0xA5); W.U16(0xFFFF); break;
            // Strings and binaries are always described as max types, never with the declared
            // length that SQL Server gives.
            default: W.U8(0xE7); W.U16(0xFFFF); W.Write(Collation); break;
        }
    }

    void Value(SqlType t, object v)
    {
        if (v is null or DBNull)
        {
            if (t.Kind is "varbinary" or "nvarchar") W.U64(-1); else W.U8(0);
            return;
        }
        var ci = CultureInfo.InvariantCulture;
        switch (t.Kind)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
                var l = Convert.ToInt64(v is string vs ? decimal.Parse(vs, ci) : v, ci); int n = IntSize(t.Kind);
                W.U8(n); for (int i = 0; i < n; i++) W.U8((int)(l >> (8 * i))); break;
            case "bit": W.U8(1); W.U8(v is string b ? (b is "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToDouble(v) != 0 ? 1 : 0); break;
            case "float": W.U8(8); W.U64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, ci))); break;
            case "real": W.U8(4); W.U32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v, ci))); break;
            case "decimal":
                var d = Math.Round(Convert.ToDecimal(v, ci), t.S, MidpointRounding.AwayFromZero);
                var m = decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, t.S)); var bits = decimal.GetBits(m);
                W.U8(17); W.U8(d < 0 ? 0 : 1); W.U32(bits[0] & 0xFFFFFFFFL); W.U32(bits[1] & 0xFFFFFFFFL); W.U32(bits[2] & 0xFFFFFFFFL); W.U32(0); break;
            case "datetime": case "date":
                var dt = Funcs.ToDate(v); W.U8(8); W.U32((dt.Date - new DateTime(1900, 1, 1)).Days);
                W.U32(Math.Min(25919999L, (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3))); break;
            case "uniqueidentifier": W.U8(16); W.Write((v is byte[] g ? new Guid(g) : Guid.Parse(v.ToString())).ToByteArray()); break;
            default:
                var bytes = t.Kind == "varbinary" ? (v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString())) : Encoding.Unicode.GetBytes(Funcs.Str(v));
                W.U64(bytes.Length);
                if (bytes.Length > 0) { W.U32(bytes.Length); W.Write(bytes); }
                W.U32(0); break;
        }
    }

    // Reads one RPC parameter value with its TYPE_INFO; returns the value as stored in SQLite.
    public static object ReadParam(BinaryReader r, out SqlType t)
    {
        byte code = r.ReadByte(); t = null;
        switch (code)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    int max = r.ReadByte(); int len = r.ReadByte();
                    t = code switch
                    {
                        0x26 => new SqlType(max switch { 8 => "bigint", 2 => "smallint", 1 => "tinyint", _ => "int" }),
                        0x68 => new("bit"), 0x6D => new(max == 4 ? "real" : "float"), 0x6E => new("decimal", 19, 4),
                        0x6F => new("datetime"), _ => new("uniqueidentifier")
                    };
                    if (len == 0) return null;
                    var b = r.ReadBytes(len);
                    switch (code)
                    {
                        case 0x26: case 0x68: long v = 0; for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i]; return len == 4 ? (int)v : len == 2 ? (short)v : v;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                        case 0x6E: return (double)(len == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000.0;
                        case 0x6F:
                            var dt = len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                            return Funcs.Fmt(dt);
                        default: return new Guid(b).ToString().ToUpperInvariant();
                    }
                }
            case 0x6A: case 0x6C:
                {
                    r.ReadByte(); int p = r.ReadByte(), sc = r.ReadByte(); t = new SqlType("decimal", p, sc);
                    int len = r.ReadByte(); if (len == 0) return null;
                    int sign = r.ReadByte(); var b = r.ReadBytes(len - 1); Array.Resize(ref b, 16);
                    var m = new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), sign == 0, (byte)sc);
                    // The decimal is returned as a double, so digits beyond double precision are
                    // lost, unlike in SQL Server.
                    return (double)m;
                }
            case 0x28: case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = code == 0x28 ? 0 : r.ReadByte(); t = new SqlType(code == 0x28 ? "date" : "datetime");
                    int len = r.ReadByte(); if (len == 0) return null;
                    var b = r.ReadBytes(len); int tl = code == 0x28 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
                    long ticks = 0; for (int i = tl - 1; i >= 0; i--) ticks = (ticks << 8) | b[i];
                    for (int i = scale; i < 7; i++) ticks *= 10;
                    // A time parameter becomes a datetime on 1 January of year 1, not a time
                    // value.
                    if (code == 0x29) return Funcs.Fmt(new DateTime(ticks));
                    int days = b[tl] | (b[tl + 1] << 8) | (b[tl + 2] << 16);
                    var dt = new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                    if (code == 0x2B) dt = dt.AddMinutes(BitConverter.ToInt16(b, tl + 3));
                    return code == 0x28 ? dt.ToString("yyyy-MM-dd") : Funcs.Fmt(dt);
                }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = r.ReadUInt16(); bool bin = code is 0xA5 or 0xAD;
                    if (!bin) r.ReadBytes(5);
                    t = bin ? new SqlType("varbinary") : new SqlType("nvarchar", 0, 0, -1);
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        if (r.ReadUInt64() == ulong.MaxValue) return null;
                        var ms = new MemoryStream(); int c;
                        while ((c = r.ReadInt32()) != 0) ms.Write(r.ReadBytes(c));
                        data = ms.ToArray();
                    }
                    else { int len = r.ReadUInt16(); if (len == 0xFFFF) return null; data = r.ReadBytes(len); }
                    if (bin) return data;
                    // varchar and text bytes are decoded as Latin-1, and the collation sent with
                    // them is skipped. SQL Server decodes them with the collation's code page.
                    return code is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            case 0x22: case 0x23: case 0x63:
                {
                    r.ReadInt32(); if (code != 0x22) r.ReadBytes(5);
                    t = code == 0x22 ? new SqlType("varbinary") : new SqlType("nvarchar", 0, 0, -1);
                    int len = r.ReadInt32(); if (len == -1) return null;
                    var data = r.ReadBytes(len);
                    return code == 0x22 ? data : code == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            default: throw new NotSupportedException($"parameter type 0x{code:X2}");
        }
    }
}
