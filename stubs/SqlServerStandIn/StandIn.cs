// Stands in for SQL Server (System.Data.SqlClient) here: an ADO.NET provider over SQLite (Mono.Data.Sqlite).
// The connection string's Initial Catalog picks the file <folder of SqlServerStandIn.exe>/../App_Data/<name>.db;
// each command rewrites the T-SQL the jobs send into SQLite and fails, as a server would, on what it doesn't understand.
// Like a server it lets a connection write while another connection's transaction is open (see StandInTransaction).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();
        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        /// <summary>
        /// Parameters are SqliteParameter, not the SqlParameter that SqlClientFactory gives, so a
        /// cast to SqlParameter fails.
        /// </summary>
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        /// <summary>
        /// SqlClientFactory gives a SqlConnectionStringBuilder with SQL Server keywords and
        /// defaults; this gives the plain DbConnectionStringBuilder.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter { }

    public sealed class StandInConnection : DbConnection
    {
        internal SqliteConnection Inner;
        internal string FileName;
        string connStr = "", database = "", dataSource = "";

        public StandInConnection() { }
        public StandInConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>App_Data folder beside the bin folder that holds this assembly (CodeBase: ASP.NET shadow-copies bin).</summary>
        public static string DataFolder
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandInConnection).Assembly.CodeBase).LocalPath), "..", "App_Data")); }
        }

        public override string ConnectionString
        {
            get { return connStr; }
            set
            {
                connStr = value ?? "";
                var b = new DbConnectionStringBuilder { ConnectionString = connStr };
                object v;
                database = b.TryGetValue("Initial Catalog", out v) || b.TryGetValue("Database", out v) ? v.ToString() : "";
                dataSource = b.TryGetValue("Data Source", out v) || b.TryGetValue("Server", out v) ? v.ToString() : "";
            }
        }
        public override string Database { get { return database; } }
        public override string DataSource { get { return dataSource; } }
        /// <summary>
        /// Fixed here; SqlConnection reports the version of the server it is connected to.
        /// </summary>
        public override string ServerVersion { get { return "10.50.1600"; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }
        internal bool CreateIfMissing;

        public override void Open()
        {
            string file = FileName = Path.Combine(DataFolder, database + ".db");
            // An empty database name fails here, where SqlConnection opens the login's default
            // database. Data Source, Server and credentials are read but never used to reach
            // anything.
            if (database.Length == 0 || (!CreateIfMissing && !File.Exists(file)))
                throw new StandInException("Cannot open database \"" + database + "\" requested by the login. The login failed.");
            Directory.CreateDirectory(DataFolder);
            Inner = new SqliteConnection("Data Source=" + file + ";Version=3;");
            Inner.Open();
            using (var c = Inner.CreateCommand())
            {
                // SQL Server catalog views as far as the code asks them (id = lower-case name, see OBJECT_ID below).
                c.CommandText = "PRAGMA busy_timeout=30000;" +
                    "CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT lower(name) AS id, name COLLATE NOCASE AS name," +
                    " CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype" +
                    " FROM main.sqlite_master WHERE type IN ('table','view');" +
                    "CREATE TEMP VIEW IF NOT EXISTS syscolumns AS SELECT lower(m.name) AS id, p.name COLLATE NOCASE AS name" +
                    " FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type='table';";
                c.ExecuteNonQuery();
            }
        }
        public override void Close() { if (Inner != null) { Inner.Dispose(); Inner = null; } }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
        /// <summary>
        /// Reopens on another file, so it also runs on a closed connection, where
        /// SqlConnection.ChangeDatabase throws.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { Close(); database = databaseName; Open(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level asked for is ignored, and IsolationLevel always reports
            // ReadCommitted, where SqlTransaction reports the level it was begun with.
            return new StandInTransaction(this, Inner.BeginTransaction());
        }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
    }

    /// <summary>
    /// A transaction (SQLite BEGIN IMMEDIATE: one open transaction a file). SQLite locks the whole file, a server only rows:
    /// so while it is open, other connections of this program without a transaction run their statements on its connection
    /// (StandInCommand.Run), and their writes, kept here, are run again after a rollback so that they stay.
    /// </summary>
    public sealed class StandInTransaction : DbTransaction
    {
        static readonly Dictionary<string, StandInTransaction> open = new Dictionary<string, StandInTransaction>();
        internal readonly StandInConnection Conn;
        internal readonly SqliteTransaction Inner;
        internal readonly List<SqliteCommand> Others = new List<SqliteCommand>();
        internal StandInTransaction(StandInConnection c, SqliteTransaction t) { Conn = c; Inner = t; lock (open) open[c.FileName] = this; }
        /// <summary>The open transaction of another connection on c's file, or null.</summary>
        internal static StandInTransaction Of(StandInConnection c)
        {
            StandInTransaction t;
            lock (open) return open.TryGetValue(c.FileName, out t) && t.Conn != c ? t : null;
        }
        void End()
        {
            StandInTransaction t;
            lock (open) if (open.TryGetValue(Conn.FileName, out t) && t == this) open.Remove(Conn.FileName);
        }
        protected override DbConnection DbConnection { get { return Conn; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.ReadCommitted; } }
        public override void Commit() { lock (Conn) { End(); Inner.Commit(); } }
        public override void Rollback()
        {
            lock (Conn)
            {
                End();
                Inner.Rollback();
                foreach (var c in Others) { c.Transaction = null; c.ExecuteNonQuery(); }
            }
        }
        protected override void Dispose(bool disposing) { if (disposing) lock (Conn) End(); base.Dispose(disposing); }
    }

    public sealed class StandInException : DbException
    {
        public StandInException(string message) : base(message) { }
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly SqliteCommand holder = new SqliteCommand(); // only its parameter collection is used
        StandInConnection conn;
        StandInTransaction tx, via;
        Dictionary<string, object> vars;
        List<DataTable> results;
        int affected;

        public override string CommandText { get; set; }
        /// <summary>
        /// Kept but never applied, and it starts at 0; SqlCommand starts at 30 seconds and ends a
        /// command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return conn; } set { conn = (StandInConnection)value; } }
        protected override DbTransaction DbTransaction { get { return tx; } set { tx = (StandInTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return holder.Parameters; } }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }
        public override void Cancel() { }
        public override void Prepare() { }

        public override int ExecuteNonQuery() { Run(); return affected; }
        public override object ExecuteScalar()
        {
            Run();
            return results.Count > 0 && results[0].Rows.Count > 0 && results[0].Columns.Count > 0 ? results[0].Rows[0][0] : null;
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Run();
            // All result sets are read before this returns, into a DataTableReader that keeps
            // working after the connection closes; a SqlDataReader streams rows and needs its
            // connection open.
            return new DataTableReader(results.Count > 0 ? results.ToArray() : new[] { new DataTable() });
        }

        void Run()
        {
            if (conn == null || conn.Inner == null) throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            // Stored procedures never run here, whether called by CommandType or by EXEC, where
            // SQL Server runs them; both fail with the message the server gives for a missing
            // procedure.
            if (CommandType == CommandType.StoredProcedure) throw new StandInException("Could not find stored procedure '" + CommandText + "'.");
            vars = new Dictionary<string, object>();
            foreach (DbParameter p in holder.Parameters)
                vars[p.ParameterName.TrimStart('@', ':').ToLowerInvariant()] = p.Value ?? DBNull.Value;
            results = new List<DataTable>();
            affected = 0;
            var t = Lex(CommandText ?? "");
            int i = 0;
            var block = ParseBlock(t, ref i, false);
            for (;;)
            {
                // another connection's transaction open on this file: run on its connection, as a server would not wait
                via = tx == null ? StandInTransaction.Of(conn) : null;
                lock (via != null ? via.Conn : conn)
                {
                    if (via != null && via != StandInTransaction.Of(conn)) continue;
                    Exec(block);
                    return;
                }
            }
        }

        // ---------- execution ----------
        sealed class Stmt { public List<string> T; }
        sealed class IfNode { public List<string> Cond; public object Then, Else; }

        void Exec(object node)
        {
            if (node == null) return;
            var block = node as List<object>;
            if (block != null) { foreach (var n in block) Exec(n); return; }
            var f = node as IfNode;
            if (f != null)
            {
                Exec(Convert.ToInt64(Scalar("SELECT CASE WHEN " + Rewrite(f.Cond) + " THEN 1 ELSE 0 END")) == 1 ? f.Then : f.Else);
                return;
            }
            var t = ((Stmt)node).T;
            string u0 = t[0].ToUpperInvariant();
            if (u0 == "DECLARE")
            {
                for (int i = 1; i < t.Count; i++)
                {
                    string name = t[i].ToLowerInvariant().TrimStart('@');
                    int d = 0;
                    while (i < t.Count && !(d == 0 && (t[i] == "=" || t[i] == ","))) d += Depth(t[i++]);
                    vars[name] = DBNull.Value;
                    if (i < t.Count && t[i] == "=")
                    {
                        int s = ++i;
                        while (i < t.Count && !(d == 0 && t[i] == ",")) d += Depth(t[i++]);
                        vars[name] = Scalar("SELECT " + Rewrite(t.GetRange(s, i - s)));
                    }
                }
                return;
            }
            if (u0 == "SET")
            {
                if (t.Count > 2 && t[1].StartsWith("@") && t[2] == "=")
                    vars[t[1].ToLowerInvariant().TrimStart('@')] = Scalar("SELECT " + Rewrite(t.GetRange(3, t.Count - 3)));
                else if (!new[] { "IDENTITY_INSERT", "NOCOUNT", "ANSI_NULLS", "QUOTED_IDENTIFIER", "ANSI_PADDING", "XACT_ABORT" }.Contains(t.Count > 1 ? t[1].ToUpperInvariant() : ""))
                    throw Err(t[1]);
                return;
            }
            if (u0 == "EXEC" || u0 == "EXECUTE") throw new StandInException("Could not find stored procedure '" + (t.Count > 1 ? t[1] : "") + "'.");
            Query(Rewrite(t), results);
        }

        object Scalar(string sql)
        {
            var r = new List<DataTable>();
            Query(sql, r);
            return r[0].Rows.Count > 0 ? r[0].Rows[0][0] : DBNull.Value;
        }

        void Query(string sql, List<DataTable> into)
        {
            using (var c = new SqliteCommand(sql, (via != null ? via.Conn : conn).Inner))
            {
                if (tx != null || via != null) c.Transaction = (via ?? tx).Inner;
                foreach (var w in Lex(sql).Where(w => w.StartsWith("@")).Distinct())
                {
                    object v;
                    if (!vars.TryGetValue(w.Substring(1), out v)) throw new StandInException("Must declare the scalar variable \"" + w + "\".");
                    // A decimal is bound as a double, so digits beyond double precision are lost,
                    // where a decimal SqlParameter keeps them.
                    c.Parameters.Add(new SqliteParameter(w, v is decimal ? Convert.ToDouble(v) : v));
                }
                using (var r = c.ExecuteReader())
                {
                    do { if (r.FieldCount > 0) into.Add(Load(r)); } while (r.NextResult());
                    r.Close();
                    affected += Math.Max(0, r.RecordsAffected);
                }
                if (via != null && !sql.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) via.Others.Add((SqliteCommand)c.Clone());
            }
        }

        static DataTable Load(SqliteDataReader r)
        {
            var dt = new DataTable();
            int n = r.FieldCount;
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    if (r.IsDBNull(i)) { row[i] = DBNull.Value; continue; }
                    try { row[i] = r.GetValue(i); } catch (FormatException) { row[i] = r.GetString(i); }
                }
                rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                string name = r.GetName(i);
                // An unnamed or repeated column gets its index appended (an unnamed first column
                // becomes "0"), where SqlDataReader.GetName gives the name as it is.
                if (name.Length == 0 || dt.Columns.Contains(name)) name = name + i;
                // A column's type comes from its values: one type among the non-null values gives
                // that type, while none or several give object, where SQL Server gives the
                // column's declared type.
                var types = rows.Select(x => x[i]).Where(v => v != DBNull.Value).Select(v => v.GetType()).Distinct().ToList();
                dt.Columns.Add(name, types.Count == 1 ? types[0] : typeof(object));
            }
            foreach (var row in rows) dt.Rows.Add(row);
            return dt;
        }

        // ---------- parsing ----------
        static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "DROP", "CREATE", "ALTER", "DECLARE", "SET", "IF", "BEGIN", "WITH", "TRUNCATE", "EXEC", "EXECUTE", "END", "ELSE" };

        static bool Is(string tok, string kw) { return string.Equals(tok, kw, StringComparison.OrdinalIgnoreCase); }
        static int Depth(string tok) { return tok == "(" ? 1 : tok == ")" ? -1 : 0; }
        static StandInException Err(string near) { return new StandInException("Incorrect syntax near '" + near + "'."); }

        static List<object> ParseBlock(List<string> t, ref int i, bool inBlock)
        {
            var list = new List<object>();
            while (i < t.Count)
            {
                if (t[i] == ";") { i++; continue; }
                if (Is(t[i], "END")) { if (inBlock) return list; throw Err(t[i]); }
                list.Add(ParseOne(t, ref i));
            }
            if (inBlock) throw Err("END");
            return list;
        }

        static object ParseOne(List<string> t, ref int i)
        {
            if (Is(t[i], "BEGIN"))
            {
                i++;
                var b = ParseBlock(t, ref i, true);
                i++;
                return b;
            }
            if (Is(t[i], "ELSE")) throw Err(t[i]);
            if (!Is(t[i], "IF")) return ReadStmt(t, ref i);
            int s = ++i, d = 0;
            while (i < t.Count && !(d == 0 && i > s && StmtStart.Contains(t[i]) && !Is(t[i], "END") && !Is(t[i], "ELSE"))) d += Depth(t[i++]);
            if (i >= t.Count) throw Err("IF");
            var f = new IfNode { Cond = t.GetRange(s, i - s), Then = ParseOne(t, ref i) };
            int k = i;
            while (k < t.Count && t[k] == ";") k++;
            if (k < t.Count && Is(t[k], "ELSE")) { i = k + 1; f.Else = ParseOne(t, ref i); }
            return f;
        }

        static Stmt ReadStmt(List<string> t, ref int i)
        {
            int s = i, d = 0, cs = 0;
            string first = t[i].ToUpperInvariant();
            bool body = false; // an INSERT already has its VALUES/SELECT
            for (i++; i < t.Count; i++)
            {
                string u = t[i].ToUpperInvariant();
                d += Depth(u);
                if (u == "CASE") cs++;
                else if (u == "END" && cs > 0) { cs--; continue; }
                if (d > 0 || cs > 0) continue;
                if (u == ";") break;
                if (u == "VALUES") body = true;
                if (!StmtStart.Contains(u)) continue;
                string prev = t[i - 1].ToUpperInvariant();
                if (u == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT"
                    || (first == "INSERT" && !body) || (first == "WITH" && prev == ")"))) { body = true; continue; }
                if (u == "SET" && first == "UPDATE") continue;
                break;
            }
            return new Stmt { T = t.GetRange(s, i - s) };
        }

        static List<string> Lex(string s)
        {
            var t = new List<string>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') c = s[++i];
                int st = i;
                if (c == '\'')
                {
                    for (i++; ; i++)
                    {
                        if (i >= n) throw new StandInException("Unclosed quotation mark after the character string '" + s.Substring(st) + "'.");
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i++; else break; }
                    }
                    t.Add(s.Substring(st, ++i - st));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                    if (e < 0) throw Err(s.Substring(i));
                    t.Add("\"" + s.Substring(i + 1, e - i - 1) + "\"");
                    i = e + 1;
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$' || (s[i] == '.' && char.IsDigit(c))); i++) { }
                    string w = s.Substring(st, i - st);
                    t.Add(c == '#' ? "\"" + w + "\"" : w);
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||") { t.Add(two); i += 2; continue; }
                t.Add(c.ToString());
                i++;
            }
            return t;
        }

        // ---------- T-SQL -> SQLite ----------
        static int Close(List<string> t, int open)
        {
            for (int d = 0, i = open; i < t.Count; i++) if ((d += Depth(t[i])) == 0) return i;
            throw Err(t[open]);
        }

        static string Rewrite(List<string> src)
        {
            var t = new List<string>(src);
            // SELECT ... INTO #t FROM ...  ->  CREATE TEMP TABLE "#t" AS SELECT ... FROM ...
            if (Is(t[0], "SELECT"))
                for (int i = 1, d = 0; i < t.Count - 1; i++)
                    if ((d += Depth(t[i])) == 0 && Is(t[i], "INTO"))
                    {
                        string target = t[i + 1];
                        t.RemoveRange(i, 2);
                        t.InsertRange(0, target.StartsWith("\"#") ? new[] { "CREATE", "TEMP", "TABLE", target, "AS" } : new[] { "CREATE", "TABLE", target, "AS" });
                        break;
                    }
            // TRUNCATE becomes DELETE, which does not reset the IDENTITY seed, unlike TRUNCATE
            // TABLE on SQL Server.
            if (Is(t[0], "TRUNCATE")) { t[0] = "DELETE"; t[1] = "FROM"; }
            if ((Is(t[0], "INSERT") || Is(t[0], "DELETE")) && t.Count > 1 && !Is(t[1], "INTO") && !Is(t[1], "FROM"))
                t.Insert(1, Is(t[0], "INSERT") ? "INTO" : "FROM"); // INSERT [t] ... / DELETE t WHERE ...
            if (Is(t[0], "CREATE") && t.Count > 1 && Is(t[1], "TABLE"))
            {
                t.RemoveAll(w => Is(w, "CLUSTERED") || Is(w, "NONCLUSTERED"));
                for (int i = 1; i < t.Count; i++)
                    if (Is(t[i], "IDENTITY"))
                    {
                        // [Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY  ->  "Id" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL
                        int e = t[i + 1] == "(" ? Close(t, i + 1) : i;
                        t.RemoveRange(i, e - i + 1);
                        t.InsertRange(i, new[] { "PRIMARY", "KEY", "AUTOINCREMENT" });
                        t[i - 1] = "INTEGER";
                        for (int j = i + 3, d = 0; j < t.Count - 1 && !(d == 0 && (t[j] == "," || t[j] == ")")); d += Depth(t[j++]))
                            if (Is(t[j], "PRIMARY") && Is(t[j + 1], "KEY")) { t.RemoveRange(j, 2); break; }
                    }
            }
            // ORDER BY after a UNION: SQLite takes result column names only, so a.col -> col
            for (int i = 0, d = 0, u = -1; i < t.Count; i++)
            {
                d += Depth(t[i]);
                if (d == 0 && (Is(t[i], "UNION") || Is(t[i], "EXCEPT") || Is(t[i], "INTERSECT"))) u = i;
                if (d == 0 && u >= 0 && Is(t[i], "ORDER"))
                    for (int j = i + 2; j + 2 < t.Count && (d += Depth(t[j])) >= 0 && t[j] != ";"; j++)
                        if (t[j + 1] == "." && !t[j + 2].StartsWith("'")) t.RemoveRange(j, 2);
            }
            // SELECT TOP n ...  ->  SELECT ... LIMIT n (a member of a UNION is wrapped in a sub-select)
            for (int k = 0; k < t.Count; k++)
            {
                if (!Is(t[k], "TOP")) continue;
                int s = k - 1;
                if (s > 0 && (Is(t[s], "DISTINCT") || Is(t[s], "ALL"))) s--;
                if (s < 0 || !Is(t[s], "SELECT") || k + 1 >= t.Count) throw Err("TOP");
                int e = t[k + 1] == "(" ? Close(t, k + 1) + 1 : k + 2;
                var lim = new List<string> { "LIMIT" };
                lim.AddRange(t.GetRange(k + 1, e - k - 1));
                if (e < t.Count && Is(t[e], "PERCENT")) throw Err("PERCENT");
                t.RemoveRange(k, e - k);
                int j = k;
                for (int d = 0; j < t.Count; j++)
                {
                    if ((d += Depth(t[j])) < 0) break;
                    if (d == 0 && (t[j] == ";" || Is(t[j], "UNION") || Is(t[j], "EXCEPT") || Is(t[j], "INTERSECT"))) break;
                }
                Func<string, bool> setOp = w => Is(w, "UNION") || Is(w, "ALL") || Is(w, "EXCEPT") || Is(w, "INTERSECT");
                bool member = (j < t.Count && setOp(t[j])) || (s > 0 && setOp(t[s - 1]));
                if (member)
                {
                    lim.Add(")");
                    // the ORDER BY after the last member of a UNION sorts the whole UNION
                    for (int m = k, d = 0; m < j - 1 && !(j < t.Count && setOp(t[j])); m++)
                        if ((d += Depth(t[m])) == 0 && Is(t[m], "ORDER") && Is(t[m + 1], "BY")) { t.InsertRange(m, lim); lim = null; break; }
                }
                if (lim != null) t.InsertRange(j, lim);
                if (member) t.InsertRange(s, new[] { "SELECT", "*", "FROM", "(" });
            }
            return string.Join(" ", Render(t, 0, t.Count));
        }

        static List<string> Render(List<string> t, int a, int b)
        {
            var o = new List<string>();
            for (int i = a; i < b; i++)
            {
                string w = t[i], u = w.ToUpperInvariant();
                bool call = i + 1 < b && t[i + 1] == "(";
                if ((u == "DBO" || u == "\"DBO\"") && i + 1 < b && t[i + 1] == ".") { i++; continue; }
                if (u == "ISNULL") o.Add("IFNULL");
                else if (u == "LEN" && call) o.Add("LENGTH");
                else if ((u == "GETDATE" || u == "SCOPE_IDENTITY") && call && i + 2 < b && t[i + 2] == ")")
                {
                    // GETDATE() becomes local time as text to whole seconds, where SQL Server
                    // gives a datetime with fractions of a second.
                    o.Add(u == "GETDATE" ? "datetime('now','localtime')" : "last_insert_rowid()");
                    i += 2;
                }
                else if (u == "@@IDENTITY") o.Add("last_insert_rowid()");
                else if (u == "OBJECT_ID" && call)
                {
                    // sysobjects.id is the table's lower-case name (see the temp views made on Open)
                    int e = Close(t, i + 1);
                    if (!t[i + 2].StartsWith("'")) throw Err(w);
                    string name = t[i + 2].Trim('\'').Replace("[", "").Replace("]", "").ToLowerInvariant();
                    if (name.StartsWith("dbo.")) name = name.Substring(4);
                    o.Add("'" + name + "'");
                    i = e;
                }
                else if (u == "OBJECTPROPERTY" && call)
                {
                    int e = Close(t, i + 1);
                    if (!Is(t[e - 1], "'IsUserTable'")) throw Err(w);
                    o.Add("(type = 'U')");
                    i = e;
                }
                else if (u == "CONVERT" && call)
                {
                    // CONVERT(type[(n)], expr[, style])  ->  CAST(expr AS affinity)
                    int e = Close(t, i + 1), c2 = -1, d = 0;
                    for (int j = i + 2; j < e; j++) if ((d += Depth(t[j])) == 0 && t[j] == ",") { if (c2 < 0) c2 = j; else { e = j; break; } }
                    string ty = t[i + 2].Trim('"').ToUpperInvariant();
                    string aff = ty.Contains("CHAR") || ty == "TEXT" ? "TEXT" : ty.Contains("INT") || ty == "BIT" ? "INTEGER"
                        : ty == "DECIMAL" || ty == "NUMERIC" || ty == "MONEY" || ty == "FLOAT" || ty == "REAL" ? "REAL" : ty.StartsWith("DATE") ? null : "?";
                    if (aff == "?" || c2 < 0) throw Err(w);
                    var inner = Render(t, c2 + 1, e);
                    // A conversion to a date type returns the expression unchanged and drops any
                    // style, where SQL Server converts the value and formats it by style.
                    if (aff == null) { o.Add("("); o.AddRange(inner); o.Add(")"); }
                    else { o.Add("CAST("); o.AddRange(inner); o.Add("AS " + aff + ")"); }
                    i = Close(t, i + 1);
                }
                else if (w == "+" && ((i > a && t[i - 1].StartsWith("'")) || (i + 1 < b && t[i + 1].StartsWith("'")))) o.Add("||");
                else if (w.StartsWith("@")) o.Add(w.ToLowerInvariant());
                else o.Add(w);
            }
            return o;
        }
    }
}
