// Stand-in for Microsoft SQL Server (see Program.cs): runs the app's T-SQL on SQLite.
// Builds the database from the T-SQL schema script (tables and stored procedures),
// rewrites the T-SQL forms the app's SQL uses into SQLite's dialect, runs stored procedures
// from their CREATE PROCEDURE text, and types each result column as SQL Server would send it.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServer;

sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

enum Kind : byte { Int, BigInt, Bit, Float, Dec, Date, Str }

// One statement's outcome: a result set (Names != null) or a row count.
sealed class Result
{
    public string[]? Names;
    public Kind[] Kinds = [];
    public byte[] Scales = [];
    public List<object?[]> Rows = [];
    public byte Cmd;   // TDS current-command code for DONE
    public long Count;
}

sealed class Proc(string body, List<(string Name, bool HasDefault)> args)
{
    public string Body = body;
    public List<(string Name, bool HasDefault)> Args = args;
}

sealed class Engine
{
    const RegexOptions I = RegexOptions.IgnoreCase;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    // string literal (optionally N'..') or comment
    static readonly Regex LitOrComment = new(@"(\bN)?'(?:[^']|'')*'|--[^\r\n]*|/\*.*?\*/", RegexOptions.Singleline);

    readonly SqliteConnection db;
    readonly Dictionary<string, Proc> procs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// One gate serves the whole engine, and Program.cs makes each request wait on it, so
    /// connections run one at a time rather than concurrently as they do on SQL Server.
    /// </summary>
    public readonly SemaphoreSlim Gate = new(1, 1);

    public Engine(string dataSource, string schema)
    {
        db = new SqliteConnection("Data Source=" + dataSource);
        db.Open();
        bool fresh = Convert.ToInt64(Sqlite("SELECT count(*) FROM sqlite_master")) == 0;
        foreach (var part in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | I))
        {
            string batch = LitOrComment.Replace(part, m => m.Value[0] is '-' or '/' ? " " : m.Value);
            var proc = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:dbo\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.Singleline | I);
            if (proc.Success)
            {
                var args = Regex.Matches(proc.Groups[2].Value, @"@(\w+)\s+\w+(?:\s*\([\w\s,]*\))?(\s*=\s*\w+)?")
                    .Select(a => ("@" + a.Groups[1].Value, a.Groups[2].Success)).ToList();
                procs[proc.Groups[1].Value] = new Proc(proc.Groups[3].Value, args);
                continue;
            }
            if (fresh) Execute(batch, new(StringComparer.OrdinalIgnoreCase), _ => { });
        }
    }

    public object? Sqlite(string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }

    // Stored procedure called by name (RPC): binds the declared parameters and runs the body.
    public void Call(string name, Dictionary<string, object?> ps, Action<Result> emit)
    {
        name = Regex.Replace(name, @"^(\[?dbo\]?\.)?\[?(\w+)\]?$", "$2", I);
        if (!procs.TryGetValue(name, out var proc))
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        foreach (var (arg, hasDefault) in proc.Args)
            if (!ps.ContainsKey(arg))
            {
                if (!hasDefault)
                    throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{arg}', which was not supplied.");
                ps[arg] = null;
            }
        Execute(proc.Body, ps, emit);
    }

    // A T-SQL batch: statements split at ';', IF [NOT] EXISTS .. ELSE .. evaluated here.
    public void Execute(string sql, Dictionary<string, object?> ps, Action<Result> emit)
    {
        var lits = new List<string>();
        string code = LitOrComment.Replace(sql, m =>
        {
            if (m.Value[0] is '-' or '/') return " ";
            lits.Add(m.Value.TrimStart('N'));
            return "\x01" + (lits.Count - 1) + "\x02";
        });
        // Statements are split only at semicolons here, while SQL Server also separates statements
        // that end without one.
        foreach (var st in code.Replace('\u3000', ' ').Split(';'))
            if (st.Trim().Length > 0) Statement(st, ps, lits, emit);
    }

    void Statement(string st, Dictionary<string, object?> ps, List<string> lits, Action<Result> emit)
    {
        var m = Regex.Match(st, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", I);
        if (!m.Success)
        {
            emit(Run(Translate(st), ps, lits));
            return;
        }
        int depth = 1, i = m.Index + m.Length;
        for (; depth > 0; i++) depth += st[i] == '(' ? 1 : st[i] == ')' ? -1 : 0;
        string cond = st[(m.Index + m.Length)..(i - 1)], rest = st[i..];
        int split = -1;
        depth = 0;
        foreach (Match t in Regex.Matches(rest, @"\(|\)|\bELSE\b", I))
        {
            depth += t.Value == "(" ? 1 : t.Value == ")" ? -1 : 0;
            if (depth == 0 && t.Value.Length == 4) { split = t.Index; break; }
        }
        bool exists = Convert.ToInt64(Run(Translate("SELECT EXISTS(" + cond + ")"), ps, lits).Rows[0][0]) != 0;
        string branch = exists != m.Groups[1].Success ? (split < 0 ? rest : rest[..split]) : (split < 0 ? "" : rest[(split + 4)..]);
        if (branch.Trim().Length > 0) Statement(branch, ps, lits, emit);
    }

    // T-SQL -> SQLite, on text whose literals are placeholders \x01n\x02.
    string Translate(string s)
    {
        s = Regex.Replace(s, @"\bdbo\.", "", I);
        s = Regex.Replace(s, @"\bisnull\s*\(", "ifnull(", I);
        s = Regex.Replace(s, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", I);
        s = Regex.Replace(s, @"(\x01\d+\x02)\s*\+", "$1 ||");
        s = Regex.Replace(s, @"\+\s*(\x01\d+\x02)", "|| $1");
        s = Call(s, "DATEDIFF", a => a[0].Trim().ToLowerInvariant() switch
        {
            "month" => $"((CAST(strftime('%Y',{a[2]}) AS INTEGER)-CAST(strftime('%Y',{a[1]}) AS INTEGER))*12+CAST(strftime('%m',{a[2]}) AS INTEGER)-CAST(strftime('%m',{a[1]}) AS INTEGER))",
            "second" => $"(CAST(strftime('%s',{a[2]}) AS INTEGER)-CAST(strftime('%s',{a[1]}) AS INTEGER))",
            var unit => throw new SqlError(155, $"'{unit}' is not a recognized datediff option in the stand-in.")
        });
        s = Call(s, "MONTH", a => $"CAST(strftime('%m',{a[0]}) AS INTEGER)");
        s = Call(s, "DAY", a => $"CAST(strftime('%d',{a[0]}) AS INTEGER)");
        var top = Regex.Match(s, @"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?", I);
        // Only a TOP right after the statement's leading SELECT becomes LIMIT; SQL Server also
        // accepts TOP in subqueries and in UPDATE and DELETE, which pass through unchanged here.
        if (top.Success) s = "SELECT " + top.Groups[1].Value + s[top.Length..] + " LIMIT " + top.Groups[2].Value;
        s = Regex.Replace(s, @"^\s*DELETE\s+(?!FROM\b)", "DELETE FROM ", I);
        if (Regex.IsMatch(s, @"^\s*CREATE\s+TABLE", I))
        {
            s = Regex.Replace(s, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", I);
            // SQLite enforces no length on these columns, so over-long strings are stored where
            // SQL Server would raise a truncation error, and NOCASE folds only ASCII letters,
            // unlike SQL Server's case-insensitive collations.
            s = Regex.Replace(s, @"\b(N?(?:VAR)?CHAR)\s*\(\s*(\d+|MAX)\s*\)",
                m => (m.Groups[2].Value.Equals("MAX", StringComparison.OrdinalIgnoreCase) ? m.Groups[1].Value : m.Value) + " COLLATE NOCASE", I);
        }
        return s;
    }

    // Rewrites calls name(args) with balanced parentheses.
    static string Call(string s, string name, Func<string[], string> rewrite)
    {
        var rx = new Regex(@"\b" + name + @"\s*\(", I);
        for (var m = rx.Match(s); m.Success; m = rx.Match(s, m.Index + 1))
        {
            var args = new List<string>();
            int depth = 1, i = m.Index + m.Length, start = i;
            for (; depth > 0; i++)
            {
                char c = s[i];
                if (c == '(') depth++;
                else if (c == ')' && --depth == 0) args.Add(s[start..i]);
                else if (c == ',' && depth == 1) { args.Add(s[start..i]); start = i + 1; }
            }
            s = s[..m.Index] + rewrite(args.ToArray()) + s[i..];
        }
        return s;
    }

    Result Run(string code, Dictionary<string, object?> ps, List<string> lits)
    {
        string text = Regex.Replace(code, @"\x01(\d+)\x02", m => lits[int.Parse(m.Groups[1].Value)]);
        using var cmd = db.CreateCommand();
        cmd.CommandText = text;
        foreach (var name in Regex.Matches(code, @"@\w+").Select(m => m.Value).Distinct())
        {
            if (!ps.TryGetValue(name, out var v))
                throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            // Decimal arguments become doubles here, so they can lose digits that SQL Server's
            // decimal keeps exactly.
            cmd.Parameters.AddWithValue(name, v switch
            {
                null => DBNull.Value,
                DateTime d => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv),
                bool b => b ? 1L : 0L,
                decimal d => (double)d,
                _ => v
            });
        }
        string verb = Regex.Match(code, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
        var r = new Result { Cmd = verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 } };
        try
        {
            using var rd = cmd.ExecuteReader();
            if (rd.FieldCount == 0)
            {
                r.Count = rd.RecordsAffected;
                return r;
            }
            int n = rd.FieldCount;
            r.Names = Enumerable.Range(0, n).Select(rd.GetName).ToArray();
            while (rd.Read())
                r.Rows.Add(Enumerable.Range(0, n).Select(i => rd.IsDBNull(i) ? null : rd.GetValue(i)).ToArray());
            r.Count = r.Rows.Count;
        }
        catch (SqliteException e)
        {
            var m = Regex.Match(e.Message, @"no such (table|column): ([\w.]+)");
            if (m.Success && m.Groups[1].Value == "table") throw new SqlError(208, $"Invalid object name '{m.Groups[2].Value}'.");
            if (m.Success) throw new SqlError(207, $"Invalid column name '{m.Groups[2].Value}'.");
            // Every UNIQUE failure becomes error 2627, whereas SQL Server reports a duplicate in a
            // unique index as 2601.
            if (e.Message.Contains("UNIQUE constraint failed")) throw new SqlError(2627, "Violation of PRIMARY KEY constraint: " + e.Message);
            // Any other SQLite error is reported as 102, SQL Server's syntax-error number,
            // whatever its actual cause.
            throw new SqlError(102, e.Message + " [" + text + "]");
        }
        raw.sqlite3_prepare_v2(db.Handle, text, out var stmt);
        using (stmt)
        {
            int n = r.Names.Length;
            r.Kinds = new Kind[n];
            r.Scales = new byte[n];
            for (int i = 0; i < n; i++)
            {
                (r.Kinds[i], r.Scales[i]) = KindOf(raw.sqlite3_column_decltype(stmt, i).utf8_to_string(), r.Rows, i);
                foreach (var row in r.Rows) row[i] = Typed(row[i], r.Kinds[i], r.Scales[i]);
            }
        }
        return r;
    }

    // The column's declared type where SQLite knows it, else what its values are.
    static (Kind, byte) KindOf(string? decl, List<object?[]> rows, int i)
    {
        string d = decl?.ToUpperInvariant() ?? "";
        if (d.Contains("BIGINT")) return (Kind.BigInt, 0);
        if (d.Contains("INT")) return (Kind.Int, 0);
        if (d.StartsWith("BIT")) return (Kind.Bit, 0);
        if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE")) return (Kind.Float, 0);
        if (d.Contains("DEC") || d.Contains("NUMERIC") || d.Contains("MONEY"))
        {
            var scale = Regex.Match(d, @",\s*(\d+)");
            return (Kind.Dec, scale.Success ? byte.Parse(scale.Groups[1].Value) : (byte)0);
        }
        if (d.Contains("DATE")) return (Kind.Date, 0);
        if (d.Length > 0) return (Kind.Str, 0);
        var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (values.Count > 0 && values.All(v => v is long))
            return (values.All(v => (long)v! is >= int.MinValue and <= int.MaxValue) ? Kind.Int : Kind.BigInt, 0);
        // SQL Server gives decimal for the app's non-integer expressions (x/100.00, sum and avg of decimals)
        if (values.Count > 0 && values.All(v => v is long or double))
            return (Kind.Dec, (byte)Math.Min(10, values.Max(v => decimal.GetBits(Convert.ToDecimal(v, Inv))[3] >> 16 & 0xFF)));
        return (Kind.Str, 0);
    }

    static object? Typed(object? v, Kind k, byte scale)
    {
        if (v == null) return null;
        try
        {
            return k switch
            {
                Kind.Int => Convert.ToInt32(v, Inv),
                Kind.BigInt => Convert.ToInt64(v, Inv),
                Kind.Bit => Convert.ToInt64(v, Inv) != 0,
                Kind.Float => Convert.ToDouble(v, Inv),
                Kind.Dec => Math.Round(Convert.ToDecimal(v, Inv), scale),
                Kind.Date => DateTime.TryParse((string)v, Inv, DateTimeStyles.None, out var t) || DateTime.TryParse((string)v, out t) ? t : throw new FormatException(),
                _ => v is double f ? f.ToString("R", Inv) : Convert.ToString(v, Inv),
            };
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlError(245, $"Conversion failed when converting the value '{v}' to {k}.");
        }
    }
}
