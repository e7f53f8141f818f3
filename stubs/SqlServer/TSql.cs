// Stand-in for SQL Server (see Program.cs): T-SQL for SQLite: a tokenizer, statement boundaries, result-type inference (Analyzer) and the
// token-level rewrite of the EF6 provider's and the database script's T-SQL (Translate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Word, Quoted, Str, Num, Param, Var, Op, LParen, RParen, Comma, Semi, Dot }

    class Tok
    {
        public TK Kind;
        public string Text;          // Str: the value; Quoted: the name without brackets
        public bool N;               // N'...'
        public Tok(TK kind, string text, bool n = false) { Kind = kind; Text = text; N = n; }
        public bool Is(string word) => Kind == TK.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) => Kind == TK.Word && words.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));
        public bool IsIdent => Kind == TK.Word || Kind == TK.Quoted;
        public bool IsOp(string op) => Kind == TK.Op && Text == op;
        public string Up => Text.ToUpperInvariant();
    }

    static class TSql
    {
        // The words that start a statement when no ';' ends the one before (EF's INSERT ... VALUES (...) SELECT ...).
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "CREATE", "EXEC", "INSERT", "UPDATE", "DELETE", "SET", "SELECT" };

        // ---- tokenizer ----
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            bool IdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@';
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    bool nstr = c != '\''; i += nstr ? 2 : 1;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(TK.Str, sb.ToString(), nstr)); continue;
                }
                if (c == '[')
                {
                    var sb = new StringBuilder(); i++;
                    while (i < n && s[i] != ']') sb.Append(s[i++]);
                    i++; r.Add(new Tok(TK.Quoted, sb.ToString())); continue;
                }
                if (c == '@')
                {
                    int st = i; i++;
                    bool sys = i < n && s[i] == '@'; if (sys) i++;
                    while (i < n && IdChar(s[i])) i++;
                    r.Add(new Tok(sys ? TK.Var : TK.Param, s.Substring(st, i - st))); continue;
                }
                if (char.IsDigit(c))
                {
                    int st = i;
                    while (i < n && char.IsDigit(s[i])) i++;
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st))); continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int st = i; while (i < n && IdChar(s[i])) i++;
                    r.Add(new Tok(TK.Word, s.Substring(st, i - st))); continue;
                }
                i++;
                switch (c)
                {
                    case '(': r.Add(new Tok(TK.LParen, "(")); continue;
                    case ')': r.Add(new Tok(TK.RParen, ")")); continue;
                    case ',': r.Add(new Tok(TK.Comma, ",")); continue;
                    case ';': r.Add(new Tok(TK.Semi, ";")); continue;
                    case '.': r.Add(new Tok(TK.Dot, ".")); continue;
                }
                string two = i < n ? "" + c + s[i] : "";
                if (two == "<=" || two == ">=" || two == "<>") { r.Add(new Tok(TK.Op, two)); i++; }
                else r.Add(new Tok(TK.Op, c.ToString()));
            }
            return r;
        }

        // Splits a script into its GO batches.
        public static List<string> SplitGo(string script)
        {
            var batches = new List<string>(); var cur = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                var l = line.Trim();
                if (l.Equals("GO", StringComparison.OrdinalIgnoreCase))
                { if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(line).Append('\n');
            }
            if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString());
            return batches;
        }

        // The end (exclusive) of the statement that starts at t[i]: a ';' or the start of the next statement.
        // A CREATE PROCEDURE takes the rest of its batch.
        public static int StatementEnd(List<Tok> t, int i)
        {
            string f = t[i].Kind == TK.Word ? t[i].Up : "";
            if (f == "CREATE" && t[i + 1].Is("PROCEDURE")) return t.Count;
            int depth = 0; bool sawValues = false, sawSelect = f == "SELECT", sawSet = false;
            for (int j = i + 1; j < t.Count; j++)
            {
                var k = t[j];
                if (k.Kind == TK.LParen) { depth++; continue; }
                if (k.Kind == TK.RParen) { depth--; continue; }
                if (depth > 0) continue;
                if (k.Kind == TK.Semi) return j;
                if (k.Kind != TK.Word) continue;
                var w = k.Up;
                if (w == "VALUES") sawValues = true;
                if (!Starters.Contains(w)) continue;
                if (w == "SELECT" && f == "INSERT" && !sawValues && !sawSelect) { sawSelect = true; continue; }
                if (w == "SELECT" && (t[j - 1].Is("UNION") || t[j - 1].Is("ALL"))) continue;
                if (w == "SET" && f == "UPDATE" && !sawSet) { sawSet = true; continue; }
                return j;
            }
            return t.Count;
        }

        public static int Match(List<Tok> t, int open)   // index of the ')' that closes t[open]
        {
            int d = 0;
            for (int j = open; j < t.Count; j++)
            {
                if (t[j].Kind == TK.LParen) d++;
                else if (t[j].Kind == TK.RParen && --d == 0) return j;
            }
            throw new SqlError("Incorrect syntax near '('.", 102);
        }

        public static List<List<Tok>> SplitCommas(List<Tok> t, int a, int b)   // depth-0 comma split of t[a..b)
        {
            var r = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
            for (int j = a; j < b; j++)
            {
                if (t[j].Kind == TK.LParen) d++; else if (t[j].Kind == TK.RParen) d--;
                if (d == 0 && t[j].Kind == TK.Comma) { r.Add(cur); cur = new List<Tok>(); } else cur.Add(t[j]);
            }
            if (cur.Count > 0) r.Add(cur);
            return r;
        }

        // The last part of a (possibly schema-qualified, bracketed) name.
        public static string LastName(string name) { var t = Lex(name); return t.Count == 0 ? name : t.Last(x => x.IsIdent || x.Kind == TK.Param).Text; }

        // "decimal(18,2)", "nvarchar(max)" ... from the type tokens t[a..b).
        public static string TypeText(List<Tok> t, int a, int b)
        {
            var sb = new StringBuilder();
            for (int j = a; j < b; j++)
            {
                var k = t[j];
                if (k.Kind == TK.Dot) { sb.Clear(); continue; }
                sb.Append(k.Kind == TK.Comma ? "," : k.Text);
            }
            return sb.ToString().Replace(" ", "");
        }

        public static Column ParseType(string type)
        {
            var s = type.ToLowerInvariant();
            int p = s.IndexOf('(');
            var name = p < 0 ? s : s.Substring(0, p);
            var args = p < 0 ? new string[0] : s.Substring(p + 1).TrimEnd(')').Split(',');
            byte Arg(int k, byte def) => args.Length > k && byte.TryParse(args[k], out var v) ? v : def;
            // Only these six type names are known. Any other SQL Server type, such as bigint or
            // varchar, gives null here.
            switch (name)
            {
                case "int": return new Column("", SqlType.Int);
                case "bit": return new Column("", SqlType.Bit);
                case "decimal": return new Column("", SqlType.Decimal) { Precision = Arg(0, 18), Scale = Arg(1, 0) };
                case "nvarchar": return new Column("", SqlType.NVarChar);
                case "varbinary": return new Column("", SqlType.VarBinary);
                case "datetime": return new Column("", SqlType.DateTime);
                default: return null;
            }
        }

        // The SQLite declared type that gives a T-SQL type the right affinity.
        public static string Storage(Column c)
        {
            switch (c.Type)
            {
                case SqlType.Int: case SqlType.Bit: return "INTEGER";
                // A decimal column gets SQLite REAL affinity, so its values are stored as binary
                // floating point, not as SQL Server's exact fixed-point decimal.
                case SqlType.Decimal: return "REAL";
                case SqlType.VarBinary: return "BLOB";
                default: return "TEXT COLLATE NOCASE";
            }
        }

        // ---- rewriting ----
        public static string Translate(List<Tok> t, Func<string, bool> isTableVar)
        {
            var o = new List<string>();
            Emit(t, 0, t.Count, o, isTableVar);
            var sb = new StringBuilder();
            for (int j = 0; j < o.Count; j++)
            {
                if (j > 0 && o[j] != "." && o[j - 1] != "." && o[j] != ")" && o[j - 1] != "(" && o[j] != ",") sb.Append(' ');
                sb.Append(o[j]);
            }
            return sb.ToString();
        }

        // Tokens back to T-SQL text (Lex gives the same tokens again).
        public static string Source(List<Tok> t) => string.Join(" ", t.Select(k =>
            k.Kind == TK.Str ? (k.N ? "N" : "") + Quote(k.Text) : k.Kind == TK.Quoted ? "[" + k.Text + "]" : k.Text));

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        static string EmitRange(List<Tok> t, int a, int b, Func<string, bool> tv)
        {
            var o = new List<string>(); Emit(t, a, b, o, tv); return string.Join(" ", o).Replace(" . ", ".");
        }

        static void Emit(List<Tok> t, int a, int b, List<string> o, Func<string, bool> tv)
        {
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                bool call = i + 1 < b && t[i + 1].Kind == TK.LParen;
                // Only the dbo schema prefix is dropped. A name in another schema keeps its
                // prefix, which SQLite reads as a database name.
                if (k.IsIdent && k.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < b && t[i + 1].Kind == TK.Dot && t[i + 2].IsIdent) { i++; continue; }
                switch (k.Kind)
                {
                    case TK.Str: o.Add(Quote(k.Text)); continue;
                    case TK.Quoted: o.Add("[" + k.Text + "]"); continue;
                    case TK.Param: o.Add(tv(k.Text) ? "[" + k.Text + "]" : k.Text); continue;
                    // Every @@ variable becomes SQLite's changes() here, not just @@ROWCOUNT. In
                    // SQL Server, others such as @@IDENTITY have their own values.
                    case TK.Var: o.Add("changes()"); continue;   // @@ROWCOUNT
                    case TK.Word: break;
                    default: o.Add(k.Text); continue;
                }
                var w = k.Up;
                if (w == "INSERT" && i == a && i + 1 < b && !t[i + 1].Is("INTO")) { o.Add("INSERT INTO"); continue; }
                if (w == "DELETE" && i == a && i + 1 < b && !t[i + 1].Is("FROM")) { o.Add("DELETE FROM"); continue; }
                if (w == "SELECT" && i + 1 < b)
                {
                    int j = i + 1; o.Add("SELECT");
                    if (t[j].Is("DISTINCT")) { o.Add("DISTINCT"); j++; }
                    if (j < b && t[j].Is("TOP"))
                    {
                        // Only the parenthesized form TOP (n) is read: Match needs a '(' right
                        // after TOP. SQL Server also accepts TOP n without parentheses in a
                        // SELECT.
                        int ce = Match(t, j + 1);
                        string lim = EmitRange(t, j + 1, ce + 1, tv);
                        j = ce + 1;
                        int end = j, d = 0;
                        for (; end < b; end++)
                        {
                            if (t[end].Kind == TK.LParen) d++;
                            else if (t[end].Kind == TK.RParen && --d < 0) break;
                        }
                        Emit(t, j, end, o, tv);
                        o.Add("LIMIT " + lim);
                        i = end - 1;
                    }
                    else i = j - 1;
                    continue;
                }
                if (!call) { o.Add(k.Text); continue; }
                switch (w)
                {
                    case "CAST": case "TRY_CAST":
                        {
                            int m = Match(t, i + 1), asAt = -1, d = 0;
                            for (int j = i + 1; j < m; j++)
                            {
                                if (t[j].Kind == TK.LParen) d++; else if (t[j].Kind == TK.RParen) d--;
                                else if (d == 1 && t[j].Is("AS")) asAt = j;
                            }
                            if (asAt < 0) throw new SqlError("Incorrect syntax near 'CAST'.", 102);
                            o.Add("tsql_cast(" + EmitRange(t, i + 2, asAt, tv) + ", " + Quote(TypeText(t, asAt + 1, m)) + ", NULL, " + (w == "TRY_CAST" ? 1 : 0) + ")");
                            i = m; continue;
                        }
                    case "CONVERT":
                        {
                            int m = Match(t, i + 1);
                            var args = SplitCommas(t, i + 2, m);
                            string Arg(int n) => EmitRange(args[n], 0, args[n].Count, tv);
                            o.Add("tsql_cast(" + Arg(1) + ", " + Quote(TypeText(args[0], 0, args[0].Count)) + ", " + (args.Count > 2 ? Arg(2) : "NULL") + ", 0)");
                            i = m; continue;
                        }
                    case "ISNULL": o.Add("ifnull"); continue;
                    case "SUBSTRING": o.Add("substr"); continue;
                    case "SCOPE_IDENTITY": o.Add("last_insert_rowid"); continue;
                    default: o.Add(k.Text); continue;
                }
            }
        }
    }

    // Infers the SQL Server type of each result column by walking a statement with the scopes of its
    // FROM clauses. Best effort: null where it cannot tell.
    class Analyzer
    {
        class Src { public string Alias; public List<Column> Cols; }
        class Scope { public List<Src> Srcs = new List<Src>(); public Scope Up; }

        readonly List<Tok> t; int i;
        readonly Func<string, List<Column>> table; readonly Func<string, Column> param;
        public Analyzer(List<Tok> toks, Func<string, List<Column>> table, Func<string, Column> param) { t = toks; this.table = table; this.param = param; }

        Tok Cur => i < t.Count ? t[i] : new Tok(TK.Semi, "");
        bool Kw(string w) => Cur.Is(w);
        void Expect(TK k) { if (Cur.Kind != k) throw new InvalidOperationException("expected " + k); i++; }
        static Column Of(SqlType type, byte p = 18, byte s = 0) => new Column("", type) { Precision = p, Scale = s };
        static Column Named(Column c, string name) => c == null ? null : new Column(name, c.Type) { Precision = c.Precision, Scale = c.Scale };
        static Column Known(Column c) => c == null || c.Type == SqlType.Table ? null : c;

        // The parameters that an INSERT ... VALUES or UPDATE ... SET stores straight into a column, with its type.
        public readonly Dictionary<string, Column> Targets = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);

        void Target(int st, List<Column> cols, string col)
        {
            var c = cols?.FirstOrDefault(x => string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase));
            if (i - st == 1 && t[st].Kind == TK.Param && Known(c) != null) Targets[t[st].Text] = c;
        }

        // The result columns of a statement (null for statements without rows).
        public List<Column> Statement()
        {
            i = 0;
            var f = Cur;
            if (f.Is("SELECT")) return Query(null);
            if (f.Is("INSERT"))
            {
                i++; if (Kw("INTO")) i++;
                string name = null;
                while (Cur.IsIdent || Cur.Kind == TK.Dot) { if (Cur.Kind != TK.Dot) name = Cur.Text; i++; }
                var cols = name == null ? null : table(name);
                var names = cols?.Select(c => c.Name).ToList();
                if (Cur.Kind == TK.LParen) { int m = TSql.Match(t, i); names = t.GetRange(i + 1, m - i - 1).Where(x => x.IsIdent).Select(x => x.Text).ToList(); i = m + 1; }
                if (Kw("VALUES"))
                {
                    i++;
                    while (Cur.Kind == TK.LParen)
                    {
                        i++;
                        for (int k = 0; ; k++)
                        {
                            int st = i; Expr(new Scope());
                            if (names != null && k < names.Count) Target(st, cols, names[k]);
                            if (Cur.Kind == TK.Comma) { i++; continue; }
                            break;
                        }
                        Expect(TK.RParen); if (Cur.Kind == TK.Comma) i++;
                    }
                }
                return null;
            }
            if (f.Is("UPDATE"))
            {
                var s = new Scope(); i++;
                Source(s);
                i++;   // SET
                while (true)
                {
                    string col = null;
                    while (Cur.IsIdent || Cur.Kind == TK.Dot) { col = Cur.Text; i++; }
                    i++;   // =
                    int st = i; Expr(s);
                    Target(st, s.Srcs[0].Cols, col);
                    if (Cur.Kind == TK.Comma) { i++; continue; }
                    break;
                }
            }
            return null;
        }

        List<Column> Query(Scope up)
        {
            var cols = Core(up);
            while (Kw("UNION"))
            {
                i++; if (Kw("ALL")) i++;
                var more = Core(up);
                for (int k = 0; k < cols.Count && k < more.Count; k++) cols[k] = Named(Higher(Known(cols[k]), Known(more[k])), cols[k].Name) ?? cols[k];
            }
            return cols;
        }

        List<Column> Core(Scope up)
        {
            if (!Kw("SELECT")) throw new InvalidOperationException("SELECT expected");
            i++;
            if (Kw("DISTINCT")) i++;
            // As in the rewrite, TOP must be followed by a parenthesized count for this skip to
            // land after it.
            if (Kw("TOP")) { i++; i = TSql.Match(t, i) + 1; }
            int listStart = i, d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Kind == TK.LParen) d++;
                else if (t[i].Kind == TK.RParen) { if (d == 0) break; d--; }
                else if (d == 0 && t[i].IsAny("FROM", "WHERE", "GROUP", "ORDER", "UNION")) break;
            }
            int listEnd = i;
            var scope = new Scope { Up = up };
            if (Kw("FROM")) { i++; From(scope); }
            int after = i; i = listStart;
            var items = new List<Column>();
            while (i < listEnd)
            {
                int st = i;
                var c = Expr(scope);
                string name = t.Skip(st).Take(i - st).All(x => x.IsIdent || x.Kind == TK.Dot) ? t[i - 1].Text : "";
                if (Kw("AS")) { i++; name = Cur.Text; i++; }
                items.Add(c == null ? new Column(name, SqlType.Table) : Named(c, name));
                if (Cur.Kind == TK.Comma) i++;
                else if (i < listEnd) throw new InvalidOperationException("select list");
            }
            i = after;
            if (Kw("WHERE")) { i++; Expr(scope); }
            if (Kw("GROUP")) { i += 2; ExprList(scope); }
            if (Kw("ORDER")) { i += 2; ExprList(scope, true); }
            return items;   // Type Table: not known
        }

        void From(Scope s)
        {
            Source(s);
            while (Cur.IsAny("INNER", "LEFT"))
            {
                while (!Kw("JOIN")) i++;
                i++; Source(s);
                i++; Expr(s);   // ON
            }
        }

        void Source(Scope s)
        {
            List<Column> cols; string name;
            if (Cur.Kind == TK.LParen) { i++; cols = Query(s.Up); Expect(TK.RParen); name = ""; }
            else
            {
                name = Cur.Text; i++;
                while (Cur.Kind == TK.Dot) { i++; name = Cur.Text; i++; }
                cols = table(name) ?? new List<Column>();
            }
            if (Kw("AS")) { i++; name = Cur.Text; i++; }
            s.Srcs.Add(new Src { Alias = name, Cols = cols });
        }

        static Src Find(Scope s, string alias)
        {
            for (; s != null; s = s.Up)
                foreach (var src in s.Srcs) if (string.Equals(src.Alias, alias, StringComparison.OrdinalIgnoreCase)) return src;
            return null;
        }

        static Column Resolve(Scope s, string alias, string col)
        {
            if (alias != null) return Known(Find(s, alias)?.Cols.FirstOrDefault(c => c != null && string.Equals(c.Name, col, StringComparison.OrdinalIgnoreCase)));
            for (; s != null; s = s.Up)
                foreach (var src in s.Srcs)
                {
                    var c = src.Cols.FirstOrDefault(x => x != null && string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase));
                    if (c != null) return Known(c);
                }
            return null;
        }

        void ExprList(Scope s, bool order = false)
        {
            while (true)
            {
                Expr(s);
                if (order && Cur.IsAny("ASC", "DESC")) i++;
                if (Cur.Kind == TK.Comma) { i++; continue; }
                return;
            }
        }

        static int Prec(Tok k)
        {
            if (k.Kind == TK.Op)
                switch (k.Text)
                {
                    // Among arithmetic operators only + and - get a precedence here. A *, / or %,
                    // which SQL Server ranks above them, ends the expression in this analyzer.
                    case "+": case "-": return 5;
                    case "=": case "<>": case "<": case ">": case "<=": case ">=": return 4;
                    default: return -1;
                }
            if (k.IsAny("IS", "IN", "LIKE")) return 4;
            if (k.Is("AND")) return 2;
            if (k.Is("OR")) return 1;
            return -1;
        }

        Column Expr(Scope s, int min = 0)
        {
            var left = Unary(s);
            while (true)
            {
                var k = Cur; int p = Prec(k);
                if (p < 0 || p < min) return left;
                if (k.Is("IS")) { i++; if (Kw("NOT")) i++; i++; left = Of(SqlType.Bit); continue; }
                if (k.Is("IN")) { i++; Expect(TK.LParen); ExprList(s); Expect(TK.RParen); left = Of(SqlType.Bit); continue; }
                if (k.Is("LIKE")) { i++; Expr(s, 5); if (Kw("ESCAPE")) { i++; Expr(s, 5); } left = Of(SqlType.Bit); continue; }
                i++;
                var right = Expr(s, p + 1);
                left = p >= 5 ? Named(Higher(left, right), "") : Of(SqlType.Bit);
            }
        }

        static int Rank(Column c)
        {
            if (c == null) return -1;
            switch (c.Type)
            {
                case SqlType.DateTime: return 19; case SqlType.Decimal: return 15; case SqlType.Int: return 12;
                case SqlType.Bit: return 9; case SqlType.NVarChar: return 7; case SqlType.VarBinary: return 5; default: return -1;
            }
        }
        static Column Higher(Column a, Column b) => Rank(b) > Rank(a) ? b : a;

        Column Unary(Scope s)
        {
            var k = Cur;
            if (k.Is("NOT")) { i++; Expr(s, 4); return Of(SqlType.Bit); }
            if (k.Is("EXISTS")) { i++; Expect(TK.LParen); Query(s); Expect(TK.RParen); return Of(SqlType.Bit); }
            return Primary(s);
        }

        Column Primary(Scope s)
        {
            var k = Cur; i++;
            switch (k.Kind)
            {
                case TK.Num: return Of(SqlType.Int);
                case TK.Str: return Of(SqlType.NVarChar);
                case TK.Param: return Named(param(k.Text), "");
                case TK.Var: return Of(SqlType.Int);   // @@ROWCOUNT
                case TK.LParen:
                    {
                        Column c;
                        if (Kw("SELECT")) { var q = Query(s); c = q.Count > 0 ? Named(Known(q[0]), "") : null; }
                        else c = Expr(s);
                        Expect(TK.RParen); return c;
                    }
                case TK.Word: case TK.Quoted: break;
                default: throw new InvalidOperationException("unexpected " + k.Text);
            }
            if (k.Is("NULL")) return null;
            if (k.Is("CASE"))
            {
                Column res = null;
                while (Kw("WHEN")) { i++; Expr(s); i++; res = Higher(res, Expr(s)); }
                if (Kw("ELSE")) { i++; res = Higher(res, Expr(s)); }
                i++;   // END
                return Named(res, "");
            }
            if (k.Kind == TK.Word && Cur.Kind == TK.LParen) return Call(s, k.Up);
            string alias = null, name = k.Text;
            while (Cur.Kind == TK.Dot) { i++; alias = name; name = Cur.Text; i++; }
            return Resolve(s, alias, name);
        }

        Column Call(Scope s, string f)
        {
            int open = i++;
            if (f == "CAST" || f == "TRY_CAST")
            {
                Expr(s); i++;   // AS
                int m = TSql.Match(t, open);
                var ty = TSql.ParseType(TSql.TypeText(t, i, m)); i = m + 1; return ty;
            }
            if (f == "CONVERT")
            {
                int st = i; while (Cur.Kind != TK.Comma) { if (Cur.Kind == TK.LParen) i = TSql.Match(t, i); i++; }
                var ty = TSql.ParseType(TSql.TypeText(t, st, i)); i++;
                Expr(s); if (Cur.Kind == TK.Comma) { i++; Expr(s); }
                Expect(TK.RParen); return ty;
            }
            var args = new List<Column>();
            while (Cur.Kind != TK.RParen)
            {
                args.Add(Expr(s));
                if (Cur.Kind == TK.Comma) i++;
            }
            i++;
            Column a0 = args.Count > 0 ? args[0] : null;
            switch (f)
            {
                case "COUNT": return Of(SqlType.Int);
                case "SUM": return a0?.Type == SqlType.Decimal ? Of(SqlType.Decimal, 38, a0.Scale) : Named(a0, "");
                case "MAX": return Named(a0, "");
                default: return null;
            }
        }
    }
}
