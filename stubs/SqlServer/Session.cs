// SQL Server stand-in (not SQL Server): one client session. It owns an SQLite connection (an in-memory main
// database with every database of the engine attached under its own name, temp tables in SQLite's temp
// schema), the transaction, the SET options and @@ values, and turns SQL errors into the items SQL Server
// would send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Session : IDisposable
    {
        /// <summary>How long a statement waits for another session's lock before error 1222.</summary>
        public static int LockTimeoutSeconds = 3;
        const int MaxAttached = 10;
        static long lastTransaction;
        static int lastSpid = 50;

        internal readonly Engine Engine;
        internal readonly Catalog Catalog;
        internal readonly Interpreter Interpreter;
        readonly SqliteConnection connection;
        readonly string firstDatabase;
        readonly List<string> attached = new List<string>();   // least recently used first
        readonly object gate = new object();
        int tableVariables;

        internal List<ResultItem> Items = new List<ResultItem>();
        internal bool NoCount, FmtOnly, Browse;
        internal long RowCount;
        internal int LastError;
        internal object LastIdentity;
        internal int TranCount;
        // A transaction begun and not yet sent to SQLite: reads before its first change see the latest committed
        // data (as READ COMMITTED does), so another session's commit in between cannot leave it on a stale snapshot.
        bool beginPending;
        internal int Line;
        internal string ErrorProcedure;
        internal readonly int Spid = Interlocked.Increment(ref lastSpid);

        internal Session(Engine engine, string database)
        {
            Engine = engine;
            Database = firstDatabase = database;
            Catalog = new Catalog(this);
            Interpreter = new Interpreter(this);
            connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            Exec("PRAGMA busy_timeout = 1000", new object[0]);
            Exec("CREATE TABLE temp.__identity (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT, PRIMARY KEY (tbl, col))", new object[0]);
            Schema(database);
            Schema("master");
            foreach (string db in engine.Databases)
            {
                if (attached.Count < MaxAttached)
                {
                    Schema(db);
                }
            }
        }

        /// <summary>The current database (USE changes it).</summary>
        public string Database { get; internal set; }

        /// <summary>0 when no transaction is open, else a number unique to that transaction.</summary>
        public long TransactionId { get; private set; }

        public List<ResultItem> ExecuteBatch(string sql)
        {
            return Run(f => Interpreter.RunText(sql, f));
        }

        public List<ResultItem> ExecuteRpc(string procedure, IList<RpcParameter> parameters)
        {
            return Run(f => Interpreter.Rpc(procedure, parameters ?? new RpcParameter[0], f));
        }

        List<ResultItem> Run(Action<Frame> body)
        {
            lock (gate)
            {
                Items = new List<ResultItem>();
                Catalog.Clear();
                ErrorProcedure = null;
                LastError = 0;
                TsqlFunction.Pending = null;
                var f = new Frame(Database, null, 0);
                try
                {
                    body(f);
                }
                catch (SqlErrorException e)
                {
                    AddError(e);
                }
                catch (SqliteException e)
                {
                    AddError(Map(e, null, StatementKind.Other));
                }
                catch (Exception e)
                {
                    AddError(new SqlErrorException("stand-in internal error: " + e.GetType().Name + ": " + e.Message, 50000));
                }
                finally
                {
                    try
                    {
                        Interpreter.DropTables(f);
                    }
                    catch (SqlErrorException)
                    {
                        // a table variable that cannot be dropped now (locked) goes at Reset or Dispose
                    }
                }
                return Items;
            }
        }

        void AddError(SqlErrorException e)
        {
            Items.Add(new MessageItem { Number = e.Number, Class = e.Class, Message = e.Message, Procedure = ErrorProcedure ?? "", Line = Line });
            Items.Add(new DoneItem { Error = true });
            LastError = e.Number;
        }

        public void BeginTransaction()
        {
            lock (gate)
            {
                if (TranCount == 0)
                {
                    beginPending = true;
                    TransactionId = Interlocked.Increment(ref lastTransaction);
                }
                TranCount++;
            }
        }

        public void Commit()
        {
            lock (gate)
            {
                if (TranCount == 0)
                {
                    throw new SqlErrorException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
                }
                if (TranCount == 1)
                {
                    End("COMMIT");
                    TransactionId = 0;
                }
                TranCount--;
            }
        }

        public void Rollback()
        {
            lock (gate)
            {
                if (TranCount == 0)
                {
                    throw new SqlErrorException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
                }
                TranCount = 0;
                TransactionId = 0;
                End("ROLLBACK");
            }
        }

        /// <summary>Ends the transaction in SQLite, where it was sent there.</summary>
        void End(string sql)
        {
            if (beginPending)
            {
                beginPending = false;
                return;
            }
            Exec(sql, new object[0]);
        }

        /// <summary>Connection-pool reset: rolls back, drops temp tables and table variables, back to the first database.</summary>
        public void Reset()
        {
            lock (gate)
            {
                if (TranCount > 0)
                {
                    TranCount = 0;
                    TransactionId = 0;
                    End("ROLLBACK");
                }
                foreach (object[] r in Rows("SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name <> '__identity' AND name NOT LIKE 'sqlite%'", new object[0]))
                {
                    Exec("DROP TABLE temp." + Translator.Q((string)r[0]), new object[0]);
                }
                Exec("DELETE FROM temp.__identity", new object[0]);
                Catalog.Clear();
                Interpreter.ResetCursors();
                Database = firstDatabase;
                NoCount = FmtOnly = Browse = false;
                LastIdentity = null;
                RowCount = 0;
                LastError = 0;
            }
        }

        public void Dispose()
        {
            connection.Dispose();
            Engine.Closed(this);
        }

        internal int NextTableVariable()
        {
            return ++tableVariables;
        }

        /// <summary>The SQLite schema of a database (attached on first use), or null when there is no such database.</summary>
        internal string Schema(string db)
        {
            string name = Engine.Canonical(db);
            if (name == null)
            {
                return null;
            }
            int i = attached.FindIndex(a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                attached.RemoveAt(i);
                attached.Add(name);
                return name;
            }
            if (TranCount > 0)
            {
                // SQL Server has no such limit inside a transaction. Here only databases that are
                // still attached can be used once a transaction is open. A database that was
                // attached but later detached to stay within MaxAttached counts as new again.
                throw new SqlErrorException("stand-in does not support: reaching database '" + name + "' for the first time inside a transaction (SQLite cannot attach it then)");
            }
            if (attached.Count >= MaxAttached)
            {
                string old = attached.First(a => !a.Equals(Database, StringComparison.OrdinalIgnoreCase));
                Exec("DETACH DATABASE " + Translator.Q(old), new object[0]);
                attached.Remove(old);
            }
            Exec("ATTACH DATABASE @p0 AS " + Translator.Q(name), new object[] { Engine.PathOf(name) });
            Exec("PRAGMA " + Translator.Q(name) + ".synchronous = NORMAL", new object[0]);
            attached.Add(name);
            return name;
        }

        // ---------------------------------------------------------------- running SQLite

        SqliteCommand Command(string sql, IList<object> ps)
        {
            SqliteCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = LockTimeoutSeconds;
            for (int i = 0; i < ps.Count; i++)
            {
                cmd.Parameters.Add(new SqliteParameter("@p" + i, ps[i] ?? DBNull.Value));
            }
            return cmd;
        }

        /// <summary>Runs a statement; a change (kind Insert/Update/Delete) is undone whole when it fails.</summary>
        internal int Exec(string sql, IList<object> ps, TableInfo target = null, StatementKind kind = StatementKind.Other)
        {
            if (beginPending)
            {
                beginPending = false;
                Raw("BEGIN");
            }
            bool change = kind != StatementKind.Other;
            if (change)
            {
                Raw("SAVEPOINT stmt");
            }
            try
            {
                int n;
                using (SqliteCommand cmd = Command(sql, ps))
                {
                    n = cmd.ExecuteNonQuery();
                }
                Check();
                if (change)
                {
                    Raw("RELEASE stmt");
                }
                return n;
            }
            catch (Exception e) when (e is SqliteException || e is SqlErrorException)
            {
                if (change)
                {
                    Raw("ROLLBACK TO stmt");
                    Raw("RELEASE stmt");
                }
                SqlErrorException pending = TsqlFunction.Pending;
                TsqlFunction.Pending = null;
                throw pending ?? (e as SqlErrorException) ?? Map((SqliteException)e, target, kind);
            }
        }

        void Raw(string sql)
        {
            using (SqliteCommand cmd = Command(sql, new object[0]))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a query; values come back as storage values (long, double, string, byte[], null).</summary>
        internal List<object[]> Rows(string sql, IList<object> ps)
        {
            var rows = new List<object[]>();
            try
            {
                using (SqliteCommand cmd = Command(sql, ps))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    int n = r.FieldCount;
                    while (r.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                        {
                            row[i] = SqlConv.FromClr(r.GetValue(i));
                        }
                        rows.Add(row);
                    }
                }
                Check();
                return rows;
            }
            catch (SqliteException e)
            {
                SqlErrorException pending = TsqlFunction.Pending;
                TsqlFunction.Pending = null;
                throw pending ?? Map(e, null, StatementKind.Other);
            }
        }

        /// <summary>Runs one statement once per row of values (SELECT INTO).</summary>
        internal void ExecRows(string sql, List<object[]> rows)
        {
            foreach (object[] row in rows)
            {
                Exec(sql, row);
            }
        }

        static void Check()
        {
            SqlErrorException e = TsqlFunction.Pending;
            if (e != null)
            {
                TsqlFunction.Pending = null;
                throw e;
            }
        }

        /// <summary>The name a table's key was declared with (CONSTRAINT name PRIMARY KEY / UNIQUE), else prefix + table.</summary>
        string KeyName(TableInfo target, string kind, string prefix)
        {
            if (target == null)
            {
                return prefix;
            }
            List<object[]> r = Rows("SELECT sql FROM " + Translator.Q(target.Schema) + ".sqlite_master WHERE type = 'table' AND name = @p0", new object[] { target.Name });
            System.Text.RegularExpressions.Match m = r.Count == 0 ? System.Text.RegularExpressions.Match.Empty : System.Text.RegularExpressions.Regex.Match(r[0][0] as string ?? "", "CONSTRAINT \"((?:[^\"]|\"\")+)\" " + kind + " \\(");
            // SQL Server gives an unnamed key a generated name of the form PK__table__ followed by
            // hex digits. Here an unnamed key is just the prefix plus the table name, so for
            // unnamed keys the 2627 message text differs from the server's.
            return m.Success ? m.Groups[1].Value.Replace("\"\"", "\"") : prefix + target.Name;
        }

        /// <summary>SQLite's errors as SQL Server's (number and message) where there is a match.</summary>
        SqlErrorException Map(SqliteException e, TableInfo target, StatementKind kind)
        {
            int code = (int)e.ErrorCode & 0xFF;
            string msg = e.Message.Replace("\r", "").Split('\n').Last(l => l.Trim().Length > 0).Trim();
            if (code == 5 || code == 6)
            {
                return new SqlErrorException("Lock request time out period exceeded.", 1222);
            }
            string table = target?.Display ?? "";
            if (msg.StartsWith("UNIQUE constraint failed:") || msg.StartsWith("PRIMARY KEY must be unique"))
            {
                var cols = msg.Substring(msg.IndexOf(':') + 1).Split(',').Select(c => c.Trim().Split('.').Last()).ToList();
                bool pk = target != null && cols.All(c => target.Find(c)?.IsKey == true);
                string key = "(" + string.Join(", ", cols) + ")";
                return pk
                    ? new SqlErrorException("Violation of PRIMARY KEY constraint '" + KeyName(target, "PRIMARY KEY", "PK_") + "'. Cannot insert duplicate key in object '" + table + "'. The duplicate key value is " + key + ".", 2627, 14)
                    : new SqlErrorException("Violation of UNIQUE KEY constraint '" + KeyName(target, "UNIQUE", "UQ_") + "'. Cannot insert duplicate key in object '" + table + "'. The duplicate key value is " + key + ".", 2627, 14);
            }
            if (msg.StartsWith("NOT NULL constraint failed:"))
            {
                string col = msg.Substring(msg.IndexOf(':') + 1).Trim().Split('.').Last();
                string where = target == null ? "" : (target.Schema == "temp" ? "tempdb." : target.Schema + ".") + (target.Schema == "temp" ? "dbo." + target.Name : target.Display);
                return new SqlErrorException("Cannot insert the value NULL into column '" + col + "', table '" + where + "'; column does not allow nulls. " + (kind == StatementKind.Update ? "UPDATE" : "INSERT") + " fails.", 515);
            }
            if (msg.Contains(" statement conflicted with the "))   // a foreign key's trigger (Interpreter.ForeignKeyTriggers)
            {
                return new SqlErrorException(msg, 547);
            }
            if (msg.StartsWith("no such table:"))
            {
                return new SqlErrorException("Invalid object name '" + msg.Substring(14).Trim() + "'.", 208);
            }
            if (msg.StartsWith("no such column:"))
            {
                return new SqlErrorException("Invalid column name '" + msg.Substring(15).Trim() + "'.", 207);
            }
            if (msg.Contains("syntax error"))
            {
                // SQL Server's 102 message reads "Incorrect syntax near" and names the token. Here
                // SQLite's own message is wrapped instead, so only the number matches.
                return new SqlErrorException("Incorrect syntax (" + msg + ").", 102);
            }
            // SQL Server itself raises none of these. Any SQLite error not matched above comes out
            // with SQLite's text under 50000, the number RAISERROR uses for a plain message.
            return new SqlErrorException(msg, 50000);
        }
    }
}
