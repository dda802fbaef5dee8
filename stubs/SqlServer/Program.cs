// Stand-in for Microsoft SQL Server, so the app runs without one.
// A TDS 7.4 server on 127.0.0.1 for the part of the protocol that System.Data.SqlClient
// (Mono, .NET Framework 4.8 API) uses: PRELOGIN without encryption, LOGIN7 (any login is
// accepted), SQL batches, RPC calls (sp_executesql and stored procedures by name),
// transaction-manager requests (begin/commit/rollback) and attention. The SQL runs on SQLite
// through Engine (Engine.cs); errors go back as ERROR tokens, so SqlClient throws SqlException.
// Usage: SqlServer [--port 14330] [--schema src/App_Data/schema.sql] [--db :memory:|file.db]
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServer;

int port = 14330;
string schema = "src/App_Data/schema.sql", dataSource = ":memory:";
for (int i = 0; i + 1 < args.Length; i += 2)
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--schema": schema = args[i + 1]; break;
        case "--db": dataSource = args[i + 1]; break;
        default: Console.Error.WriteLine("usage: SqlServer [--port N] [--schema schema.sql] [--db :memory:|file]"); return 2;
    }
var engine = new Engine(dataSource, File.ReadAllText(schema));
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} (schema {schema}, database {dataSource})");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, engine).Run()) { IsBackground = true }.Start();
}

sealed class Session(TcpClient client, Engine engine)
{
    static long lastTransaction;
    readonly NetworkStream net = client.GetStream();
    int packetSize = 4096;
    bool owns, inTransaction;
    byte[] transaction = new byte[8];
    byte transactionEnv; // ENVCHANGE type of the last transaction request

    public void Run()
    {
        try
        {
            while (Read() is (byte type, byte status, byte[] data))
            {
                var w = new Tds();
                if (type == 0x12) PreLogin(w);
                else if (type == 0x10) Login(data, w);
                else if (type == 0x06) w.Done(0xFD, 0x20, 0, 0);
                else Request(type, status, data, w);
                Send(w.ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            if (owns)
            {
                if (inTransaction) engine.Sqlite("ROLLBACK");
                engine.Gate.Release();
            }
            client.Close();
        }
    }

    (byte, byte, byte[])? Read()
    {
        var body = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            var h = Exactly(8);
            if (h == null) return null;
            if (first) (type, status) = (h[0], h[1]);
            body.Write(Exactly((h[2] << 8 | h[3]) - 8) ?? throw new IOException());
            if ((h[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    byte[]? Exactly(int n)
    {
        var b = new byte[n];
        for (int got = 0, k; got < n; got += k)
            if ((k = net.Read(b, got, n - got)) == 0) return null;
        return b;
    }

    void Send(byte[] payload)
    {
        byte id = 1;
        int off = 0;
        do
        {
            int n = Math.Min(packetSize - 8, payload.Length - off);
            bool last = off + n == payload.Length;
            net.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0]);
            net.Write(payload, off, n);
            off += n;
        } while (off < payload.Length);
    }

    static void PreLogin(Tds w)
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, MARS; offsets and lengths big-endian
        byte[][] options = [[11, 0, 0x0C, 0x38, 0, 0], [2], [0], [0]];
        byte[] tokens = [0, 1, 2, 4];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.B(tokens[i]);
            w.B(offset >> 8); w.B(offset);
            w.B(0); w.B(options[i].Length);
            offset += options[i].Length;
        }
        w.B(0xFF);
        foreach (var o in options) w.Bytes(o);
    }

    void Login(byte[] d, Tds w)
    {
        int size = BitConverter.ToInt32(d, 8);
        packetSize = size is >= 512 and <= 32767 ? size : 4096;
        int at = BitConverter.ToUInt16(d, 68), chars = BitConverter.ToUInt16(d, 70);
        string database = chars > 0 ? Encoding.Unicode.GetString(d, at, chars * 2) : "master";
        // Neither the credentials nor the database name are checked, and the name does not change
        // which tables are seen, whereas SQL Server rejects a login to a database that does not
        // exist.
        w.Env(1, Tds.BVar(database), Tds.BVar("master"));
        w.Env(7, [5, .. Tds.Collation], [0]);
        w.Token(0xAD, s =>
        {
            s.B(1);
            s.Bytes([0x74, 0, 0, 4]);
            s.Bytes(Tds.BVar("Microsoft SQL Server"));
            s.Bytes([11, 0, 0x0C, 0x38]);
        });
        w.Env(4, Tds.BVar(packetSize.ToString()), Tds.BVar(packetSize.ToString()));
        w.Done(0xFD, 0, 0, 0);
    }

    void Request(byte type, byte status, byte[] d, Tds w)
    {
        // The gate stays held across an open transaction until commit or rollback, so other
        // connections block here instead of running concurrently under SQL Server's locking.
        if (!owns) engine.Gate.Wait();
        owns = true;
        bool rpc = type == 3;
        Result? pending = null;
        try
        {
            // A connection reset only rolls back the open transaction here; SQL Server's reset
            // also clears session settings and temporary objects.
            if ((status & 0x08) != 0 && inTransaction) Transaction(8); // RESETCONNECTION
            int p = BitConverter.ToInt32(d, 0); // skip ALL_HEADERS
            Action<Result> emit = r =>
            {
                if (pending != null) w.Result(pending, 0x01, rpc ? (byte)0xFF : (byte)0xFD);
                pending = r;
            };
            if (type == 0x01)
                engine.Execute(Encoding.Unicode.GetString(d, p, d.Length - p), Params(), emit);
            else if (type == 0x03)
                Rpc(new Reader(d, p), emit);
            else if (type == 0x0E)
            {
                Transaction(BitConverter.ToUInt16(d, p));
                w.Env(transactionEnv, inTransaction ? [8, .. transaction] : [0], inTransaction ? [0] : [8, .. transaction]);
            }
            else throw new SqlError(50000, $"TDS message type {type} is not supported by the stand-in.");
            if (rpc)
            {
                if (pending != null) w.Result(pending, 0x01, 0xFF);
                // The return status is always 0, whereas SQL Server sends the value the procedure
                // returned.
                w.B(0x79); w.I32(0); // RETURNSTATUS
                w.Done(0xFE, 0, 0, 0);
            }
            else if (pending != null) w.Result(pending, 0, 0xFD);
            else w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            if (pending != null) w.Result(pending, 0x01, rpc ? (byte)0xFF : (byte)0xFD);
            w.Error(e as SqlError ?? new SqlError(50000, e.Message));
            w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
        }
        finally
        {
            if (!inTransaction)
            {
                owns = false;
                engine.Gate.Release();
            }
        }
    }

    void Transaction(int request)
    {
        if (request == 5)
        {
            // The isolation level and name that the begin request carries are ignored.
            engine.Sqlite("BEGIN");
            BitConverter.GetBytes(Interlocked.Increment(ref lastTransaction)).CopyTo(transaction, 0);
            (inTransaction, transactionEnv) = (true, 8);
        }
        else if (request is 7 or 8)
        {
            engine.Sqlite(request == 7 ? "COMMIT" : "ROLLBACK");
            (inTransaction, transactionEnv) = (false, (byte)(request == 7 ? 9 : 10));
        }
        else throw new SqlError(50000, $"Transaction request {request} is not supported by the stand-in.");
    }

    static Dictionary<string, object?> Params() => new(StringComparer.OrdinalIgnoreCase);

    void Rpc(Reader r, Action<Result> emit)
    {
        int length = r.U16();
        // Only sp_executesql is known by procedure id; any other id gives a name that no procedure
        // has, so Engine.Call reports it as not found, though SQL Server serves other system
        // procedures by id.
        string name = length == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(length);
        r.U16(); // option flags
        var values = new List<(string Name, object? Value)>();
        while (!r.End && r.Peek is not (0x80 or 0xFF))
        {
            string pn = r.Chars(r.B());
            // Output parameters are never sent back, unlike SQL Server, which returns their values
            // in RETURNVALUE tokens.
            r.B(); // status flags
            values.Add((pn.StartsWith('@') || pn.Length == 0 ? pn : "@" + pn, r.Value()));
        }
        var ps = Params();
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // @stmt, @params (declarations; the values below carry their own types), then the values
            foreach (var (pn, v) in values.Skip(2)) ps[pn] = v;
            engine.Execute((string)values[0].Value!, ps, emit);
        }
        else
        {
            foreach (var (pn, v) in values) ps[pn] = v;
            engine.Call(name, ps, emit);
        }
    }
}

// Reads RPC parameters (TYPE_INFO + value) from a request.
sealed class Reader(byte[] d, int pos)
{
    public bool End => pos >= d.Length;
    public byte Peek => d[pos];
    public int B() => d[pos++];
    public int U16() { pos += 2; return BitConverter.ToUInt16(d, pos - 2); }
    public int I32() { pos += 4; return BitConverter.ToInt32(d, pos - 4); }
    public byte[] Take(int n) { pos += n; return d[(pos - n)..pos]; }
    public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));
    long Int(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)d[pos++] << (8 * i); return v; }

    public object? Value()
    {
        int type = B();
        switch (type)
        {
            case 0x26: // INTN
            {
                B();
                int n = B();
                return n == 0 ? null : n == 1 ? Int(1) : n == 2 ? (short)Int(2) : n == 4 ? (int)Int(4) : Int(8);
            }
            case 0x68: B(); return B() == 0 ? null : B() != 0; // BITN
            case 0x6D: // FLTN
            {
                B();
                int n = B();
                return n == 0 ? null : n == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8));
            }
            case 0x6A or 0x6C: // DECIMALN, NUMERICN
            {
                B(); B();
                byte scale = (byte)B();
                int n = B();
                if (n == 0) return null;
                bool positive = B() == 1;
                var m = Take(n - 1).Concat(new byte[16]).ToArray();
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
            }
            case 0x6F: // DATETIMN
            {
                B();
                int n = B();
                if (n == 0) return null;
                if (n == 4) return new DateTime(1900, 1, 1).AddDays(Int(2)).AddMinutes(Int(2));
                long days = (int)Int(4), ticks = Int(4);
                return new DateTime(1900, 1, 1).AddDays(days).AddTicks((ticks * 100000 + 1) / 3);
            }
            case 0x28: return B() == 0 ? null : new DateTime(1, 1, 1).AddDays(Int(3)); // DATE
            case 0x2A: // DATETIME2
            {
                int scale = B(), n = B();
                if (n == 0) return null;
                long time = Int(n - 3);
                for (int i = scale; i < 7; i++) time *= 10;
                return new DateTime(1, 1, 1).AddDays(Int(3)).AddTicks(time);
            }
            case 0xE7 or 0xA7 or 0xEF or 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
            {
                int max = U16();
                Take(5);
                byte[]? b = max == 0xFFFF ? Plp() : U16() is var n && n == 0xFFFF ? null : Take(n);
                return b == null ? null : (type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(b);
            }
            case 0x63 or 0x23: // NTEXT, TEXT
            {
                I32();
                Take(5);
                int n = I32();
                return n < 0 ? null : (type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(Take(n));
            }
            // Other types, such as uniqueidentifier, money and varbinary, are rejected here,
            // though SQL Server accepts them.
            default: throw new SqlError(8016, $"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    byte[]? Plp()
    {
        if (Int(8) == -1) return null;
        var b = new MemoryStream();
        for (int n; (n = I32()) != 0;) b.Write(Take(n));
        return b.ToArray();
    }
}

// Writes the token stream of a response.
sealed class Tds
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream m = new();
    public byte[] ToArray() => m.ToArray();
    public void B(int b) => m.WriteByte((byte)b);
    public void Bytes(byte[] b) => m.Write(b);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) => Bytes(BitConverter.GetBytes(v));
    public void I64(long v) => Bytes(BitConverter.GetBytes(v));
    public static byte[] BVar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    public void Token(byte token, Action<Tds> body)
    {
        var t = new Tds();
        body(t);
        B(token);
        U16((int)t.m.Length);
        Bytes(t.ToArray());
    }

    public void Env(byte type, byte[] now, byte[] old) => Token(0xE3, t => { t.B(type); t.Bytes(now); t.Bytes(old); });

    public void Done(byte token, int status, int cmd, long count)
    {
        B(token); U16(status); U16(cmd); I64(count);
    }

    public void Error(SqlError e) => Token(0xAA, t =>
    {
        // Every error goes out with state 1, severity 16 and a fixed server name, whatever its
        // number.
        t.I32(e.Number); t.B(1); t.B(16);
        string msg = e.Message.Length > 4000 ? e.Message[..4000] : e.Message;
        t.U16(msg.Length); t.Bytes(Encoding.Unicode.GetBytes(msg));
        t.Bytes(BVar("sqlserver-stand-in")); t.Bytes(BVar("")); t.I32(1);
    });

    public void Result(Result r, int more, byte doneToken)
    {
        if (r.Names != null)
        {
            B(0x81);
            U16(r.Names.Length);
            for (int i = 0; i < r.Names.Length; i++)
            {
                // Every column is flagged nullable, even one declared NOT NULL.
                I32(0); U16(1); // user type, flags: nullable
                switch (r.Kinds[i])
                {
                    case Kind.Int: B(0x26); B(4); break;
                    case Kind.BigInt: B(0x26); B(8); break;
                    case Kind.Bit: B(0x68); B(1); break;
                    case Kind.Float: B(0x6D); B(8); break;
                    // Decimals always go out as precision 38 rather than the column's declared
                    // precision.
                    case Kind.Dec: B(0x6A); B(17); B(38); B(r.Scales[i]); break;
                    case Kind.Date: B(0x6F); B(8); break;
                    // Every string column goes out as nvarchar(max), whatever its declared type
                    // and length.
                    default: B(0xE7); U16(0xFFFF); Bytes(Collation); break; // nvarchar(max)
                }
                string name = r.Names[i].Length > 128 ? r.Names[i][..128] : r.Names[i];
                Bytes(BVar(name));
            }
            foreach (var row in r.Rows)
            {
                B(0xD1);
                for (int i = 0; i < row.Length; i++) Value(r.Kinds[i], r.Scales[i], row[i]);
            }
        }
        Done(doneToken, more | 0x10, r.Cmd, r.Count);
    }

    void Value(Kind k, byte scale, object? v)
    {
        if (v == null)
        {
            if (k == Kind.Str) I64(-1);
            else B(0);
            return;
        }
        switch (k)
        {
            case Kind.Int: B(4); I32((int)v); break;
            case Kind.BigInt: B(8); I64((long)v); break;
            case Kind.Bit: B(1); B((bool)v ? 1 : 0); break;
            case Kind.Float: B(8); Bytes(BitConverter.GetBytes((double)v)); break;
            case Kind.Dec:
            {
                decimal d = (decimal)v, x = Math.Abs(d);
                for (int i = 0; i < scale; i++) x *= 10;
                int[] bits = decimal.GetBits(decimal.Truncate(x));
                B(17); B(d < 0 ? 0 : 1);
                I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                break;
            }
            case Kind.Date:
            {
                var t = (DateTime)v;
                int days = (t.Date - new DateTime(1900, 1, 1)).Days;
                long ticks = (t.TimeOfDay.Ticks * 3 + 50000) / 100000;
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                B(8); I32(days); I32((int)ticks);
                break;
            }
            default:
            {
                var b = Encoding.Unicode.GetBytes((string)v);
                I64(b.Length);
                if (b.Length > 0) { I32(b.Length); Bytes(b); }
                I32(0);
                break;
            }
        }
    }
}
