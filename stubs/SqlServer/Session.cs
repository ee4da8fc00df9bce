// Stands in for Microsoft SQL Server: one client session on one database, run by SQLite. Each
// database is one SQLite file named after it in the data folder. Stored procedures are kept as
// text in the table __procedures of their database and run when called.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error that reaches the client as an ERROR token with this number.</summary>
    class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>One statement's outcome: rows with their columns, or a count of rows touched.</summary>
    class Result
    {
        public string[] Names;
        public string[] Types;
        public List<object[]> Rows;
        public int Count = -1;
        public bool IsQuery { get { return Names != null; } }
    }

    class Session : IDisposable
    {
        readonly string dataDir;
        public readonly string Database;
        readonly SqliteConnection conn;
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Session(string dataDir, string database, bool create = false)
        {
            this.dataDir = dataDir;
            Database = database;
            string path = PathOf(database);
            if (!create && !File.Exists(path) && !database.Equals("master", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 60, Pooling = false }.ToString());
            conn.Open();
            Functions.Register(conn, database);
            Run("PRAGMA journal_mode=WAL;");
            var dbs = Directory.GetFiles(dataDir, "*.db").Select(Path.GetFileNameWithoutExtension).Union(new[] { "master" }, StringComparer.OrdinalIgnoreCase);
            Run("CREATE TEMP TABLE sys_databases(name TEXT COLLATE NOCASE, database_id INTEGER);");
            // Ids follow the order of the listed files, with master appended unless it has a file.
            // So master is not database_id 1 as on SQL Server, and ids can shift when database
            // files are added.
            foreach (var d in dbs) Run("INSERT INTO temp.sys_databases VALUES ('" + d.Replace("'", "''") + "', " + (dbs.ToList().IndexOf(d) + 1) + ");");
            // Only name and schema_id are offered, with all tables under schema 1, whereas SQL
            // Server's sys.tables has many more columns.
            Run("CREATE TEMP VIEW sys_tables AS SELECT name, 1 AS schema_id FROM main.sqlite_master WHERE type = 'table';");
            Run("CREATE TEMP VIEW information_schema_tables AS SELECT '" + database.Replace("'", "''") + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM main.sqlite_master WHERE type = 'table';");
        }

        /// <summary>The file of a database; names match without case, as on SQL Server.</summary>
        string PathOf(string database)
        {
            return Directory.GetFiles(dataDir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(database, StringComparison.OrdinalIgnoreCase))
                ?? Path.Combine(dataDir, database + ".db");
        }

        void Run(string sql)
        {
            using (var cmd = new SqliteCommand(sql, conn)) cmd.ExecuteNonQuery();
        }

        public void Dispose() { conn.Dispose(); }

        string Attach(string database)
        {
            if (attached.Add(database))
            {
                if (!File.Exists(PathOf(database))) throw new SqlError(208, "Invalid object name '" + database + "'.");
                using (var cmd = new SqliteCommand("ATTACH DATABASE @p AS \"" + database.Replace("\"", "") + "\";", conn))
                {
                    cmd.Parameters.AddWithValue("@p", PathOf(database));
                    cmd.ExecuteNonQuery();
                }
            }
            return database.Replace("\"", "");
        }

        /// <summary>
        /// BEGIN IMMEDIATE takes SQLite's write lock on the whole file at once. One open
        /// transaction therefore blocks writes from every other session, unlike SQL Server's row
        /// and page locks.
        /// </summary>
        public void Begin() { Run("BEGIN IMMEDIATE;"); }
        public void Commit() { Run("COMMIT;"); }
        public void Rollback() { Run("ROLLBACK;"); }

        /// <summary>Runs a batch; each statement's outcome goes to sink as it finishes.</summary>
        public void Execute(string batch, IDictionary<string, object> parameters, Action<Result> sink)
        {
            foreach (var stmt in TSql.Split(TSql.Lex(batch))) Statement(stmt, parameters, sink);
        }

        void Statement(List<Tok> t, IDictionary<string, object> parameters, Action<Result> sink)
        {
            int first = TSql.Next(t, -1);
            string word = t[first].Text.ToLowerInvariant();
            int second = TSql.Next(t, first);
            string next = second < 0 ? "" : t[second].Text.ToLowerInvariant();
            // SET options, including SET @variable assignments, and PRINT messages are dropped
            // without effect, where SQL Server applies them or sends the message.
            if (word == "set" || word == "print") return;
            if (word == "create" && (next == "procedure" || next == "proc"))
            {
                CreateProcedure(t, second);
                return;
            }
            if (word == "if")
            {
                // IF condition statement: the statement starts at the first INSERT, UPDATE, DELETE
                // or SELECT outside parentheses.
                int depth = 0, at = -1;
                for (int i = second; i < t.Count && at < 0; i++)
                {
                    if (t[i].Is("(")) depth++;
                    else if (t[i].Is(")")) depth--;
                    else if (depth == 0 && (t[i].Is("insert") || t[i].Is("update") || t[i].Is("delete") || t[i].Is("select"))) at = i;
                }
                if (at < 0) throw new SqlError(156, "Incorrect syntax near the keyword 'if'.");
                var cond = new List<Tok>();
                cond.Add(new Tok(K.Word, "SELECT CASE WHEN "));
                cond.AddRange(t.GetRange(second, at - second));
                cond.Add(new Tok(K.Word, " THEN 1 ELSE 0 END"));
                Result r = Query(cond, parameters);
                // Only the single statement after the condition runs; ELSE and BEGIN...END blocks,
                // which SQL Server runs, are not recognised.
                if (Convert.ToInt64(r.Rows[0][0]) == 1) Statement(t.GetRange(at, t.Count - at), parameters, sink);
                return;
            }
            if (word == "exec" || word == "execute")
            {
                // SQL Server runs EXEC inside a batch; here a procedure runs only when the client
                // calls it through ExecuteProcedure.
                throw new SqlError(2812, "EXEC is not supported here; call the procedure as a stored procedure command.");
            }
            if (word == "create" && next == "table")
            {
                t = TSql.Lex(TSql.CreateTable(TSql.Text(t)));
            }
            if (word == "insert") AddColumnList(t);
            sink(Query(t, parameters));
            if (word == "create" && next == "table") AddConversions(t[TSql.Next(t, second)].Name);
        }

        /// <summary>
        /// SQL Server converts a text value written to a number or date column to the column's type
        /// ('' becomes 0 in an int column); triggers do the same here after each insert and update.
        /// </summary>
        void AddConversions(string table)
        {
            var sets = new List<string>();
            using (var cmd = new SqliteCommand("SELECT name, lower(type) FROM pragma_table_info(@t);", conn))
            {
                cmd.Parameters.AddWithValue("@t", table);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        string type = r.GetString(1).Split('(')[0].Trim(), col = "\"" + r.GetString(0) + "\"";
                        if (new[] { "int", "bigint", "smallint", "tinyint", "bit", "real", "float", "decimal", "numeric", "money", "date", "datetime", "datetime2", "smalldatetime" }.Contains(type))
                            sets.Add(col + " = CASE WHEN typeof(" + col + ") = 'text' THEN tsql_convert('" + type + "', " + col + ") ELSE " + col + " END");
                    }
            }
            if (sets.Count == 0) return;
            foreach (string when in new[] { "INSERT", "UPDATE" })
                Run("CREATE TRIGGER \"" + table + "_" + when + "_conversions\" AFTER " + when + " ON \"" + table + "\" BEGIN UPDATE \"" + table + "\" SET "
                    + string.Join(", ", sets) + " WHERE rowid = NEW.rowid; END;");
        }

        /// <summary>INSERT INTO t VALUES (...) leaves out an identity column, as SQL Server does.</summary>
        void AddColumnList(List<Tok> t)
        {
            int i = TSql.Next(t, TSql.Next(t, -1));
            if (i > 0 && t[i].Is("into")) i = TSql.Next(t, i);
            if (i < 0 || !t[i].IsName) return;
            int v = TSql.Next(t, i);
            while (v > 0 && t[v].Is(".")) { i = TSql.Next(t, v); v = TSql.Next(t, i); }
            if (v < 0 || !t[v].Is("values")) return;
            string table = t[i].Name;
            var cols = new List<string>();
            bool identity = false;
            using (var cmd = new SqliteCommand("SELECT name, pk, type, (SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t) FROM pragma_table_info(@t);", conn))
            {
                cmd.Parameters.AddWithValue("@t", table);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        bool id = r.GetInt64(1) == 1 && r.GetString(2) == "INTEGER" && r.GetString(3).IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) >= 0;
                        identity |= id;
                        if (!id) cols.Add("\"" + r.GetString(0) + "\"");
                    }
            }
            if (identity) t.Insert(v, new Tok(K.Word, "(" + string.Join(", ", cols) + ") "));
        }

        Result Query(List<Tok> t, IDictionary<string, object> parameters)
        {
            string kind = TSql.FirstWord(t);
            TSql.Rewrite(t, Database, Attach);
            string sql = TSql.Text(t);
            using (var cmd = new SqliteCommand(sql, conn))
            {
                foreach (Tok p in t.Where(x => x.Kind == K.Word && x.Text.StartsWith("@") && !x.Text.StartsWith("@@")).GroupBy(x => x.Text).Select(g => g.First()))
                {
                    object value;
                    if (parameters == null || !parameters.TryGetValue(p.Text.ToLowerInvariant(), out value))
                        throw new SqlError(137, "Must declare the scalar variable \"" + p.Text + "\".");
                    cmd.Parameters.AddWithValue(p.Text, value ?? DBNull.Value);
                }
                try
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        var result = new Result();
                        if (r.FieldCount > 0)
                        {
                            result.Names = new string[r.FieldCount];
                            result.Types = new string[r.FieldCount];
                            result.Rows = new List<object[]>();
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                result.Names[i] = r.GetName(i);
                                try { result.Types[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { }
                            }
                            if (result.Types.Contains("REAL"))
                            {
                                // The provider reports a column declared "real" as REAL, as it does an expression's float value.
                                DataTable schema = r.GetSchemaTable();
                                for (int i = 0; i < r.FieldCount; i++)
                                    if (result.Types[i] == "REAL" && !(schema.Rows[i]["BaseColumnName"] is DBNull)) result.Types[i] = "real";
                            }
                            List<string> hints = TSql.SelectTypes(t);
                            for (int i = 0; hints != null && hints.Count == r.FieldCount && i < r.FieldCount; i++)
                                if (hints[i] != null && TokenWriter.IsStorageClass(result.Types[i])) result.Types[i] = hints[i];
                            while (r.Read())
                            {
                                var row = new object[r.FieldCount];
                                r.GetValues(row);
                                result.Rows.Add(row);
                            }
                        }
                        else if (kind == "insert" || kind == "update" || kind == "delete")
                        {
                            result.Count = r.RecordsAffected;
                        }
                        return result;
                    }
                }
                catch (SqliteException ex)
                {
                    throw Translate(ex);
                }
            }
        }

        static SqlError Translate(SqliteException ex)
        {
            string m = ex.Message;
            int at = m.IndexOf("no such table: ", StringComparison.Ordinal);
            if (at >= 0) return new SqlError(208, "Invalid object name '" + m.Substring(at + 15).Trim().TrimEnd('.', '\'') + "'.");
            at = m.IndexOf("no such column: ", StringComparison.Ordinal);
            if (at >= 0) return new SqlError(207, "Invalid column name '" + m.Substring(at + 16).Trim().TrimEnd('.', '\'') + "'.");
            if (m.Contains("syntax error")) return new SqlError(102, "Incorrect syntax: " + m);
            // Only these cases get SQL Server's numbers, and any other SQLite error becomes 50000,
            // the number SQL Server gives user RAISERROR messages. A duplicate in a unique index
            // reports 2627 here, where SQL Server reports 2601.
            if (m.Contains("UNIQUE constraint failed") || m.Contains("PRIMARY KEY")) return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE constraint: " + m);
            return new SqlError(50000, m);
        }

        /// <summary>CREATE PROCEDURE name @p type [= default], ... AS statement</summary>
        void CreateProcedure(List<Tok> t, int procWord)
        {
            int nameAt = TSql.Next(t, procWord);
            int i = TSql.Next(t, nameAt);
            while (i > 0 && t[i].Is(".")) { nameAt = TSql.Next(t, i); i = TSql.Next(t, nameAt); }
            string name = t[nameAt].Name;
            int depth = 0, asAt = -1;
            for (int j = i; j < t.Count && asAt < 0; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (depth == 0 && t[j].Is("as")) asAt = j;
            }
            if (asAt < 0) throw new SqlError(156, "Incorrect syntax near the keyword 'PROCEDURE'.");
            string declarations = TSql.Text(t.GetRange(i, asAt - i)).Trim();
            if (declarations.StartsWith("(") && declarations.EndsWith(")")) declarations = declarations.Substring(1, declarations.Length - 2);
            string body = TSql.Text(t.GetRange(asAt + 1, t.Count - asAt - 1)).Trim();
            // Parameter declarations are kept as text and read only for names and defaults, so
            // OUTPUT parameters return nothing, unlike SQL Server.
            Run("CREATE TABLE IF NOT EXISTS __procedures(name TEXT PRIMARY KEY COLLATE NOCASE, parameters TEXT, body TEXT);");
            using (var cmd = new SqliteCommand("INSERT INTO __procedures VALUES (@n, @p, @b);", conn))
            {
                cmd.Parameters.AddWithValue("@n", name);
                cmd.Parameters.AddWithValue("@p", declarations);
                cmd.Parameters.AddWithValue("@b", body);
                try { cmd.ExecuteNonQuery(); }
                catch (SqliteException) { throw new SqlError(2714, "There is already an object named '" + name + "' in the database."); }
            }
        }

        /// <summary>
        /// Runs a stored procedure. Arguments are matched to the declared parameters by name,
        /// without case and trailing blanks; one not given takes its default.
        /// </summary>
        public void ExecuteProcedure(string name, IDictionary<string, object> arguments, Action<Result> sink)
        {
            string declarations = null, body = null;
            // The schema part is dropped, so dbo.p and x.p find the same procedure, where SQL
            // Server keeps procedures of different schemas apart.
            name = name.Split('.').Last().Trim('[', ']');
            try
            {
                using (var cmd = new SqliteCommand("SELECT parameters, body FROM __procedures WHERE name = @n;", conn))
                {
                    cmd.Parameters.AddWithValue("@n", name);
                    using (var r = cmd.ExecuteReader())
                        if (r.Read()) { declarations = r.GetString(0); body = r.GetString(1); }
                }
            }
            catch (SqliteException) { }
            if (body == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var values = new Dictionary<string, object>();
            foreach (string decl in SplitTopLevel(declarations))
            {
                var toks = TSql.Lex(decl);
                int p = TSql.Next(toks, -1);
                if (p < 0) continue;
                string param = toks[p].Text.ToLowerInvariant();
                object value;
                if (!arguments.TryGetValue(param, out value))
                {
                    int eq = toks.FindIndex(x => x.Is("="));
                    if (eq < 0) throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + toks[p].Text + "', which was not supplied.");
                    int d = TSql.Next(toks, eq);
                    // A default that is neither a string nor null is read as a double, so an int
                    // parameter's default 5 arrives as 5.0, where SQL Server converts it to the
                    // declared type.
                    value = toks[d].Is("null") ? null : toks[d].Kind == K.Str ? (object)toks[d].Text.Substring(1, toks[d].Text.Length - 2).Replace("''", "'") : double.Parse(toks[d].Text, CultureInfo.InvariantCulture);
                }
                values[param] = value;
            }
            Execute(body, values, sink);
        }

        static IEnumerable<string> SplitTopLevel(string s)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= s.Length; i++)
            {
                if (i == s.Length || (s[i] == ',' && depth == 0)) { yield return s.Substring(start, i - start); start = i + 1; }
                else if (s[i] == '(') depth++;
                else if (s[i] == ')') depth--;
            }
        }
    }
}
