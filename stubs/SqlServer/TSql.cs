// T-SQL for SQLite: a tokenizer, statement boundaries, result-type inference (Analyzer) and the
// token-level rewrite of the EF6 provider's and the database script's T-SQL (Translate).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Word, Quoted, Str, Num, Bin, Param, Var, Op, LParen, RParen, Comma, Semi, Dot }

    class Tok
    {
        public TK Kind;
        public string Text;          // Str: the value; Quoted: the name without brackets
        public bool N, Concat;       // N'...'; a '+' that joins strings
        public Tok(TK kind, string text, bool n = false) { Kind = kind; Text = text; N = n; }
        public bool Is(string word) => Kind == TK.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) => Kind == TK.Word && words.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));
        public bool IsIdent => Kind == TK.Word || Kind == TK.Quoted;
        public bool IsOp(string op) => Kind == TK.Op && Text == op;
        public string Up => Text.ToUpperInvariant();
    }

    static class TSql
    {
        public static readonly string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "JOIN",
            "ON", "UNION", "EXCEPT", "INTERSECT", "WITH", "AS", "SET", "OPTION", "FOR", "VALUES", "OUTPUT", "INSERT", "UPDATE",
            "DELETE", "DECLARE", "IF", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE", "RETURN", "WHEN", "THEN", "AND", "OR", "NOT",
            "IS", "IN", "LIKE", "BETWEEN", "ESCAPE", "ASC", "DESC", "OFFSET", "FETCH", "CASE", "INTO", "WHILE", "COMMIT",
            "ROLLBACK", "CREATE", "DROP", "ALTER", "TRUNCATE", "PRINT", "USE", "APPLY", "NULL", "DISTINCT", "TOP", "BY", "ALL" };
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "DECLARE", "EXEC", "EXECUTE", "PRINT", "RETURN", "TRUNCATE", "DROP", "CREATE", "ALTER", "USE", "BEGIN",
            "COMMIT", "ROLLBACK", "IF", "WHILE", "SAVE", "INSERT", "UPDATE", "DELETE", "SET", "SELECT", "GO", "RAISERROR", "THROW" };
        public static bool IsKeyword(Tok t) => t.Kind == TK.Word && Keywords.Contains(t.Text);

        // ---- tokenizer ----
        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            bool IdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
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
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } break; } sb.Append(s[i++]); }
                    i++; r.Add(new Tok(TK.Quoted, sb.ToString())); continue;
                }
                if (c == '@')
                {
                    int st = i; i++;
                    bool sys = i < n && s[i] == '@'; if (sys) i++;
                    while (i < n && IdChar(s[i])) i++;
                    r.Add(new Tok(sys ? TK.Var : TK.Param, s.Substring(st, i - st))); continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                    r.Add(new Tok(TK.Bin, s.Substring(st, i - st))); continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st))); continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#')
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
                if (new[] { "<=", ">=", "<>", "!=", "!<", "!>", "||", "+=", "-=", "*=", "/=" }.Contains(two)) { r.Add(new Tok(TK.Op, two)); i++; }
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
                if (l.Equals("GO", StringComparison.OrdinalIgnoreCase) || l.StartsWith("GO ", StringComparison.OrdinalIgnoreCase) || l.StartsWith("GO;", StringComparison.OrdinalIgnoreCase))
                { if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(line).Append('\n');
            }
            if (cur.ToString().Trim().Length > 0) batches.Add(cur.ToString());
            return batches;
        }

        // The end (exclusive) of the statement that starts at t[i]: a ';', the start of the next statement,
        // or an END / ELSE that closes the enclosing block.
        public static int StatementEnd(List<Tok> t, int i, int end)
        {
            string f = t[i].Kind == TK.Word ? t[i].Up : "";
            if ((f == "CREATE" || f == "ALTER") && t.Skip(i + 1).Take(3).Any(x => x.IsAny("PROC", "PROCEDURE", "FUNCTION", "TRIGGER"))) return end;
            int depth = 0, cases = 0; bool sawValues = false, sawSelect = f == "SELECT", sawSet = false, sawMain = false;
            for (int j = i + 1; j < end; j++)
            {
                var k = t[j];
                if (k.Kind == TK.LParen) { depth++; continue; }
                if (k.Kind == TK.RParen) { depth--; continue; }
                if (k.Is("CASE")) { cases++; continue; }
                if (k.Is("END")) { if (cases > 0) { cases--; continue; } if (depth == 0) return j; continue; }
                if (depth > 0 || cases > 0) continue;
                if (k.Kind == TK.Semi) return j;
                if (k.Kind != TK.Word) continue;
                var w = k.Up; var prev = t[j - 1];
                if (w == "ELSE") return j;
                if (w == "VALUES") sawValues = true;
                if (!Starters.Contains(w)) continue;
                if (f == "WITH" && !sawMain && (w == "SELECT" || w == "INSERT" || w == "UPDATE" || w == "DELETE")) { sawMain = true; continue; }
                if (w == "SELECT")
                {
                    if (prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) continue;
                    if (f == "INSERT" && !sawValues && !sawSelect) { sawSelect = true; continue; }
                    if (f == "CREATE" && prev.Is("AS")) continue;
                }
                if ((w == "DELETE" || w == "UPDATE") && prev.Is("ON")) continue;
                if (w == "SET")
                {
                    if (f == "UPDATE" && !sawSet) { sawSet = true; continue; }
                    if (prev.IsAny("DELETE", "UPDATE")) continue;
                }
                if (w == "INSERT" && f == "INSERT" && prev.Is("INTO")) continue;
                return j;
            }
            return end;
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

        public static int MatchEnd(List<Tok> t, int begin, int end)   // the END of a BEGIN block (CASE ... END nested)
        {
            int d = 0;
            for (int j = begin; j < end; j++)
            {
                if ((t[j].Is("BEGIN") && !IsTranWord(t, j + 1)) || t[j].Is("CASE")) d++;
                else if (t[j].Is("END") && --d == 0) return j;
            }
            throw new SqlError("Incorrect syntax: BEGIN without END.", 102);
        }
        public static bool IsTranWord(List<Tok> t, int j) => j < t.Count && t[j].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED");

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
                if (k.Kind == TK.Dot && sb.Length > 0 && sb.ToString().Equals("dbo", StringComparison.OrdinalIgnoreCase)) { sb.Clear(); continue; }
                if (k.Kind == TK.Dot) { sb.Clear(); continue; }
                sb.Append(k.Kind == TK.Comma ? "," : k.Text);
            }
            return sb.ToString().Replace(" ", "");
        }

        public static Column ParseType(string type)
        {
            var s = type.Trim().Replace("[", "").Replace("]", "").ToLowerInvariant();
            int p = s.IndexOf('(');
            var name = (p < 0 ? s : s.Substring(0, p)).Trim();
            var args = p < 0 ? new string[0] : s.Substring(p + 1).TrimEnd(')').Split(',');
            byte Arg(int k, byte def) => args.Length > k && byte.TryParse(args[k].Trim(), out var v) ? v : def;
            switch (name)
            {
                case "int": case "integer": return new Column("", SqlType.Int);
                case "bigint": return new Column("", SqlType.BigInt);
                case "smallint": return new Column("", SqlType.SmallInt);
                case "tinyint": return new Column("", SqlType.TinyInt);
                case "bit": return new Column("", SqlType.Bit);
                case "decimal": case "numeric": return new Column("", SqlType.Decimal) { Precision = Arg(0, 18), Scale = Arg(1, 0) };
                case "money": case "smallmoney": return new Column("", SqlType.Money) { Precision = 19, Scale = 4 };
                case "float": case "double": return new Column("", SqlType.Float);
                case "real": return new Column("", SqlType.Real);
                case "nvarchar": case "nchar": case "ntext": case "text": case "sysname": case "xml": return new Column("", SqlType.NVarChar);
                case "varchar": case "char": return new Column("", SqlType.VarChar);
                case "varbinary": case "binary": case "image": case "blob": case "timestamp": case "rowversion": return new Column("", SqlType.VarBinary);
                case "datetime": case "smalldatetime": return new Column("", SqlType.DateTime);
                case "datetime2": case "datetimeoffset": return new Column("", SqlType.DateTime2);
                case "date": return new Column("", SqlType.Date);
                case "uniqueidentifier": return new Column("", SqlType.UniqueIdentifier);
                default: return null;
            }
        }

        // The SQLite declared type that gives a T-SQL type the right affinity.
        public static string Storage(Column c)
        {
            switch (c?.Type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt: case SqlType.Bit: return "INTEGER";
                case SqlType.Decimal: case SqlType.Money: case SqlType.Float: case SqlType.Real: return "REAL";
                case SqlType.VarBinary: return "BLOB";
                case null: return "";
                default: return "TEXT COLLATE NOCASE";
            }
        }

        // ---- rewriting ----
        public static string Translate(List<Tok> t, Func<string, bool> isTableVar, bool inTransaction)
        {
            var o = new List<string>();
            Emit(t, 0, t.Count, o, isTableVar, inTransaction);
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
            k.Kind == TK.Str ? (k.N ? "N" : "") + Quote(k.Text) : k.Kind == TK.Quoted ? "[" + k.Text.Replace("]", "]]") + "]" : k.Kind == TK.Bin ? "0x" + k.Text : k.Text));

        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

        static string EmitRange(List<Tok> t, int a, int b, Func<string, bool> tv, bool tx)
        {
            var o = new List<string>(); Emit(t, a, b, o, tv, tx); return string.Join(" ", o).Replace(" . ", ".");
        }

        static void Emit(List<Tok> t, int a, int b, List<string> o, Func<string, bool> tv, bool tx)
        {
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                bool call = i + 1 < b && t[i + 1].Kind == TK.LParen;
                if (k.IsIdent && k.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < b && t[i + 1].Kind == TK.Dot && t[i + 2].IsIdent) { i++; continue; }
                switch (k.Kind)
                {
                    case TK.Str: o.Add(Quote(k.Text)); continue;
                    case TK.Bin: o.Add("X'" + k.Text + "'"); continue;
                    case TK.Quoted: o.Add("[" + k.Text + "]"); continue;
                    case TK.Param: o.Add(tv(k.Text) ? "[" + k.Text + "]" : k.Text); continue;
                    case TK.Var:
                        switch (k.Up)
                        {
                            case "@@ROWCOUNT": o.Add("changes()"); break;
                            case "@@IDENTITY": o.Add("last_insert_rowid()"); break;
                            case "@@TRANCOUNT": o.Add(tx ? "1" : "0"); break;
                            case "@@VERSION": o.Add("'Microsoft SQL Server 2012 (SQLite stand-in)'"); break;
                            default: o.Add("NULL"); break;
                        }
                        continue;
                    case TK.Op: o.Add(k.Concat ? "||" : k.Text); continue;
                    case TK.Word: break;
                    default: o.Add(k.Text); continue;
                }
                var w = k.Up;
                if (k.Text.StartsWith("#")) { o.Add("[" + k.Text + "]"); continue; }
                if (w == "INSERT" && i == a && i + 1 < b && !t[i + 1].Is("INTO")) { o.Add("INSERT INTO"); continue; }
                if (w == "DELETE" && i == a && i + 1 < b && !t[i + 1].Is("FROM")) { o.Add("DELETE FROM"); continue; }
                if (w == "SELECT" && i + 1 < b)
                {
                    int j = i + 1; o.Add("SELECT");
                    if (t[j].IsAny("DISTINCT", "ALL")) { o.Add(t[j].Up); j++; }
                    if (j < b && t[j].Is("TOP"))
                    {
                        int ce = t[j + 1].Kind == TK.LParen ? Match(t, j + 1) : j + 1;
                        string lim = EmitRange(t, j + 1, ce + 1, tv, tx);
                        j = ce + 1;
                        if (j < b && t[j].Is("PERCENT")) j++;
                        if (j + 1 < b && t[j].Is("WITH") && t[j + 1].Is("TIES")) j += 2;
                        int end = j, d = 0;
                        for (; end < b; end++)
                        {
                            if (t[end].Kind == TK.LParen) d++;
                            else if (t[end].Kind == TK.RParen && --d < 0) break;
                            else if (d == 0 && t[end].IsAny("UNION", "EXCEPT", "INTERSECT")) break;
                        }
                        bool compound = end < b && t[end].Kind == TK.Word || i > 0 && t[i - 1].IsAny("UNION", "ALL", "EXCEPT", "INTERSECT");
                        if (compound) { o.RemoveAt(o.Count - 1); o.Add("SELECT * FROM (SELECT"); }
                        Emit(t, j, end, o, tv, tx);
                        o.Add("LIMIT " + lim + (compound ? ")" : ""));
                        i = end - 1;
                    }
                    else i = j - 1;
                    continue;
                }
                if (w == "OFFSET")
                {
                    int j = i + 1; while (j < b && !t[j].IsAny("ROW", "ROWS")) j++;
                    string off = EmitRange(t, i + 1, j, tv, tx), lim = "-1";
                    if (j + 2 < b && t[j + 1].Is("FETCH"))
                    {
                        int s = j + 3, e = s; while (e < b && !t[e].IsAny("ROW", "ROWS")) e++;
                        lim = EmitRange(t, s, e, tv, tx); j = e + 1;   // ONLY
                    }
                    o.Add("LIMIT " + lim + " OFFSET " + off); i = j; continue;
                }
                if (w == "WITH" && call && i + 2 < b && t[i + 2].IsAny("NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "NOWAIT", "READPAST", "INDEX"))
                { i = Match(t, i + 1); continue; }
                if (w == "CURRENT_TIMESTAMP") { o.Add(Now); continue; }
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
                            o.Add("tsql_cast(" + EmitRange(t, i + 2, asAt, tv, tx) + ", " + Quote(TypeText(t, asAt + 1, m)) + ", NULL, " + (w == "TRY_CAST" ? 1 : 0) + ")");
                            i = m; continue;
                        }
                    case "CONVERT": case "TRY_CONVERT":
                        {
                            int m = Match(t, i + 1);
                            var args = SplitCommas(t, i + 2, m);
                            string Arg(int n) => EmitRange(args[n], 0, args[n].Count, tv, tx);
                            o.Add("tsql_cast(" + Arg(1) + ", " + Quote(TypeText(args[0], 0, args[0].Count)) + ", " + (args.Count > 2 ? Arg(2) : "NULL") + ", " + (w == "TRY_CONVERT" ? 1 : 0) + ")");
                            i = m; continue;
                        }
                    case "DATEPART": case "DATEADD": case "DATEDIFF": case "DATENAME":
                        o.Add(w); o.Add("("); o.Add(Quote(t[i + 2].Text.ToLowerInvariant())); i += 2; continue;
                    case "GETDATE": case "SYSDATETIME": case "GETUTCDATE": case "SYSUTCDATETIME":
                        o.Add(w.Contains("UTC") ? "strftime('%Y-%m-%d %H:%M:%f','now')" : Now); i += 2; continue;
                    case "ISNULL": o.Add("ifnull"); continue;
                    case "SUBSTRING": o.Add("substr"); continue;
                    case "LEFT": o.Add("tsql_left"); continue;
                    case "RIGHT": o.Add("tsql_right"); continue;
                    case "COUNT_BIG": o.Add("count"); continue;
                    case "SCOPE_IDENTITY": o.Add("last_insert_rowid"); continue;
                    default: o.Add(k.Text); continue;
                }
            }
        }
    }

    // Infers the SQL Server type of each result column (and marks the '+' that join strings) by walking
    // a statement with the scopes of its FROM clauses. Best effort: null where it cannot tell.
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
        static bool IsStr(Column c) => c != null && (c.Type == SqlType.NVarChar || c.Type == SqlType.VarChar);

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
            if (f.Is("SELECT") || (f.Kind == TK.LParen)) return Query(null);
            if (f.Is("INSERT"))
            {
                i++; if (Kw("INTO")) i++;
                string name = null;
                while (Cur.IsIdent || Cur.Kind == TK.Dot || Cur.Kind == TK.Param) { if (Cur.Kind != TK.Dot) name = Cur.Text; i++; }
                var cols = name == null ? null : table(name);
                var names = cols?.Select(c => c.Name).ToList();
                if (Cur.Kind == TK.LParen) { int m = TSql.Match(t, i); names = t.GetRange(i + 1, m - i - 1).Where(x => x.IsIdent).Select(x => x.Text).ToList(); i = m + 1; }
                if (Kw("SELECT")) Query(null);
                else if (Kw("VALUES"))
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
            if (f.Is("UPDATE") || f.Is("DELETE"))
            {
                var s = new Scope(); i++;
                if (Kw("FROM")) i++;
                if (Kw("TOP")) { i++; i = TSql.Match(t, i) + 1; }
                Source(s, false);
                if (Kw("SET"))
                {
                    i++;
                    while (true)
                    {
                        string col = null;
                        while (Cur.IsIdent || Cur.Kind == TK.Dot || Cur.Kind == TK.Param) { col = Cur.Text; i++; }
                        i++;   // = or +=
                        int st = i; Expr(s);
                        Target(st, s.Srcs[0].Cols, col);
                        if (Cur.Kind == TK.Comma) { i++; continue; }
                        break;
                    }
                }
                if (Kw("FROM")) { i++; From(s); }
                if (Kw("WHERE")) { i++; Expr(s); }
            }
            return null;
        }

        List<Column> Query(Scope up)
        {
            var cols = Core(up);
            while (Cur.IsAny("UNION", "EXCEPT", "INTERSECT"))
            {
                i++; if (Kw("ALL")) i++;
                var more = Core(up);
                for (int k = 0; k < cols.Count && k < more.Count; k++) cols[k] = Named(Higher(Known(cols[k]), Known(more[k])), cols[k].Name) ?? cols[k];
            }
            SkipRest();
            return cols;
        }

        void SkipRest()   // ORDER BY, OFFSET/FETCH, OPTION: up to the end of this query
        {
            int d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Kind == TK.LParen) d++;
                else if (t[i].Kind == TK.RParen) { if (d == 0) return; d--; }
                else if (d == 0 && t[i].Kind == TK.Semi) return;
            }
        }

        List<Column> Core(Scope up)
        {
            if (Cur.Kind == TK.LParen) { i++; var q = Query(up); Expect(TK.RParen); return q; }
            if (!Kw("SELECT")) throw new InvalidOperationException("SELECT expected");
            i++;
            if (Cur.IsAny("DISTINCT", "ALL")) i++;
            if (Kw("TOP")) { i++; i = Cur.Kind == TK.LParen ? TSql.Match(t, i) + 1 : i + 1; if (Kw("PERCENT")) i++; if (Kw("WITH")) i += 2; }
            int listStart = i, d = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Kind == TK.LParen) d++;
                else if (t[i].Kind == TK.RParen) { if (d == 0) break; d--; }
                else if (d == 0 && (t[i].Kind == TK.Semi || t[i].IsAny("FROM", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "OPTION", "INTO", "OFFSET"))) break;
            }
            int listEnd = i;
            var scope = new Scope { Up = up };
            if (Kw("INTO")) { i++; while (Cur.IsIdent || Cur.Kind == TK.Dot) i++; }
            if (Kw("FROM")) { i++; From(scope); }
            int after = i; i = listStart;
            var items = new List<Column>();
            while (i < listEnd)
            {
                if (Cur.IsOp("*")) { i++; foreach (var s in scope.Srcs) items.AddRange(s.Cols); }
                else if (Cur.IsIdent && i + 2 < t.Count && t[i + 1].Kind == TK.Dot && t[i + 2].IsOp("*"))
                { var s = Find(scope, Cur.Text); i += 3; if (s != null) items.AddRange(s.Cols); }
                else
                {
                    string name = null;
                    if (Cur.Kind == TK.Param && i + 1 < t.Count && t[i + 1].IsOp("=")) { name = Cur.Text; i += 2; }
                    int st = i;
                    var c = Expr(scope);
                    string auto = t.Skip(st).Take(i - st).All(x => x.IsIdent || x.Kind == TK.Dot) ? t[i - 1].Text : "";
                    if (Kw("AS")) { i++; name = Cur.Text; i++; }
                    else if (i < listEnd && (Cur.Kind == TK.Quoted || Cur.Kind == TK.Str || (Cur.Kind == TK.Word && !TSql.IsKeyword(Cur)))) { name = Cur.Text; i++; }
                    items.Add(c == null ? new Column(name ?? auto, SqlType.Table) : Named(c, name ?? auto));
                }
                if (Cur.Kind == TK.Comma) i++;
                else if (i < listEnd) throw new InvalidOperationException("select list");
            }
            i = after;
            if (Kw("WHERE")) { i++; Expr(scope); }
            if (Kw("GROUP")) { i += 2; ExprList(scope); }
            if (Kw("HAVING")) { i++; Expr(scope); }
            if (Kw("ORDER")) { i += 2; ExprList(scope, true); }
            return items;   // Type Table: not known
        }

        void From(Scope s)
        {
            Source(s, false);
            while (true)
            {
                if (Cur.Kind == TK.Comma) { i++; Source(s, false); continue; }
                if (Cur.IsAny("CROSS", "OUTER") && i + 1 < t.Count && t[i + 1].Is("APPLY")) { i += 2; Source(s, true); continue; }
                if (Cur.IsAny("INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN"))
                {
                    while (!Kw("JOIN")) i++;
                    i++; Source(s, false);
                    if (Kw("ON")) { i++; Expr(s); }
                    continue;
                }
                return;
            }
        }

        void Source(Scope s, bool lateral)
        {
            List<Column> cols; string name;
            if (Cur.Kind == TK.LParen)
            {
                if (i + 1 < t.Count && (t[i + 1].Is("SELECT") || t[i + 1].Kind == TK.LParen && i + 2 < t.Count && t[i + 2].Is("SELECT")))
                { i++; cols = Query(lateral ? s : s.Up); Expect(TK.RParen); name = ""; }
                else { i++; From(s); Expect(TK.RParen); return; }
            }
            else
            {
                name = Cur.Text; i++;
                while (Cur.Kind == TK.Dot) { i++; name = Cur.Text; i++; }
                cols = table(name) ?? new List<Column>();
            }
            if (Kw("AS")) i++;
            if (Cur.Kind == TK.Quoted || (Cur.Kind == TK.Word && !TSql.IsKeyword(Cur))) { name = Cur.Text; i++; }
            if (Kw("WITH") && i + 1 < t.Count && t[i + 1].Kind == TK.LParen) i = TSql.Match(t, i + 1) + 1;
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
                    case "*": case "/": case "%": return 6;
                    case "+": case "-": case "&": case "|": case "^": case "||": return 5;
                    case "=": case "<>": case "!=": case "<": case ">": case "<=": case ">=": case "!<": case "!>": return 4;
                    default: return -1;
                }
            if (k.IsAny("IS", "IN", "LIKE", "BETWEEN", "NOT")) return 4;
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
                if (k.Is("NOT")) { i++; k = Cur; }
                if (k.Is("IN"))
                {
                    i++; Expect(TK.LParen);
                    if (Kw("SELECT")) Query(s); else ExprList(s);
                    Expect(TK.RParen); left = Of(SqlType.Bit); continue;
                }
                if (k.Is("BETWEEN")) { i++; Expr(s, 5); i++; Expr(s, 5); left = Of(SqlType.Bit); continue; }
                if (k.Is("LIKE")) { i++; Expr(s, 5); if (Kw("ESCAPE")) { i++; Expr(s, 5); } left = Of(SqlType.Bit); continue; }
                i++;
                var right = Expr(s, p + 1);
                left = p >= 5 ? Arith(k, left, right) : Of(SqlType.Bit);
            }
        }

        static int Rank(Column c)
        {
            if (c == null) return -1;
            switch (c.Type)
            {
                case SqlType.DateTime2: return 20; case SqlType.DateTime: return 19; case SqlType.Date: return 18;
                case SqlType.Float: return 17; case SqlType.Real: return 16; case SqlType.Decimal: return 15; case SqlType.Money: return 14;
                case SqlType.BigInt: return 13; case SqlType.Int: return 12; case SqlType.SmallInt: return 11; case SqlType.TinyInt: return 10;
                case SqlType.Bit: return 9; case SqlType.UniqueIdentifier: return 8; case SqlType.NVarChar: return 7; case SqlType.VarChar: return 6;
                case SqlType.VarBinary: return 5; default: return -1;
            }
        }
        static Column Higher(Column a, Column b) => Rank(b) > Rank(a) ? b : a;

        static Column Arith(Tok op, Column l, Column r)
        {
            if (op.Text == "+" && (IsStr(l) && (IsStr(r) || r == null) || IsStr(r) && l == null))
            { op.Concat = true; return Of(l?.Type == SqlType.VarChar && r?.Type == SqlType.VarChar ? SqlType.VarChar : SqlType.NVarChar); }
            if (l == null || r == null) return Named(l ?? r, "");
            if (op.Text == "||") return Of(SqlType.NVarChar);
            var h = Higher(l, r);
            if (h.Type == SqlType.DateTime || h.Type == SqlType.DateTime2 || h.Type == SqlType.Date) return Named(h, "");
            if (h.Type != SqlType.Decimal) return Named(h.Type == SqlType.Bit || h.Type == SqlType.TinyInt || h.Type == SqlType.SmallInt ? Of(SqlType.Int) : h, "");
            int ls = l.Type == SqlType.Decimal || l.Type == SqlType.Money ? l.Scale : 0, rs = r.Type == SqlType.Decimal || r.Type == SqlType.Money ? r.Scale : 0;
            int scale = op.Text == "*" ? ls + rs : op.Text == "/" ? Math.Max(6, ls) : Math.Max(ls, rs);
            return Of(SqlType.Decimal, 38, (byte)Math.Min(scale, 12));
        }

        Column Unary(Scope s)
        {
            var k = Cur;
            if (k.Is("NOT")) { i++; Expr(s, 4); return Of(SqlType.Bit); }
            if (k.Kind == TK.Op && (k.Text == "-" || k.Text == "+" || k.Text == "~")) { i++; return Named(Unary(s), ""); }
            if (k.Is("EXISTS")) { i++; Expect(TK.LParen); Query(s); Expect(TK.RParen); return Of(SqlType.Bit); }
            return Primary(s);
        }

        Column Primary(Scope s)
        {
            var k = Cur; i++;
            switch (k.Kind)
            {
                case TK.Num:
                    if (k.Text.Contains("e") || k.Text.Contains("E")) return Of(SqlType.Float);
                    if (k.Text.Contains("."))
                    {
                        var parts = k.Text.Split('.'); var digits = (parts[0].TrimStart('0') + parts[1]).Length;
                        return Of(SqlType.Decimal, (byte)Math.Max(1, digits), (byte)parts[1].Length);
                    }
                    return long.TryParse(k.Text, out var v) && v <= int.MaxValue ? Of(SqlType.Int) : Of(SqlType.BigInt);
                case TK.Str: return Of(k.N ? SqlType.NVarChar : SqlType.VarChar);
                case TK.Bin: return Of(SqlType.VarBinary);
                case TK.Param: return Named(param(k.Text), "");
                case TK.Var: return k.Up == "@@ROWCOUNT" || k.Up == "@@TRANCOUNT" ? Of(SqlType.Int) : k.Up == "@@IDENTITY" ? Of(SqlType.Decimal, 38, 0) : null;
                case TK.LParen:
                    {
                        Column c;
                        if (Kw("SELECT")) { var q = Query(s); c = q.Count > 0 ? Named(Known(q[0]), "") : null; }
                        else { c = Expr(s); while (Cur.Kind == TK.Comma) { i++; Expr(s); } }
                        Expect(TK.RParen); return c;
                    }
                case TK.Word: case TK.Quoted: break;
                default: throw new InvalidOperationException("unexpected " + k.Text);
            }
            if (k.Is("NULL")) return null;
            if (k.Is("CASE"))
            {
                Column res = null;
                if (!Kw("WHEN")) Expr(s);
                while (Kw("WHEN")) { i++; Expr(s); i++; res = Higher(res, Expr(s)); }
                if (Kw("ELSE")) { i++; res = Higher(res, Expr(s)); }
                i++;   // END
                return Named(res, "");
            }
            if (k.Kind == TK.Word && Cur.Kind == TK.LParen) return Call(s, k.Up);
            if (k.Is("CURRENT_TIMESTAMP")) return Of(SqlType.DateTime);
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
            if (f == "CONVERT" || f == "TRY_CONVERT")
            {
                int st = i; while (Cur.Kind != TK.Comma) { if (Cur.Kind == TK.LParen) i = TSql.Match(t, i); i++; }
                var ty = TSql.ParseType(TSql.TypeText(t, st, i)); i++;
                Expr(s); if (Cur.Kind == TK.Comma) { i++; Expr(s); }
                Expect(TK.RParen); return ty;
            }
            var args = new List<Column>();
            if (f == "DATEPART" || f == "DATEADD" || f == "DATEDIFF" || f == "DATENAME") { i++; Expect(TK.Comma); }
            while (Cur.Kind != TK.RParen)
            {
                if (Cur.IsOp("*")) i++;
                else { if (Cur.IsAny("DISTINCT", "ALL")) i++; args.Add(Expr(s)); }
                if (Cur.Kind == TK.Comma) i++;
            }
            i++;
            if (Kw("OVER")) { i++; i = TSql.Match(t, i) + 1; }
            Column a0 = args.Count > 0 ? args[0] : null;
            switch (f)
            {
                case "COUNT": return Of(SqlType.Int);
                case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return Of(SqlType.BigInt);
                case "SUM": case "AVG":
                    if (a0 == null) return null;
                    switch (a0.Type)
                    {
                        case SqlType.Int: case SqlType.SmallInt: case SqlType.TinyInt: case SqlType.Bit: return Of(SqlType.Int);
                        case SqlType.Decimal: return Of(SqlType.Decimal, 38, f == "AVG" ? Math.Max(a0.Scale, (byte)6) : a0.Scale);
                        case SqlType.Real: return Of(SqlType.Float);
                        default: return Named(a0, "");
                    }
                case "MIN": case "MAX": case "ABS": case "ROUND": case "FLOOR": case "CEILING": case "ISNULL": return Named(a0, "");
                case "COALESCE": case "NULLIF": return Named(args.Aggregate((Column)null, Higher), "");
                case "IIF": return args.Count == 3 ? Named(Higher(args[1], args[2]), "") : null;
                case "LEN": case "CHARINDEX": case "DATEPART": case "DATEDIFF": case "DAY": case "MONTH": case "YEAR":
                case "PATINDEX": case "DATALENGTH": case "ASCII": case "UNICODE": return Of(SqlType.Int);
                case "SUBSTRING": case "LEFT": case "RIGHT": case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER":
                case "REPLACE": case "REPLICATE": case "REVERSE": case "STR": case "SPACE": case "CONCAT": case "STUFF": case "DATENAME":
                case "FORMAT": case "CHAR": case "NCHAR":
                    return Of(a0?.Type == SqlType.VarChar ? SqlType.VarChar : SqlType.NVarChar);
                case "GETDATE": case "GETUTCDATE": return Of(SqlType.DateTime);
                case "SYSDATETIME": case "SYSUTCDATETIME": return Of(SqlType.DateTime2);
                case "DATEADD": return args.Count > 1 && args[1] != null ? Named(args[1], "") : Of(SqlType.DateTime);
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return Of(SqlType.Decimal, 38, 0);
                case "NEWID": return Of(SqlType.UniqueIdentifier);
                default: return null;
            }
        }
    }
}
