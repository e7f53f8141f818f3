// The engine of the SQL Server stand-in: runs T-SQL batches, sp_executesql statements and the database
// script's stored procedures on SQLite (Microsoft.Data.Sqlite), with results typed as SQL Server types them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Database
    {
        internal string ConnectionString;
        readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<Column>> types = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, List<Column>> schema = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);

        public static Database Open(string dbFile, string scriptFile)
        {
            var db = new Database { ConnectionString = new SqliteConnectionStringBuilder { DataSource = dbFile, Pooling = false }.ToString() };
            bool fresh = !File.Exists(dbFile);
            try
            {
                using (var s = new Session(db))
                {
                    if (fresh)
                    {
                        s.Raw("PRAGMA journal_mode=WAL");
                        s.Raw("CREATE TABLE _tsql_objects(kind TEXT, name TEXT, body TEXT)");
                        s.Raw("CREATE TABLE _tsql_columns(tbl TEXT, col TEXT, type TEXT)");
                        s.Begin();
                        foreach (var batch in TSql.SplitGo(File.ReadAllText(scriptFile))) s.ExecuteBatch(batch);
                        s.Commit();
                    }
                    else
                        foreach (var o in s.Rows("SELECT kind, body FROM _tsql_objects ORDER BY kind = 'PROC', rowid"))
                            s.Define((string)o[0], TSql.Lex((string)o[1]));
                }
            }
            catch
            {
                if (fresh) foreach (var f in new[] { dbFile, dbFile + "-wal", dbFile + "-shm" }) File.Delete(f);
                throw;
            }
            return db;
        }

        public ISession Connect() => new Session(this);

        internal Proc FindProc(string name) { lock (procs) return procs.TryGetValue(name, out var p) ? p : null; }
        internal void SetProc(Proc p) { lock (procs) { if (p.Body == null) procs.Remove(p.Name); else procs[p.Name] = p; } }
        internal List<Column> FindType(string name) { lock (types) return types.TryGetValue(name, out var t) ? t : null; }
        internal void SetType(string name, List<Column> cols) { lock (types) { if (cols == null) types.Remove(name); else types[name] = cols; } }
        internal void SchemaChanged() { lock (schema) schema.Clear(); }

        // The columns of a table with their T-SQL types (the script's declared types, kept in _tsql_columns).
        internal List<Column> Columns(Session s, string table)
        {
            lock (schema) if (schema.TryGetValue(table, out var c)) return c;
            var cols = s.Rows("SELECT p.name, coalesce(c.type, p.type) FROM pragma_table_info(@t) p LEFT JOIN _tsql_columns c " +
                              "ON c.tbl = @t COLLATE NOCASE AND c.col = p.name COLLATE NOCASE ORDER BY p.cid", ("@t", table))
                .Select(r => { var ty = TSql.ParseType((string)r[1]); return ty == null ? new Column((string)r[0], SqlType.Table) : Named(ty, (string)r[0]); }).ToList();
            if (cols.Count == 0) cols = null;
            lock (schema) schema[table] = cols;
            return cols;
        }

        internal static Column Named(Column c, string name) => new Column(name, c.Type) { Precision = c.Precision, Scale = c.Scale };
    }

    class Proc
    {
        public string Name;
        public List<(string Name, Column Type, string TableType, List<Tok> Default)> Params = new List<(string, Column, string, List<Tok>)>();
        public List<Tok> Body;
    }

    class Session : ISession
    {
        readonly Database db;
        readonly SqliteConnection conn;
        SqliteTransaction tx;
        int txDepth;
        bool nocount;

        class Ctx
        {
            public Dictionary<string, (Column Type, object Value)> Vars = new Dictionary<string, (Column, object)>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, List<Column>> Tables = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);
            public List<Result> Results = new List<Result>();
            public bool Returned;
            public int Status;
        }

        public Session(Database db)
        {
            this.db = db;
            conn = new SqliteConnection(db.ConnectionString);
            conn.Open();
            Raw("PRAGMA busy_timeout=30000");
            Functions.Register(conn);
        }

        public void Dispose() { tx?.Dispose(); conn.Dispose(); }

        public bool InTransaction => tx != null;
        public void Begin() { if (tx == null) tx = conn.BeginTransaction(); txDepth++; }
        public void Commit()
        {
            if (tx == null) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
            if (--txDepth > 0) return;
            Guard(() => tx.Commit()); tx.Dispose(); tx = null;
        }
        public void Rollback()
        {
            if (tx == null) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
            tx.Rollback(); tx.Dispose(); tx = null; txDepth = 0;
        }

        public List<Result> ExecuteBatch(string sql) => Execute(sql, new List<Param>());

        public List<Result> Execute(string sql, IList<Param> parameters)
        {
            var ctx = new Ctx();
            foreach (var p in parameters)
                ctx.Vars[p.Name.StartsWith("@") ? p.Name : "@" + p.Name] = (ParamType(p), Functions.ToDb(p.Value));
            Guard(() => { var t = TSql.Lex(sql); Block(t, 0, t.Count, ctx, true); });
            return ctx.Results;
        }

        public List<Result> ExecuteProcedure(string name, IList<Param> parameters, out int returnStatus)
        {
            List<Result> r = null; int status = 0;
            Guard(() => r = Call(TSql.LastName(name), parameters, out status));
            returnStatus = status;
            return r;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (SqlError) { throw; }
            catch (SqliteException e)
            {
                var m = e.Message;
                if (m.StartsWith("SQLite Error ")) { m = m.Substring(m.IndexOf(':') + 1).Trim(); if (m.StartsWith("'") && m.EndsWith("'.")) m = m.Substring(1, m.Length - 3); }
                throw new SqlError(m);
            }
            catch (Exception e) { throw new SqlError(e.Message); }
        }

        static Column ParamType(Param p)
        {
            var c = new Column("", p.Type == SqlType.VarChar ? SqlType.NVarChar : p.Type);
            if (p.Type == SqlType.Decimal) { c.Precision = 38; c.Scale = p.Value is decimal m ? (byte)((decimal.GetBits(m)[3] >> 16) & 0xFF) : (byte)2; }
            return p.Type == SqlType.Table ? null : c;
        }

        // ---- plain SQLite access ----
        SqliteCommand Cmd(string sql, params (string, object)[] ps)
        {
            var c = conn.CreateCommand(); c.CommandText = sql; c.Transaction = tx;
            foreach (var (n, v) in ps) c.Parameters.AddWithValue(n, v ?? DBNull.Value);
            return c;
        }
        internal void Raw(string sql, params (string, object)[] ps) { using (var c = Cmd(sql, ps)) c.ExecuteNonQuery(); }
        internal List<object[]> Rows(string sql, params (string, object)[] ps)
        {
            var rows = new List<object[]>();
            using (var c = Cmd(sql, ps)) using (var r = c.ExecuteReader())
                while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            return rows;
        }

        // ---- statements ----
        void Block(List<Tok> t, int a, int b, Ctx ctx, bool top)
        {
            int i = a;
            while (i < b && !ctx.Returned)
            {
                var k = t[i];
                if (k.Kind == TK.Semi) { i++; continue; }
                if (k.Is("BEGIN") && !TSql.IsTranWord(t, i + 1))
                {
                    int e = TSql.MatchEnd(t, i, b);
                    Block(t, i + 1, e, ctx, false); i = e + 1; continue;
                }
                if (k.Is("IF") || k.Is("WHILE"))
                {
                    int ce = TSql.StatementEnd(t, i, b);
                    var cond = new List<Tok> { new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
                    cond.AddRange(t.GetRange(i + 1, ce - i - 1));
                    cond.AddRange(TSql.Lex("THEN 1 ELSE 0 END"));
                    var (ts, te) = Branch(t, ce, b);
                    int es = -1, ee = -1, next = te;
                    while (next < b && t[next].Kind == TK.Semi) next++;
                    if (k.Is("IF") && next < b && t[next].Is("ELSE")) { (es, ee) = Branch(t, next + 1, b); next = ee; }
                    else next = te;
                    if (k.Is("IF"))
                    {
                        if (Equals(Scalar(cond, ctx), 1L)) Block(t, ts, te, ctx, false);
                        else if (es >= 0) Block(t, es, ee, ctx, false);
                    }
                    else while (!ctx.Returned && Equals(Scalar(cond, ctx), 1L)) Block(t, ts, te, ctx, false);
                    i = next; continue;
                }
                int end = TSql.StatementEnd(t, i, b);
                Statement(t.GetRange(i, end - i), ctx, top && i == a);
                i = end;
            }
        }

        static (int, int) Branch(List<Tok> t, int s, int b)
        {
            while (s < b && t[s].Kind == TK.Semi) s++;
            if (s < b && t[s].Is("BEGIN") && !TSql.IsTranWord(t, s + 1)) return (s, TSql.MatchEnd(t, s, b) + 1);
            if (s < b && t[s].IsAny("IF", "WHILE"))
            {
                int e = Branch(t, TSql.StatementEnd(t, s, b), b).Item2;
                int n = e; while (n < b && t[n].Kind == TK.Semi) n++;
                if (t[s].Is("IF") && n < b && t[n].Is("ELSE")) e = Branch(t, n + 1, b).Item2;
                return (s, e);
            }
            return (s, TSql.StatementEnd(t, s, b));
        }

        void Statement(List<Tok> t, Ctx ctx, bool first)
        {
            var f = t[0];
            switch (f.Kind == TK.Word ? f.Up : "")
            {
                case "SET":
                    if (t.Count > 2 && t[1].Kind == TK.Param) { Assign(ctx, t[1].Text, Scalar(t.GetRange(3, t.Count - 3), ctx)); return; }
                    if (t.Count > 2 && t[1].Is("NOCOUNT")) nocount = t[2].Is("ON");
                    ctx.Results.Add(new RowCount(-1)); return;
                case "BEGIN": Begin(); return;
                case "COMMIT": Commit(); return;
                case "ROLLBACK": Rollback(); return;
                case "USE": case "PRINT": case "SAVE": return;
                case "RETURN":
                    ctx.Returned = true;
                    if (t.Count > 1) ctx.Status = Convert.ToInt32(Scalar(t.GetRange(1, t.Count - 1), ctx) ?? 0L);
                    return;
                case "DECLARE": Declare(t, ctx); return;
                case "RAISERROR":
                    {
                        var args = TSql.SplitCommas(t, 2, TSql.Match(t, 1));
                        if (args.Count < 2 || Convert.ToInt64(Scalar(args[1], ctx)) > 10) throw new SqlError(Convert.ToString(Scalar(args[0], ctx), CultureInfo.InvariantCulture));
                        return;
                    }
                case "THROW":
                    {
                        var args = TSql.SplitCommas(t, 1, t.Count);
                        throw new SqlError(Convert.ToString(Scalar(args[1], ctx), CultureInfo.InvariantCulture), Convert.ToInt32(Scalar(args[0], ctx)));
                    }
                case "EXEC": case "EXECUTE": Exec(t, 1, ctx); return;
                case "CREATE": case "ALTER": case "DROP": case "TRUNCATE": Ddl(t, ctx); ctx.Results.Add(new RowCount(-1)); return;
                case "SELECT":
                    if (t.Count > 2 && t[1].Kind == TK.Param && t[2].IsOp("=")) { SelectAssign(t, ctx); return; }
                    ctx.Results.Add(Query(t, ctx)); return;
                case "WITH": ctx.Results.Add(Query(t, ctx)); return;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    {
                        var a = Analyzer(t, ctx);
                        try { a.Statement(); } catch (Exception) { }
                        using (var c = Bind(Cmd(Translate(t, ctx)), t, ctx, a.Targets)) { int n = c.ExecuteNonQuery(); ctx.Results.Add(new RowCount(nocount ? -1 : n)); }
                        return;
                    }
            }
            if (first && f.IsIdent && db.FindProc(TSql.LastName(TSql.Source(t.TakeWhile(x => x.IsIdent || x.Kind == TK.Dot).ToList()))) != null) { Exec(t, 0, ctx); return; }
            throw new SqlError("Incorrect syntax near '" + f.Text + "'.", 102);
        }

        string Translate(List<Tok> t, Ctx ctx) => TSql.Translate(t, n => ctx.Tables.ContainsKey(n), InTransaction);

        Analyzer Analyzer(List<Tok> t, Ctx ctx) =>
            new Analyzer(t, n => ctx.Tables.TryGetValue(n, out var c) ? c : db.Columns(this, n), n => ctx.Vars.TryGetValue(n, out var v) ? v.Type : null);

        List<Column> Analyze(List<Tok> t, Ctx ctx)
        {
            try { return Analyzer(t, ctx).Statement(); }
            catch (Exception) { return null; }
        }

        // Binds the statement's @parameters; one stored straight into a column takes the column's type, as in SQL Server.
        SqliteCommand Bind(SqliteCommand c, List<Tok> t, Ctx ctx, Dictionary<string, Column> targets = null)
        {
            foreach (var name in t.Where(x => x.Kind == TK.Param && !ctx.Tables.ContainsKey(x.Text)).Select(x => x.Text).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!ctx.Vars.TryGetValue(name, out var v)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
                var value = targets != null && targets.TryGetValue(name, out var col) ? Functions.Cast(v.Value, col, null, false) : v.Value;
                c.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return c;
        }

        RowSet Query(List<Tok> t, Ctx ctx)
        {
            var cols = Analyze(t, ctx);
            var rs = new RowSet();
            var raw = new List<object[]>();
            using (var c = Bind(Cmd(Translate(t, ctx)), t, ctx))
            using (var r = c.ExecuteReader())
            {
                int n = r.FieldCount;
                if (cols == null || cols.Count != n) cols = Enumerable.Range(0, n).Select(k => new Column(r.GetName(k), SqlType.Table)).ToList();
                while (r.Read()) { var row = new object[n]; r.GetValues(row); raw.Add(row); }
            }
            for (int k = 0; k < cols.Count; k++)
                rs.Columns.Add(cols[k].Type == SqlType.Table ? Database.Named(Guess(raw, k), cols[k].Name ?? "") : Database.Named(cols[k], cols[k].Name ?? ""));
            foreach (var row in raw) rs.Rows.Add(row.Select((v, k) => Functions.FromDb(v, rs.Columns[k])).ToArray());
            return rs;
        }

        static Column Guess(List<object[]> rows, int k)
        {
            var vals = rows.Select(r => r[k]).Where(v => !(v is DBNull)).ToList();
            if (vals.Count == 0 || vals.Any(v => v is string)) return new Column("", SqlType.NVarChar);
            if (vals.Any(v => v is byte[])) return new Column("", SqlType.VarBinary);
            if (vals.Any(v => v is double)) return new Column("", SqlType.Decimal) { Precision = 38, Scale = 6 };
            return new Column("", vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlType.Int : SqlType.BigInt);
        }

        // SELECT expr as a scalar (the raw SQLite value).
        object Scalar(List<Tok> expr, Ctx ctx)
        {
            var t = new List<Tok> { new Tok(TK.Word, "SELECT") }; t.AddRange(expr);
            Analyze(t, ctx);
            using (var c = Bind(Cmd(Translate(t, ctx)), t, ctx)) { var v = c.ExecuteScalar(); return v is DBNull ? null : v; }
        }

        void Assign(Ctx ctx, string name, object v)
        {
            if (!ctx.Vars.TryGetValue(name, out var cur)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
            ctx.Vars[name] = (cur.Type, cur.Type == null ? v : Functions.Cast(v, cur.Type, null, false));
        }

        void Declare(List<Tok> t, Ctx ctx)
        {
            foreach (var part in TSql.SplitCommas(t, 1, t.Count))
            {
                string name = part[0].Text; int j = 1;
                if (part[j].Is("AS")) j++;
                if (part[j].Is("TABLE")) { TempTable(name, TableColumns(part, j + 1), null, ctx); continue; }
                int eq = part.FindIndex(x => x.IsOp("=")); if (eq < 0) eq = part.Count;
                var typeText = TSql.TypeText(part, j, eq);
                var tt = db.FindType(typeText);
                if (tt != null) { TempTable(name, tt, null, ctx); continue; }
                ctx.Vars[name] = (TSql.ParseType(typeText), null);
                if (eq < part.Count) Assign(ctx, name, Scalar(part.GetRange(eq + 1, part.Count - eq - 1), ctx));
            }
        }

        void SelectAssign(List<Tok> t, Ctx ctx)
        {
            var names = new List<string>(); var q = new List<Tok>(); int d = 0;
            for (int j = 0; j < t.Count; j++)
            {
                if (t[j].Kind == TK.LParen) d++; else if (t[j].Kind == TK.RParen) d--;
                if (d == 0 && t[j].Kind == TK.Param && j + 1 < t.Count && t[j + 1].IsOp("=") && (t[j - 1].Is("SELECT") || t[j - 1].Kind == TK.Comma))
                { names.Add(t[j].Text); j++; continue; }
                q.Add(t[j]);
            }
            Analyze(q, ctx);
            var rows = new List<object[]>();
            using (var c = Bind(Cmd(Translate(q, ctx)), q, ctx)) using (var r = c.ExecuteReader())
                while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            if (rows.Count > 0) for (int k = 0; k < names.Count; k++) Assign(ctx, names[k], rows.Last()[k] is DBNull ? null : rows.Last()[k]);
        }

        void Exec(List<Tok> t, int j, Ctx ctx)
        {
            string ret = null;
            if (t[j].Kind == TK.Param && t[j + 1].IsOp("=")) { ret = t[j].Text; j += 2; }
            int ns = j; while (j < t.Count && (t[j].IsIdent || t[j].Kind == TK.Dot)) j++;
            var name = TSql.LastName(TSql.Source(t.GetRange(ns, j - ns)));
            var ps = new List<Param>();
            foreach (var part in TSql.SplitCommas(t, j, t.Count))
            {
                var p = new Param { Name = "" }; int s = 0, e = part.Count;
                if (part.Count > 2 && part[0].Kind == TK.Param && part[1].IsOp("=")) { p.Name = part[0].Text; s = 2; }
                if (part[e - 1].IsAny("OUTPUT", "OUT")) e--;
                if (part[s].Is("DEFAULT")) continue;
                p.Value = Scalar(part.GetRange(s, e - s), ctx);
                ps.Add(p);
            }
            ctx.Results.AddRange(Call(name, ps, out int status));
            if (ret != null) Assign(ctx, ret, (long)status);
        }

        List<Result> Call(string name, IList<Param> ps, out int status)
        {
            var proc = db.FindProc(name) ?? throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
            foreach (var p in ps)
                if (!string.IsNullOrEmpty(p.Name) && !proc.Params.Any(d => string.Equals(d.Name, Norm(p.Name), StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(Norm(p.Name) + " is not a parameter for procedure " + proc.Name + ".", 8145);
            var ctx = new Ctx();
            bool saved = nocount;
            try
            {
                for (int k = 0; k < proc.Params.Count; k++)
                {
                    var d = proc.Params[k];
                    var p = ps.FirstOrDefault(x => string.Equals(Norm(x.Name), d.Name, StringComparison.OrdinalIgnoreCase))
                            ?? (k < ps.Count && string.IsNullOrEmpty(ps[k].Name) ? ps[k] : null);
                    if (d.TableType != null)
                    {
                        var cols = db.FindType(d.TableType) ?? throw new SqlError("Cannot find the type '" + d.TableType + "'.", 2715);
                        TempTable(d.Name, cols, p?.Rows, ctx); continue;
                    }
                    if (p == null && d.Default == null)
                        throw new SqlError("Procedure or function '" + proc.Name + "' expects parameter '" + d.Name + "', which was not supplied.", 201);
                    var v = p != null ? Functions.ToDb(p.Value) : Scalar(d.Default, new Ctx());
                    ctx.Vars[d.Name] = (d.Type, d.Type == null ? v : Functions.Cast(v, d.Type, null, false));
                }
                Block(proc.Body, 0, proc.Body.Count, ctx, false);
            }
            finally
            {
                nocount = saved;
                foreach (var tv in ctx.Tables.Keys) Raw("DROP TABLE IF EXISTS temp.[" + tv + "]");
            }
            status = ctx.Status;
            return ctx.Results;
        }

        static string Norm(string p) => string.IsNullOrEmpty(p) || p.StartsWith("@") ? p : "@" + p;

        // A table variable or table-valued parameter: a TEMP table named after it.
        void TempTable(string name, List<Column> cols, List<object[]> rows, Ctx ctx)
        {
            Raw("DROP TABLE IF EXISTS temp.[" + name + "]");
            Raw("CREATE TEMP TABLE [" + name + "] (" + string.Join(", ", cols.Select(c => "[" + c.Name + "] " + TSql.Storage(c))) + ")");
            ctx.Tables[name] = cols;
            if (rows == null) return;
            var sql = "INSERT INTO temp.[" + name + "] VALUES (" + string.Join(", ", cols.Select((c, k) => "@v" + k)) + ")";
            foreach (var row in rows)
                Raw(sql, cols.Select((c, k) => ("@v" + k, k < row.Length ? Functions.Cast(Functions.ToDb(row[k]), c, null, false) : null)).ToArray());
        }

        static List<Column> TableColumns(List<Tok> t, int open)
        {
            var cols = new List<Column>();
            foreach (var def in TSql.SplitCommas(t, open + 1, TSql.Match(t, open)))
            {
                if (def[0].IsAny("PRIMARY", "UNIQUE", "INDEX", "CONSTRAINT", "CHECK", "FOREIGN")) continue;
                int te = TypeEnd(def);
                cols.Add(Database.Named(TSql.ParseType(TSql.TypeText(def, 1, te)) ?? new Column("", SqlType.NVarChar), def[0].Text));
            }
            return cols;
        }

        static int TypeEnd(List<Tok> def)
        {
            int j = 1;
            while (j < def.Count && (def[j].IsIdent && (j == 1 || def[j - 1].Kind == TK.Dot) || def[j].Kind == TK.Dot)) j++;
            if (j < def.Count && def[j].Kind == TK.LParen) j = TSql.Match(def, j) + 1;
            return j;
        }

        // ---- DDL ----
        void Ddl(List<Tok> t, Ctx ctx)
        {
            var w = t[0].Up;
            int j = 1;
            if (t[1].Is("OR") && t[2].Is("ALTER")) j = 3;
            var kind = t[j].Up;
            db.SchemaChanged();
            if (w == "TRUNCATE")
            {
                var tbl = TSql.LastName(TSql.Source(t.GetRange(2, t.Count - 2)));
                Raw("DELETE FROM [" + tbl + "]"); Raw("DELETE FROM sqlite_sequence WHERE name = @n COLLATE NOCASE", ("@n", tbl));
                return;
            }
            if (kind == "PROC" || kind == "PROCEDURE" || kind == "TYPE")
            {
                if (w == "DROP")
                {
                    foreach (var part in TSql.SplitCommas(t, j + (t[j + 1].Is("IF") ? 3 : 1), t.Count))
                    {
                        var n = TSql.LastName(TSql.Source(part));
                        if (kind == "TYPE") db.SetType(n, null); else db.SetProc(new Proc { Name = n });
                        Raw("DELETE FROM _tsql_objects WHERE kind = @k AND name = @n COLLATE NOCASE", ("@k", kind == "TYPE" ? "TYPE" : "PROC"), ("@n", n));
                    }
                    return;
                }
                if (kind == "TYPE" && !t.Any(x => x.Is("TABLE"))) return;   // alias types are not kept
                var body = TSql.Source(t);
                var name = Define(kind == "TYPE" ? "TYPE" : "PROC", t);
                Raw("DELETE FROM _tsql_objects WHERE kind = @k AND name = @n COLLATE NOCASE", ("@k", kind == "TYPE" ? "TYPE" : "PROC"), ("@n", name));
                Raw("INSERT INTO _tsql_objects(kind, name, body) VALUES (@k, @n, @b)", ("@k", kind == "TYPE" ? "TYPE" : "PROC"), ("@n", name), ("@b", body));
                return;
            }
            if (w == "CREATE" && kind == "TABLE") { CreateTable(t, ctx); return; }
            if (w == "CREATE" && (kind == "INDEX" || kind == "UNIQUE" || kind == "CLUSTERED" || kind == "NONCLUSTERED"))
            {
                int on = t.FindIndex(x => x.Is("ON")), open = t.FindIndex(on, x => x.Kind == TK.LParen), iname = t.FindIndex(x => x.Is("INDEX")) + 1;
                var tbl = TSql.LastName(TSql.Source(t.GetRange(on + 1, open - on - 1)));
                Raw("CREATE " + (kind == "UNIQUE" ? "UNIQUE " : "") + "INDEX [" + tbl + "_" + t[iname].Text + "] ON [" + tbl + "] " + Translate(t.GetRange(open, TSql.Match(t, open) - open + 1), ctx));
                return;
            }
            if (w == "CREATE" && kind == "VIEW")
            {
                int a = t.FindIndex(x => x.Is("AS"));
                Raw("CREATE VIEW [" + TSql.LastName(TSql.Source(t.GetRange(j + 1, a - j - 1))) + "] AS " + Translate(t.GetRange(a + 1, t.Count - a - 1), ctx));
                return;
            }
            if (w == "DROP" && (kind == "TABLE" || kind == "VIEW" || kind == "INDEX"))
            {
                bool ifx = t[j + 1].Is("IF");
                foreach (var part in TSql.SplitCommas(t, j + (ifx ? 3 : 1), t.Count))
                {
                    var n = TSql.LastName(TSql.Source(part));
                    Raw("DROP " + kind + " IF EXISTS [" + n + "]");
                    if (kind == "TABLE") Raw("DELETE FROM _tsql_columns WHERE tbl = @t COLLATE NOCASE", ("@t", n));
                }
                return;
            }
            if (w == "ALTER" && kind == "TABLE")
            {
                int add = t.FindIndex(x => x.Is("ADD"));
                if (add < 0 || t[add + 1].IsAny("CONSTRAINT", "PRIMARY", "FOREIGN", "CHECK", "UNIQUE", "DEFAULT")) return;   // constraints are not kept
                var tbl = TSql.LastName(TSql.Source(t.GetRange(j + 1, add - j - 1)));
                foreach (var def in TSql.SplitCommas(t, add + 1, t.Count))
                {
                    Raw("ALTER TABLE [" + tbl + "] ADD COLUMN " + ColumnDef(def, ctx, out var typeText, out _));
                    Raw("INSERT INTO _tsql_columns VALUES (@t, @c, @y)", ("@t", tbl), ("@c", def[0].Text), ("@y", typeText));
                }
            }
            // CREATE DATABASE / SCHEMA / USER, ALTER DATABASE, other ALTER TABLE forms: nothing to do
        }

        void CreateTable(List<Tok> t, Ctx ctx)
        {
            int open = t.FindIndex(x => x.Kind == TK.LParen), close = TSql.Match(t, open);
            var name = TSql.LastName(TSql.Source(t.GetRange(2, open - 2)));
            bool temp = name.StartsWith("#");
            var defs = new List<string>(); var meta = new List<(string, string)>();
            string identity = null; List<string> pk = null; var extra = new List<string>();
            foreach (var def in TSql.SplitCommas(t, open + 1, close))
            {
                int k = def[0].Is("CONSTRAINT") ? 2 : 0;
                if (def[k].IsAny("PRIMARY", "UNIQUE"))
                {
                    int o = def.FindIndex(x => x.Kind == TK.LParen);
                    var cols = def.GetRange(o + 1, TSql.Match(def, o) - o - 1).Where(x => x.IsIdent && !x.IsAny("ASC", "DESC")).Select(x => x.Text).ToList();
                    if (def[k].Is("PRIMARY")) pk = cols; else extra.Add("UNIQUE (" + string.Join(", ", cols.Select(c => "[" + c + "]")) + ")");
                    continue;
                }
                if (def[k].IsAny("FOREIGN", "CHECK", "INDEX")) continue;
                defs.Add(ColumnDef(def, ctx, out var typeText, out bool ident));
                if (ident) identity = def[0].Text;
                meta.Add((def[0].Text, typeText));
            }
            if (pk != null)
            {
                var list = string.Join(", ", pk.Select(c => "[" + c + "]"));
                if (identity == null) extra.Add("PRIMARY KEY (" + list + ")");
                else if (pk.Count != 1 || !pk[0].Equals(identity, StringComparison.OrdinalIgnoreCase)) extra.Add("UNIQUE (" + list + ")");
            }
            Raw("CREATE " + (temp ? "TEMP " : "") + "TABLE [" + name + "] (" + string.Join(", ", defs.Concat(extra)) + ")");
            if (temp) return;
            Raw("DELETE FROM _tsql_columns WHERE tbl = @t COLLATE NOCASE", ("@t", name));
            foreach (var (c, y) in meta) Raw("INSERT INTO _tsql_columns VALUES (@t, @c, @y)", ("@t", name), ("@c", c), ("@y", y));
        }

        string ColumnDef(List<Tok> def, Ctx ctx, out string typeText, out bool identity)
        {
            identity = false;
            if (def[1].Is("AS")) { typeText = ""; return "[" + def[0].Text + "] AS (" + Translate(def.GetRange(2, def.Count - 2), ctx) + ")"; }
            int te = TypeEnd(def);
            typeText = TSql.TypeText(def, 1, te);
            var sb = new StringBuilder();
            bool pk = false;
            for (int j = te; j < def.Count; j++)
            {
                var k = def[j];
                if (k.Is("IDENTITY")) { identity = true; if (j + 1 < def.Count && def[j + 1].Kind == TK.LParen) j = TSql.Match(def, j + 1); }
                else if (k.Is("NOT") && def[j + 1].Is("NULL")) { sb.Append(" NOT NULL"); j++; }
                else if (k.Is("PRIMARY")) { pk = true; j++; }
                else if (k.Is("UNIQUE")) sb.Append(" UNIQUE");
                else if (k.IsAny("CONSTRAINT", "COLLATE")) j++;
                else if (k.Is("DEFAULT"))
                {
                    int s = j + 1, e = def[s].Kind == TK.LParen ? TSql.Match(def, s) : def[s].IsOp("-") ? s + 1 : s;
                    sb.Append(" DEFAULT (" + Translate(def.GetRange(s, e - s + 1), ctx) + ")"); j = e;
                }
                else if (k.Is("REFERENCES")) break;
            }
            if (identity) return "[" + def[0].Text + "] INTEGER PRIMARY KEY AUTOINCREMENT";
            return "[" + def[0].Text + "] " + TSql.Storage(TSql.ParseType(typeText)) + (pk ? " PRIMARY KEY" : "") + sb;
        }

        // Registers a CREATE TYPE ... AS TABLE or CREATE PROCEDURE; returns its name.
        internal string Define(string kind, List<Tok> t)
        {
            int j = t.FindIndex(x => x.IsAny("TYPE", "PROC", "PROCEDURE")) + 1, ns = j;
            while (j < t.Count && (t[j].IsIdent && !t[j].Is("AS") || t[j].Kind == TK.Dot)) j++;
            var name = TSql.LastName(TSql.Source(t.GetRange(ns, j - ns)));
            if (kind == "TYPE") { db.SetType(name, TableColumns(t, t.FindIndex(j, x => x.Kind == TK.LParen))); return name; }
            var proc = new Proc { Name = name };
            if (j < t.Count && t[j].Kind == TK.Semi) j += 2;   // ;1
            bool paren = j < t.Count && t[j].Kind == TK.LParen; if (paren) j++;
            while (j < t.Count && t[j].Kind == TK.Param)
            {
                var pn = t[j++].Text; if (t[j].Is("AS")) j++;
                int ts = j;
                while (!(t[j].Kind == TK.Comma || t[j].IsOp("=") || t[j].IsAny("OUTPUT", "OUT", "READONLY", "AS") || t[j].Kind == TK.RParen))
                    j = t[j].Kind == TK.LParen ? TSql.Match(t, j) + 1 : j + 1;
                var typeText = TSql.TypeText(t, ts, j);
                List<Tok> def = null;
                if (t[j].IsOp("="))
                {
                    int ds = ++j;
                    while (!(t[j].Kind == TK.Comma || t[j].IsAny("OUTPUT", "OUT", "READONLY", "AS") || t[j].Kind == TK.RParen && paren)) j++;
                    def = t.GetRange(ds, j - ds);
                }
                while (t[j].IsAny("OUTPUT", "OUT", "READONLY")) j++;
                bool table = db.FindType(typeText) != null;
                proc.Params.Add((pn, table ? null : TSql.ParseType(typeText), table ? typeText : null, def));
                if (t[j].Kind == TK.Comma) j++;
            }
            if (paren) j++;
            if (t[j].Is("WITH")) while (!(t[j].Is("AS") && !t[j - 1].IsAny("EXEC", "EXECUTE"))) j++;
            proc.Body = t.GetRange(j + 1, t.Count - j - 1);
            db.SetProc(proc);
            return name;
        }
    }
}
