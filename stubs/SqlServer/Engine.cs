// The engine of the SQL Server stand-in: runs T-SQL batches, sp_executesql statements and the database
// script's stored procedures on SQLite (Microsoft.Data.Sqlite), with results typed as SQL Server types them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        internal void SetProc(Proc p) { lock (procs) procs[p.Name] = p; }
        internal List<Column> FindType(string name) { lock (types) return types.TryGetValue(name, out var t) ? t : null; }
        internal void SetType(string name, List<Column> cols) { lock (types) types[name] = cols; }

        // The columns of a table with their T-SQL types (the script's declared types, kept in _tsql_columns).
        internal List<Column> Columns(Session s, string table)
        {
            lock (schema) if (schema.TryGetValue(table, out var c)) return c;
            var cols = s.Rows("SELECT col, type FROM _tsql_columns WHERE tbl = @t COLLATE NOCASE ORDER BY rowid", ("@t", table))
                .Select(r => Named(TSql.ParseType((string)r[1]), (string)r[0])).ToList();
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
        bool nocount;

        class Ctx
        {
            public Dictionary<string, (Column Type, object Value)> Vars = new Dictionary<string, (Column, object)>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, List<Column>> Tables = new Dictionary<string, List<Column>>(StringComparer.OrdinalIgnoreCase);
            public List<Result> Results = new List<Result>();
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
        public void Begin() { tx = conn.BeginTransaction(); }
        public void Commit()
        {
            if (tx == null) throw new SqlError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
            Guard(() => tx.Commit()); tx.Dispose(); tx = null;
        }
        public void Rollback()
        {
            if (tx == null) throw new SqlError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
            tx.Rollback(); tx.Dispose(); tx = null;
        }

        public List<Result> ExecuteBatch(string sql) => Execute(sql, new List<Param>());

        public List<Result> Execute(string sql, IList<Param> parameters)
        {
            var ctx = new Ctx();
            foreach (var p in parameters) ctx.Vars[p.Name] = (ParamType(p), Functions.ToDb(p.Value));
            Guard(() => Block(TSql.Lex(sql), ctx));
            return ctx.Results;
        }

        public List<Result> ExecuteProcedure(string name, IList<Param> parameters)
        {
            List<Result> r = null;
            Guard(() => r = Call(name, parameters));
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
                // Every SQLite or other failure becomes error number 50000 with SQLite's wording
                // in this stub, whereas SQL Server reports specific numbers, such as 2627 for a
                // duplicate key or 547 for a constraint conflict.
                throw new SqlError(m);
            }
            catch (Exception e) { throw new SqlError(e.Message); }
        }

        static Column ParamType(Param p)
        {
            var c = new Column("", p.Type);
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
        void Block(List<Tok> t, Ctx ctx)
        {
            for (int i = 0; i < t.Count; )
            {
                if (t[i].Kind == TK.Semi) { i++; continue; }
                int end = TSql.StatementEnd(t, i);
                Statement(t.GetRange(i, end - i), ctx);
                i = end;
            }
        }

        void Statement(List<Tok> t, Ctx ctx)
        {
            var f = t[0];
            // Only SET, EXEC, CREATE, SELECT, INSERT, UPDATE and DELETE can start a statement in
            // this stub; anything else, DECLARE, IF, WHILE or BEGIN TRAN included, is rejected
            // with error 102, unlike SQL Server, which runs them.
            switch (f.Kind == TK.Word ? f.Up : "")
            {
                case "SET":
                    // Only SET NOCOUNT has an effect here; any other SET option is accepted and
                    // ignored, unlike SQL Server, which applies it.
                    if (t.Count > 2 && t[1].Is("NOCOUNT")) nocount = t[2].Is("ON");
                    ctx.Results.Add(new RowCount(-1)); return;
                case "EXEC": Exec(t, ctx); return;
                case "CREATE": Ddl(t); ctx.Results.Add(new RowCount(-1)); return;
                case "SELECT": ctx.Results.Add(Query(t, ctx)); return;
                case "INSERT": case "UPDATE": case "DELETE":
                    {
                        var a = Analyzer(t, ctx);
                        try { a.Statement(); } catch (Exception) { }
                        using (var c = Bind(Cmd(Translate(t, ctx)), t, ctx, a.Targets)) { int n = c.ExecuteNonQuery(); ctx.Results.Add(new RowCount(nocount ? -1 : n)); }
                        return;
                    }
            }
            throw new SqlError("Incorrect syntax near '" + f.Text + "'.", 102);
        }

        string Translate(List<Tok> t, Ctx ctx) => TSql.Translate(t, n => ctx.Tables.ContainsKey(n));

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
                // When a column's type can't be worked out, it is guessed later from the values:
                // nvarchar when there are none, decimal(38,6) for floating values, whereas SQL
                // Server always reports the declared or computed type.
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
            return new Column("", SqlType.Int);
        }

        // SELECT expr as a scalar (the raw SQLite value).
        object Scalar(List<Tok> expr, Ctx ctx)
        {
            var t = new List<Tok> { new Tok(TK.Word, "SELECT") }; t.AddRange(expr);
            using (var c = Bind(Cmd(Translate(t, ctx)), t, ctx)) { var v = c.ExecuteScalar(); return v is DBNull ? null : v; }
        }

        void Exec(List<Tok> t, Ctx ctx)
        {
            int j = 1; while (j < t.Count && (t[j].IsIdent || t[j].Kind == TK.Dot)) j++;
            var name = TSql.LastName(TSql.Source(t.GetRange(1, j - 1)));
            var ps = new List<Param>();
            foreach (var part in TSql.SplitCommas(t, j, t.Count))
            {
                var p = new Param { Name = "" }; int s = 0;
                if (part.Count > 2 && part[0].Kind == TK.Param && part[1].IsOp("=")) { p.Name = part[0].Text; s = 2; }
                // Each argument is evaluated as a plain scalar expression; OUTPUT is not
                // recognized and no output values or return status come back, unlike SQL Server.
                p.Value = Scalar(part.GetRange(s, part.Count - s), ctx);
                ps.Add(p);
            }
            ctx.Results.AddRange(Call(name, ps));
        }

        List<Result> Call(string name, IList<Param> ps)
        {
            var proc = db.FindProc(name) ?? throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
            foreach (var p in ps)
                if (!string.IsNullOrEmpty(p.Name) && !proc.Params.Any(d => string.Equals(d.Name, p.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(p.Name + " is not a parameter for procedure " + proc.Name + ".", 8145);
            var ctx = new Ctx();
            bool saved = nocount;
            try
            {
                for (int k = 0; k < proc.Params.Count; k++)
                {
                    var d = proc.Params[k];
                    var p = ps.FirstOrDefault(x => string.Equals(x.Name, d.Name, StringComparison.OrdinalIgnoreCase))
                            ?? (k < ps.Count && string.IsNullOrEmpty(ps[k].Name) ? ps[k] : null);
                    if (d.TableType != null)
                    {
                        var cols = db.FindType(d.TableType) ?? throw new SqlError("Cannot find the type '" + d.TableType + "'.", 2715);
                        TempTable(d.Name, cols, p.Rows, ctx); continue;
                    }
                    if (p == null && d.Default == null)
                        throw new SqlError("Procedure or function '" + proc.Name + "' expects parameter '" + d.Name + "', which was not supplied.", 201);
                    var v = p != null ? Functions.ToDb(p.Value) : Scalar(d.Default, new Ctx());
                    ctx.Vars[d.Name] = (d.Type, Functions.Cast(v, d.Type, null, false));
                }
                Block(proc.Body, ctx);
            }
            finally
            {
                nocount = saved;
                foreach (var tv in ctx.Tables.Keys) Raw("DROP TABLE IF EXISTS temp.[" + tv + "]");
            }
            return ctx.Results;
        }

        // A table-valued parameter: a TEMP table named after it.
        void TempTable(string name, List<Column> cols, List<object[]> rows, Ctx ctx)
        {
            Raw("CREATE TEMP TABLE [" + name + "] (" + string.Join(", ", cols.Select(c => "[" + c.Name + "] " + TSql.Storage(c))) + ")");
            ctx.Tables[name] = cols;
            var sql = "INSERT INTO temp.[" + name + "] VALUES (" + string.Join(", ", cols.Select((c, k) => "@v" + k)) + ")";
            foreach (var row in rows)
                Raw(sql, cols.Select((c, k) => ("@v" + k, Functions.Cast(Functions.ToDb(row[k]), c, null, false))).ToArray());
        }

        // The end of the type in a column definition "name type[(length | precision, scale)] ...".
        static int TypeEnd(List<Tok> def) => def.Count > 2 && def[2].Kind == TK.LParen ? TSql.Match(def, 2) + 1 : 2;

        // ---- DDL: CREATE TABLE, CREATE TYPE ... AS TABLE, CREATE PROCEDURE ----
        void Ddl(List<Tok> t)
        {
            var kind = t[1].Up;
            if (kind == "TABLE") { CreateTable(t); return; }
            var body = TSql.Source(t);
            // Any CREATE other than TABLE or TYPE, such as a view, function or index, is handled
            // here as a procedure definition, unlike SQL Server.
            var name = Define(kind == "TYPE" ? "TYPE" : "PROC", t);
            Raw("INSERT INTO _tsql_objects(kind, name, body) VALUES (@k, @n, @b)", ("@k", kind == "TYPE" ? "TYPE" : "PROC"), ("@n", name), ("@b", body));
        }

        // Columns are "name type NULL" or "name int IDENTITY(1,1) NOT NULL PRIMARY KEY".
        void CreateTable(List<Tok> t)
        {
            int open = t.FindIndex(x => x.Kind == TK.LParen), close = TSql.Match(t, open);
            var name = TSql.LastName(TSql.Source(t.GetRange(2, open - 2)));
            var defs = TSql.SplitCommas(t, open + 1, close);
            // Only each column's type is used: an IDENTITY column becomes an SQLite autoincrement
            // key whatever its seed and increment, and NOT NULL, DEFAULT, PRIMARY KEY on other
            // columns and other constraints are dropped, unlike SQL Server, which enforces them.
            var cols = defs.Select(def => "[" + def[0].Text + "] " +
                (def.Any(x => x.Is("IDENTITY")) ? "INTEGER PRIMARY KEY AUTOINCREMENT" : TSql.Storage(TSql.ParseType(TSql.TypeText(def, 1, TypeEnd(def))))));
            Raw("CREATE TABLE [" + name + "] (" + string.Join(", ", cols) + ")");
            foreach (var def in defs) Raw("INSERT INTO _tsql_columns VALUES (@t, @c, @y)", ("@t", name), ("@c", def[0].Text), ("@y", TSql.TypeText(def, 1, TypeEnd(def))));
        }

        // Registers a CREATE TYPE ... AS TABLE or CREATE PROCEDURE; returns its name.
        internal string Define(string kind, List<Tok> t)
        {
            int j = 3;
            while (t[j].Kind == TK.Dot) j += 2;
            var name = t[j - 1].Text;
            if (kind == "TYPE")
            {
                int open = t.FindIndex(j, x => x.Kind == TK.LParen);
                db.SetType(name, TSql.SplitCommas(t, open + 1, TSql.Match(t, open)).Select(def => Database.Named(TSql.ParseType(TSql.TypeText(def, 1, TypeEnd(def))), def[0].Text)).ToList());
                return name;
            }
            var proc = new Proc { Name = name };
            while (t[j].Kind == TK.Param)
            {
                var pn = t[j++].Text;
                int ts = j;
                while (!(t[j].Kind == TK.Comma || t[j].IsOp("=") || t[j].IsAny("READONLY", "AS")))
                    j = t[j].Kind == TK.LParen ? TSql.Match(t, j) + 1 : j + 1;
                var typeText = TSql.TypeText(t, ts, j);
                List<Tok> def = null;
                if (t[j].IsOp("="))
                {
                    int ds = ++j;
                    while (!(t[j].Kind == TK.Comma || t[j].Is("AS"))) j++;
                    def = t.GetRange(ds, j - ds);
                }
                if (t[j].Is("READONLY")) j++;
                bool table = db.FindType(typeText) != null;
                proc.Params.Add((pn, table ? null : TSql.ParseType(typeText), table ? typeText : null, def));
                if (t[j].Kind == TK.Comma) j++;
            }
            proc.Body = t.GetRange(j + 1, t.Count - j - 1);
            db.SetProc(proc);
            return name;
        }
    }
}
