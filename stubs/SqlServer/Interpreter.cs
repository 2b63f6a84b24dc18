// SQL Server stand-in (not SQL Server): runs T-SQL statement by statement. Control flow (IF, WHILE,
// BEGIN...END, RETURN, TRY...CATCH), variables, procedures, EXEC and sp_executesql are interpreted here in
// C#; each query and change is translated to SQLite (SqlTranslator) and run with bound parameters.
// To add a statement form: one case in Run and a small method beside the others.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs parsed T-SQL statement by statement for one session in place of SQL Server. Parse turns
    /// text into a statement list, cached by text, and Run sends each statement to its handler. IF,
    /// WHILE, blocks and TRY pass a Flow value back up to end a loop or leave a procedure early.
    /// Each batch, procedure call, EXEC(text) and sp_executesql gets its own Frame, which holds its
    /// variables, its database and the temp tables to drop at its end. Results, row counts and
    /// options live on the session, and cursors live on the interpreter. Queries and changes go
    /// through Translator to SQLite with bound parameters, and many statement forms that SQL Server
    /// accepts raise Unsupported here.
    /// </summary>
    internal sealed class Variable
    {
        public string Name;
        public TypeInfo Type;
        public object Value;       // a storage value (long, double, string, byte[] or null)
        public string TableName;   // a table variable: its temp table
    }

    /// <summary>The scope of a batch, a procedure call or an sp_executesql text.</summary>
    internal sealed class Frame
    {
        public string Database;    // where one-part names resolve (a procedure's own database)
        public string Procedure;   // null outside a procedure
        public int Depth;
        public int ReturnStatus;
        public readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> DropAtEnd = new List<string>();   // temp tables of table variables, #tables of a procedure, sp_executesql or EXEC(text)

        public Frame(string database, string procedure, int depth)
        {
            Database = database;
            Procedure = procedure;
            Depth = depth;
        }

        public Variable Var(string name)
        {
            Variable v;
            if (!Vars.TryGetValue(name, out v))
            {
                throw new SqlErrorException("Must declare the scalar variable \"" + name + "\".", 137);
            }
            return v;
        }
    }

    /// <summary>An argument of a procedure call, and what came back for it.</summary>
    internal sealed class Arg
    {
        public string Name;
        public object Value;
        public TypeInfo Type;
        public bool IsOutput;
        public bool IsDefault;
        public Variable Target;     // EXEC ... @v OUTPUT: the caller's variable
        public Variable Param;      // the procedure's parameter it was bound to, when that one is OUTPUT
    }

    internal sealed class Interpreter
    {
        enum Flow { Next, Break, Continue, Return }

        readonly Session s;
        SqlErrorException caught;    // ERROR_MESSAGE() and friends inside CATCH
        int tryDepth;
        static readonly ConcurrentDictionary<string, IList<TSqlStatement>> parsed = new ConcurrentDictionary<string, IList<TSqlStatement>>();

        public Interpreter(Session session)
        {
            s = session;
        }

        public static IList<TSqlStatement> Parse(string text)
        {
            IList<TSqlStatement> r;
            if (parsed.TryGetValue(text, out r))
            {
                return r;
            }
            IList<ParseError> errors;
            var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(text), out errors);
            if (errors.Count > 0)
            {
                // Only the first parse error is reported, always as number 102 with the parser's
                // own message. SQL Server can list several errors and uses other numbers too, such
                // as 156 for a misplaced keyword.
                throw new SqlErrorException(errors[0].Message, 102);
            }
            r = script.Batches.SelectMany(b => b.Statements).ToList();
            if (parsed.Count > 5000)
            {
                parsed.Clear();
            }
            parsed[text] = r;
            return r;
        }

        public void RunText(string sql, Frame f)
        {
            RunList(Parse(sql), f);
        }

        Flow RunList(IList<TSqlStatement> list, Frame f)
        {
            if (list == null)
            {
                return Flow.Next;
            }
            foreach (TSqlStatement st in list)
            {
                Flow r = Run(st, f);
                if (r != Flow.Next)
                {
                    return r;
                }
            }
            return Flow.Next;
        }

        void Done(StatementKind kind, long? count)
        {
            s.Items.Add(new DoneItem { Kind = kind, RowCount = s.NoCount ? null : count });
        }

        Flow Run(TSqlStatement st, Frame f)
        {
            s.Line = st.StartLine;
            switch (st)
            {
                case SelectStatement x: Select(x, f); break;
                case InsertStatement x: Change(x, f, StatementKind.Insert, tr => tr.Insert(x.InsertSpecification)); break;
                case UpdateStatement x: Change(x, f, StatementKind.Update, tr => tr.Update(x.UpdateSpecification)); break;
                case DeleteStatement x: Change(x, f, StatementKind.Delete, tr => tr.Delete(x.DeleteSpecification)); break;
                case TruncateTableStatement x: Truncate(x, f); break;
                case CreateTableStatement x: CreateTable(x, f); break;
                case DropTableStatement x: DropTable(x, f); break;
                case AlterTableAddTableElementStatement x: AlterAdd(x, f); break;
                case AlterTableDropTableElementStatement x: AlterDrop(x, f); break;
                case CreateDatabaseStatement x: CreateDatabase(x); break;
                case UseStatement x: Use(x, f); break;
                case ProcedureStatementBody x: StoreProcedure(x, f); break;
                case DropProcedureStatement x: DropProcedure(x, f); break;
                case ViewStatementBody x: StoreView(x, f); break;
                case FunctionStatementBody x: StoreFunction(x, f); break;
                case DropViewStatement x: DropView(x, f); break;
                case DeclareCursorStatement x: DeclareCursor(x); break;
                case CursorStatement x: CursorOp(x, f); break;
                case ExecuteStatement x: Execute(x, f); break;
                case DeclareVariableStatement x: Declare(x, f); break;
                case DeclareTableVariableStatement x: DeclareTable(x, f); break;
                case SetVariableStatement x: SetVariable(x, f); break;
                case IfStatement x: return If(x, f);
                case WhileStatement x: return While(x, f);
                case BeginEndBlockStatement x: return RunList(x.StatementList.Statements, f);
                case TryCatchStatement x: return TryCatch(x, f);
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case ReturnStatement x: return Return(x, f);
                case RaiseErrorStatement x: RaiseError(x, f); break;
                case PrintStatement x: Print(x, f); break;
                case PredicateSetStatement x: SetOption(x); break;
                case BeginTransactionStatement _: Transaction(() => s.BeginTransaction()); break;
                case CommitTransactionStatement _: Transaction(() => s.Commit()); break;
                case RollbackTransactionStatement _: Transaction(() => s.Rollback()); break;
                case ReconfigureStatement _: Reconfigure(); break;
                case SetRowCountStatement x:
                    // SET ROWCOUNT with any value other than 0 is refused here, while SQL Server
                    // accepts it and stops later statements after that many rows.
                    if (Translator.Text(x.NumberRows).Trim() != "0")
                    {
                        throw Translator.Unsupported("SET ROWCOUNT other than 0");
                    }
                    break;
                default:
                    if (st.GetType().Name.StartsWith("Set") && st.GetType().Name.EndsWith("Statement"))
                    {
                        break;   // other SET options: accepted and ignored
                    }
                    throw Translator.Unsupported(st.GetType().Name.Replace("Statement", "") + " (" + First(Translator.Text(st)) + ")");
            }
            return Flow.Next;
        }

        static string First(string text)
        {
            text = Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length > 60 ? text.Substring(0, 60) + "..." : text;
        }

        // ---------------------------------------------------------------- values

        /// <summary>The value of an expression outside any FROM (SET, DECLARE, arguments, IF).</summary>
        Tuple<object, TypeInfo> Eval(ScalarExpression e, Frame f)
        {
            switch (e)
            {
                case StringLiteral sl:
                    return Tuple.Create((object)sl.Value, TypeInfo.Parse((sl.IsNational ? "nvarchar(" : "varchar(") + Math.Max(1, sl.Value.Length) + ")"));
                case IntegerLiteral il:
                    return Tuple.Create((object)long.Parse(il.Value, CultureInfo.InvariantCulture), TypeInfo.Int);
                case NullLiteral _:
                    return Tuple.Create((object)null, (TypeInfo)null);
                case VariableReference vr:
                    Variable v = f.Var(vr.Name);
                    return Tuple.Create(v.Value, v.Type);
            }
            var tr = new Translator(s, f);
            Ex x = tr.Scalar(e, null);
            List<object[]> rows = s.Rows("SELECT " + x.Sql, tr.Params);
            return Tuple.Create(rows[0][0], x.Type);
        }

        bool EvalBool(BooleanExpression b, Frame f)
        {
            var tr = new Translator(s, f);
            string sql = "SELECT CASE WHEN " + tr.Bool(b, null) + " THEN 1 ELSE 0 END";
            return (long)s.Rows(sql, tr.Params)[0][0] == 1;
        }

        static void Assign(Variable v, object value, TypeInfo from)
        {
            v.Value = SqlConv.Convert(value, v.Type, from);
        }

        // ---------------------------------------------------------------- queries and changes

        void Select(SelectStatement st, Frame f)
        {
            // A WITH common table expression before SELECT is refused here, though SQL Server runs
            // it; INSERT, UPDATE and DELETE are refused the same way in Change.
            if (st.WithCtesAndXmlNamespaces != null || st.ComputeClauses.Count > 0 || st.On != null)
            {
                throw Translator.Unsupported("WITH / COMPUTE in SELECT");
            }
            var tr = new Translator(s, f);
            if (st.Into != null)
            {
                if (!s.FmtOnly)
                {
                    SelectInto(st, f, tr);
                }
                return;
            }
            Query q = tr.Select(st.QueryExpression, null, true);
            if (q.Assign != null)
            {
                if (!s.FmtOnly)
                {
                    SelectAssign(q, tr, f);
                }
                return;
            }
            List<object[]> rows = s.FmtOnly ? new List<object[]>() : s.Rows(q.Sql, tr.Params);
            s.Items.Add(ResultOf(q.Columns, rows));
            s.RowCount = rows.Count;
            Done(StatementKind.Select, rows.Count);
        }

        void SelectAssign(Query q, Translator tr, Frame f)
        {
            List<object[]> rows = s.Rows(q.Sql, tr.Params);
            if (rows.Count > 0)
            {
                object[] last = rows[rows.Count - 1];
                for (int i = 0; i < q.Assign.Count; i++)
                {
                    // SELECT @v += column and the other compound forms are refused here, while SQL
                    // Server applies them once per row, often to build a string.
                    if (q.Assign[i].AssignmentKind != AssignmentKind.Equals)
                    {
                        throw Translator.Unsupported("SELECT @v " + q.Assign[i].AssignmentKind);
                    }
                    Assign(f.Var(q.Assign[i].Variable.Name), last[i], q.Columns[i].Type);
                }
            }
            s.RowCount = rows.Count;
            Done(StatementKind.Select, rows.Count);
        }

        /// <summary>SELECT ... INTO t: runs the SELECT, creates t with the column types found, inserts the rows.</summary>
        void SelectInto(SelectStatement st, Frame f, Translator tr)
        {
            string name = st.Into.BaseIdentifier.Value;
            string schema = name.StartsWith("#") ? "temp" : SchemaOrFail(st.Into.DatabaseIdentifier?.Value ?? f.Database);
            if (s.Catalog.Table(schema, name) != null)
            {
                throw new SqlErrorException("There is already an object named '" + name + "' in the database.", 2714);
            }
            Query q = tr.Select(st.QueryExpression, null, true);
            if (q.Assign != null)
            {
                throw Translator.Unsupported("SELECT @v = ... INTO");
            }
            List<object[]> rows = s.Rows(q.Sql, tr.Params);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var defs = new List<string>();
            for (int i = 0; i < q.Columns.Count; i++)
            {
                string col = q.Columns[i].Name;
                if (col.Length == 0)
                {
                    throw new SqlErrorException("An object or column name is missing or empty. For SELECT INTO statements, verify each column has a name. For other statements, look for empty alias names.", 1038);
                }
                if (!seen.Add(col))
                {
                    throw new SqlErrorException("Column names in each table must be unique. Column name '" + col + "' in table '" + name + "' is specified more than once.", 2705);
                }
                TypeInfo t = q.Columns[i].Type ?? Guess(rows, i);
                defs.Add(Translator.Q(col) + " " + t.ColumnDecl() + (t.IsString || t.Type == SqlType.UniqueIdentifier ? " COLLATE NOCASE" : ""));
            }
            string sqlName = Translator.Q(schema) + "." + Translator.Q(name);
            s.Exec("CREATE TABLE " + sqlName + " (" + string.Join(", ", defs) + ")", new object[0]);
            s.Catalog.Clear();
            s.ExecRows("INSERT INTO " + sqlName + " VALUES (" + string.Join(", ", q.Columns.Select((c, i) => "@p" + i)) + ")", rows);
            if (schema == "temp" && f.Depth > 0)
            {
                f.DropAtEnd.Add(name);
            }
            s.RowCount = rows.Count;
            Done(StatementKind.Insert, rows.Count);
        }

        /// <summary>A result set: each column typed by what the translator knows, else by the values found.</summary>
        ResultSet ResultOf(List<Column> cols, List<object[]> rows)
        {
            var rs = new ResultSet { BrowseInfo = s.Browse };
            var types = new TypeInfo[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                Column c = cols[i];
                TypeInfo t = types[i] = c.Type ?? Guess(rows, i);
                var ci = new ColumnInfo { Name = c.Name, Type = t.Type, Scale = t.IsExact ? t.Scale : (byte)0, Nullable = c.Nullable, IsIdentity = c.IsIdentity };
                if (t.IsExact)
                {
                    ci.Precision = t.Precision;
                }
                if (s.Browse && c.BaseTable != null)
                {
                    ci.BaseTable = c.BaseTable;
                    ci.BaseColumn = c.BaseColumn;
                    ci.IsKey = c.IsKey;
                }
                rs.Columns.Add(ci);
            }
            foreach (object[] row in rows)
            {
                var values = new object[cols.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    try
                    {
                        values[i] = SqlConv.ToClr(row[i], types[i].Type, types[i].Scale);
                    }
                    catch (Exception e) when (!(e is SqlErrorException))
                    {
                        throw new SqlErrorException("Conversion failed when converting the value '" + row[i] + "' to data type " + types[i].Name + ".", 245);
                    }
                }
                rs.Rows.Add(values);
            }
            return rs;
        }

        /// <summary>The type of a column the translator could not type, from its SQLite values.</summary>
        static TypeInfo Guess(List<object[]> rows, int i)
        {
            bool any = false, big = false, real = false, text = false, blob = false;
            foreach (object[] r in rows)
            {
                switch (r[i])
                {
                    case long l: any = true; big |= l < int.MinValue || l > int.MaxValue; break;
                    case double _: real = true; break;
                    case string _: text = true; break;
                    case byte[] _: blob = true; break;
                }
            }
            return text ? TypeInfo.NVarChar : blob ? TypeInfo.VarBinary : real ? TypeInfo.Float : any && big ? TypeInfo.BigInt : TypeInfo.Int;
        }

        void Change(DataModificationStatement st, Frame f, StatementKind kind, Func<Translator, Dml> translate)
        {
            if (st.WithCtesAndXmlNamespaces != null)
            {
                throw Translator.Unsupported("WITH (common table expressions)");
            }
            if (s.FmtOnly)
            {
                return;
            }
            var tr = new Translator(s, f);
            Dml c = translate(tr);
            int n = s.Exec(c.Sql, tr.Params, c.Table, kind);
            if (kind == StatementKind.Insert && c.Table.Identity != null && n > 0)
            {
                s.LastIdentity = s.Rows("SELECT last_insert_rowid()", new object[0])[0][0];
            }
            s.RowCount = n;
            Done(kind, n);
        }

        void Truncate(TruncateTableStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            TableInfo t = new Translator(s, f).Table(st.TableName);
            // TRUNCATE is a plain DELETE of every row here. An IDENTITY column keeps counting from
            // its last value, where SQL Server's TRUNCATE TABLE restarts it at its seed. A table
            // that a foreign key references is emptied through the parent-side triggers (error 547
            // or a cascade), where SQL Server refuses TRUNCATE on such a table outright.
            s.Exec("DELETE FROM " + t.SqlName, new object[0]);
            Done(StatementKind.Other, null);
        }

        // ---------------------------------------------------------------- tables, databases, procedures

        string SchemaOrFail(string db)
        {
            string sch = s.Schema(db);
            if (sch == null)
            {
                throw new SqlErrorException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.", 911);
            }
            return sch;
        }

        void CreateTable(CreateTableStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            string name = st.SchemaObjectName.BaseIdentifier.Value;
            string schema = name.StartsWith("#") ? "temp" : SchemaOrFail(st.SchemaObjectName.DatabaseIdentifier?.Value ?? f.Database);
            MakeTable(schema, name, st.Definition, f);
            if (schema == "temp" && f.Depth > 0)
            {
                f.DropAtEnd.Add(name);
            }
            Done(StatementKind.Other, null);
        }

        void MakeTable(string schema, string name, TableDefinition def, Frame f)
        {
            if (s.Catalog.Table(schema, name) != null)
            {
                throw new SqlErrorException("There is already an object named '" + name + "' in the database.", 2714);
            }
            Column identity;
            long seed;
            string sql = new Translator(s, f).CreateTable(Translator.Q(schema) + "." + Translator.Q(name), def, out identity, out seed);
            s.Exec(sql, new object[0]);
            foreach (ColumnDefinition cd in def.ColumnDefinitions.Where(c => Translator.TypeOf(c.DataType, 0).RowVersion))
            {
                RowVersionTriggers(schema, name, cd.ColumnIdentifier.Value);
            }
            if (schema != "temp")   // as in SQL Server, a #table's foreign keys are not enforced
            {
                ForeignKeyTriggers(schema, name, def);
            }
            if (identity != null)
            {
                s.Exec("INSERT INTO " + Translator.Q(schema) + ".__identity (tbl, col, type) VALUES (@p0, @p1, @p2)", new object[] { name, identity.Name, identity.Type.Name });
                if (seed != 1)
                {
                    s.Exec("INSERT INTO " + Translator.Q(schema) + ".sqlite_sequence (name, seq) VALUES (@p0, @p1)", new object[] { name, seed - 1 });
                }
            }
            s.Catalog.Clear();
        }

        /// <summary>A timestamp column: set from the database's counter (__rowversion) after each insert and update.</summary>
        void RowVersionTriggers(string schema, string table, string column)
        {
            string q = Translator.Q(schema);
            s.Exec("CREATE TABLE IF NOT EXISTS " + q + ".__rowversion (v INTEGER NOT NULL)", new object[0]);
            s.Exec("INSERT INTO " + q + ".__rowversion SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM " + q + ".__rowversion)", new object[0]);
            string set = " BEGIN UPDATE __rowversion SET v = v + 1; UPDATE " + Translator.Q(table) + " SET " + Translator.Q(column) + " = (SELECT v FROM __rowversion) WHERE rowid = NEW.rowid; END";
            s.Exec("CREATE TRIGGER " + q + "." + Translator.Q(table + "__rv_i") + " AFTER INSERT ON " + Translator.Q(table) + set, new object[0]);
            s.Exec("CREATE TRIGGER " + q + "." + Translator.Q(table + "__rv_u") + " AFTER UPDATE ON " + Translator.Q(table) + " WHEN NEW." + Translator.Q(column) + " IS OLD." + Translator.Q(column) + set, new object[0]);
        }

        /// <summary>
        /// FOREIGN KEY ... REFERENCES parent (columns), with no action: triggers that refuse a child row whose parent
        /// is missing, and a parent's delete or key change while child rows point at it, with SQL Server's error 547.
        /// ON DELETE / ON UPDATE CASCADE: the parent's delete or key change is carried into the child rows instead.
        /// Each key is listed in __foreignkeys (its name, table and triggers' prefix) for sysobjects and DROP CONSTRAINT;
        /// the triggers of a key that ALTER TABLE added are named after the key.
        /// </summary>
        void ForeignKeyTriggers(string schema, string table, TableDefinition def, bool altered = false)
        {
            Func<DeleteUpdateAction, bool> taken = a => a == DeleteUpdateAction.NotSpecified || a == DeleteUpdateAction.NoAction || a == DeleteUpdateAction.Cascade;
            var keys = def.TableConstraints.OfType<ForeignKeyConstraintDefinition>().Select(k => Tuple.Create(k, k.Columns.Select(c => c.Value).ToList()))
                .Concat(def.ColumnDefinitions.SelectMany(cd => cd.Constraints.OfType<ForeignKeyConstraintDefinition>()
                    .Select(k => Tuple.Create(k, new List<string> { cd.ColumnIdentifier.Value })))).ToList();
            for (int n = 0; n < keys.Count; n++)
            {
                ForeignKeyConstraintDefinition k = keys[n].Item1;
                List<string> cols = keys[n].Item2;
                List<string> pcols = k.ReferencedTableColumns.Select(c => c.Value).ToList();
                string parent = k.ReferenceTableName.BaseIdentifier.Value;
                // A key without a referenced column list is refused here, where SQL Server takes
                // the parent's primary key. The referenced columns are also not checked to form
                // the parent's primary key or a unique key, as SQL Server requires.
                if (!taken(k.DeleteAction) || !taken(k.UpdateAction) || pcols.Count != cols.Count || k.ReferenceTableName.DatabaseIdentifier != null)
                {
                    throw Translator.Unsupported("FOREIGN KEY with SET NULL / SET DEFAULT, without its referenced columns, or to another database");
                }
                // SQL Server's generated names for unnamed keys are shortened and carry a
                // hexadecimal suffix, so the names shown in sysobjects differ from it.
                string fk = k.ConstraintIdentifier?.Value ?? "FK__" + table + "__" + parent;
                string q = Translator.Q(schema) + ".", T = Translator.Q(table), P = Translator.Q(parent);
                string childHas = string.Join(" AND ", cols.Select((c, i) => "x." + Translator.Q(c) + " = OLD." + Translator.Q(pcols[i])));
                string parentHas = string.Join(" AND ", cols.Select((c, i) => "x." + Translator.Q(pcols[i]) + " = NEW." + Translator.Q(c)));
                string newSet = string.Join(" AND ", cols.Select(c => "NEW." + Translator.Q(c) + " IS NOT NULL"));
                string keyChanged = string.Join(" OR ", pcols.Select(c => "NEW." + Translator.Q(c) + " IS NOT OLD." + Translator.Q(c)));
                Func<string, string, string, string, string> raise = (verb, kind, where, col) => " BEGIN SELECT RAISE(ABORT, " + Translator.Lit("The " + verb
                    + " statement conflicted with the " + kind + " constraint \"" + fk + "\". The conflict occurred in table \"dbo." + where + "\", column '" + col + "'.") + "); END";
                string name = table + "__fk" + (altered ? "_" + fk : n.ToString()) + "_";
                string childOf = string.Join(" AND ", cols.Select((c, i) => Translator.Q(c) + " = OLD." + Translator.Q(pcols[i])));
                s.Exec("CREATE TRIGGER " + q + Translator.Q(name + "i") + " BEFORE INSERT ON " + T + " WHEN " + newSet + " AND NOT EXISTS (SELECT 1 FROM " + P + " x WHERE " + parentHas + ")"
                    + raise("INSERT", "FOREIGN KEY", parent, pcols[0]), new object[0]);
                s.Exec("CREATE TRIGGER " + q + Translator.Q(name + "u") + " BEFORE UPDATE ON " + T + " WHEN " + newSet + " AND NOT EXISTS (SELECT 1 FROM " + P + " x WHERE " + parentHas + ")"
                    + raise("UPDATE", "FOREIGN KEY", parent, pcols[0]), new object[0]);
                s.Exec("CREATE TRIGGER " + q + Translator.Q(name + "pd") + (k.DeleteAction == DeleteUpdateAction.Cascade
                    ? " AFTER DELETE ON " + P + " BEGIN DELETE FROM " + T + " WHERE " + childOf + "; END"
                    : " BEFORE DELETE ON " + P + " WHEN EXISTS (SELECT 1 FROM " + T + " x WHERE " + childHas + ")" + raise("DELETE", "REFERENCE", table, cols[0])), new object[0]);
                s.Exec("CREATE TRIGGER " + q + Translator.Q(name + "pu") + (k.UpdateAction == DeleteUpdateAction.Cascade
                    ? " AFTER UPDATE ON " + P + " WHEN " + keyChanged + " BEGIN UPDATE " + T + " SET " + string.Join(", ", cols.Select((c, i) => Translator.Q(c) + " = NEW." + Translator.Q(pcols[i])))
                        + " WHERE " + childOf + "; END"
                    : " BEFORE UPDATE ON " + P + " WHEN (" + keyChanged + ") AND EXISTS (SELECT 1 FROM " + T + " x WHERE " + childHas + ")" + raise("UPDATE", "REFERENCE", table, cols[0])), new object[0]);
                s.Exec("INSERT INTO " + q + "__foreignkeys (name, tbl, triggers) VALUES (@p0, @p1, @p2)", new object[] { fk, table, name });
            }
        }

        void DropTable(DropTableStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            var tr = new Translator(s, f);
            foreach (SchemaObjectName n in st.Objects)
            {
                TableInfo t = tr.FindTable(n.DatabaseIdentifier?.Value, n.SchemaIdentifier?.Value, n.BaseIdentifier.Value);
                if (t == null || t.VirtualSql != null)
                {
                    if (st.IsIfExists)
                    {
                        continue;
                    }
                    throw new SqlErrorException("Cannot drop the table '" + string.Join(".", n.Identifiers.Select(i => i.Value)) + "', because it does not exist or you do not have permission.", 3701);
                }
                // A table that another table's foreign key references is still dropped here, and
                // SQLite drops the parent-side triggers along with it. SQL Server refuses with
                // error 3726 until that key is dropped.
                DropTemp(t.Schema, t.Name);
            }
            Done(StatementKind.Other, null);
        }

        void DropTemp(string schema, string name)
        {
            s.Exec("DROP TABLE " + Translator.Q(schema) + "." + Translator.Q(name), new object[0]);
            // the parent-side triggers of this table's foreign keys sit on the parent table
            foreach (object[] tr in s.Rows("SELECT name FROM " + Translator.Q(schema) + ".sqlite_master WHERE type = 'trigger' AND substr(name, 1, length(@p0)) = @p0", new object[] { name + "__fk" }))
            {
                s.Exec("DROP TRIGGER " + Translator.Q(schema) + "." + Translator.Q((string)tr[0]), new object[0]);
            }
            s.Exec("DELETE FROM " + Translator.Q(schema) + ".__identity WHERE tbl = @p0", new object[] { name });
            if (schema != "temp")
            {
                s.Exec("DELETE FROM " + Translator.Q(schema) + ".__foreignkeys WHERE tbl = @p0", new object[] { name });
            }
            s.Catalog.Clear();
        }

        /// <summary>Drops the table variables of a frame, and the #tables a procedure made.</summary>
        public void DropTables(Frame f)
        {
            foreach (string name in f.DropAtEnd)
            {
                if (s.Catalog.Table("temp", name) != null)
                {
                    DropTemp("temp", name);
                }
            }
            f.DropAtEnd.Clear();
        }

        void AlterAdd(AlterTableAddTableElementStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            var tr = new Translator(s, f);
            TableInfo t = tr.Table(st.SchemaObjectName);
            if (st.Definition.TableConstraints.Any(c => c is UniqueConstraintDefinition))
            {
                throw Translator.Unsupported("ALTER TABLE ADD PRIMARY KEY / UNIQUE");
            }
            if (st.Definition.TableConstraints.Count > 0)
            {
                AlterAddForeignKeys(st, t);
                return;
            }
            foreach (ColumnDefinition cd in st.Definition.ColumnDefinitions)
            {
                Column identity;
                long seed;
                string col = tr.ColumnSql(cd, false, t.Identity != null, out identity, out seed);
                if (identity != null)
                {
                    throw Translator.Unsupported("ALTER TABLE ADD IDENTITY column");
                }
                s.Exec("ALTER TABLE " + t.SqlName + " ADD COLUMN " + col, new object[0]);
            }
            s.Catalog.Clear();
            Done(StatementKind.Other, null);
        }

        /// <summary>ALTER TABLE ... WITH NOCHECK ADD CONSTRAINT name FOREIGN KEY ...: the key's triggers; existing rows are not checked.</summary>
        void AlterAddForeignKeys(AlterTableAddTableElementStatement st, TableInfo t)
        {
            // Only WITH NOCHECK foreign keys are added here. SQL Server's default WITH CHECK
            // checks the existing rows, and it also adds CHECK and DEFAULT constraints, which are
            // refused here.
            if (st.ExistingRowsCheckEnforcement != ConstraintEnforcement.NoCheck || st.Definition.ColumnDefinitions.Count > 0 || t.Schema == "temp"
                || st.Definition.TableConstraints.Any(c => !(c is ForeignKeyConstraintDefinition) || c.ConstraintIdentifier == null))
            {
                throw Translator.Unsupported("ALTER TABLE ADD CONSTRAINT other than WITH NOCHECK ADD CONSTRAINT name FOREIGN KEY (" + First(Translator.Text(st)) + ")");
            }
            foreach (ConstraintDefinition c in st.Definition.TableConstraints)
            {
                if (s.Catalog.ForeignKey(t.Schema, c.ConstraintIdentifier.Value) != null)
                {
                    throw new SqlErrorException("There is already an object named '" + c.ConstraintIdentifier.Value + "' in the database.", 2714);
                }
            }
            ForeignKeyTriggers(t.Schema, t.Name, st.Definition, true);
            s.Catalog.Clear();
            Done(StatementKind.Other, null);
        }

        void AlterDrop(AlterTableDropTableElementStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            TableInfo t = new Translator(s, f).Table(st.SchemaObjectName);
            foreach (AlterTableDropTableElement el in st.AlterTableDropTableElements)
            {
                if (el.TableElementType == TableElementType.Column)
                {
                    if (t.Find(el.Name.Value) == null)
                    {
                        throw new SqlErrorException("ALTER TABLE DROP COLUMN failed because column '" + el.Name.Value + "' does not exist in table '" + t.Name + "'.", 4924);
                    }
                    s.Exec("ALTER TABLE " + t.SqlName + " DROP COLUMN " + Translator.Q(el.Name.Value), new object[0]);
                }
                else if (el.TableElementType == TableElementType.Constraint)
                {
                    // a foreign key only: its triggers go
                    string triggers = s.Catalog.ForeignKey(t.Schema, el.Name.Value, t.Name);
                    if (triggers == null)
                    {
                        throw new SqlErrorException("'" + el.Name.Value + "' is not a constraint. Could not drop constraint. See previous errors.", 3728);
                    }
                    foreach (string kind in new[] { "i", "u", "pd", "pu" })
                    {
                        s.Exec("DROP TRIGGER IF EXISTS " + Translator.Q(t.Schema) + "." + Translator.Q(triggers + kind), new object[0]);
                    }
                    s.Exec("DELETE FROM " + Translator.Q(t.Schema) + ".__foreignkeys WHERE name = @p0 AND tbl = @p1", new object[] { el.Name.Value, t.Name });
                }
                else
                {
                    throw Translator.Unsupported("ALTER TABLE DROP " + el.TableElementType + " " + el.Name.Value);
                }
            }
            s.Catalog.Clear();
            Done(StatementKind.Other, null);
        }

        void CreateDatabase(CreateDatabaseStatement st)
        {
            if (s.FmtOnly)
            {
                return;
            }
            if (s.TranCount > 0)
            {
                throw new SqlErrorException("CREATE DATABASE statement not allowed within multi-statement transaction.", 226);
            }
            s.Engine.CreateDatabase(st.DatabaseName.Value);
            s.Schema(st.DatabaseName.Value);
            Done(StatementKind.Other, null);
        }

        void Use(UseStatement st, Frame f)
        {
            if (f.Procedure != null)
            {
                throw new SqlErrorException("a USE database statement is not allowed in a procedure, function or trigger.", 154);
            }
            string db = SchemaOrFail(st.DatabaseName.Value);
            s.Database = db;
            f.Database = db;
            Done(StatementKind.Other, null);
        }

        void StoreProcedure(ProcedureStatementBody st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            string name = st.ProcedureReference.Name.BaseIdentifier.Value;
            string schema = SchemaOrFail(f.Database);
            bool exists = s.Catalog.Procedure(schema, name) != null;
            if (exists && st is CreateProcedureStatement)
            {
                throw new SqlErrorException("There is already an object named '" + name + "' in the database.", 2714);
            }
            if (!exists && st is AlterProcedureStatement)
            {
                throw new SqlErrorException("Invalid object name '" + name + "'.", 208);
            }
            if (!(st is CreateProcedureStatement || st is AlterProcedureStatement || st is CreateOrAlterProcedureStatement))
            {
                throw Translator.Unsupported(st.GetType().Name);
            }
            s.Exec("INSERT OR REPLACE INTO " + Translator.Q(schema) + ".__procedures (name, definition) VALUES (@p0, @p1)", new object[] { name, Translator.Text(st) });
            Done(StatementKind.Other, null);
        }

        void DropProcedure(DropProcedureStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            foreach (SchemaObjectName n in st.Objects)
            {
                string schema = SchemaOrFail(n.DatabaseIdentifier?.Value ?? f.Database);
                if (s.Exec("DELETE FROM " + Translator.Q(schema) + ".__procedures WHERE name = @p0", new object[] { n.BaseIdentifier.Value }) == 0 && !st.IsIfExists)
                {
                    throw new SqlErrorException("Cannot drop the procedure '" + n.BaseIdentifier.Value + "', because it does not exist or you do not have permission.", 3701);
                }
            }
            Done(StatementKind.Other, null);
        }

        void StoreView(ViewStatementBody st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            string name = st.SchemaObjectName.BaseIdentifier.Value;
            string schema = SchemaOrFail(f.Database);
            bool exists = s.Catalog.View(schema, name) != null;
            if (exists && st is CreateViewStatement || !exists && s.Catalog.Table(schema, name) != null)
            {
                throw new SqlErrorException("There is already an object named '" + name + "' in the database.", 2714);
            }
            if (!exists && st is AlterViewStatement)
            {
                throw new SqlErrorException("Invalid object name '" + name + "'.", 208);
            }
            // The view's text is kept as given, without checking the tables it reads, where SQL
            // Server's CREATE VIEW fails with error 208 on a missing table. The Engine writes it
            // outside the session's transaction, so a ROLLBACK does not undo a CREATE, ALTER or
            // DROP VIEW as it does in SQL Server.
            s.Engine.SetView(schema, name, Translator.Text(st));
            s.Catalog.Clear();
            Done(StatementKind.Other, null);
        }

        void DropView(DropViewStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            foreach (SchemaObjectName n in st.Objects)
            {
                string schema = SchemaOrFail(n.DatabaseIdentifier?.Value ?? f.Database);
                if (!s.Engine.SetView(schema, n.BaseIdentifier.Value, null) && !st.IsIfExists)
                {
                    throw new SqlErrorException("Cannot drop the view '" + n.BaseIdentifier.Value + "', because it does not exist or you do not have permission.", 3701);
                }
            }
            s.Catalog.Clear();
            Done(StatementKind.Other, null);
        }

        /// <summary>
        /// CREATE FUNCTION of a scalar function whose body is one RETURN, or of an inline table-valued one
        /// (RETURNS TABLE AS RETURN SELECT ...): kept, and inlined where it is called (its parameters bound to the arguments).
        /// </summary>
        void StoreFunction(FunctionStatementBody st, Frame f)
        {
            if (s.FmtOnly)
            {
                return;
            }
            // ALTER FUNCTION also arrives here, as a FunctionStatementBody, and is refused. DROP
            // FUNCTION reaches Run's default case and is refused too, while SQL Server runs both,
            // along with multi-statement functions.
            if (!(st is CreateFunctionStatement) || st.Parameters.Any(p => p.Value != null || p.Modifier != ParameterModifier.None) || (FunctionReturn(st) == null && !(st.ReturnType is SelectFunctionReturnType)))
            {
                throw Translator.Unsupported("function other than a scalar one whose body is one RETURN or an inline table-valued one, with parameters without defaults (" + First(Translator.Text(st)) + ")");
            }
            string name = st.Name.BaseIdentifier.Value;
            string schema = SchemaOrFail(f.Database);
            if (s.Catalog.Function(schema, name) != null)
            {
                throw new SqlErrorException("There is already an object named '" + name + "' in the database.", 2714);
            }
            s.Exec("INSERT INTO " + Translator.Q(schema) + ".__functions (name, definition) VALUES (@p0, @p1)", new object[] { name, Translator.Text(st) });
            Done(StatementKind.Other, null);
        }

        static readonly ConcurrentDictionary<string, FunctionStatementBody> functions = new ConcurrentDictionary<string, FunctionStatementBody>();

        public static FunctionStatementBody FunctionOf(string text)
        {
            return functions.GetOrAdd(text, t => (FunctionStatementBody)Parse(t)[0]);
        }

        /// <summary>The expression that a scalar function's one RETURN returns, or null.</summary>
        public static ScalarExpression FunctionReturn(FunctionStatementBody st)
        {
            IList<TSqlStatement> list = st.ReturnType is ScalarFunctionReturnType ? st.StatementList?.Statements : null;
            while (list != null && list.Count == 1 && list[0] is BeginEndBlockStatement b)
            {
                list = b.StatementList.Statements;
            }
            return list != null && list.Count == 1 && list[0] is ReturnStatement r ? r.Expression : null;
        }

        static readonly ConcurrentDictionary<string, ViewStatementBody> views = new ConcurrentDictionary<string, ViewStatementBody>();

        public static ViewStatementBody ViewOf(string text)
        {
            return views.GetOrAdd(text, t => (ViewStatementBody)Parse(t)[0]);
        }

        static readonly ConcurrentDictionary<string, ProcedureStatementBody> procedures = new ConcurrentDictionary<string, ProcedureStatementBody>();

        static ProcedureStatementBody ProcedureOf(string text)
        {
            return procedures.GetOrAdd(text, t =>
            {
                IList<TSqlStatement> list = Parse(t);
                if (list.Count != 1 || !(list[0] is ProcedureStatementBody))
                {
                    throw new SqlErrorException("Incorrect syntax near the procedure definition.", 102);
                }
                return (ProcedureStatementBody)list[0];
            });
        }

        // ---------------------------------------------------------------- cursors

        /// <summary>A cursor of the session (global, SQL Server's default): its query and, while open, the rows read at OPEN.</summary>
        sealed class Cursor
        {
            public SelectStatement Select;
            public Query Query;
            public List<object[]> Rows;
            public int Next;
        }

        readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Connection-pool reset: the session's cursors go.</summary>
        public void ResetCursors()
        {
            cursors.Clear();
        }

        void DeclareCursor(DeclareCursorStatement st)
        {
            if (cursors.ContainsKey(st.Name.Value))
            {
                throw new SqlErrorException("A cursor with the name '" + st.Name.Value + "' already exists.", 16915);
            }
            // LOCAL, STATIC, SCROLL and the other cursor options are ignored, so every cursor
            // stays until DEALLOCATE. SQL Server frees a LOCAL cursor at the end of its batch or
            // procedure.
            cursors[st.Name.Value] = new Cursor { Select = st.CursorDefinition.Select };
        }

        /// <summary>OPEN, FETCH NEXT ... INTO, CLOSE and DEALLOCATE of a cursor declared by name.</summary>
        void CursorOp(CursorStatement st, Frame f)
        {
            string name = st.Cursor.IsGlobal ? null : st.Cursor.Name.Identifier?.Value;
            if (name == null)
            {
                throw Translator.Unsupported("cursor variables and GLOBAL cursor names");
            }
            Cursor c;
            if (!cursors.TryGetValue(name, out c))
            {
                throw new SqlErrorException("A cursor with the name '" + name + "' does not exist.", 16916);
            }
            if (st is DeallocateCursorStatement)
            {
                cursors.Remove(name);
                return;
            }
            if (st is OpenCursorStatement)
            {
                if (c.Rows != null)
                {
                    throw new SqlErrorException("The cursor is already open.", 16905);
                }
                var tr = new Translator(s, f);
                c.Query = tr.Select(c.Select.QueryExpression, null, true);
                // The rows are read once at OPEN, so changes made after it are not seen by FETCH.
                // SQL Server's default cursor is dynamic unless its query forces another kind.
                c.Rows = s.FmtOnly ? new List<object[]>() : s.Rows(c.Query.Sql, tr.Params);
                c.Next = 0;
                return;
            }
            if (c.Rows == null)
            {
                throw new SqlErrorException("The cursor is not open.", 16917);
            }
            if (st is CloseCursorStatement)
            {
                c.Rows = null;
                return;
            }
            var fetch = st as FetchCursorStatement;
            if (fetch == null || fetch.FetchType != null && fetch.FetchType.Orientation != FetchOrientation.Next && fetch.FetchType.Orientation != FetchOrientation.None)
            {
                throw Translator.Unsupported(st.GetType().Name.Replace("Statement", "") + " other than FETCH NEXT");
            }
            if (fetch.IntoVariables.Count != c.Query.Columns.Count)
            {
                throw new SqlErrorException("Cursor Fetch: The number of variables declared in the INTO list must match that of selected columns.", 16924);
            }
            if (c.Next < c.Rows.Count)
            {
                object[] row = c.Rows[c.Next++];
                for (int i = 0; i < row.Length; i++)
                {
                    Assign(f.Var(fetch.IntoVariables[i].Name), row[i], c.Query.Columns[i].Type);
                }
            }
        }

        // ---------------------------------------------------------------- EXEC, procedures, sp_executesql

        /// <summary>An RPC: a procedure by name, or sp_executesql; then its return status and output values.</summary>
        public void Rpc(string procedure, IList<RpcParameter> ps, Frame f)
        {
            var args = ps.Select(p => new Arg
            {
                Name = p.Name,
                Value = SqlConv.FromClr(p.Value),
                Type = TypeInfo.Of(p.Type, p.Precision, p.Scale, p.Size),
                IsOutput = p.IsOutput,
            }).ToList();
            int rc = Call(Engine.SplitName(procedure), args, f);
            s.Items.Add(new ReturnStatusItem { Value = rc });
            for (int i = 0; i < ps.Count; i++)
            {
                if (ps[i].IsOutput)
                {
                    object v = args[i].Param != null ? args[i].Param.Value : args[i].Value;
                    s.Items.Add(new ReturnValueItem
                    {
                        Ordinal = i,
                        Name = ps[i].Name,
                        Type = ps[i].Type,
                        Precision = ps[i].Precision,
                        Scale = ps[i].Scale,
                        Value = SqlConv.ToClr(SqlConv.Convert(v, args[i].Type, args[i].Param?.Type), ps[i].Type, ps[i].Scale),
                    });
                }
            }
        }

        void Execute(ExecuteStatement st, Frame f)
        {
            ExecuteSpecification spec = st.ExecuteSpecification;
            if (spec.LinkedServer != null || spec.ExecuteContext != null)
            {
                throw Translator.Unsupported("EXEC AT / EXEC AS");
            }
            switch (spec.ExecutableEntity)
            {
                case ExecutableProcedureReference p:
                {
                    if (p.ProcedureReference.ProcedureVariable != null)
                    {
                        throw Translator.Unsupported("EXEC @procedure_name");
                    }
                    SchemaObjectName n = p.ProcedureReference.ProcedureReference.Name;
                    var parts = new List<string> { n.DatabaseIdentifier?.Value ?? "", n.SchemaIdentifier?.Value ?? "", n.BaseIdentifier.Value };
                    var args = new List<Arg>();
                    foreach (ExecuteParameter ep in p.Parameters)
                    {
                        var a = new Arg { Name = ep.Variable?.Name, IsOutput = ep.IsOutput };
                        if (ep.ParameterValue is DefaultLiteral)
                        {
                            a.IsDefault = true;
                        }
                        else if (ep.ParameterValue is ColumnReferenceExpression bare && bare.MultiPartIdentifier?.Count == 1)
                        {
                            a.Value = bare.MultiPartIdentifier.Identifiers[0].Value;   // EXEC p @a = word: a string
                            a.Type = TypeInfo.NVarChar;
                        }
                        else if (ep.ParameterValue is IdentifierLiteral word)
                        {
                            a.Value = word.Value;   // p word (a procedure first in its batch, as sp_columns BG_Organ): a string
                            a.Type = TypeInfo.NVarChar;
                        }
                        else
                        {
                            Tuple<object, TypeInfo> v = Eval(ep.ParameterValue, f);
                            a.Value = v.Item1;
                            a.Type = v.Item2;
                        }
                        if (ep.IsOutput)
                        {
                            var vr = ep.ParameterValue as VariableReference;
                            if (vr == null)
                            {
                                // A constant passed with OUTPUT gets error 8162 here, where SQL
                                // Server gives error 179. OUTPUT on a parameter that the procedure
                                // did not declare OUTPUT passes silently here: Bind leaves Param
                                // null, so nothing is copied back. SQL Server raises 8162 in that
                                // case.
                                throw new SqlErrorException("The formal parameter \"" + a.Name + "\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.", 8162);
                            }
                            a.Target = f.Var(vr.Name);
                        }
                        args.Add(a);
                    }
                    int rc = Call(parts, args, f);
                    foreach (Arg a in args)
                    {
                        if (a.Target != null && a.Param != null)
                        {
                            Assign(a.Target, a.Param.Value, a.Param.Type);
                        }
                    }
                    if (spec.Variable != null)
                    {
                        Assign(f.Var(spec.Variable.Name), (long)rc, TypeInfo.Int);
                    }
                    break;
                }
                case ExecutableStringList l:
                {
                    string sql = string.Concat(l.Strings.Select(x => SqlConv.ToText(Eval(x, f).Item1 ?? "", null, -1)));
                    // A USE inside the text changes the session's database for the rest of the
                    // session, where SQL Server restores the caller's database when the EXEC ends.
                    var df = new Frame(f.Database, null, f.Depth + 1);
                    try
                    {
                        RunList(Parse(sql), df);
                    }
                    finally
                    {
                        DropTables(df);
                    }
                    break;
                }
                default:
                    throw Translator.Unsupported(spec.ExecutableEntity);
            }
        }

        /// <summary>Calls a stored procedure (parts: [db, schema,] name) or sp_executesql; returns its status.</summary>
        int Call(List<string> parts, List<Arg> args, Frame caller)
        {
            string name = parts[parts.Count - 1];
            if (caller.Depth >= 32)
            {
                throw new SqlErrorException("Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).", 217);
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                return ExecuteSql(args, caller);
            }
            string db = parts.Count >= 3 && parts[parts.Count - 3].Length > 0 ? parts[parts.Count - 3] : caller.Database;
            string schema = s.Schema(db);
            string text = schema == null ? null : s.Catalog.Procedure(schema, name);
            if (text == null && name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase))
            {
                schema = s.Schema("master");
                text = s.Catalog.Procedure(schema, name);
            }
            if (text == null && name.Equals("sp_columns", StringComparison.OrdinalIgnoreCase))
            {
                return SpColumns(args, caller);
            }
            if (text == null)
            {
                throw new SqlErrorException("Could not find stored procedure '" + string.Join(".", parts.SkipWhile(x => x.Length == 0)) + "'.", 2812);
            }
            ProcedureStatementBody body = ProcedureOf(text);
            var pf = new Frame(schema, body.ProcedureReference.Name.BaseIdentifier.Value, caller.Depth + 1);
            Bind(body.Parameters, args, pf, pf.Procedure);
            bool nocount = s.NoCount;
            try
            {
                RunList(body.StatementList?.Statements, pf);
            }
            catch (SqlErrorException)
            {
                s.ErrorProcedure = s.ErrorProcedure ?? pf.Procedure;
                throw;
            }
            finally
            {
                s.NoCount = nocount;
                DropTables(pf);
            }
            return pf.ReturnStatus;
        }

        /// <summary>
        /// sp_columns @table_name: a row per column of the table (none for a table it does not find), with the
        /// columns of SQL Server's result that callers read: names, type, PRECISION (characters of a string
        /// column, digits of a number), LENGTH (bytes), SCALE, NULLABLE and ORDINAL_POSITION.
        /// </summary>
        int SpColumns(List<Arg> args, Frame caller)
        {
            if (args.Count == 0 || args[0].Value == null)
            {
                throw new SqlErrorException("Procedure or function 'sp_columns' expects parameter '@table_name', which was not supplied.", 201);
            }
            TableInfo t = s.FmtOnly ? null : new Translator(s, caller).FindTable(null, null, SqlConv.ToText(args[0].Value, null, -1));
            string[] names = { "TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "COLUMN_NAME", "TYPE_NAME", "PRECISION", "LENGTH", "SCALE", "NULLABLE", "ORDINAL_POSITION" };
            TypeInfo sysname = TypeInfo.Parse("sysname"), smallint = TypeInfo.Parse("smallint");
            TypeInfo[] types = { sysname, sysname, sysname, sysname, sysname, TypeInfo.Int, TypeInfo.Int, smallint, smallint, TypeInfo.Int };
            var cols = names.Select((n, i) => new Column { Name = n, Type = types[i] }).ToList();
            var rows = new List<object[]>();
            // A view (VirtualSql set) yields no rows here, where SQL Server's sp_columns lists a
            // view's columns. The name is looked up as given, with no wildcard matching as in SQL
            // Server's @table_name.
            for (int i = 0; t != null && t.VirtualSql == null && i < t.Columns.Count; i++)
            {
                TypeInfo ct = t.Columns[i].Type;
                string typeName = ct == null ? "" : Regex.Replace(ct.Name, @"\(.*", "");
                int digits = ct == null ? 0 : ct.IsString || ct.Type == SqlType.VarBinary ? ct.Length : ct.Type == SqlType.TinyInt ? 3 : ct.Type == SqlType.SmallInt ? 5
                    : ct.Type == SqlType.Int ? 10 : ct.Type == SqlType.BigInt ? 19 : ct.Type == SqlType.Bit ? 1 : ct.Type == SqlType.Float ? 15 : ct.Type == SqlType.Real ? 7
                    : ct.Type == SqlType.DateTime ? 23 : ct.Type == SqlType.UniqueIdentifier ? 36 : ct.Precision;
                int bytes = ct != null && ct.IsString && ct.Unicode ? 2 * digits : digits;
                rows.Add(new object[] { s.Database, "dbo", t.Name, t.Columns[i].Name, typeName, (long)digits, (long)bytes,
                    ct != null && ct.IsExact ? (object)(long)ct.Scale : null, t.Columns[i].Nullable ? 1L : 0L, (long)(i + 1) });
            }
            s.Items.Add(ResultOf(cols, rows));
            s.RowCount = rows.Count;
            Done(StatementKind.Select, rows.Count);
            return 0;
        }

        /// <summary>sp_executesql: @stmt, @params (the declarations), then the values by name.</summary>
        int ExecuteSql(List<Arg> args, Frame caller)
        {
            if (args.Count == 0 || args[0].Value == null)
            {
                throw new SqlErrorException("Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.", 214);
            }
            string stmt = SqlConv.ToText(args[0].Value, null, -1);
            IList<ProcedureParameter> ps = new List<ProcedureParameter>();
            int next = 1;
            if (args.Count > 1 && (string.IsNullOrEmpty(args[1].Name) || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)))
            {
                string decl = SqlConv.ToText(args[1].Value ?? "", null, -1);
                if (decl.Trim().Length > 0)
                {
                    ps = ProcedureOf("CREATE PROCEDURE sp_executesql " + decl + " AS RETURN").Parameters;
                }
                next = 2;
            }
            // As with EXEC(text), a USE in the statement keeps its effect after sp_executesql
            // returns, unlike SQL Server.
            var pf = new Frame(caller.Database, null, caller.Depth + 1);
            Bind(ps, args.Skip(next).ToList(), pf, "sp_executesql");
            bool nocount = s.NoCount;
            try
            {
                RunList(Parse(stmt), pf);
            }
            finally
            {
                s.NoCount = nocount;
                DropTables(pf);
            }
            return 0;
        }

        /// <summary>Binds arguments to a procedure's parameters: by position, then by name; defaults for the rest.</summary>
        void Bind(IList<ProcedureParameter> ps, List<Arg> args, Frame pf, string proc)
        {
            var given = new Dictionary<string, Arg>(StringComparer.OrdinalIgnoreCase);
            int position = 0;
            bool named = false;
            foreach (Arg a in args)
            {
                if (string.IsNullOrEmpty(a.Name))
                {
                    if (named)
                    {
                        throw new SqlErrorException("Must pass parameter number " + (position + 1) + " and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.", 119);
                    }
                    if (position >= ps.Count)
                    {
                        throw new SqlErrorException("Procedure or function " + proc + " has too many arguments specified.", 8144);
                    }
                    given[ps[position++].VariableName.Value] = a;
                }
                else
                {
                    named = true;
                    if (!ps.Any(p => p.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new SqlErrorException(a.Name + " is not a parameter for procedure " + proc + ".", 8145);
                    }
                    // A parameter passed twice keeps its last value here, where SQL Server refuses
                    // the call with error 8143.
                    given[a.Name] = a;
                }
            }
            foreach (ProcedureParameter p in ps)
            {
                if (p.Modifier == ParameterModifier.ReadOnly)
                {
                    throw Translator.Unsupported("table-valued parameter " + p.VariableName.Value);
                }
                var v = new Variable { Name = p.VariableName.Value, Type = Translator.TypeOf(p.DataType, 1) };
                pf.Vars[v.Name] = v;
                Arg a;
                bool has = given.TryGetValue(v.Name, out a);
                if (has && !a.IsDefault)
                {
                    // A number too large for a decimal parameter is refused (SQL Server's error 8114).
                    if (v.Type.Type == SqlType.Decimal && a.Value != null && a.Type != null && a.Type.IsNumeric
                        && Math.Abs(SqlConv.ToDouble(a.Value, a.Type)) >= Math.Pow(10, v.Type.Precision - v.Type.Scale))
                    {
                        throw new SqlErrorException("Error converting data type numeric to decimal.", 8114);
                    }
                    Assign(v, a.Value, a.Type);
                }
                else if (p.Value != null)
                {
                    Tuple<object, TypeInfo> d = Eval(p.Value, pf);
                    Assign(v, d.Item1, d.Item2);
                }
                else
                {
                    throw new SqlErrorException("Procedure or function '" + proc + "' expects parameter '" + v.Name + "', which was not supplied.", 201);
                }
                if (has && a.IsOutput && p.Modifier == ParameterModifier.Output)
                {
                    a.Param = v;
                }
            }
        }

        // ---------------------------------------------------------------- variables and control flow

        void Declare(DeclareVariableStatement st, Frame f)
        {
            foreach (DeclareVariableElement d in st.Declarations)
            {
                string name = d.VariableName.Value;
                // A DECLARE that runs a second time, as in a WHILE body, fails here with 134
                // because the frame already holds the name. SQL Server declares the variable once
                // per batch and only re-runs its initial value.
                if (f.Vars.ContainsKey(name))
                {
                    throw new SqlErrorException("The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", 134);
                }
                var v = new Variable { Name = name, Type = Translator.TypeOf(d.DataType, 1) };
                if (d.Value != null)
                {
                    Tuple<object, TypeInfo> x = Eval(d.Value, f);
                    Assign(v, x.Item1, x.Item2);
                }
                f.Vars[name] = v;
            }
        }

        void DeclareTable(DeclareTableVariableStatement st, Frame f)
        {
            string name = st.Body.VariableName.Value;
            if (f.Vars.ContainsKey(name))
            {
                throw new SqlErrorException("The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", 134);
            }
            string table = name + "#" + s.NextTableVariable();
            MakeTable("temp", table, st.Body.Definition, f);
            f.Vars[name] = new Variable { Name = name, TableName = table };
            f.DropAtEnd.Add(table);
        }

        void SetVariable(SetVariableStatement st, Frame f)
        {
            if (st.Expression == null || st.CursorDefinition != null || st.Identifier != null)
            {
                throw Translator.Unsupported("SET @variable form " + First(Translator.Text(st)));
            }
            Variable v = f.Var(st.Variable.Name);
            if (v.TableName != null)
            {
                throw new SqlErrorException("Must declare the scalar variable \"" + v.Name + "\".", 137);
            }
            if (st.AssignmentKind == AssignmentKind.Equals)
            {
                Tuple<object, TypeInfo> x = Eval(st.Expression, f);
                Assign(v, x.Item1, x.Item2);
            }
            else
            {
                var tr = new Translator(s, f);
                Ex e = tr.Arith(Translator.Compound(st.AssignmentKind), new Ex(tr.P(v.Value), v.Type), tr.Scalar(st.Expression, null));
                Assign(v, s.Rows("SELECT " + e.Sql, tr.Params)[0][0], e.Type);
            }
            s.RowCount = 1;
        }

        Flow If(IfStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                Run(st.ThenStatement, f);
                if (st.ElseStatement != null)
                {
                    Run(st.ElseStatement, f);
                }
                return Flow.Next;
            }
            if (EvalBool(st.Predicate, f))
            {
                return Run(st.ThenStatement, f);
            }
            return st.ElseStatement != null ? Run(st.ElseStatement, f) : Flow.Next;
        }

        Flow While(WhileStatement st, Frame f)
        {
            if (s.FmtOnly)
            {
                Run(st.Statement, f);
                return Flow.Next;
            }
            while (EvalBool(st.Predicate, f))
            {
                Flow r = Run(st.Statement, f);
                if (r == Flow.Break)
                {
                    break;
                }
                if (r == Flow.Return)
                {
                    return r;
                }
            }
            return Flow.Next;
        }

        Flow TryCatch(TryCatchStatement st, Frame f)
        {
            SqlErrorException error = null;
            tryDepth++;
            try
            {
                Flow r = RunList(st.TryStatements.Statements, f);
                if (r != Flow.Next)
                {
                    return r;
                }
            }
            catch (SqlErrorException e)
            {
                error = e;
            }
            finally
            {
                tryDepth--;
            }
            if (error == null)
            {
                return Flow.Next;
            }
            SqlErrorException outer = caught;
            caught = error;
            try
            {
                return RunList(st.CatchStatements.Statements, f);
            }
            finally
            {
                caught = outer;
            }
        }

        /// <summary>ERROR_MESSAGE(), ERROR_NUMBER()... inside CATCH; null elsewhere.</summary>
        public object ErrorInfo(string function)
        {
            if (caught == null)
            {
                return null;
            }
            // ERROR_LINE and ERROR_PROCEDURE give null here, and ERROR_STATE is always 1 because
            // the state is not carried by the exception. SQL Server returns the error's line,
            // procedure and state.
            switch (function)
            {
                case "ERROR_MESSAGE": return caught.Message;
                case "ERROR_NUMBER": return (long)caught.Number;
                case "ERROR_SEVERITY": return (long)caught.Class;
                case "ERROR_STATE": return 1L;
                default: return null;
            }
        }

        Flow Return(ReturnStatement st, Frame f)
        {
            if (st.Expression != null && !s.FmtOnly)
            {
                Tuple<object, TypeInfo> x = Eval(st.Expression, f);
                object v = SqlConv.Convert(x.Item1, TypeInfo.Int, x.Item2);
                // RETURN NULL gives status 0 here with no message. SQL Server also returns 0 but
                // sends a warning that the procedure tried to return a status of NULL.
                f.ReturnStatus = v == null ? 0 : (int)(long)v;
            }
            return Flow.Return;
        }

        void RaiseError(RaiseErrorStatement st, Frame f)
        {
            Tuple<object, TypeInfo> msg = Eval(st.FirstParameter, f);
            int severity = (int)(long)SqlConv.Convert(Eval(st.SecondParameter, f).Item1 ?? 0L, TypeInfo.Int);
            int state = (int)(long)SqlConv.Convert(Eval(st.ThirdParameter, f).Item1 ?? 1L, TypeInfo.Int);
            int number = 50000;
            string text;
            if (msg.Item1 is long id)
            {
                // Any numeric message id gives 18054 here, even one in sys.messages or added with
                // sp_addmessage, where SQL Server raises the stored message.
                number = 18054;
                text = "Error " + id + ", severity " + severity + ", state " + state + " was raised, but no message with that error number was found in sys.messages. If error is larger than 50000, make sure the user-defined message is added using sp_addmessage.";
            }
            else
            {
                text = Format(SqlConv.ToText(msg.Item1 ?? "", null, -1), st.OptionalParameters.Select(p => Eval(p, f).Item1).ToList());
            }
            if (s.FmtOnly)
            {
                return;
            }
            if (severity >= 11 && tryDepth > 0)
            {
                throw new SqlErrorException(text, number, (byte)severity);
            }
            s.Items.Add(new MessageItem { Number = number, Class = (byte)(severity <= 10 ? 0 : Math.Min(severity, 25)), State = (byte)state, Message = text, Procedure = f.Procedure ?? "", Line = st.StartLine });
            if (severity >= 11)
            {
                s.LastError = number;
            }
        }

        /// <summary>RAISERROR's printf: %s %d %i %u %x %X %o %c and %%, with width, precision and '-'.</summary>
        static string Format(string fmt, List<object> args)
        {
            int next = 0;
            return Regex.Replace(fmt, @"%([-+ 0#]*)(\d+|\*)?(?:\.(\d+|\*))?(?:h|l|I64)?([diouxXsc%])", m =>
            {
                string conv = m.Groups[4].Value;
                if (conv == "%")
                {
                    return "%";
                }
                int width = m.Groups[2].Value == "*" ? (int)(long)(args.ElementAtOrDefault(next++) ?? 0L) : m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                int precision = m.Groups[3].Value == "*" ? (int)(long)(args.ElementAtOrDefault(next++) ?? 0L) : m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : -1;
                object a = next < args.Count ? args[next++] : null;
                string r;
                switch (conv)
                {
                    case "s":
                        r = a == null ? "(null)" : SqlConv.ToText(a, null, -1);
                        r = precision >= 0 && r.Length > precision ? r.Substring(0, precision) : r;
                        break;
                    case "x": r = a == null ? "(null)" : Convert.ToInt64(a).ToString("x"); break;
                    case "X": r = a == null ? "(null)" : Convert.ToInt64(a).ToString("X"); break;
                    case "o": r = a == null ? "(null)" : Convert.ToString(Convert.ToInt64(a), 8); break;
                    case "c": r = a == null ? "(null)" : SqlConv.ToText(a, null, -1).Substring(0, 1); break;
                    // %u prints a negative value with its minus sign here, where SQL Server prints
                    // it as an unsigned number.
                    default: r = a == null ? "(null)" : ((long)Math.Truncate(SqlConv.ToDouble(a, TypeInfo.Int))).ToString(CultureInfo.InvariantCulture); break;
                }
                // Only the '-' and '0' flags act here, and precision only trims %s. SQL Server
                // also honours '+' and ' ' (a sign or space before positive numbers), '#' (a 0x or
                // 0 prefix for hex and octal), and precision as a minimum digit count for
                // integers.
                return m.Groups[1].Value.Contains("-") ? r.PadRight(width) : r.PadLeft(width, m.Groups[1].Value.Contains("0") && conv != "s" ? '0' : ' ');
            });
        }

        void Print(PrintStatement st, Frame f)
        {
            Tuple<object, TypeInfo> x = Eval(st.Expression, f);
            if (!s.FmtOnly)
            {
                s.Items.Add(new MessageItem { Number = 0, Class = 0, Message = x.Item1 == null ? "" : SqlConv.ToText(x.Item1, x.Item2, -1), Procedure = f.Procedure ?? "", Line = st.StartLine });
            }
        }

        /// <summary>RECONFIGURE: the server options that sp_configure set (master's configurations) come into use; never inside a user transaction.</summary>
        void Reconfigure()
        {
            if (s.FmtOnly)
            {
                return;
            }
            if (s.TranCount > 0)
            {
                throw new SqlErrorException("RECONFIGURE statement cannot be used inside a user transaction.", 574);
            }
            s.Exec("UPDATE " + Translator.Q(s.Schema("master")) + ".configurations SET value_in_use = value", new object[0]);
            Done(StatementKind.Other, null);
        }

        void SetOption(PredicateSetStatement st)
        {
            // XACT_ABORT, ANSI_NULLS and the other predicate options reach this method but change
            // nothing. SQL Server applies them; XACT_ABORT ON, for one, makes a run-time error
            // roll back the transaction and end the batch.
            if ((st.Options & SetOptions.NoCount) != 0)
            {
                s.NoCount = st.IsOn;
            }
            if ((st.Options & SetOptions.FmtOnly) != 0)
            {
                s.FmtOnly = st.IsOn;
            }
            if ((st.Options & SetOptions.NoBrowsetable) != 0)
            {
                s.Browse = st.IsOn;
            }
        }

        void Transaction(Action a)
        {
            if (!s.FmtOnly)
            {
                a();
                Done(StatementKind.Other, null);
            }
        }
    }
}
