// Stands in for Microsoft SQL Server: the T-SQL that the callers send, split into statements and
// rewritten token by token into SQL that SQLite runs. Only the constructs the callers use are
// rewritten; there is no general T-SQL parser here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Lex cuts the text into tokens that keep every character except the N before a string
    /// literal, so Text rebuilds the rest unchanged. Split groups tokens into statements, and
    /// Rewrite edits each statement's list in place. SelectTypes is read after Rewrite, since it
    /// looks for tsql_convert. CreateTable works on the raw text by regex.
    /// </summary>
    enum K { Ws, Comment, Str, Word, Quoted, Num, Punct }

    class Tok
    {
        public K Kind;
        public string Text;
        public Tok(K kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) { return (Kind == K.Word || Kind == K.Punct) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        /// <summary>The name without brackets or quotes.</summary>
        public string Name { get { return Kind == K.Quoted ? Text.Substring(1, Text.Length - 2) : Text; } }
        public bool IsName { get { return Kind == K.Word || Kind == K.Quoted; } }
        public override string ToString() { return Text; }
    }

    static class TSql
    {
        static readonly string[] TwoCharOps = { "<>", "<=", ">=", "!=", "||", "!<", "!>" };

        public static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Tok(K.Ws, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Tok(K.Comment, s.Substring(start, i - start)));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Tok(K.Comment, s.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    // N'..' is a Unicode literal on SQL Server; SQLite text is Unicode already.
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                    i = Math.Min(i + 1, s.Length);
                    list.Add(new Tok(K.Str, s.Substring(start, i - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    i++;
                    while (i < s.Length && !(s[i] == close && (i + 1 >= s.Length || s[i + 1] != close))) i += s[i] == close ? 2 : 1;
                    i = Math.Min(i + 1, s.Length);
                    list.Add(new Tok(K.Quoted, s.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Tok(K.Word, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Tok(K.Num, s.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    i += Array.IndexOf(TwoCharOps, two) >= 0 ? 2 : 1;
                    list.Add(new Tok(K.Punct, s.Substring(start, i - start)));
                }
            }
            return list;
        }

        public static string Text(IEnumerable<Tok> toks) { return string.Concat(toks.Select(t => t.Text)); }

        /// <summary>Index of the next token that is not blank or a comment, or -1.</summary>
        public static int Next(List<Tok> t, int i)
        {
            for (i++; i < t.Count; i++) if (t[i].Kind != K.Ws && t[i].Kind != K.Comment) return i;
            return -1;
        }

        static int Prev(List<Tok> t, int i)
        {
            for (i--; i >= 0; i--) if (t[i].Kind != K.Ws && t[i].Kind != K.Comment) return i;
            return -1;
        }

        /// <summary>Index of the parenthesis that closes the one at open, or the end.</summary>
        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return t.Count;
        }

        /// <summary>
        /// Splits a batch into statements at semicolons, and before a statement that follows an
        /// INSERT ... VALUES (...), UPDATE or DELETE without one (Entity Framework sends
        /// "INSERT ... VALUES (...) SELECT ... scope_identity()" as one batch).
        /// </summary>
        public static List<List<Tok>> Split(List<Tok> toks)
        {
            var result = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            bool values = false;
            foreach (Tok t in toks)
            {
                if (t.Is("(")) depth++;
                if (t.Is(")")) depth--;
                bool code = t.Kind != K.Ws && t.Kind != K.Comment;
                if (t.Is(";") && depth == 0)
                {
                    Flush(result, ref cur); values = false;
                    continue;
                }
                if (code && depth == 0 && t.Kind == K.Word && cur.Count > 0)
                {
                    string first = FirstWord(cur);
                    if (t.Is("values") && first == "insert") values = true;
                    else if ((t.Is("select") || t.Is("insert") || t.Is("update") || t.Is("delete"))
                        && ((first == "insert" && values) || first == "update" || first == "delete"))
                    {
                        // SQL Server does not need semicolons between any statements, but this
                        // stub only breaks unseparated statements after an INSERT with VALUES, an
                        // UPDATE or a DELETE; "select 1 select 2" stays one statement here, where
                        // SQL Server runs two.
                        Flush(result, ref cur); values = false;
                    }
                }
                cur.Add(t);
            }
            Flush(result, ref cur);
            return result;
        }

        static void Flush(List<List<Tok>> result, ref List<Tok> cur)
        {
            if (cur.Any(x => x.Kind != K.Ws && x.Kind != K.Comment)) result.Add(cur);
            cur = new List<Tok>();
        }

        public static string FirstWord(List<Tok> t)
        {
            int i = Next(t, -1);
            return i < 0 ? "" : t[i].Text.ToLowerInvariant();
        }

        static readonly HashSet<string> FirstArgIsKeyword = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "dateadd", "datediff", "datepart", "datename" };

        /// <summary>
        /// Rewrites one statement in place. database is the current database; attach is called for
        /// a three-part name in another database and returns the schema name to use.
        /// </summary>
        public static void Rewrite(List<Tok> t, string database, Func<string, string> attach)
        {
            for (int i = 0; i < t.Count; i++)
            {
                Tok tok = t[i];
                int n = Next(t, i);
                // db.dbo.table, dbo.table and sys.x / INFORMATION_SCHEMA.x
                if (tok.IsName && n > 0 && t[n].Is("."))
                {
                    int n2 = Next(t, n);
                    if (n2 > 0 && t[n2].IsName && t[n2].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                    {
                        int n3 = Next(t, n2);
                        if (n3 > 0 && t[n3].Is("."))
                        {
                            string schema = tok.Name.Equals(database, StringComparison.OrdinalIgnoreCase) ? null : attach(tok.Name);
                            t.RemoveRange(i, n3 - i + 1);
                            if (schema != null) t.InsertRange(i, new[] { new Tok(K.Quoted, "\"" + schema + "\""), new Tok(K.Punct, ".") });
                            i--;
                            continue;
                        }
                    }
                    if (tok.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && (i == 0 || !t[i - 1].Is(".")))
                    {
                        t.RemoveRange(i, n - i + 1);
                        i--;
                        continue;
                    }
                    if ((tok.Name.Equals("sys", StringComparison.OrdinalIgnoreCase) || tok.Name.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
                        && n2 > 0 && t[n2].IsName)
                    {
                        t[i] = new Tok(K.Word, "temp.\"" + tok.Name.ToLowerInvariant() + "_" + t[n2].Name.ToLowerInvariant() + "\"");
                        t.RemoveRange(i + 1, n2 - i);
                        continue;
                    }
                }
                if (tok.Kind != K.Word && !tok.Is("+")) continue;
                if (tok.Is("+"))
                {
                    // '+' next to a string literal joins strings.
                    int p = Prev(t, i);
                    // SQL Server joins strings whenever either operand has a string type,
                    // including two varchar columns. This stub only turns '+' into '||' beside a
                    // quoted literal, so name + title stays numeric addition in SQLite.
                    if ((p >= 0 && t[p].Kind == K.Str) || (n > 0 && t[n].Kind == K.Str)) t[i] = new Tok(K.Punct, "||");
                }
                else if (tok.Is("select"))
                {
                    RewriteTop(t, i);
                }
                else if (tok.Is("insert") && n > 0 && !t[n].Is("into"))
                {
                    t.Insert(n, new Tok(K.Word, "INTO "));
                }
                else if (tok.Is("delete") && n > 0 && t[n].IsName && !t[n].Is("from"))
                {
                    t.Insert(n, new Tok(K.Word, "FROM "));
                }
                else if (tok.Is("isnull") && n > 0 && t[n].Is("("))
                {
                    t[i] = new Tok(K.Word, "ifnull");
                }
                else if (tok.Is("scope_identity") || tok.Is("@@identity"))
                {
                    // SQL Server keeps these apart: scope_identity ignores rows inserted by
                    // triggers and @@identity counts them. This stub maps both to SQLite's
                    // last_insert_rowid.
                    t[i] = new Tok(K.Word, "last_insert_rowid");
                    if (tok.Is("@@identity")) t.Insert(i + 1, new Tok(K.Punct, "()"));
                }
                else if (tok.Is("@@rowcount"))
                {
                    // On SQL Server @@rowcount also counts rows returned by a SELECT, but SQLite's
                    // changes() counts only rows changed by INSERT, UPDATE or DELETE.
                    t[i] = new Tok(K.Word, "changes()");
                }
                else if (tok.Is("getdate") && n > 0 && t[n].Is("("))
                {
                    // getdate()-n and getdate()+n count days.
                    int c = Close(t, n);
                    int op = Next(t, c);
                    int num = op > 0 ? Next(t, op) : -1;
                    if (num > 0 && (t[op].Is("-") || t[op].Is("+")) && t[num].Kind == K.Num)
                    {
                        string days = (t[op].Text == "-" ? "-" : "") + t[num].Text;
                        t.RemoveRange(i, num - i + 1);
                        // Only a numeric literal right after the operator is folded. In SQL
                        // Server, getdate() - @days also subtracts days, but this stub leaves that
                        // text as it is.
                        t.Insert(i, new Tok(K.Word, "dateadd('dd', " + days + ", getdate())"));
                    }
                }
                else if (FirstArgIsKeyword.Contains(tok.Text) && n > 0 && t[n].Is("("))
                {
                    int a = Next(t, n);
                    if (a > 0 && t[a].Kind == K.Word) t[a] = new Tok(K.Str, "'" + t[a].Text + "'");
                }
                else if (tok.Is("convert") && n > 0 && t[n].Is("("))
                {
                    // convert(type, value [, style]) becomes tsql_convert('type', value [, style]).
                    int comma = n + 1;
                    int depth = 0;
                    for (; comma < t.Count; comma++)
                    {
                        if (t[comma].Is("(")) depth++;
                        else if (t[comma].Is(")")) depth--;
                        else if (t[comma].Is(",") && depth == 0) break;
                    }
                    if (comma >= t.Count) continue;
                    string type = Text(t.GetRange(n + 1, comma - n - 1)).Trim();
                    t.RemoveRange(i, comma - i);
                    t.InsertRange(i, new[] { new Tok(K.Word, "tsql_convert"), new Tok(K.Punct, "("), new Tok(K.Str, "'" + type + "'") });
                }
                else if (tok.Is("cast") && n > 0 && t[n].Is("("))
                {
                    // cast(value as type) becomes tsql_convert('type', value).
                    int c = Close(t, n);
                    int depth = 0, asAt = -1;
                    for (int j = n + 1; j < c; j++)
                    {
                        if (t[j].Is("(")) depth++;
                        else if (t[j].Is(")")) depth--;
                        else if (depth == 0 && t[j].Is("as")) asAt = j;
                    }
                    if (asAt < 0 || c >= t.Count) continue;
                    string type = Text(t.GetRange(asAt + 1, c - asAt - 1)).Trim();
                    t.RemoveRange(asAt, c - asAt);
                    t.RemoveRange(i, n - i + 1);
                    t.InsertRange(i, new[] { new Tok(K.Word, "tsql_convert"), new Tok(K.Punct, "("), new Tok(K.Str, "'" + type + "'"), new Tok(K.Punct, ",") });
                }
            }
        }

        /// <summary>
        /// The T-SQL type of each item of a statement's outer select list that is a CAST, CONVERT or
        /// COUNT (null for other items), or null when the list holds a star. SQLite knows no
        /// declared type for such expressions.
        /// </summary>
        public static List<string> SelectTypes(List<Tok> t)
        {
            int i = Next(t, -1);
            if (i < 0 || !t[i].Is("select")) return null;
            var types = new List<string> { null };
            int depth = 0;
            bool seen = false;
            for (i++; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth != 0 || t[i].Kind == K.Ws || t[i].Kind == K.Comment) continue;
                else if (t[i].Is("from")) break;
                else if (t[i].Is("*")) return null;
                else if (t[i].Is(",")) { types.Add(null); seen = false; }
                else if (!seen && t[i].Kind == K.Word && (t[i].Is("tsql_convert") || t[i].Is("count") || t[i].Is("count_big")))
                {
                    int a = Next(t, Next(t, i));
                    types[types.Count - 1] = t[i].Is("count") ? "int" : t[i].Is("count_big") ? "bigint" : a > 0 && t[a].Kind == K.Str ? t[a].Text.Trim('\'') : null;
                    seen = true;
                }
                else if (t[i].Kind == K.Word && !t[i].Is("case") && !t[i].Is("when") && !t[i].Is("then") && !t[i].Is("else") && !t[i].Is("distinct")) seen = true;
            }
            return types;
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n at the end of that select.</summary>
        static void RewriteTop(List<Tok> t, int select)
        {
            int top = Next(t, select);
            if (top > 0 && (t[top].Is("distinct") || t[top].Is("all"))) top = Next(t, top);
            if (top < 0 || !t[top].Is("top")) return;
            int count = Next(t, top);
            if (count < 0) return;
            int last = t[count].Is("(") ? Close(t, count) : count;
            if (last >= t.Count) return;
            string limit = Text(t.GetRange(count, last - count + 1));
            // Only the count is taken. A PERCENT or WITH TIES after it stays in the select list,
            // where SQL Server would return that share of the rows or include tied rows.
            t.RemoveRange(top, last - top + 1);
            int depth = 0, end = top;
            for (; end < t.Count; end++)
            {
                if (t[end].Is("(")) depth++;
                else if (t[end].Is(")") && depth-- == 0) break;
            }
            t.Insert(end, new Tok(K.Word, " LIMIT " + limit + " "));
        }

        /// <summary>
        /// CREATE TABLE as SQL Server takes it, for SQLite: an IDENTITY column becomes the
        /// AUTOINCREMENT row id, text columns compare without case as the default collation does,
        /// and the storage clauses go.
        /// </summary>
        public static string CreateTable(string sql)
        {
            // SQL Server starts an IDENTITY at its seed and steps by its increment, as in (100,
            // 5). Here they are dropped, and AUTOINCREMENT counts from 1 by 1.
            sql = Regex.Replace(sql, @"\b(?:big|small|tiny)?int\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?(\s+not\s+null)?(\s+primary\s+key)?(\s+(non)?clustered)?",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            // SQLite's NOCASE folds only ASCII letters. SQL Server's case-insensitive default
            // collations also match accented and other non-ASCII letters regardless of case.
            sql = Regex.Replace(sql, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*(\d+|max)\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(-1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(non)?clustered\b", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\)\s*on\s*\[?primary\]?\s*$", ")", RegexOptions.IgnoreCase);
            return sql;
        }
    }
}
