// SQL Server stand-in (not SQL Server): what the engine knows of tables and procedures, read from SQLite
// (PRAGMA table_info, the stand-in's own __identity, __procedures, __functions and __foreignkeys tables, the engine's views), and the system views it
// shows (sysobjects, sysindexes, syscolumns). To add a system view: one case in Virtual.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>A column of a table, a derived table or a result.</summary>
    internal sealed class Column
    {
        public string Name = "";
        public TypeInfo Type;          // null when the translator does not know it
        public bool Nullable = true;
        public bool IsKey;
        public bool IsIdentity;
        public string Default;         // the SQLite default expression (table columns)
        public string BaseTable;       // for a plain table column: its table and name
        public string BaseColumn;

        public Column Renamed(string name)
        {
            var c = (Column)MemberwiseClone();
            c.Name = name;
            return c;
        }
    }

    internal sealed class TableInfo
    {
        public string Schema;          // the SQLite schema: the database name, or "temp"
        public string Name;            // the table's name as stored
        public string Display;         // the SQL Server name, e.g. dbo.BG_Version
        public List<Column> Columns = new List<Column>();
        public Column Identity;
        public string VirtualSql;      // a system view: the SELECT that stands for it

        public Column Find(string name)
        {
            return Columns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public string SqlName => Translator.Q(Schema) + "." + Translator.Q(Name);
    }

    internal sealed class Catalog
    {
        readonly Session s;
        readonly Dictionary<string, TableInfo> tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);

        public Catalog(Session session)
        {
            s = session;
        }

        /// <summary>Forgets what was read (at each request, and after DDL).</summary>
        public void Clear()
        {
            tables.Clear();
            Views.Clear();
        }

        /// <summary>A table of a schema, or null when there is none.</summary>
        public TableInfo Table(string schema, string name)
        {
            TableInfo t;
            string key = schema + "." + name;
            if (tables.TryGetValue(key, out t))
            {
                return t;
            }
            List<object[]> found = s.Rows("SELECT name FROM " + Translator.Q(schema) + ".sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", new object[] { name });
            if (found.Count == 0)
            {
                return null;
            }
            t = new TableInfo { Schema = schema, Name = (string)found[0][0] };
            t.Display = schema == "temp" ? t.Name : "dbo." + t.Name;
            var identity = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (object[] r in s.Rows("SELECT col, type FROM " + Translator.Q(schema) + ".__identity WHERE tbl = @p0", new object[] { t.Name }))
            {
                identity[(string)r[0]] = (string)r[1];
            }
            foreach (object[] r in s.Rows("PRAGMA " + Translator.Q(schema) + ".table_info(" + Translator.Q(t.Name) + ")", new object[0]))
            {
                string name2 = (string)r[1];
                string idType;
                bool isIdentity = identity.TryGetValue(name2, out idType);
                var c = new Column
                {
                    Name = name2,
                    Type = TypeInfo.Parse(isIdentity ? idType : r[2] as string),
                    Nullable = (long)r[3] == 0 && (long)r[5] == 0,
                    Default = r[4] as string,
                    IsKey = (long)r[5] > 0,
                    IsIdentity = isIdentity,
                    BaseTable = t.Name,
                    BaseColumn = name2,
                };
                t.Columns.Add(c);
                if (isIdentity)
                {
                    t.Identity = c;
                }
            }
            tables[key] = t;
            return t;
        }

        /// <summary>A system view of a database (sysobjects), or null.</summary>
        public TableInfo Virtual(string schema, string db, string name)
        {
            string q = Translator.Q(schema);
            string lit = "'" + db.Replace("'", "''") + "'";
            switch (name.ToLowerInvariant())
            {
                case "sysobjects":
                case "objects":
                    var t = new TableInfo { Schema = schema, Name = "sysobjects", Display = name };
                    t.VirtualSql = "SELECT name COLLATE NOCASE AS name, tsql('objid', " + lit + ", name, 1) AS id, 'U' AS xtype, 'U' AS type, 1 AS uid, 0 AS parent_obj, '2000-01-01 00:00:00.000' AS crdate"
                        + " FROM " + q + ".sqlite_master WHERE type = 'table' AND name NOT LIKE '\\_\\_%' ESCAPE '\\' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'"
                        + " UNION ALL SELECT name, tsql('objid', " + lit + ", name, 2), 'P', 'P', 1, 0, '2000-01-01 00:00:00.000' FROM " + q + ".__procedures"
                        + string.Concat(s.Engine.ViewNames(schema).Select(v => " UNION ALL SELECT " + Translator.Lit(v) + ", tsql('objid', " + lit + ", " + Translator.Lit(v) + ", 3), 'V', 'V', 1, 0, '2000-01-01 00:00:00.000'"))
                        + " UNION ALL SELECT name, tsql('objid', " + lit + ", name, 0), 'F', 'F', 1, tsql('objid', " + lit + ", tbl, 1), '2000-01-01 00:00:00.000' FROM " + q + ".__foreignkeys";
                    t.Columns.Add(new Column { Name = "name", Type = TypeInfo.Parse("sysname") });
                    t.Columns.Add(new Column { Name = "id", Type = TypeInfo.Int });
                    t.Columns.Add(new Column { Name = "xtype", Type = TypeInfo.Parse("char(2)") });
                    t.Columns.Add(new Column { Name = "type", Type = TypeInfo.Parse("char(2)") });
                    t.Columns.Add(new Column { Name = "uid", Type = TypeInfo.Parse("smallint") });
                    t.Columns.Add(new Column { Name = "parent_obj", Type = TypeInfo.Int });
                    t.Columns.Add(new Column { Name = "crdate", Type = TypeInfo.DateTime });
                    return t;
                // LIMIT -1 keeps SQLite from merging these into a join's loops, so each is read once.
                case "sysindexes":   // a table's primary key, as its index 1 (status 0x800)
                    var ix = new TableInfo { Schema = schema, Name = "sysindexes", Display = name };
                    ix.VirtualSql = "SELECT tsql('objid', " + lit + ", m.name, 1) AS id, 1 AS indid, 2048 AS status, 'PK_' || m.name AS name FROM " + q + ".sqlite_master m"
                        + " WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name, " + Translator.Lit(schema) + ") p WHERE p.pk > 0) LIMIT -1";
                    ix.Columns.Add(new Column { Name = "id", Type = TypeInfo.Int });
                    ix.Columns.Add(new Column { Name = "indid", Type = TypeInfo.Parse("smallint") });
                    ix.Columns.Add(new Column { Name = "status", Type = TypeInfo.Int });
                    ix.Columns.Add(new Column { Name = "name", Type = TypeInfo.Parse("sysname") });
                    return ix;
                case "syscolumns":
                    var cs = new TableInfo { Schema = schema, Name = "syscolumns", Display = name };
                    cs.VirtualSql = "SELECT tsql('objid', " + lit + ", m.name, 1) AS id, p.name COLLATE NOCASE AS name, p.cid + 1 AS colid FROM " + q + ".sqlite_master m, pragma_table_info(m.name, " + Translator.Lit(schema) + ") p"
                        + " WHERE m.type = 'table' AND m.name NOT LIKE '\\_\\_%' ESCAPE '\\' LIMIT -1";
                    cs.Columns.Add(new Column { Name = "id", Type = TypeInfo.Int });
                    cs.Columns.Add(new Column { Name = "name", Type = TypeInfo.Parse("sysname") });
                    cs.Columns.Add(new Column { Name = "colid", Type = TypeInfo.Parse("smallint") });
                    return cs;
                default:
                    return null;
            }
        }

        /// <summary>The triggers' prefix of a foreign key (of the table, when one is given), or null.</summary>
        public string ForeignKey(string schema, string name, string table = null)
        {
            if (schema == "temp")
            {
                return null;
            }
            List<object[]> r = s.Rows("SELECT triggers FROM " + Translator.Q(schema) + ".__foreignkeys WHERE name = @p0 AND (@p1 IS NULL OR tbl = @p1)", new object[] { name, table });
            return r.Count == 0 ? null : (string)r[0][0];
        }

        /// <summary>The text of a stored procedure (its CREATE statement), or null.</summary>
        public string Procedure(string schema, string name)
        {
            return Definition(schema, "__procedures", name);
        }

        /// <summary>The text of a view (its CREATE statement), or null.</summary>
        public string View(string schema, string name)
        {
            return schema == "temp" ? null : s.Engine.View(schema, name);
        }

        /// <summary>The text of a user scalar function (its CREATE statement), or null.</summary>
        public string Function(string schema, string name)
        {
            return schema == "temp" ? null : Definition(schema, "__functions", name);
        }

        string Definition(string schema, string table, string name)
        {
            List<object[]> r = s.Rows("SELECT definition FROM " + Translator.Q(schema) + "." + table + " WHERE name = @p0", new object[] { name });
            return r.Count == 0 ? null : (string)r[0][0];
        }

        /// <summary>A view translated for this request (see Translator.FindTable).</summary>
        public readonly Dictionary<string, TableInfo> Views = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
    }
}
