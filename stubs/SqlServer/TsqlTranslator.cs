// Stands in for SQL Server: turns the T-SQL that the project sends into statements SQLite can run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    #region Tokens
    /// <summary>
    /// Kind of a T-SQL token.
    /// </summary>
    internal enum TokenKind { Word, Quoted, String, Number, Param, Blob, Symbol }

    /// <summary>
    /// One T-SQL token (Quoted/String hold the unescaped inner text).
    /// </summary>
    internal sealed class Token
    {
        public readonly TokenKind Kind;
        public readonly string Text;

        public Token(TokenKind kind, string text) { Kind = kind; Text = text; }

        /// <summary>Word with this text (case-insensitive).</summary>
        public bool Is(string word) { return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }

        /// <summary>Symbol with this text.</summary>
        public bool IsSym(string sym) { return Kind == TokenKind.Symbol && Text == sym; }

        /// <summary>Identifier (plain word or [quoted]).</summary>
        public bool IsName { get { return Kind == TokenKind.Quoted || (Kind == TokenKind.Word && !TsqlTranslator.Keywords.Contains(Text)); } }

        public override string ToString() { return Text; }
    }

    /// <summary>
    /// What a translated statement is, for the reply (DONE CurCmd) and for the session.
    /// </summary>
    internal enum StatementKind { Select, Insert, Update, Delete, Other, Noop, Begin, Commit, Rollback, Use }

    /// <summary>
    /// A statement translated for SQLite.
    /// </summary>
    internal sealed class TranslatedStatement
    {
        public StatementKind Kind;
        public string Sql;
        /// <summary>Database named by USE.</summary>
        public string Database;
        /// <summary>Other databases named as db.dbo.table (to attach).</summary>
        public readonly HashSet<string> OtherDatabases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Parameter names used (lower case, with @).</summary>
        public readonly HashSet<string> Parameters = new HashSet<string>();
    }

    /// <summary>
    /// Error raised with a SQL Server error number.
    /// </summary>
    internal sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;

        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }
    #endregion

    /// <summary>
    /// Tokenizes T-SQL batches, splits them into statements and rewrites what SQLite lacks.
    /// </summary>
    internal static class TsqlTranslator
    {
        #region Constants
        /// <summary>Words that never end an operand nor serve as aliases.</summary>
        internal static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "THEN", "ELSE", "WHEN", "CASE", "AS", "IN", "IS", "LIKE",
            "BETWEEN", "SET", "BY", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "FULL", "CROSS", "VALUES", "DISTINCT", "TOP",
            "UNION", "ALL", "EXCEPT", "INTERSECT", "EXISTS", "HAVING", "ESCAPE", "ORDER", "GROUP", "INTO", "UPDATE", "DELETE",
            "INSERT", "RETURN", "WITH", "ASC", "DESC", "COLLATE", "DEFAULT", "PRINT", "LIMIT",
        };

        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "TRUNCATE", "BEGIN", "COMMIT", "ROLLBACK",
            "DECLARE", "SET", "EXEC", "EXECUTE", "USE", "IF", "PRINT",
        };

        private static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "PAGLOCK", "READPAST",
            "XLOCK", "NOWAIT", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD",
        };

        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "char", "nchar", "varchar", "nvarchar", "text", "ntext", "sysname", "xml", "uniqueidentifier",
        };

        private static readonly HashSet<string> DateTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "datetime", "smalldatetime", "datetime2", "date",
        };

        /// <summary>Prefix of the declared type of every column created here ("tsql nvarchar(50)").</summary>
        internal const string TypePrefix = "tsql ";
        #endregion

        #region Tokenizer
        /// <summary>
        /// Splits T-SQL text into tokens (comments dropped).
        /// </summary>
        public static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Token(c == '\'' ? TokenKind.String : TokenKind.Quoted, sb.ToString()));
                    continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i + 2;
                    i = st;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    string hex = s.Substring(st, i - st);
                    list.Add(new Token(TokenKind.Blob, hex.Length % 2 == 1 ? "0" + hex : hex));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Token(TokenKind.Number, s.Substring(st, i - st)));
                    continue;
                }
                if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    list.Add(new Token(c == '@' && !w.StartsWith("@@", StringComparison.Ordinal) ? TokenKind.Param : TokenKind.Word, w));
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "||")
                {
                    list.Add(new Token(TokenKind.Symbol, two));
                    i += 2;
                    continue;
                }
                if (two == "!<" || two == "!>")
                {
                    list.Add(new Token(TokenKind.Symbol, two == "!<" ? ">=" : "<="));
                    i += 2;
                    continue;
                }
                list.Add(new Token(TokenKind.Symbol, c.ToString()));
                i++;
            }
            return list;
        }

        /// <summary>
        /// Splits a batch into statements: at ';' and where a new statement keyword starts at the outer level.
        /// </summary>
        public static List<List<Token>> SplitBatch(string sql)
        {
            var result = new List<List<Token>>();
            var cur = new List<Token>();
            int depth = 0;
            bool sawQuery = false;
            foreach (var t in Tokenize(sql))
            {
                if (t.IsSym("(")) depth++;
                if (t.IsSym(")")) depth--;
                if (depth == 0 && t.IsSym(";"))
                {
                    if (cur.Count > 0) result.Add(cur);
                    cur = new List<Token>();
                    sawQuery = false;
                    continue;
                }
                if (depth == 0 && cur.Count > 0 && t.Kind == TokenKind.Word && StatementStarts.Contains(t.Text) && StartsStatement(cur, t, sawQuery))
                {
                    result.Add(cur);
                    cur = new List<Token>();
                    sawQuery = false;
                }
                if (depth == 0 && (t.Is("SELECT") || t.Is("VALUES"))) sawQuery = true;
                cur.Add(t);
            }
            if (cur.Count > 0) result.Add(cur);
            return result;
        }

        private static bool StartsStatement(List<Token> cur, Token t, bool sawQuery)
        {
            Token first = cur[0], prev = cur[cur.Count - 1];
            if (t.Is("SELECT"))
                return !(prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")
                         || (first.Is("INSERT") && !sawQuery));
            if (t.Is("SET")) return !first.Is("UPDATE");
            if (t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE")) return !prev.Is("ON");
            return true;
        }
        #endregion

        #region Translation
        /// <summary>
        /// Translates one statement for SQLite.
        /// </summary>
        /// <param name="t">tokens of the statement</param>
        /// <param name="currentDb">database of the session</param>
        public static TranslatedStatement Translate(List<Token> t, string currentDb)
        {
            var r = new TranslatedStatement();
            t = new List<Token>(t);
            Token first = t[0];
            if (first.Is("BEGIN") && t.Count > 1 && (t[1].Is("TRAN") || t[1].Is("TRANSACTION"))) { r.Kind = StatementKind.Begin; return r; }
            if (first.Is("COMMIT")) { r.Kind = StatementKind.Commit; return r; }
            if (first.Is("ROLLBACK")) { r.Kind = StatementKind.Rollback; return r; }
            if (first.Is("USE") && t.Count == 2) { r.Kind = StatementKind.Use; r.Database = t[1].Text; return r; }
            if (first.Is("SET") && t.Count > 1 && t[1].Kind == TokenKind.Word) { r.Kind = StatementKind.Noop; return r; }
            if (first.Is("GO")) { r.Kind = StatementKind.Noop; return r; }
            if (first.Is("SELECT")) r.Kind = StatementKind.Select;
            else if (first.Is("INSERT")) r.Kind = StatementKind.Insert;
            else if (first.Is("UPDATE")) r.Kind = StatementKind.Update;
            else if (first.Is("DELETE") || first.Is("TRUNCATE")) r.Kind = StatementKind.Delete;
            else if (first.Is("CREATE") || first.Is("DROP") || first.Is("ALTER")) r.Kind = StatementKind.Other;
            else throw new SqlError(102, "Incorrect syntax near '" + first.Text + "'.");

            RemoveTableHints(t);
            RewriteNames(t, currentDb, r);
            if (first.Is("TRUNCATE"))
            {
                if (t.Count > 1 && t[1].Is("TABLE")) t.RemoveAt(1);
                t[0] = W("DELETE");
            }
            if (t[0].Is("DELETE") && t.Count > 1 && !t[1].Is("FROM")) t.Insert(1, W("FROM"));
            var dateColumns = new List<KeyValuePair<string, string>>();
            if (first.Is("CREATE")) t = RewriteCreate(t, dateColumns);
            else if (t[0].Is("DELETE")) t = RewriteDelete(t);
            else if (first.Is("UPDATE")) t = RewriteUpdate(t);
            RewriteTop(t);
            RewriteSelectAliases(t);
            RewriteFunctions(t);
            RewriteArithmetic(t);
            foreach (var p in t.Where(x => x.Kind == TokenKind.Param)) r.Parameters.Add(p.Text.ToLowerInvariant());
            r.Sql = Emit(t);
            if (dateColumns.Count > 0) r.Sql += DateTriggers(t, dateColumns);
            return r;
        }

        /// <summary>
        /// Writes tokens back as SQLite text (a word after a dot is always a name: SD.Order).
        /// </summary>
        public static string Emit(List<Token> t)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (i > 0 && !k.IsSym(".") && !t[i - 1].IsSym(".")) sb.Append(' ');
                bool afterDot = i > 0 && t[i - 1].IsSym(".") && k.Kind == TokenKind.Word && !k.Is("rowid");
                switch (afterDot ? TokenKind.Quoted : k.Kind)
                {
                    case TokenKind.Quoted: sb.Append('"').Append(k.Text.Replace("\"", "\"\"")).Append('"'); break;
                    case TokenKind.String: sb.Append('\'').Append(k.Text.Replace("'", "''")).Append('\''); break;
                    case TokenKind.Param: sb.Append(k.Text.ToLowerInvariant()); break;
                    case TokenKind.Blob: sb.Append("X'").Append(k.Text).Append('\''); break;
                    default: sb.Append(k.Text); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Drops table hints: WITH (NOLOCK), (NOLOCK).</summary>
        private static void RemoveTableHints(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsSym("(") || i + 2 >= t.Count || !TableHints.Contains(t[i + 1].Text)) continue;
                int close = Match(t, i);
                bool allHints = true;
                for (int k = i + 1; k < close; k++)
                    if (!(t[k].IsSym(",") || TableHints.Contains(t[k].Text))) allHints = false;
                if (!allHints) continue;
                int start = i > 0 && t[i - 1].Is("WITH") ? i - 1 : i;
                t.RemoveRange(start, close - start + 1);
                i = start - 1;
            }
        }

        /// <summary>
        /// [db].[dbo].[T] / dbo.T → T (other databases → db.T, attached), #temp → "#temp", @@IDENTITY/SCOPE_IDENTITY() → last_insert_rowid().
        /// </summary>
        private static void RewriteNames(List<Token> t, string currentDb, TranslatedStatement r)
        {
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Kind == TokenKind.Word && k.Text.StartsWith("#", StringComparison.Ordinal)) t[i] = new Token(TokenKind.Quoted, k.Text);
                if (k.Is("@@IDENTITY") || (k.Is("SCOPE_IDENTITY") && i + 2 < t.Count && t[i + 1].IsSym("(")))
                {
                    t[i] = W("last_insert_rowid");
                    if (k.Is("@@IDENTITY")) t.InsertRange(i + 1, new[] { S("("), S(")") });
                }
                if (k.Is("@@ROWCOUNT")) { t[i] = W("changes"); t.InsertRange(i + 1, new[] { S("("), S(")") }); }
                if (!(t[i].Kind == TokenKind.Word || t[i].Kind == TokenKind.Quoted) || i + 1 >= t.Count || !t[i + 1].IsSym(".")) continue;
                if (i > 0 && t[i - 1].IsSym(".")) continue;
                // parts of the dotted chain (an empty part for "db..T")
                var parts = new List<Token> { t[i] };
                int j = i + 1;
                while (j < t.Count && t[j].IsSym("."))
                {
                    if (j + 1 < t.Count && t[j + 1].IsSym(".")) { parts.Add(null); j++; continue; }
                    if (j + 1 < t.Count && (t[j + 1].Kind == TokenKind.Word || t[j + 1].Kind == TokenKind.Quoted || t[j + 1].IsSym("*"))) { parts.Add(t[j + 1]); j += 2; }
                    else break;
                }
                if (parts[0].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                    parts.RemoveAt(0);
                else if (parts.Count == 3 && (parts[1] == null || parts[1].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)))
                {
                    parts.RemoveAt(1);
                    if (parts[0].Text.Equals(currentDb, StringComparison.OrdinalIgnoreCase)) parts.RemoveAt(0);
                    else r.OtherDatabases.Add(parts[0].Text);
                }
                else if (parts.Count > 3 || parts.Contains(null))
                    throw new SqlError(7202, "Could not find server '" + parts[0].Text + "' in sys.servers.");
                var repl = new List<Token>();
                foreach (var p in parts)
                {
                    if (repl.Count > 0) repl.Add(S("."));
                    repl.Add(p);
                }
                t.RemoveRange(i, j - i);
                t.InsertRange(i, repl);
                i += repl.Count - 1;
            }
        }

        /// <summary>
        /// CREATE TABLE (SQL Server types → "tsql type" with a case-insensitive collation, IDENTITY, #temp) and CREATE INDEX.
        /// </summary>
        /// <param name="t">CREATE statement</param>
        /// <param name="dateColumns">receives the date columns of a new table (name, type)</param>
        private static List<Token> RewriteCreate(List<Token> t, List<KeyValuePair<string, string>> dateColumns)
        {
            t.RemoveAll(x => x.Is("CLUSTERED") || x.Is("NONCLUSTERED"));
            int open = t.FindIndex(x => x.IsSym("("));
            if (open < 0) return t;
            int close = Match(t, open);
            if (t.Count > 2 && (t[1].Is("INDEX") || (t[1].Is("UNIQUE") && t[2].Is("INDEX"))))
            {
                // index names are per table in SQL Server but per database in SQLite
                int on = t.FindIndex(x => x.Is("ON"));
                if (on > 0 && on + 1 < t.Count)
                    t[on - 1] = new Token(TokenKind.Quoted, t[on + 1].Text + "_" + t[on - 1].Text);
                return t.GetRange(0, close + 1);
            }
            if (!t[1].Is("TABLE")) return t.GetRange(0, close + 1);
            var head = t.GetRange(0, open);
            if (head.Count > 2 && head[2].Text.StartsWith("#", StringComparison.Ordinal)) head.Insert(1, W("TEMP"));

            var elements = SplitTopLevel(t, open + 1, close);
            // IDENTITY column that is the whole primary key becomes INTEGER PRIMARY KEY AUTOINCREMENT
            string identity = null;
            foreach (var e in elements)
                if (!IsTableConstraint(e) && e.Any(x => x.Is("IDENTITY"))) identity = e[0].Text;
            bool identityIsKey = false;
            foreach (var e in elements)
            {
                if (identity == null) break;
                if (!IsTableConstraint(e))
                {
                    if (e[0].Text == identity && e.Any(x => x.Is("PRIMARY"))) identityIsKey = true;
                    continue;
                }
                int pk = e.FindIndex(x => x.Is("PRIMARY"));
                if (pk < 0) continue;
                var cols = e.Skip(pk).Where(x => x.IsName && !x.Is("KEY") && !x.Is("PRIMARY")).ToList();
                if (cols.Count == 1 && cols[0].Text.Equals(identity, StringComparison.OrdinalIgnoreCase)) { identityIsKey = true; e.Clear(); }
            }

            var outp = new List<Token>(head) { S("(") };
            foreach (var e in elements.Where(x => x.Count > 0))
            {
                if (outp.Count > head.Count + 1) outp.Add(S(","));
                if (IsTableConstraint(e)) { outp.AddRange(StripStorage(e)); continue; }
                outp.Add(new Token(TokenKind.Quoted, e[0].Text));
                int k = 1;
                string type = e[k++].Text.ToLowerInvariant();
                var args = new List<string>();
                if (k < e.Count && e[k].IsSym("("))
                {
                    int c = Match(e, k);
                    args.AddRange(e.Skip(k + 1).Take(c - k - 1).Where(x => x.Kind == TokenKind.Number).Select(x => x.Text));
                    k = c + 1;
                }
                var rest = StripStorage(e.Skip(k).ToList());
                for (int j = 0; j < rest.Count; j++)
                {
                    if (rest[j].Is("IDENTITY"))
                    {
                        int len = j + 1 < rest.Count && rest[j + 1].IsSym("(") ? Match(rest, j + 1) - j + 1 : 1;
                        rest.RemoveRange(j, len);
                        j--;
                    }
                    else if (rest[j].Is("ROWGUIDCOL") || rest[j].Is("SPARSE")) rest.RemoveAt(j--);
                    else if (rest[j].Is("COLLATE")) { rest.RemoveRange(j, Math.Min(2, rest.Count - j)); j--; }
                }
                if (identityIsKey && e[0].Text.Equals(identity, StringComparison.OrdinalIgnoreCase))
                {
                    rest.RemoveAll(x => x.Is("PRIMARY") || x.Is("KEY"));
                    outp.AddRange(new[] { W("INTEGER"), W("PRIMARY"), W("KEY"), W("AUTOINCREMENT") });
                }
                else
                {
                    outp.Add(W(TypePrefix.Trim()));
                    outp.Add(W(type));
                    if (args.Count > 0)
                    {
                        outp.Add(S("("));
                        for (int a = 0; a < args.Count; a++)
                        {
                            if (a > 0) outp.Add(S(","));
                            outp.Add(new Token(TokenKind.Number, args[a]));
                        }
                        outp.Add(S(")"));
                    }
                    if (TextTypes.Contains(type)) outp.AddRange(new[] { W("COLLATE"), W(SqliteFunctions.TextCollation) });
                    if (DateTypes.Contains(type))
                    {
                        outp.AddRange(new[] { W("COLLATE"), W(SqliteFunctions.DateCollation) });
                        dateColumns.Add(new KeyValuePair<string, string>(e[0].Text, type));
                    }
                }
                outp.AddRange(rest);
            }
            outp.Add(S(")"));
            return outp;
        }

        /// <summary>
        /// Triggers that store every date written to the table in the one text form (whatever form the statement gave).
        /// </summary>
        private static string DateTriggers(List<Token> t, List<KeyValuePair<string, string>> dateColumns)
        {
            int open = t.FindIndex(x => x.IsSym("("));
            string table = Emit(new List<Token> { new Token(TokenKind.Quoted, t[open - 1].Text) });
            bool temp = t[1].Is("TEMP");
            var sb = new StringBuilder();
            foreach (var c in dateColumns)
            {
                string col = Emit(new List<Token> { new Token(TokenKind.Quoted, c.Key) });
                string conv = "CONVERT('" + c.Value + "', NEW." + col + ")";
                foreach (var ev in new[] { "INSERT", "UPDATE OF " + col })
                {
                    string name = Emit(new List<Token> { new Token(TokenKind.Quoted, t[open - 1].Text + "__" + c.Key + "__" + ev[0]) });
                    sb.Append("; CREATE ").Append(temp ? "TEMP " : "").Append("TRIGGER ").Append(name).Append(" AFTER ").Append(ev).Append(" ON ").Append(table)
                      .Append(" WHEN NEW.").Append(col).Append(" COLLATE BINARY IS NOT ").Append(conv).Append(" AND ").Append(conv).Append(" IS NOT NULL")
                      .Append(" BEGIN UPDATE ").Append(table).Append(" SET ").Append(col).Append(" = ").Append(conv).Append(" WHERE rowid = NEW.rowid; END");
                }
            }
            return sb.ToString();
        }

        private static bool IsTableConstraint(List<Token> e)
        {
            return e.Count > 0 && (e[0].Is("CONSTRAINT") || e[0].Is("PRIMARY") || e[0].Is("UNIQUE") || e[0].Is("FOREIGN") || e[0].Is("CHECK"));
        }

        /// <summary>Drops WITH (...) and ON [PRIMARY] storage clauses (keeps ON DELETE/UPDATE).</summary>
        private static List<Token> StripStorage(List<Token> e)
        {
            var r = new List<Token>(e);
            for (int i = 0; i < r.Count; i++)
            {
                if (r[i].Is("WITH") && i + 1 < r.Count && r[i + 1].IsSym("(")) { r.RemoveRange(i, Match(r, i + 1) - i + 1); i--; }
                else if (r[i].Is("ON") && i + 1 < r.Count && !(r[i + 1].Is("DELETE") || r[i + 1].Is("UPDATE"))) { r.RemoveRange(i, 2); i--; }
                else if (r[i].Is("ASC") || r[i].Is("DESC")) { r.RemoveAt(i); i--; }
            }
            return r;
        }

        /// <summary>
        /// DELETE x FROM T AS x JOIN ... WHERE ... → DELETE FROM T WHERE rowid IN (SELECT x.rowid FROM T AS x JOIN ... WHERE ...).
        /// </summary>
        private static List<Token> RewriteDelete(List<Token> t)
        {
            // t = DELETE FROM target [FROM ...]
            int second = FindTop(t, 3, "FROM");
            if (second < 0) return t;
            var target = t.GetRange(2, second - 2);
            var fromPart = t.GetRange(second + 1, t.Count - second - 1);
            var table = ResolveTarget(target, fromPart);
            var r = new List<Token> { W("DELETE"), W("FROM") };
            r.AddRange(table);
            r.AddRange(new[] { W("WHERE"), W("rowid"), W("IN"), S("("), W("SELECT") });
            r.AddRange(target);
            r.AddRange(new[] { S("."), W("rowid"), W("FROM") });
            r.AddRange(fromPart);
            r.Add(S(")"));
            return r;
        }

        /// <summary>
        /// UPDATE x SET x.a = e FROM ... WHERE c →
        /// UPDATE T AS __u SET (a) = (SELECT e FROM ... WHERE x.rowid = __u.rowid AND (c)) WHERE __u.rowid IN (SELECT x.rowid FROM ... WHERE c).
        /// Without FROM only the qualifiers of the assigned columns are dropped.
        /// </summary>
        private static List<Token> RewriteUpdate(List<Token> t)
        {
            int set = FindTop(t, 1, "SET");
            if (set < 0) return t;
            int from = FindTop(t, set + 1, "FROM");
            int where = FindTop(t, from < 0 ? set + 1 : from + 1, "WHERE");
            int assignEnd = from >= 0 ? from : where >= 0 ? where : t.Count;
            var columns = new List<Token>();
            var values = new List<List<Token>>();
            foreach (var a in SplitTopLevel(t, set + 1, assignEnd))
            {
                int eq = a.FindIndex(x => x.IsSym("="));
                if (eq < 1) throw new SqlError(102, "Incorrect syntax near 'SET'.");
                columns.Add(a[eq - 1]);
                values.Add(a.Skip(eq + 1).ToList());
            }
            var target = t.GetRange(1, set - 1);
            var r = new List<Token> { W("UPDATE") };
            if (from < 0)
            {
                r.AddRange(target);
                r.Add(W("SET"));
                for (int i = 0; i < columns.Count; i++)
                {
                    if (i > 0) r.Add(S(","));
                    r.Add(columns[i]);
                    r.Add(S("="));
                    r.AddRange(values[i]);
                }
                r.AddRange(t.Skip(assignEnd));
                return r;
            }
            var fromPart = t.GetRange(from + 1, (where < 0 ? t.Count : where) - from - 1);
            var cond = where < 0 ? new List<Token>() : t.GetRange(where + 1, t.Count - where - 1);
            r.AddRange(ResolveTarget(target, fromPart));
            r.AddRange(new[] { W("AS"), W("__u"), W("SET"), S("(") });
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0) r.Add(S(","));
                r.Add(columns[i]);
            }
            r.AddRange(new[] { S(")"), S("="), S("("), W("SELECT") });
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0) r.Add(S(","));
                r.AddRange(values[i]);
            }
            r.Add(W("FROM"));
            r.AddRange(fromPart);
            r.Add(W("WHERE"));
            r.AddRange(target);
            r.AddRange(new[] { S("."), W("rowid"), S("="), W("__u"), S("."), W("rowid") });
            if (cond.Count > 0)
            {
                r.AddRange(new[] { W("AND"), S("(") });
                r.AddRange(cond);
                r.Add(S(")"));
            }
            r.AddRange(new[] { S(")"), W("WHERE"), W("__u"), S("."), W("rowid"), W("IN"), S("("), W("SELECT") });
            r.AddRange(target);
            r.AddRange(new[] { S("."), W("rowid"), W("FROM") });
            r.AddRange(fromPart);
            if (cond.Count > 0)
            {
                r.Add(W("WHERE"));
                r.AddRange(cond);
            }
            r.Add(S(")"));
            return r;
        }

        /// <summary>
        /// Table behind an UPDATE/DELETE target that may be an alias declared in the FROM part.
        /// </summary>
        private static List<Token> ResolveTarget(List<Token> target, List<Token> fromPart)
        {
            if (target.Count != 1) return target;
            string name = target[0].Text;
            for (int i = 1; i < fromPart.Count; i++)
            {
                if (!fromPart[i].IsName || !fromPart[i].Text.Equals(name, StringComparison.OrdinalIgnoreCase)) continue;
                int k = fromPart[i - 1].Is("AS") ? i - 2 : i - 1;
                if (k < 0 || !fromPart[k].IsName) continue;
                int st = k;
                while (st >= 2 && fromPart[st - 1].IsSym(".")) st -= 2;
                return fromPart.GetRange(st, k - st + 1);
            }
            return target;
        }

        /// <summary>
        /// SELECT [DISTINCT] TOP n ... → SELECT [DISTINCT] ... LIMIT n (at the end of that SELECT).
        /// </summary>
        private static void RewriteTop(List<Token> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = i + 1;
                if (top < t.Count && (t[top].Is("DISTINCT") || t[top].Is("ALL"))) top++;
                if (top >= t.Count || !t[top].Is("TOP")) continue;
                int valEnd = t[top + 1].IsSym("(") ? Match(t, top + 1) : top + 1;
                var limit = t.GetRange(top + 1, valEnd - top);
                int len = valEnd - top + 1;
                if (valEnd + 1 < t.Count && t[valEnd + 1].Is("PERCENT")) throw new SqlError(102, "Incorrect syntax near 'PERCENT'.");
                t.RemoveRange(top, len);
                int end = top, depth = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end].IsSym("(")) depth++;
                    else if (t[end].IsSym(")") && --depth < 0) break;
                    else if (depth == 0 && (t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT"))) break;
                }
                t.Insert(end, W("LIMIT"));
                t.InsertRange(end + 1, limit);
            }
        }

        /// <summary>
        /// Select-list items written alias = expr → expr AS alias.
        /// </summary>
        private static void RewriteSelectAliases(List<Token> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                if (!t[i].Is("SELECT")) continue;
                int start = i + 1, end = start, d = 0;
                if (start < t.Count && (t[start].Is("DISTINCT") || t[start].Is("ALL"))) start++;
                for (end = start; end < t.Count; end++)
                {
                    if (t[end].IsSym("(")) d++;
                    else if (t[end].IsSym(")") && --d < 0) break;
                    else if (d == 0 && (t[end].Is("FROM") || t[end].Is("INTO") || t[end].Is("WHERE") || t[end].Is("GROUP") || t[end].Is("ORDER")
                        || t[end].Is("HAVING") || t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT") || t[end].Is("LIMIT"))) break;
                }
                for (int k = end - 1; k >= start; k--)
                {
                    bool itemStart = k == start || t[k - 1].IsSym(",");
                    if (!itemStart || !t[k].IsName || k + 2 >= end || !t[k + 1].IsSym("=")) continue;
                    int itemEnd = k + 2;
                    for (d = 0; itemEnd < end && !(d == 0 && t[itemEnd].IsSym(",")); itemEnd++)
                    {
                        if (t[itemEnd].IsSym("(")) d++;
                        else if (t[itemEnd].IsSym(")")) d--;
                    }
                    Token alias = t[k];
                    t.Insert(itemEnd, W("AS"));
                    t.Insert(itemEnd + 1, alias);
                    t.RemoveRange(k, 2);
                }
            }
        }

        /// <summary>
        /// ISNULL → IFNULL, LEFT/RIGHT( → TSQL_LEFT/RIGHT(, DATEADD(part → DATEADD('part', CONVERT(type → CONVERT('type',
        /// CAST(x AS datetime) → CONVERT('datetime', x).
        /// </summary>
        private static void RewriteFunctions(List<Token> t)
        {
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (t[i].Kind != TokenKind.Word || !t[i + 1].IsSym("(")) continue;
                string u = t[i].Text.ToUpperInvariant();
                if (u == "ISNULL") t[i] = W("IFNULL");
                else if (u == "LEFT" || u == "RIGHT") t[i] = W("TSQL_" + u);
                else if ((u == "DATEADD" || u == "CONVERT") && i + 2 < t.Count && t[i + 2].Kind == TokenKind.Word)
                {
                    t[i + 2] = new Token(TokenKind.String, t[i + 2].Text.ToLowerInvariant());
                    if (u == "CONVERT" && i + 3 < t.Count && t[i + 3].IsSym("(")) t.RemoveRange(i + 3, Match(t, i + 3) - i - 2);
                }
                else if (u == "CAST")
                {
                    int close = Match(t, i + 1);
                    int d = 0, asAt = -1;
                    for (int k = i + 2; k < close; k++)
                    {
                        if (t[k].IsSym("(")) d++;
                        else if (t[k].IsSym(")")) d--;
                        else if (d == 0 && t[k].Is("AS")) asAt = k;
                    }
                    if (asAt < 0 || !DateTypes.Contains(t[asAt + 1].Text)) continue;
                    var type = new Token(TokenKind.String, t[asAt + 1].Text.ToLowerInvariant());
                    t.RemoveRange(asAt, close - asAt);
                    t[i] = W("CONVERT");
                    t.InsertRange(i + 2, new[] { type, S(",") });
                }
            }
        }

        /// <summary>
        /// Binary + and - → TSQL_ADD(a, b) / TSQL_SUB(a, b), which add numbers, join strings and shift dates as SQL Server does.
        /// </summary>
        private static void RewriteArithmetic(List<Token> t)
        {
            for (int i = 1; i < t.Count; i++)
            {
                if (!(t[i].IsSym("+") || t[i].IsSym("-")) || !IsOperandEnd(t[i - 1]) || i + 1 >= t.Count) continue;
                int l = OperandStart(t, i - 1);
                while (l >= 2 && (t[l - 1].IsSym("*") || t[l - 1].IsSym("/") || t[l - 1].IsSym("%")) && IsOperandEnd(t[l - 2]))
                    l = OperandStart(t, l - 2);
                int r = OperandEnd(t, i + 1);
                while (r + 2 < t.Count && (t[r + 1].IsSym("*") || t[r + 1].IsSym("/") || t[r + 1].IsSym("%")))
                    r = OperandEnd(t, r + 2);
                var repl = new List<Token> { W(t[i].Text == "+" ? "TSQL_ADD" : "TSQL_SUB"), S("(") };
                repl.AddRange(t.GetRange(l, i - l));
                repl.Add(S(","));
                repl.AddRange(t.GetRange(i + 1, r - i));
                repl.Add(S(")"));
                t.RemoveRange(l, r - l + 1);
                t.InsertRange(l, repl);
                i = l + 1;
            }
        }

        private static bool IsOperandEnd(Token k)
        {
            if (k.Kind == TokenKind.Symbol) return k.Text == ")";
            if (k.Kind == TokenKind.Word) return k.Is("END") || k.Is("NULL") || !Keywords.Contains(k.Text);
            return true;
        }

        /// <summary>First token of the operand that ends at j.</summary>
        private static int OperandStart(List<Token> t, int j)
        {
            int k = j;
            if (t[j].IsSym(")"))
            {
                k = MatchBack(t, j, "(", ")");
                if (k > 0 && t[k - 1].Kind == TokenKind.Word && !Keywords.Contains(t[k - 1].Text)) k--;
            }
            else if (t[j].Is("END")) k = MatchBack(t, j, "CASE", "END");
            else
                while (k >= 2 && t[k - 1].IsSym(".") && (t[k - 2].Kind == TokenKind.Word || t[k - 2].Kind == TokenKind.Quoted)) k -= 2;
            while (k >= 1 && (t[k - 1].IsSym("-") || t[k - 1].IsSym("+") || t[k - 1].IsSym("~")) && (k < 2 || !IsOperandEnd(t[k - 2]))) k--;
            return k;
        }

        /// <summary>Last token of the operand that starts at j.</summary>
        private static int OperandEnd(List<Token> t, int j)
        {
            while (j + 1 < t.Count && (t[j].IsSym("-") || t[j].IsSym("+") || t[j].IsSym("~"))) j++;
            if (t[j].IsSym("(")) return Match(t, j);
            if (t[j].Is("CASE"))
            {
                int d = 0;
                for (int k = j; k < t.Count; k++)
                {
                    if (t[k].Is("CASE")) d++;
                    else if (t[k].Is("END") && --d == 0) return k;
                }
                return t.Count - 1;
            }
            if (t[j].Kind == TokenKind.Word || t[j].Kind == TokenKind.Quoted)
            {
                while (j + 2 < t.Count && t[j + 1].IsSym(".")) j += 2;
                if (j + 1 < t.Count && t[j + 1].IsSym("(")) return Match(t, j + 1);
            }
            return j;
        }
        #endregion

        #region Helpers
        private static Token W(string s) { return new Token(TokenKind.Word, s); }

        private static Token S(string s) { return new Token(TokenKind.Symbol, s); }

        /// <summary>Index of the ")" that closes the "(" at i.</summary>
        internal static int Match(List<Token> t, int i)
        {
            int d = 0;
            for (int k = i; k < t.Count; k++)
            {
                if (t[k].IsSym("(")) d++;
                else if (t[k].IsSym(")") && --d == 0) return k;
            }
            throw new SqlError(102, "Incorrect syntax near '('.");
        }

        private static int MatchBack(List<Token> t, int j, string open, string close)
        {
            int d = 0;
            for (int k = j; k >= 0; k--)
            {
                if (t[k].Text.Equals(close, StringComparison.OrdinalIgnoreCase) && t[k].Kind != TokenKind.String && t[k].Kind != TokenKind.Quoted) d++;
                else if (t[k].Text.Equals(open, StringComparison.OrdinalIgnoreCase) && t[k].Kind != TokenKind.String && t[k].Kind != TokenKind.Quoted && --d == 0) return k;
            }
            throw new SqlError(102, "Incorrect syntax near '" + close + "'.");
        }

        /// <summary>Index of a word at the outer level from start, or -1.</summary>
        private static int FindTop(List<Token> t, int start, string word)
        {
            int d = 0;
            for (int k = start; k < t.Count; k++)
            {
                if (t[k].IsSym("(")) d++;
                else if (t[k].IsSym(")")) d--;
                else if (d == 0 && t[k].Is(word)) return k;
            }
            return -1;
        }

        /// <summary>Comma-separated parts of t[start..end) at the outer level.</summary>
        private static List<List<Token>> SplitTopLevel(List<Token> t, int start, int end)
        {
            var r = new List<List<Token>> { new List<Token>() };
            int d = 0;
            for (int k = start; k < end; k++)
            {
                if (t[k].IsSym("(")) d++;
                else if (t[k].IsSym(")")) d--;
                if (d == 0 && t[k].IsSym(",")) { r.Add(new List<Token>()); continue; }
                r[r.Count - 1].Add(t[k]);
            }
            return r;
        }
        #endregion
    }
}
