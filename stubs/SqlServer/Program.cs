// Stand-in for SQL Server: listens for TDS on 127.0.0.1:PORT and runs the T-SQL it receives on an
// in-memory SQLite database. Usage: SqlServer PORT [file.sql ...] (the files run first, in order).
using System.Net;
using System.Net.Sockets;
using System.Text;

var engine = new Engine();
foreach (var f in args.Skip(1)) lock (engine) engine.Load(f);
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{args[0]}");
Console.Out.Flush();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(TcpClient client)
{
    var tds = new Tds(client.GetStream()); var s = new Session { Out = tds };
    try
    {
        while (true)
        {
            var (type, status, data) = tds.Read();
            if (data == null) break;
            lock (engine)
            {
                if ((status & 0x18) != 0) engine.Reset(s, (status & 0x08) != 0);
                switch (type)
                {
                    case 0x12: tds.PreLoginReply(); continue;
                    // Login always succeeds: only the database name is read from LOGIN7 and the
                    // credentials are ignored, whereas SQL Server checks them.
                    case 0x10: tds.LoginReply(Login7Database(data)); continue;
                    case 0x01: var skip = BitConverter.ToInt32(data, 0); engine.Batch(s, Encoding.Unicode.GetString(data, skip, data.Length - skip)); break;
                    case 0x03: engine.Rpc(s, data); break;
                    case 0x0E: engine.Tran(s, data); break;
                    case 0x06: tds.Done(Tds.DoneTok, 0x20, 0, 0); break;
                    default: Console.Error.WriteLine($"unknown packet type {type}"); break;
                }
                tds.Flush();
            }
        }
    }
    catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
    finally { lock (engine) engine.Reset(s); client.Close(); }
}

static string Login7Database(byte[] d)
{
    int off = BitConverter.ToUInt16(d, 68), len = BitConverter.ToUInt16(d, 70);
    return len > 0 ? Encoding.Unicode.GetString(d, off, len * 2) : "master";
}
