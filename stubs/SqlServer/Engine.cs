// SQL Server stand-in (not SQL Server): the SQL engine. It keeps the list of databases (one SQLite file
// each in the data folder; master and model made when missing; CREATE DATABASE copies model), keeps their
// views, opens sessions on them and runs setup scripts. The T-SQL itself runs in Session / Interpreter / SqlTranslator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Engine : IDisposable
    {
        readonly string dir;
        readonly object gate = new object();
        readonly Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<Session> sessions = new List<Session>();
        // Views by database: held here for every session, outside their transactions (no session's write lock on a
        // database holds up another's CREATE, ALTER or DROP VIEW), and kept in a small SQLite file beside it (<db>.views).
        readonly Dictionary<string, Dictionary<string, string>> views = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        static Engine()
        {
            SqliteFunction.RegisterFunction(typeof(TsqlFunction));
        }

        public Engine(string dataDirectory)
        {
            dir = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(dir, "*.db").Where(x => Path.GetExtension(x) == ".db"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                names[name] = name;
                MakeFile(file, null, false);
            }
            bool newMaster = !names.ContainsKey("master");
            foreach (string db in new[] { "master", "model" })
            {
                if (!names.ContainsKey(db))
                {
                    MakeFile(PathOf(db), null);
                    names[db] = db;
                }
            }
            // master's server options (sp_configure, RECONFIGURE): made by master.sql, built into the stand-in, with master.
            if (newMaster)
            {
                using (var r = new StreamReader(typeof(Engine).Assembly.GetManifestResourceStream("master.sql")))
                {
                    RunScript(r.ReadToEnd());
                }
            }
            // msdb (SQL Server Agent's jobs): made by msdb.sql, built into the stand-in, when the folder has none.
            if (!names.ContainsKey("msdb"))
            {
                MakeFile(PathOf("msdb"), null);
                names["msdb"] = "msdb";
                using (var r = new StreamReader(typeof(Engine).Assembly.GetManifestResourceStream("msdb.sql")))
                {
                    RunScript(r.ReadToEnd());
                }
            }
        }

        internal string PathOf(string database)
        {
            return Path.Combine(dir, database + ".db");
        }

        static string ViewsFile(string path)
        {
            return Path.ChangeExtension(path, ".views");
        }

        /// <summary>A database's name as created, or null when there is none (names are case-insensitive).</summary>
        internal string Canonical(string name)
        {
            lock (gate)
            {
                string c;
                return name != null && names.TryGetValue(name.Trim(), out c) ? c : null;
            }
        }

        internal List<string> Databases
        {
            get
            {
                lock (gate)
                {
                    return names.Values.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
                }
            }
        }

        /// <summary>CREATE DATABASE: a copy of model (its tables and procedures come along, as in SQL Server).</summary>
        internal void CreateDatabase(string name)
        {
            lock (gate)
            {
                if (names.ContainsKey(name))
                {
                    throw new SqlErrorException("Database '" + name + "' already exists. Choose a different database name.", 1801);
                }
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Equals("main", StringComparison.OrdinalIgnoreCase) || name.Equals("temp", StringComparison.OrdinalIgnoreCase))
                {
                    throw Translator.Unsupported("database name '" + name + "'");
                }
                MakeFile(PathOf(name), PathOf(names["model"]));
                names[name] = name;
            }
        }

        /// <summary>Makes (or, for an existing file, completes) a database file: WAL mode and the stand-in's own tables.</summary>
        static void MakeFile(string path, string copyOf, bool fresh = true)
        {
            if (fresh)
            {
                File.Delete(path);
                File.Delete(ViewsFile(path));
            }
            if (copyOf != null)
            {
                using (var c = new SqliteConnection("Data Source=" + copyOf + ";Journal Mode=Wal"))
                {
                    c.Open();
                    Run(c, "VACUUM INTO " + Translator.Lit(path));
                }
                File.Copy(ViewsFile(copyOf), ViewsFile(path));
            }
            using (var c = new SqliteConnection("Data Source=" + ViewsFile(path)))
            {
                c.Open();
                Run(c, "CREATE TABLE IF NOT EXISTS views (name TEXT COLLATE NOCASE PRIMARY KEY, definition TEXT)");
            }
            using (var c = new SqliteConnection("Data Source=" + path + ";Journal Mode=Wal"))
            {
                c.Open();
                Run(c, "PRAGMA journal_mode = WAL");
                Run(c, "CREATE TABLE IF NOT EXISTS __procedures (name TEXT COLLATE NOCASE PRIMARY KEY, definition TEXT)");
                Run(c, "CREATE TABLE IF NOT EXISTS __functions (name TEXT COLLATE NOCASE PRIMARY KEY, definition TEXT)");
                Run(c, "CREATE TABLE IF NOT EXISTS __identity (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT, PRIMARY KEY (tbl, col))");
                Run(c, "CREATE TABLE IF NOT EXISTS __foreignkeys (name TEXT COLLATE NOCASE, tbl TEXT COLLATE NOCASE, triggers TEXT)");
            }
        }

        static void Run(SqliteConnection c, string sql, params object[] ps)
        {
            using (SqliteCommand cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < ps.Length; i++)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, ps[i]));
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A database's views (name to CREATE text), read from its file on first use; call under gate.</summary>
        Dictionary<string, string> Views(string db)
        {
            Dictionary<string, string> v;
            if (!views.TryGetValue(db, out v))
            {
                views[db] = v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var c = new SqliteConnection("Data Source=" + ViewsFile(PathOf(db))))
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    c.Open();
                    cmd.CommandText = "SELECT name, definition FROM views";
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            v[r.GetString(0)] = r.GetString(1);
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>The text of a view (its CREATE statement), or null.</summary>
        internal string View(string db, string name)
        {
            lock (gate)
            {
                string text;
                return Views(db).TryGetValue(name, out text) ? text : null;
            }
        }

        internal List<string> ViewNames(string db)
        {
            lock (gate)
            {
                return Views(db).Keys.ToList();
            }
        }

        /// <summary>Keeps a view's new text, or drops it (text null); false when there was none to drop.</summary>
        internal bool SetView(string db, string name, string text)
        {
            lock (gate)
            {
                Dictionary<string, string> v = Views(db);
                if (text == null && !v.Remove(name))
                {
                    return false;
                }
                using (var c = new SqliteConnection("Data Source=" + ViewsFile(PathOf(db))))
                {
                    c.Open();
                    if (text == null)
                    {
                        Run(c, "DELETE FROM views WHERE name = @p0", name);
                    }
                    else
                    {
                        Run(c, "INSERT OR REPLACE INTO views (name, definition) VALUES (@p0, @p1)", name, text);
                        v[name] = text;
                    }
                }
                return true;
            }
        }

        /// <summary>A session on a database (null or "" for master).</summary>
        public Session OpenSession(string database)
        {
            string db = string.IsNullOrEmpty(database) ? "master" : Canonical(database);
            if (db == null)
            {
                throw new SqlErrorException("Cannot open database \"" + database + "\" requested by the login. The login failed.", 4060, 11);
            }
            var s = new Session(this, db);
            lock (gate)
            {
                sessions.Add(s);
            }
            return s;
        }

        internal void Closed(Session s)
        {
            lock (gate)
            {
                sessions.Remove(s);
            }
        }

        /// <summary>Runs a script: batches split on lines holding only GO, in one session that starts on master.
        /// The first error stops it (SqlErrorException).</summary>
        public void RunScript(string text)
        {
            using (Session s = OpenSession("master"))
            {
                foreach (string batch in SplitBatches(text))
                {
                    foreach (ResultItem item in s.ExecuteBatch(batch))
                    {
                        if (item is MessageItem m && m.Class >= 11)
                        {
                            throw new SqlErrorException(m.Message, m.Number, m.Class);
                        }
                    }
                }
            }
        }

        public static List<string> SplitBatches(string text)
        {
            var batches = new List<string>();
            var sb = new StringBuilder();
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (Regex.IsMatch(line, @"^\s*GO\s*;?\s*$", RegexOptions.IgnoreCase))
                {
                    batches.Add(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(line).Append('\n');
                }
            }
            batches.Add(sb.ToString());
            return batches.Where(b => b.Trim().Length > 0).ToList();
        }

        /// <summary>The parts of a name such as [db].[dbo].[X], db..X or "X"; empty parts kept.</summary>
        public static List<string> SplitName(string name)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '[' || c == '"')
                {
                    char end = c == '[' ? ']' : '"';
                    for (i++; i < name.Length; i++)
                    {
                        if (name[i] == end && i + 1 < name.Length && name[i + 1] == end)
                        {
                            sb.Append(end);
                            i++;
                        }
                        else if (name[i] == end)
                        {
                            break;
                        }
                        else
                        {
                            sb.Append(name[i]);
                        }
                    }
                }
                else if (c == '.')
                {
                    parts.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else
                {
                    sb.Append(c);
                }
            }
            parts.Add(sb.ToString().Trim());
            return parts;
        }

        public void Dispose()
        {
            List<Session> open;
            lock (gate)
            {
                open = sessions.ToList();
            }
            foreach (Session s in open)
            {
                s.Dispose();
            }
        }
    }
}
