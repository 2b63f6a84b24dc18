// SQL Server stand-in (not SQL Server): turns ScriptDom's T-SQL syntax tree into SQLite SQL.
// Every table name is qualified here (db..t -> "db"."t", #t -> temp."#t", @t -> its temp table), every
// column reference is bound to its source and gets a type, variables become bound parameters (@p0...).
// To add an expression form: one case in Scalar or Bool; a function: one case in Call (and, when SQLite
// lacks it, one line in SqliteFunctions). Anything not handled raises "stand-in does not support: ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>An emitted expression: its SQLite text, its type when known, the column it is when it is one.</summary>
    internal sealed class Ex
    {
        public string Sql;
        public TypeInfo Type;
        public Column Col;

        public Ex(string sql, TypeInfo type, Column col = null)
        {
            Sql = sql;
            Type = type;
            Col = col;
        }
    }

    /// <summary>A table, derived table or table variable of a FROM clause.</summary>
    internal sealed class Source
    {
        public string Alias;        // the name used in the SQLite text
        public string Exposed;      // the name T-SQL refers to it by (alias or table name)
        public string Db;           // the database of an unaliased table (for 3- and 4-part column names)
        public TableInfo Table;
        public List<Column> Columns;

        public Column Find(string name)
        {
            return Columns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class Scope
    {
        public Scope Parent;
        public List<Source> Sources = new List<Source>();
        public List<Column> Outputs;         // while ORDER BY is emitted: the select list and its aliases
        public List<string> OutputAliases;

        public Scope(Scope parent)
        {
            Parent = parent;
        }
    }

    internal sealed class Query
    {
        public string Sql;
        public List<Column> Columns = new List<Column>();
        public List<SelectSetVariable> Assign;   // SELECT @v = ...: the variables, one per column
    }

    /// <summary>A translated INSERT/UPDATE/DELETE and the table it changes.</summary>
    internal sealed class Dml
    {
        public string Sql;
        public TableInfo Table;
    }

    internal sealed class Translator
    {
        readonly Session s;
        readonly Frame f;
        public readonly List<object> Params = new List<object>();
        int aliasCount;

        public Translator(Session session, Frame frame)
        {
            s = session;
            f = frame;
        }

        public static string Q(string id)
        {
            return "\"" + id.Replace("\"", "\"\"") + "\"";
        }

        public static string Lit(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        public static SqlErrorException Unsupported(string what)
        {
            return new SqlErrorException("stand-in does not support: " + what, 50000);
        }

        internal static SqlErrorException Unsupported(TSqlFragment node)
        {
            return Unsupported(node.GetType().Name + " (" + Text(node) + ")");
        }

        /// <summary>The source text of a node.</summary>
        public static string Text(TSqlFragment node)
        {
            var sb = new StringBuilder();
            for (int i = node.FirstTokenIndex; i <= node.LastTokenIndex && i >= 0; i++)
            {
                sb.Append(node.ScriptTokenStream[i].Text);
            }
            return sb.ToString();
        }

        public string P(object value)
        {
            Params.Add(value);
            return "@p" + (Params.Count - 1);
        }

        // ---------------------------------------------------------------- names

        public TableInfo Table(SchemaObjectName n)
        {
            string display = string.Join(".", n.Identifiers.Select(i => i.Value));
            if (n.DatabaseIdentifier != null && n.SchemaIdentifier == null && n.Identifiers.Count >= 3)
            {
                display = n.DatabaseIdentifier.Value + ".." + n.BaseIdentifier.Value;
            }
            return Table(n.DatabaseIdentifier?.Value, n.SchemaIdentifier?.Value, n.BaseIdentifier.Value, display);
        }

        public TableInfo Table(string db, string schema, string name, string display)
        {
            TableInfo t = FindTable(db, schema, name);
            if (t == null)
            {
                throw new SqlErrorException("Invalid object name '" + display + "'.", 208);
            }
            return t;
        }

        /// <summary>A table by its parts (database may be null: the current one), or null.</summary>
        public TableInfo FindTable(string db, string schema, string name)
        {
            if (name.StartsWith("#"))
            {
                return s.Catalog.Table("temp", name);
            }
            string sch = s.Schema(db ?? f.Database);
            if (sch == null)
            {
                return null;
            }
            TableInfo t = s.Catalog.Table(sch, name) ?? View(sch, name);
            if (t == null && (schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) || schema.Equals("sys", StringComparison.OrdinalIgnoreCase)))
            {
                t = s.Catalog.Virtual(sch, sch, name);
            }
            return t;
        }

        /// <summary>A view: its SELECT translated in the view's own database, used as a derived table.</summary>
        TableInfo View(string schema, string name)
        {
            TableInfo t;
            if (s.Catalog.Views.TryGetValue(schema + "." + name, out t))
            {
                return t;
            }
            string text = s.Catalog.View(schema, name);
            if (text == null)
            {
                return null;
            }
            ViewStatementBody body = Interpreter.ViewOf(text);
            var tr = new Translator(s, new Frame(schema, null, f.Depth + 1));
            Query q = tr.Select(body.SelectStatement.QueryExpression, null, false, body.Columns.Count > 0);
            if (tr.Params.Count > 0 || body.SelectStatement.Into != null)
            {
                throw Unsupported("view " + name);
            }
            List<Column> cols = body.Columns.Count > 0 ? q.Columns.Select((c, i) => c.Renamed(body.Columns[i].Value)).ToList() : q.Columns.Select((c, i) => c.Name.Length == 0 ? c.Renamed("__c" + i) : c).ToList();
            string sql = body.Columns.Count > 0 ? "SELECT " + string.Join(", ", cols.Select((c, i) => Q("__c" + i) + " AS " + Q(c.Name))) + " FROM (" + q.Sql + ")" : q.Sql;
            t = new TableInfo { Schema = schema, Name = name, Display = "dbo." + name, Columns = cols, VirtualSql = sql };
            s.Catalog.Views[schema + "." + name] = t;
            return t;
        }

        public TableInfo TableVar(string name)
        {
            Variable v;
            if (!f.Vars.TryGetValue(name, out v) || v.TableName == null)
            {
                throw new SqlErrorException("Must declare the table variable \"" + name + "\".", 1087);
            }
            TableInfo t = s.Catalog.Table("temp", v.TableName);
            t.Display = name;
            return t;
        }

        /// <summary>The target of INSERT/UPDATE/DELETE and the name it is referred to by.</summary>
        public TableInfo Target(TableReference r, out string exposed)
        {
            switch (r)
            {
                case NamedTableReference n:
                    exposed = n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value;
                    TableInfo t = Table(n.SchemaObject);
                    if (t.VirtualSql != null)
                    {
                        throw Unsupported("changing " + t.Display);
                    }
                    return t;
                case VariableTableReference v:
                    exposed = v.Alias?.Value ?? v.Variable.Name;
                    return TableVar(v.Variable.Name);
                default:
                    throw Unsupported(r);
            }
        }

        Source AddSource(Scope sc, TableInfo t, string alias, string db)
        {
            string exposed = alias ?? t.Name;
            string sqlAlias = exposed;
            // SQL Server rejects two sources with the same exposed name (error 1013, as in FROM t,
            // t). Here the second one gets a numbered SQLite alias such as t_1 but keeps the same
            // Exposed name, so a qualified t.x binds to whichever one Match finds first.
            while (sc.Sources.Any(x => x.Alias.Equals(sqlAlias, StringComparison.OrdinalIgnoreCase)))
            {
                sqlAlias = exposed + "_" + (++aliasCount);
            }
            var src = new Source { Alias = sqlAlias, Exposed = exposed, Db = alias == null ? db : null, Table = t, Columns = t.Columns };
            sc.Sources.Add(src);
            return src;
        }

        /// <summary>The source a qualifier (table[, schema[, database]] as written) names in a scope.</summary>
        static Source Match(Scope sc, string table, string db)
        {
            foreach (Source src in sc.Sources)
            {
                if (src.Exposed.Equals(table, StringComparison.OrdinalIgnoreCase) && (db == null || src.Db == null || src.Db.Equals(db, StringComparison.OrdinalIgnoreCase)))
                {
                    return src;
                }
            }
            return null;
        }

        Ex ColumnRef(ColumnReferenceExpression c, Scope sc)
        {
            if (c.ColumnType != ColumnType.Regular || c.MultiPartIdentifier == null)
            {
                throw Unsupported(c);
            }
            IList<Identifier> ids = c.MultiPartIdentifier.Identifiers;
            string col = ids[ids.Count - 1].Value;
            if (ids.Count == 1)
            {
                for (Scope x = sc; x != null; x = x.Parent)
                {
                    if (x.Outputs != null)
                    {
                        int i = x.Outputs.FindIndex(o => o.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                        if (i >= 0)
                        {
                            return new Ex(Q(x.OutputAliases[i]), x.Outputs[i].Type, x.Outputs[i]);
                        }
                    }
                    Source hit = null;
                    Column hc = null;
                    foreach (Source src in x.Sources)
                    {
                        Column cc = src.Find(col);
                        if (cc != null)
                        {
                            if (hit != null)
                            {
                                throw new SqlErrorException("Ambiguous column name '" + col + "'.", 209);
                            }
                            hit = src;
                            hc = cc;
                        }
                    }
                    if (hit != null)
                    {
                        return new Ex(Q(hit.Alias) + "." + Q(hc.Name), hc.Type, hc);
                    }
                }
                throw new SqlErrorException("Invalid column name '" + col + "'.", 207);
            }
            string table = ids[ids.Count - 2].Value;
            string db = ids.Count >= 4 ? ids[ids.Count - 4].Value : null;
            for (Scope x = sc; x != null; x = x.Parent)
            {
                Source src = Match(x, table, db);
                if (src != null)
                {
                    Column cc = src.Find(col);
                    if (cc == null)
                    {
                        throw new SqlErrorException("Invalid column name '" + col + "'.", 207);
                    }
                    return new Ex(Q(src.Alias) + "." + Q(cc.Name), cc.Type, cc);
                }
            }
            throw new SqlErrorException("The multi-part identifier \"" + string.Join(".", ids.Select(i => i.Value)) + "\" could not be bound.", 4104);
        }

        // ---------------------------------------------------------------- queries

        /// <summary>A query. top: its rows go to the client (values read raw); ordinal: columns named __c0, __c1...</summary>
        public Query Select(QueryExpression q, Scope parent, bool top, bool ordinal = false)
        {
            switch (q)
            {
                case QuerySpecification qs:
                    return Spec(qs, parent, top, ordinal);
                case QueryParenthesisExpression p:
                    Query inner = Select(p.QueryExpression, parent, top, ordinal);
                    if (p.OrderByClause != null || p.OffsetClause != null)
                    {
                        inner.Sql = "SELECT * FROM (" + inner.Sql + ")" + CompoundOrder(p.OrderByClause, p.OffsetClause, inner.Columns, parent);
                    }
                    return inner;
                case BinaryQueryExpression b:
                    Query l = Member(b.FirstQueryExpression, parent, top, ordinal);
                    Query r = Member(b.SecondQueryExpression, parent, top, ordinal);
                    if (l.Columns.Count != r.Columns.Count)
                    {
                        throw new SqlErrorException("All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.", 205);
                    }
                    string op = b.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? " UNION " : b.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? " EXCEPT " : " INTERSECT ";
                    var res = new Query { Sql = l.Sql + op + (b.All ? "ALL " : "") + r.Sql };
                    for (int i = 0; i < l.Columns.Count; i++)
                    {
                        Column c = l.Columns[i];
                        TypeInfo t = Common(new[] { c.Type, r.Columns[i].Type });
                        res.Columns.Add(t == c.Type ? c : c.Renamed(c.Name).WithType(t));
                    }
                    res.Sql += CompoundOrder(b.OrderByClause, b.OffsetClause, res.Columns, parent);
                    return res;
                default:
                    throw Unsupported(q);
            }
        }

        Query Member(QueryExpression q, Scope parent, bool top, bool ordinal)
        {
            Query m = Select(q, parent, top, ordinal);
            var qs = q as QuerySpecification;
            if (qs == null || qs.OrderByClause != null || qs.TopRowFilter != null || qs.OffsetClause != null)
            {
                m.Sql = "SELECT * FROM (" + m.Sql + ")";
            }
            return m;
        }

        /// <summary>ORDER BY of a UNION: by position of the result column it names.</summary>
        string CompoundOrder(OrderByClause ob, OffsetClause off, List<Column> cols, Scope parent)
        {
            var sb = new StringBuilder();
            if (ob != null)
            {
                var terms = new List<string>();
                foreach (ExpressionWithSortOrder e in ob.OrderByElements)
                {
                    int pos;
                    if (e.Expression is IntegerLiteral il)
                    {
                        pos = int.Parse(il.Value);
                    }
                    else if (e.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null)
                    {
                        string name = cr.MultiPartIdentifier.Identifiers.Last().Value;
                        pos = cols.FindIndex(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) + 1;
                        if (pos == 0)
                        {
                            throw new SqlErrorException("ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.", 104);
                        }
                    }
                    else
                    {
                        throw Unsupported("ORDER BY expression of a UNION");
                    }
                    terms.Add(pos + (e.SortOrder == SortOrder.Descending ? " DESC" : ""));
                }
                sb.Append(" ORDER BY ").Append(string.Join(", ", terms));
            }
            if (off != null)
            {
                var sc = new Scope(parent);
                sb.Append(" LIMIT ").Append(off.FetchExpression != null ? Scalar(off.FetchExpression, sc).Sql : "-1").Append(" OFFSET ").Append(Scalar(off.OffsetExpression, sc).Sql);
            }
            return sb.ToString();
        }

        Query Spec(QuerySpecification qs, Scope parent, bool top, bool ordinal)
        {
            if (qs.ForClause != null || qs.WindowClause != null)
            {
                throw Unsupported("FOR / WINDOW clause");
            }
            var sc = new Scope(parent);
            string from = qs.FromClause == null ? null : From(qs.FromClause.TableReferences, sc);
            var q = new Query();
            var items = new List<string>();
            var aliases = new List<string>();
            foreach (SelectElement el in qs.SelectElements)
            {
                switch (el)
                {
                    case SelectStarExpression star:
                        foreach (Source src in StarSources(star, sc))
                        {
                            foreach (Column c in src.Columns)
                            {
                                Item(items, aliases, q, Q(src.Alias) + "." + Q(c.Name), c, top, ordinal);
                            }
                        }
                        break;
                    case SelectScalarExpression se:
                        Ex e = Scalar(se.Expression, sc);
                        string name = se.ColumnName?.Value ?? (e.Col != null && (se.Expression is ColumnReferenceExpression || se.Expression is ParenthesisExpression) ? e.Col.Name : "");
                        Column col = e.Col != null ? e.Col.Renamed(name) : new Column { Name = name, Type = e.Type };
                        Item(items, aliases, q, e.Sql, col, top, ordinal);
                        break;
                    case SelectSetVariable sv:
                        Ex v = Scalar(sv.Expression, sc);
                        if (q.Assign == null)
                        {
                            q.Assign = new List<SelectSetVariable>();
                        }
                        q.Assign.Add(sv);
                        Item(items, aliases, q, v.Sql, new Column { Type = v.Type }, top, true);
                        break;
                    default:
                        throw Unsupported(el);
                }
            }
            if (q.Assign != null && q.Assign.Count != items.Count)
            {
                throw new SqlErrorException("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 141);
            }
            var sb = new StringBuilder("SELECT ");
            if (qs.UniqueRowFilter == UniqueRowFilter.Distinct)
            {
                sb.Append("DISTINCT ");
            }
            sb.Append(string.Join(", ", items));
            if (from != null)
            {
                sb.Append(" FROM ").Append(from);
            }
            if (qs.WhereClause != null)
            {
                sb.Append(" WHERE ").Append(Where(qs.WhereClause, sc));
            }
            if (qs.GroupByClause != null)
            {
                var g = new List<string>();
                foreach (GroupingSpecification gs in qs.GroupByClause.GroupingSpecifications)
                {
                    if (!(gs is ExpressionGroupingSpecification eg) || qs.GroupByClause.All || qs.GroupByClause.GroupByOption != GroupByOption.None)
                    {
                        throw Unsupported(qs.GroupByClause);
                    }
                    g.Add(Scalar(eg.Expression, sc).Sql);
                }
                sb.Append(" GROUP BY ").Append(string.Join(", ", g));
            }
            if (qs.HavingClause != null)
            {
                sb.Append(" HAVING ").Append(Bool(qs.HavingClause.SearchCondition, sc));
            }
            if (qs.OrderByClause != null)
            {
                sc.Outputs = q.Columns;
                sc.OutputAliases = aliases;
                var terms = qs.OrderByClause.OrderByElements.Select(o => Scalar(o.Expression, sc).Sql + (o.SortOrder == SortOrder.Descending ? " DESC" : ""));
                sb.Append(" ORDER BY ").Append(string.Join(", ", terms));
                sc.Outputs = null;
            }
            if (qs.TopRowFilter != null)
            {
                bool all = qs.TopRowFilter.Percent && Text(qs.TopRowFilter.Expression).Trim('(', ')', ' ') == "100";
                if (qs.TopRowFilter.Percent && !all || qs.TopRowFilter.WithTies)
                {
                    throw Unsupported("TOP PERCENT / WITH TIES");
                }
                sb.Append(all ? "" : " LIMIT " + Scalar(qs.TopRowFilter.Expression, sc).Sql);
            }
            else if (qs.OffsetClause != null)
            {
                sb.Append(" LIMIT ").Append(qs.OffsetClause.FetchExpression != null ? Scalar(qs.OffsetClause.FetchExpression, sc).Sql : "-1");
                sb.Append(" OFFSET ").Append(Scalar(qs.OffsetClause.OffsetExpression, sc).Sql);
            }
            q.Sql = sb.ToString();
            return q;
        }

        static void Item(List<string> items, List<string> aliases, Query q, string sql, Column col, bool top, bool ordinal)
        {
            int n = items.Count;
            string alias = ordinal || col.Name.Length == 0 ? "__c" + n : col.Name;
            items.Add((top ? "+(" + sql + ")" : sql) + " AS " + Q(alias));
            aliases.Add(alias);
            q.Columns.Add(col);
        }

        IEnumerable<Source> StarSources(SelectStarExpression star, Scope sc)
        {
            if (star.Qualifier == null)
            {
                if (sc.Sources.Count == 0)
                {
                    throw new SqlErrorException("Must specify table to select from.", 263);
                }
                return sc.Sources;
            }
            IList<Identifier> ids = star.Qualifier.Identifiers;
            Source src = Match(sc, ids.Last().Value, ids.Count >= 3 ? ids[ids.Count - 3].Value : null);
            if (src == null)
            {
                throw new SqlErrorException("The column prefix '" + string.Join(".", ids.Select(i => i.Value)) + "' does not match with a table name or alias name used in the query.", 107);
            }
            return new[] { src };
        }

        public string Where(WhereClause w, Scope sc)
        {
            if (w.SearchCondition == null)
            {
                throw Unsupported("WHERE CURRENT OF");
            }
            return Bool(w.SearchCondition, sc);
        }

        public string From(IList<TableReference> refs, Scope sc)
        {
            return string.Join(", ", refs.Select(r => TableRef(r, sc)).ToList());
        }

        string TableRef(TableReference r, Scope sc)
        {
            switch (r)
            {
                case NamedTableReference n:
                {
                    TableInfo t = Table(n.SchemaObject);
                    Source src = AddSource(sc, t, n.Alias?.Value, n.SchemaObject.DatabaseIdentifier?.Value ?? (t.Schema == "temp" ? null : f.Database));
                    return (t.VirtualSql != null ? "(" + t.VirtualSql + ")" : t.SqlName) + " AS " + Q(src.Alias);
                }
                case VariableTableReference v:
                {
                    TableInfo t = TableVar(v.Variable.Name);
                    Source src = AddSource(sc, t, v.Alias?.Value ?? v.Variable.Name, null);
                    return t.SqlName + " AS " + Q(src.Alias);
                }
                case QualifiedJoin j:
                {
                    string a = TableRef(j.FirstTableReference, sc);
                    string b = TableRef(j.SecondTableReference, sc);
                    string kind;
                    switch (j.QualifiedJoinType)
                    {
                        case QualifiedJoinType.Inner: kind = " INNER JOIN "; break;
                        case QualifiedJoinType.LeftOuter: kind = " LEFT JOIN "; break;
                        case QualifiedJoinType.RightOuter: kind = " RIGHT JOIN "; break;
                        default: kind = " FULL JOIN "; break;
                    }
                    return a + kind + b + " ON " + Bool(j.SearchCondition, sc);
                }
                case UnqualifiedJoin u:
                {
                    if (u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin)
                    {
                        throw Unsupported(u.UnqualifiedJoinType.ToString());
                    }
                    return TableRef(u.FirstTableReference, sc) + " CROSS JOIN " + TableRef(u.SecondTableReference, sc);
                }
                case QueryDerivedTable d:
                {
                    string alias = d.Alias.Value;
                    Query q;
                    List<Column> cols;
                    if (d.Columns.Count > 0)
                    {
                        q = Select(d.QueryExpression, sc.Parent, false, true);
                        cols = q.Columns.Select((c, i) => c.Renamed(d.Columns[i].Value)).ToList();
                        q.Sql = "SELECT " + string.Join(", ", cols.Select((c, i) => Q("__c" + i) + " AS " + Q(c.Name))) + " FROM (" + q.Sql + ")";
                    }
                    else
                    {
                        q = Select(d.QueryExpression, sc.Parent, false);
                        cols = q.Columns.Select((c, i) => c.Name.Length == 0 ? c.Renamed("__c" + i) : c).ToList();
                    }
                    Source src = AddSource(sc, new TableInfo { Name = alias, Display = alias, Columns = cols }, alias, null);
                    return "(" + q.Sql + ") AS " + Q(src.Alias);
                }
                case JoinParenthesisTableReference p:
                    return "(" + TableRef(p.Join, sc) + ")";
                case SchemaObjectFunctionTableReference fr:   // an inline table-valued function: its SELECT, as a derived table
                {
                    string name = fr.SchemaObject.BaseIdentifier.Value;
                    FunctionStatementBody body = FunctionBody(fr.SchemaObject.DatabaseIdentifier?.Value, name, fr.Parameters, sc, out Dictionary<string, Ex> args);
                    if (!(body.ReturnType is SelectFunctionReturnType sr))
                    {
                        throw new SqlErrorException("The request for procedure '" + name + "' failed because '" + name + "' is a function object.", 2809);
                    }
                    Dictionary<string, Ex> outer = fnArgs;
                    fnArgs = args;
                    Query q;
                    try
                    {
                        q = Select(sr.SelectStatement.QueryExpression, sc.Parent, false);
                    }
                    finally
                    {
                        fnArgs = outer;
                    }
                    List<Column> cols = q.Columns.Select((c, i) => c.Name.Length == 0 ? c.Renamed("__c" + i) : c).ToList();
                    string alias = fr.Alias?.Value ?? name;
                    Source src = AddSource(sc, new TableInfo { Name = alias, Display = alias, Columns = cols }, alias, null);
                    return "(" + q.Sql + ") AS " + Q(src.Alias);
                }
                default:
                    throw Unsupported(r);
            }
        }

        // ---------------------------------------------------------------- expressions

        public Ex Scalar(ScalarExpression e, Scope sc)
        {
            switch (e)
            {
                case ColumnReferenceExpression c:
                    return ColumnRef(c, sc);
                case IntegerLiteral i:
                    long iv = long.Parse(i.Value, CultureInfo.InvariantCulture);
                    // SQL Server types an integer constant outside the int range as numeric
                    // (2147483648 is numeric(10,0)). Here it becomes bigint, so result types of
                    // arithmetic on such constants can differ.
                    return new Ex(iv.ToString(CultureInfo.InvariantCulture), iv >= int.MinValue && iv <= int.MaxValue ? TypeInfo.Int : TypeInfo.BigInt);
                case NumericLiteral n:
                    return new Ex(n.Value, DecimalOf(n.Value));
                case RealLiteral rl:
                    return new Ex(rl.Value, TypeInfo.Float);
                case MoneyLiteral m:
                    return new Ex(m.Value.TrimStart('$'), TypeInfo.Money);
                case StringLiteral str:
                    return new Ex(Lit(str.Value), TypeInfo.Parse((str.IsNational ? "nvarchar(" : "varchar(") + Math.Max(1, str.Value.Length) + ")"));
                case NullLiteral _:
                    return new Ex("NULL", null);
                case BinaryLiteral b:
                    string hex = b.Value.Substring(2);
                    return new Ex("X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'", TypeInfo.VarBinary);
                case VariableReference v when fnArgs != null && fnArgs.ContainsKey(v.Name):   // a parameter of a user function being inlined
                    return fnArgs[v.Name];
                case VariableReference v:
                    Variable var = f.Var(v.Name);
                    if (var.TableName != null)
                    {
                        throw new SqlErrorException("Must declare the scalar variable \"" + v.Name + "\".", 137);
                    }
                    return new Ex(P(var.Value), var.Type);
                case GlobalVariableExpression g when f.Vars.ContainsKey(g.Name):   // a variable or parameter named @@x
                    return new Ex(P(f.Vars[g.Name].Value), f.Vars[g.Name].Type);
                case GlobalVariableExpression g:
                    return Global(g.Name);
                case ParenthesisExpression p:
                    Ex pe = Scalar(p.Expression, sc);
                    return new Ex("(" + pe.Sql + ")", pe.Type, pe.Col);
                case UnaryExpression u:
                    Ex ue = Scalar(u.Expression, sc);
                    if (u.UnaryExpressionType == UnaryExpressionType.Positive)
                    {
                        return ue;
                    }
                    return new Ex((u.UnaryExpressionType == UnaryExpressionType.Negative ? "-(" : "~(") + ue.Sql + ")", ue.Type);
                case BinaryExpression be:
                    return Arith(be.BinaryExpressionType, Scalar(be.FirstExpression, sc), Scalar(be.SecondExpression, sc));
                case FunctionCall fc:
                    if (fc.CallTarget is MultiPartIdentifierCallTarget ct && fc.OverClause == null)
                    {
                        return UserFunction(ct.MultiPartIdentifier.Identifiers.Select(i => i.Value).ToList(), fc, sc);
                    }
                    if (fc.CallTarget != null || fc.OverClause != null)
                    {
                        throw Unsupported(fc);
                    }
                    return Call(fc.FunctionName.Value, fc.Parameters, fc.UniqueRowFilter == UniqueRowFilter.Distinct, sc);
                case LeftFunctionCall lf:
                    return Call("LEFT", lf.Parameters, false, sc);
                case RightFunctionCall rf:
                    return Call("RIGHT", rf.Parameters, false, sc);
                case CastCall cc:
                    return Cast(Scalar(cc.Parameter, sc), TypeOf(cc.DataType, 30), null);
                case ConvertCall cv:
                    return Cast(Scalar(cv.Parameter, sc), TypeOf(cv.DataType, 30), cv.Style == null ? null : Scalar(cv.Style, sc));
                case SearchedCaseExpression sce:
                {
                    var sb = new StringBuilder("CASE");
                    var types = new List<TypeInfo>();
                    foreach (SearchedWhenClause w in sce.WhenClauses)
                    {
                        Ex then = Scalar(w.ThenExpression, sc);
                        types.Add(then.Type);
                        sb.Append(" WHEN ").Append(Bool(w.WhenExpression, sc)).Append(" THEN ").Append(then.Sql);
                    }
                    return CaseEnd(sb, sce.ElseExpression, sc, types);
                }
                case SimpleCaseExpression sce:
                {
                    Ex input = Scalar(sce.InputExpression, sc);
                    var sb = new StringBuilder("CASE ").Append(Collated(input));
                    var types = new List<TypeInfo>();
                    foreach (SimpleWhenClause w in sce.WhenClauses)
                    {
                        Ex then = Scalar(w.ThenExpression, sc);
                        types.Add(then.Type);
                        sb.Append(" WHEN ").Append(Scalar(w.WhenExpression, sc).Sql).Append(" THEN ").Append(then.Sql);
                    }
                    return CaseEnd(sb, sce.ElseExpression, sc, types);
                }
                case CoalesceExpression co:
                {
                    List<Ex> xs = co.Expressions.Select(x => Scalar(x, sc)).ToList();
                    return new Ex("coalesce(" + string.Join(", ", xs.Select(x => x.Sql)) + (xs.Count == 1 ? ", NULL" : "") + ")", Common(xs.Select(x => x.Type)));
                }
                case NullIfExpression ni:
                {
                    Ex a = Scalar(ni.FirstExpression, sc);
                    return new Ex("nullif(" + a.Sql + ", " + Scalar(ni.SecondExpression, sc).Sql + ")", a.Type);
                }
                case IIfCall iif:
                {
                    Ex a = Scalar(iif.ThenExpression, sc);
                    Ex b = Scalar(iif.ElseExpression, sc);
                    // SQL Server types IIF like a CASE, by data type precedence over both
                    // branches. Here the THEN branch's type wins when it is known, so IIF(c, 1,
                    // 2.5) is int here but numeric in SQL Server.
                    return new Ex("CASE WHEN " + Bool(iif.Predicate, sc) + " THEN " + a.Sql + " ELSE " + b.Sql + " END", a.Type ?? b.Type);
                }
                case ScalarSubquery sq:
                {
                    Query q = Select(sq.QueryExpression, sc, false);
                    if (q.Columns.Count != 1)
                    {
                        throw new SqlErrorException("Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.", 116);
                    }
                    // SQL Server raises error 512 when such a subquery returns more than one row.
                    // SQLite takes the first row, so no error comes from here.
                    return new Ex("(" + q.Sql + ")", q.Columns[0].Type);
                }
                case ParameterlessCall pc:
                    if (pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp)
                    {
                        return new Ex("tsql('getdate')", TypeInfo.DateTime);
                    }
                    // Every parameterless call other than CURRENT_TIMESTAMP (USER, CURRENT_USER,
                    // SESSION_USER, SYSTEM_USER) gives 'dbo' here. In SQL Server, SYSTEM_USER
                    // gives the login name.
                    return new Ex("'dbo'", TypeInfo.Parse("sysname"));
                default:
                    throw Unsupported(e);
            }
        }

        Ex CaseEnd(StringBuilder sb, ScalarExpression elseExpr, Scope sc, List<TypeInfo> types)
        {
            if (elseExpr != null)
            {
                Ex el = Scalar(elseExpr, sc);
                types.Add(el.Type);
                sb.Append(" ELSE ").Append(el.Sql);
            }
            return new Ex(sb.Append(" END").ToString(), Common(types));
        }

        static TypeInfo DecimalOf(string literal)
        {
            string digits = literal.TrimStart('-', '+');
            int dot = digits.IndexOf('.');
            int scale = dot < 0 ? 0 : digits.Length - dot - 1;
            int precision = Math.Max(digits.Replace(".", "").TrimStart('0').Length, scale);
            return TypeInfo.Parse("decimal(" + Math.Max(1, Math.Min(38, precision)) + "," + scale + ")");
        }

        Ex Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": return new Ex(P(s.RowCount), TypeInfo.Int);
                case "@@ERROR": return new Ex(P((long)s.LastError), TypeInfo.Int);
                case "@@TRANCOUNT": return new Ex(P((long)s.TranCount), TypeInfo.Int);
                case "@@IDENTITY": return new Ex(P(s.LastIdentity), TypeInfo.Parse("numeric(38,0)"));
                case "@@SPID": return new Ex(P((long)s.Spid), TypeInfo.Parse("smallint"));
                // A fixed text here, where SQL Server returns its product, version and platform
                // description.
                case "@@VERSION": return new Ex(P("SQL Server stand-in on SQLite"), TypeInfo.NVarChar);
                case "@@SERVERNAME": return new Ex(P("STANDIN"), TypeInfo.NVarChar);
                // Always 7 here, the us_english default. SQL Server changes @@DATEFIRST with SET
                // DATEFIRST and with the session language.
                case "@@DATEFIRST": return new Ex("7", TypeInfo.Parse("tinyint"));
                default: throw Unsupported(name);
            }
        }

        static int Rank(TypeInfo t)
        {
            switch (t.Type)
            {
                case SqlType.Float: return 9;
                case SqlType.Real: return 8;
                case SqlType.Money: return 7;
                case SqlType.Decimal: return 6;
                case SqlType.BigInt: return 5;
                case SqlType.Int: return 4;
                case SqlType.SmallInt: return 3;
                case SqlType.TinyInt: return 2;
                default: return 1;
            }
        }

        /// <summary>The type of CASE, COALESCE or a UNION column: by SQL Server's precedence when the branches
        /// are numbers (bit when all are bit), else the first known one.</summary>
        static TypeInfo Common(IEnumerable<TypeInfo> types)
        {
            List<TypeInfo> known = types.Where(t => t != null).ToList();
            if (known.Count == 0 || !known.All(t => t.IsNumeric))
            {
                return known.FirstOrDefault();
            }
            if (known.All(t => t.Type == SqlType.Bit))
            {
                return known[0];
            }
            return known.Aggregate((x, y) => NumericResult(BinaryExpressionType.Add, x, y));
        }

        /// <summary>The type of a number op number (SQL Server's precedence; decimal scale roughly as it does).</summary>
        static TypeInfo NumericResult(BinaryExpressionType op, TypeInfo a, TypeInfo b)
        {
            TypeInfo hi = Rank(a) >= Rank(b) ? a : b;
            if (hi.Type != SqlType.Decimal && !(hi.Type == SqlType.Money && (a.Type == SqlType.Decimal || b.Type == SqlType.Decimal)))
            {
                return hi.Type == SqlType.Bit ? TypeInfo.Int : hi;
            }
            int sa = a.IsExact ? a.Scale : 0, sb = b.IsExact ? b.Scale : 0;
            int scale = op == BinaryExpressionType.Multiply ? sa + sb : op == BinaryExpressionType.Divide ? Math.Max(6, sa) : Math.Max(sa, sb);
            // SQL Server derives precision and scale from both operands' precision and scale. Here
            // precision is always 38 and the scale follows only the operand scales, capped at 20.
            // So decimal(10,2) * decimal(10,2) is decimal(38,4) here, where SQL Server gives
            // decimal(21,4).
            return TypeInfo.Parse("decimal(38," + Math.Min(scale, 20) + ")");
        }

        /// <summary>+ - * / % and bit operators. + joins strings or adds numbers: decided here when the types are
        /// known, else at run time by tsql('add').</summary>
        public Ex Arith(BinaryExpressionType op, Ex l, Ex r)
        {
            if (op == BinaryExpressionType.BitwiseAnd || op == BinaryExpressionType.BitwiseOr || op == BinaryExpressionType.BitwiseXor)
            {
                Coerce(ref l, ref r);
            }
            bool ls = l.Type?.IsString == true, rs = r.Type?.IsString == true;
            bool ln = l.Type?.IsNumeric == true, rn = r.Type?.IsNumeric == true;
            bool ld = l.Type?.Type == SqlType.DateTime, rd = r.Type?.Type == SqlType.DateTime;
            switch (op)
            {
                case BinaryExpressionType.Add:
                    if (ls && rs)
                    {
                        int len = l.Type.Length > 0 && r.Type.Length > 0 ? l.Type.Length + r.Type.Length : -1;
                        return new Ex("(" + l.Sql + " || " + r.Sql + ")", len > 0 && len <= 4000 ? TypeInfo.Parse("nvarchar(" + len + ")") : TypeInfo.NVarChar);
                    }
                    if (ld && (rn || r.Type == null) || rd && (ln || l.Type == null))
                    {
                        return new Ex("tsql('dateadd', 'day', " + (ld ? r.Sql : l.Sql) + ", " + (ld ? l.Sql : r.Sql) + ")", TypeInfo.DateTime);
                    }
                    if (ln && rn)
                    {
                        return new Ex("(" + l.Sql + " + " + r.Sql + ")", NumericResult(op, l.Type, r.Type));
                    }
                    return new Ex("tsql('add', " + l.Sql + ", " + r.Sql + ")", ln ? l.Type : rn ? r.Type : ls ? l.Type : rs ? r.Type : null);
                case BinaryExpressionType.Subtract:
                    if (ld && (rn || r.Type == null))
                    {
                        return new Ex("tsql('dateadd', 'day', -(" + r.Sql + "), " + l.Sql + ")", TypeInfo.DateTime);
                    }
                    break;
                case BinaryExpressionType.Divide:
                    if (ln && rn && !(l.Type.IsInteger && r.Type.IsInteger))
                    {
                        return new Ex("(CAST(" + l.Sql + " AS REAL) / " + r.Sql + ")", NumericResult(op, l.Type, r.Type));
                    }
                    break;
                case BinaryExpressionType.BitwiseXor:
                    return new Ex("((" + l.Sql + " | " + r.Sql + ") - (" + l.Sql + " & " + r.Sql + "))", ln && rn ? NumericResult(op, l.Type, r.Type) : null);
            }
            string sym;
            switch (op)
            {
                case BinaryExpressionType.Subtract: sym = " - "; break;
                case BinaryExpressionType.Multiply: sym = " * "; break;
                case BinaryExpressionType.Divide: sym = " / "; break;
                case BinaryExpressionType.Modulo: sym = " % "; break;
                case BinaryExpressionType.BitwiseAnd: sym = " & "; break;
                case BinaryExpressionType.BitwiseOr: sym = " | "; break;
                default: throw Unsupported(op.ToString());
            }
            return new Ex("(" + l.Sql + sym + r.Sql + ")", ln && rn ? NumericResult(op, l.Type, r.Type) : ln ? l.Type : rn ? r.Type : null);
        }

        static string Collated(Ex e)
        {
            return e.Type?.IsString == true || e.Type?.Type == SqlType.UniqueIdentifier ? "(" + e.Sql + ") COLLATE NOCASE" : e.Sql;
        }

        /// <summary>Makes two sides comparable as SQL Server would: a string against a number is read as a number,
        /// a string against a date as a date.</summary>
        static void Coerce(ref Ex l, ref Ex r)
        {
            if (l.Type == null || r.Type == null)
            {
                return;
            }
            if (l.Type.IsNumeric && r.Type.IsString)
            {
                // SQL Server converts the string to the number's type and fails with a conversion
                // error on text such as 'abc'. SQLite's CAST to NUMERIC never fails and turns such
                // text into 0, so n = 'abc' matches rows where n is 0.
                r = new Ex("CAST(" + r.Sql + " AS NUMERIC)", l.Type);
            }
            else if (r.Type.IsNumeric && l.Type.IsString)
            {
                l = new Ex("CAST(" + l.Sql + " AS NUMERIC)", r.Type);
            }
            else if (l.Type.Type == SqlType.DateTime && r.Type.IsString)
            {
                r = new Ex("tsql('convert', " + r.Sql + ", 'datetime', NULL, NULL)", l.Type);
            }
            else if (r.Type.Type == SqlType.DateTime && l.Type.IsString)
            {
                l = new Ex("tsql('convert', " + l.Sql + ", 'datetime', NULL, NULL)", r.Type);
            }
            else if (l.Type.IsNumeric || r.Type.IsNumeric)
            {
                l = BinaryAsInt(l);   // x = 0x800: the constant is the integer its bytes spell
                r = BinaryAsInt(r);
            }
        }

        static string Compare(Ex l, string op, Ex r)
        {
            Coerce(ref l, ref r);
            bool text = l.Type?.IsString == true || r.Type?.IsString == true || l.Type?.Type == SqlType.UniqueIdentifier || r.Type?.Type == SqlType.UniqueIdentifier;
            // Unlike SQL Server, NOCASE comparison does not ignore trailing spaces: 'a' = 'a ' is
            // true in SQL Server but false here.
            return "(" + (text ? "(" + l.Sql + ") COLLATE NOCASE" : l.Sql) + op + r.Sql + ")";
        }

        public string Bool(BooleanExpression b, Scope sc)
        {
            switch (b)
            {
                case BooleanComparisonExpression c:
                {
                    string op;
                    switch (c.ComparisonType)
                    {
                        case BooleanComparisonType.Equals: op = " = "; break;
                        case BooleanComparisonType.GreaterThan: op = " > "; break;
                        case BooleanComparisonType.LessThan: op = " < "; break;
                        case BooleanComparisonType.GreaterThanOrEqualTo: op = " >= "; break;
                        case BooleanComparisonType.LessThanOrEqualTo: op = " <= "; break;
                        case BooleanComparisonType.NotEqualToBrackets:
                        case BooleanComparisonType.NotEqualToExclamation: op = " <> "; break;
                        case BooleanComparisonType.NotLessThan: op = " >= "; break;
                        case BooleanComparisonType.NotGreaterThan: op = " <= "; break;
                        default: throw Unsupported(c);
                    }
                    return Compare(Scalar(c.FirstExpression, sc), op, Scalar(c.SecondExpression, sc));
                }
                case BooleanBinaryExpression bb:
                    return "(" + Bool(bb.FirstExpression, sc) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression, sc) + ")";
                case BooleanNotExpression n:
                    return "(NOT " + Bool(n.Expression, sc) + ")";
                case BooleanParenthesisExpression p:
                    return "(" + Bool(p.Expression, sc) + ")";
                case BooleanIsNullExpression isn:
                    return "(" + Scalar(isn.Expression, sc).Sql + (isn.IsNot ? " IS NOT NULL)" : " IS NULL)");
                case InPredicate ip:
                {
                    Ex x = Scalar(ip.Expression, sc);
                    string list = ip.Subquery != null ? Select(ip.Subquery.QueryExpression, sc, false).Sql : string.Join(", ", ip.Values.Select(v => Scalar(v, sc).Sql).ToList());
                    return "(" + Collated(x) + (ip.NotDefined ? " NOT IN (" : " IN (") + list + "))";
                }
                case LikePredicate lp:
                {
                    string call = "tsql('like', " + Scalar(lp.FirstExpression, sc).Sql + ", " + Scalar(lp.SecondExpression, sc).Sql + (lp.EscapeExpression != null ? ", " + Scalar(lp.EscapeExpression, sc).Sql : "") + ")";
                    return lp.NotDefined ? "(NOT " + call + ")" : "(" + call + " = 1)";
                }
                case BooleanTernaryExpression t:
                {
                    Ex x = Scalar(t.FirstExpression, sc), lo = Scalar(t.SecondExpression, sc), hi = Scalar(t.ThirdExpression, sc);
                    Ex x2 = x;
                    Coerce(ref x, ref lo);
                    Coerce(ref x2, ref hi);
                    return "(" + Collated(x) + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ") + lo.Sql + " AND " + hi.Sql + ")";
                }
                case ExistsPredicate ep:
                    return "EXISTS (" + Select(ep.Subquery.QueryExpression, sc, false).Sql + ")";
                default:
                    throw Unsupported(b);
            }
        }

        /// <summary>CAST/CONVERT: tsql('convert', value, 'target type', style, 'source type').</summary>
        public Ex Cast(Ex x, TypeInfo to, Ex style)
        {
            return new Ex("tsql('convert', " + x.Sql + ", " + Lit(to.Name) + ", " + (style?.Sql ?? "NULL") + ", " + (x.Type != null ? Lit(x.Type.Name) : "NULL") + ")", to);
        }

        /// <summary>A T-SQL data type; defaultLength for (n)char/(n)varchar/(var)binary without one (1 in
        /// declarations, 30 in CAST/CONVERT, none for columns).</summary>
        public static TypeInfo TypeOf(DataTypeReference dt, int defaultLength)
        {
            string name;
            string args = "";
            switch (dt)
            {
                case SqlDataTypeReference sd:
                    name = sd.SqlDataTypeOption.ToString().ToLowerInvariant();
                    args = string.Join(",", sd.Parameters.Select(p => p is MaxLiteral ? "max" : p.Value));
                    break;
                case UserDataTypeReference ud:
                    name = ud.Name.BaseIdentifier.Value.ToLowerInvariant();
                    break;
                default:
                    throw Unsupported(dt);
            }
            if (args.Length == 0 && defaultLength > 0 && (name.EndsWith("char") || name.EndsWith("binary")))
            {
                args = defaultLength.ToString(CultureInfo.InvariantCulture);
            }
            TypeInfo t = TypeInfo.Parse(args.Length > 0 ? name + "(" + args + ")" : name);
            if (t == null)
            {
                throw Unsupported("data type " + name);
            }
            return t;
        }

        string Tsql(string fn, params Ex[] args)
        {
            return "tsql('" + fn + "'" + string.Concat(args.Select(a => ", " + a.Sql)) + ")";
        }

        /// <summary>The T-SQL built-in functions.</summary>
        Ex Call(string name, IList<ScalarExpression> ps, bool distinct, Scope sc)
        {
            string n = name.ToUpperInvariant();
            if (n == "COUNT" || n == "COUNT_BIG")
            {
                TypeInfo ct = n == "COUNT" ? TypeInfo.Int : TypeInfo.BigInt;
                if (ps.Count == 1 && ps[0] is ColumnReferenceExpression star && star.ColumnType == ColumnType.Wildcard)
                {
                    return new Ex("COUNT(*)", ct);
                }
                return new Ex("COUNT(" + (distinct ? "DISTINCT " : "") + Arg(ps, 0, 1, n, sc).Sql + ")", ct);
            }
            if (n == "DATEPART" || n == "DATEADD" || n == "DATEDIFF" || n == "DATENAME")
            {
                if (ps.Count < 2)
                {
                    throw new SqlErrorException("The " + n.ToLowerInvariant() + " function requires " + (n == "DATEPART" ? 2 : 3) + " argument(s).", 174);
                }
                string part = Lit(TsqlFunction.Part(ps[0] is ColumnReferenceExpression pc ? pc.MultiPartIdentifier.Identifiers[0].Value : ps[0] is StringLiteral sl ? sl.Value : Text(ps[0])));
                var rest = ps.Skip(1).Select(p => Scalar(p, sc)).ToList();
                switch (n)
                {
                    case "DATEPART": return new Ex("tsql('datepart', " + part + ", " + rest[0].Sql + ")", TypeInfo.Int);
                    case "DATEADD": return new Ex("tsql('dateadd', " + part + ", " + rest[0].Sql + ", " + rest[1].Sql + ")", TypeInfo.DateTime);
                    case "DATEDIFF": return new Ex("tsql('datediff', " + part + ", " + rest[0].Sql + ", " + rest[1].Sql + ")", TypeInfo.Int);
                    default: throw Unsupported("DATENAME");
                }
            }
            if (n == "OBJECT_ID")
            {
                return ObjectId(ps, sc);
            }
            if (n == "INDEX_COL")
            {
                return IndexCol(ps, sc);
            }
            List<Ex> a = ps.Select(p => Scalar(p, sc)).ToList();
            string d = distinct ? "DISTINCT " : "";
            switch (n)
            {
                case "SUM":
                    Need(a, 1, 1, n);
                    return new Ex("SUM(" + d + a[0].Sql + ")", SumType(a[0].Type));
                case "AVG":
                    Need(a, 1, 1, n);
                    TypeInfo at = SumType(a[0].Type);
                    // SQL Server types AVG over decimal(p,s) as decimal(38, max(s,6)). Here the
                    // declared scale is always 6, so a scale-8 column averages to a type with two
                    // fewer decimals.
                    return new Ex(at != null && at.IsInteger ? "CAST(AVG(" + d + a[0].Sql + ") AS INTEGER)" : "AVG(" + d + a[0].Sql + ")", at != null && at.Type == SqlType.Decimal ? TypeInfo.Parse("decimal(38,6)") : at ?? TypeInfo.Float);
                case "MIN":
                case "MAX":
                    Need(a, 1, 1, n);
                    return new Ex(n + "(" + d + a[0].Sql + ")", a[0].Type);
                case "ISNULL":
                    Need(a, 2, 2, n);
                    Ex second = a[0].Type != null && a[1].Type != null && a[0].Type.Type != a[1].Type.Type ? Cast(a[1], a[0].Type, null) : a[1];
                    return new Ex("ifnull(" + a[0].Sql + ", " + second.Sql + ")", a[0].Type ?? a[1].Type);
                case "LEN":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql("len", a[0]), TypeInfo.Int);
                case "DATALENGTH":
                    Need(a, 1, 1, n);
                    return new Ex("tsql('datalength', " + a[0].Sql + ", " + (a[0].Type?.Unicode == false ? 0 : 1) + ")", TypeInfo.Int);
                case "LEFT":
                case "RIGHT":
                    Need(a, 2, 2, n);
                    return new Ex(Tsql(n.ToLowerInvariant(), a[0], a[1]), Str(a[0].Type));
                case "SUBSTRING":
                    Need(a, 3, 3, n);
                    return new Ex(Tsql("substring", a[0], a[1], a[2]), Str(a[0].Type));
                case "CHARINDEX":
                    Need(a, 2, 3, n);
                    return new Ex(Tsql("charindex", a.ToArray()), TypeInfo.Int);
                case "QUOTENAME":
                    Need(a, 1, 1, n);
                    // SQL Server's QUOTENAME also takes a quote character as a second argument and
                    // returns NULL for input longer than 128 characters. Here exactly one argument
                    // is accepted, and input of any length is bracketed.
                    return new Ex("('[' || replace(" + a[0].Sql + ", ']', ']]') || ']')", TypeInfo.Parse("nvarchar(258)"));
                case "REPLACE":
                    Need(a, 3, 3, n);
                    return new Ex(Tsql("replace", a[0], a[1], a[2]), TypeInfo.NVarChar);
                case "UPPER":
                case "LOWER":
                case "REVERSE":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql(n.ToLowerInvariant(), a[0]), Str(a[0].Type));
                case "LTRIM":
                case "RTRIM":
                case "TRIM":
                    Need(a, 1, 1, n);
                    return new Ex(n.ToLowerInvariant() + "(" + a[0].Sql + ", ' ')", Str(a[0].Type));
                case "REPLICATE":
                    Need(a, 2, 2, n);
                    return new Ex(Tsql("replicate", a[0], a[1]), TypeInfo.NVarChar);
                case "SPACE":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql("space", a[0]), TypeInfo.NVarChar);
                case "STR":
                    Need(a, 1, 3, n);
                    return new Ex(Tsql("str", a.ToArray()), TypeInfo.NVarChar);
                case "ABS":
                    Need(a, 1, 1, n);
                    return new Ex("abs(" + a[0].Sql + ")", a[0].Type);
                case "ROUND":
                    Need(a, 2, 3, n);
                    return new Ex(Tsql("round", a.ToArray()), a[0].Type);
                case "FLOOR":
                case "CEILING":
                case "SIGN":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql(n.ToLowerInvariant(), a[0]), a[0].Type?.Type == SqlType.Decimal ? TypeInfo.Parse("decimal(38,0)") : a[0].Type);
                case "POWER":
                    Need(a, 2, 2, n);
                    return new Ex(Tsql("power", a[0], a[1]), a[0].Type);
                case "SQRT":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql("sqrt", a[0]), TypeInfo.Float);
                case "GETDATE":
                case "SYSDATETIME":
                case "CURRENT_TIMESTAMP":
                    Need(a, 0, 0, n);
                    // SQL Server types SYSDATETIME as datetime2(7). Here all three calls are typed
                    // datetime.
                    return new Ex("tsql('getdate')", TypeInfo.DateTime);
                case "YEAR":
                case "MONTH":
                case "DAY":
                    Need(a, 1, 1, n);
                    return new Ex("tsql('datepart', '" + n.ToLowerInvariant() + "', " + a[0].Sql + ")", TypeInfo.Int);
                case "NEWID":
                    Need(a, 0, 0, n);
                    return new Ex("tsql('newid')", TypeInfo.Guid);
                case "OBJECTPROPERTY":
                    Need(a, 2, 2, n);
                    return new Ex(Tsql("objectproperty", a[0], a[1]), TypeInfo.Int);
                case "SCOPE_IDENTITY":
                    Need(a, 0, 0, n);
                    // In SQL Server, SCOPE_IDENTITY differs from @@IDENTITY when a trigger inserts
                    // into another identity table. Here both read the same session value.
                    return new Ex(P(s.LastIdentity), TypeInfo.Parse("numeric(38,0)"));
                case "ISNUMERIC":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql("isnumeric", a[0]), TypeInfo.Int);
                case "ASCII":
                    Need(a, 1, 1, n);
                    return new Ex(Tsql("ascii", a[0]), TypeInfo.Int);
                case "CHAR":
                case "NCHAR":
                    Need(a, 1, 1, n);
                    // SQL Server's CHAR returns char(1) and NCHAR returns nchar(1). Here both are
                    // typed nchar(1).
                    return new Ex(Tsql("char", a[0]), TypeInfo.Parse("nchar(1)"));
                case "DB_NAME":
                    Need(a, 0, 0, n);
                    // SQL Server's DB_NAME also takes a database id. Here only the no-argument
                    // form is accepted, and it gives the database of the current frame.
                    return new Ex(P(f.Database), TypeInfo.Parse("sysname"));
                case "ERROR_MESSAGE":
                case "ERROR_NUMBER":
                case "ERROR_SEVERITY":
                case "ERROR_STATE":
                    Need(a, 0, 0, n);
                    return new Ex(P(s.Interpreter.ErrorInfo(n)), n == "ERROR_MESSAGE" ? TypeInfo.NVarChar : TypeInfo.Int);
                case "USER_NAME":
                case "SUSER_SNAME":
                    // The arguments are neither counted nor translated, and the result is always
                    // 'dbo'. SQL Server's SUSER_SNAME gives a login name, and USER_NAME(id) gives
                    // the user with that id.
                    return new Ex("'dbo'", TypeInfo.Parse("sysname"));
                default:
                    throw Unsupported("function " + name);
            }
        }

        /// <summary>A user scalar function ([db.]schema.name(args)), inlined: the expression its one RETURN returns, with its parameters bound to the arguments, as its return type.</summary>
        Ex UserFunction(List<string> parts, FunctionCall fc, Scope sc)
        {
            string name = fc.FunctionName.Value;
            string schema = s.Schema(parts.Count > 1 ? parts[0] : f.Database);
            string text = schema == null ? null : s.Catalog.Function(schema, name);
            if (text == null)
            {
                throw new SqlErrorException("Cannot find either column \"" + parts.Last() + "\" or the user-defined function or aggregate \"" + string.Join(".", parts) + "." + name + "\", or the name is ambiguous.", 4121);
            }
            FunctionStatementBody body = Interpreter.FunctionOf(text);
            Dictionary<string, Ex> args = BindArguments(body, name, fc.Parameters, sc);
            Dictionary<string, Ex> outer = fnArgs;
            fnArgs = args;
            try
            {
                return Cast(Scalar(Interpreter.FunctionReturn(body), sc), TypeOf(((ScalarFunctionReturnType)body.ReturnType).DataType, 1), null);
            }
            finally
            {
                fnArgs = outer;
            }
        }

        /// <summary>An inline table-valued function's definition ([db.]name), with its parameters bound to the arguments (translated here, as their types convert them).</summary>
        FunctionStatementBody FunctionBody(string db, string name, IList<ScalarExpression> ps, Scope sc, out Dictionary<string, Ex> args)
        {
            string schema = s.Schema(db ?? f.Database);
            string text = schema == null ? null : s.Catalog.Function(schema, name);
            if (text == null)
            {
                throw new SqlErrorException("Invalid object name '" + name + "'.", 208);
            }
            FunctionStatementBody body = Interpreter.FunctionOf(text);
            args = BindArguments(body, name, ps, sc);
            return body;
        }

        /// <summary>A user function's parameters bound to the arguments of its call (translated here, as their types convert them).</summary>
        Dictionary<string, Ex> BindArguments(FunctionStatementBody body, string name, IList<ScalarExpression> ps, Scope sc)
        {
            if (ps.Count != body.Parameters.Count)
            {
                throw ps.Count > body.Parameters.Count
                    ? new SqlErrorException("Procedure or function " + name + " has too many arguments specified.", 8144)
                    : new SqlErrorException("An insufficient number of arguments were supplied for the procedure or function " + name + ".", 313);
            }
            var args = new Dictionary<string, Ex>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < ps.Count; i++)
            {
                args[body.Parameters[i].VariableName.Value] = Cast(Scalar(ps[i], sc), TypeOf(body.Parameters[i].DataType, 1), null);
            }
            return args;
        }

        /// <summary>The arguments of the user function being inlined, by parameter name, or null.</summary>
        Dictionary<string, Ex> fnArgs;

        Ex Arg(IList<ScalarExpression> ps, int min, int max, string name, Scope sc)
        {
            Need(ps, min, max, name);
            return Scalar(ps[0], sc);
        }

        static void Need<T>(IList<T> a, int min, int max, string name)
        {
            if (a.Count < min || a.Count > max)
            {
                throw new SqlErrorException("The " + name.ToLowerInvariant() + " function requires " + (min == max ? min.ToString() : min + " to " + max) + " argument(s).", 174);
            }
        }

        static TypeInfo Str(TypeInfo t)
        {
            return t != null && t.IsString ? t : TypeInfo.NVarChar;
        }

        static TypeInfo SumType(TypeInfo t)
        {
            if (t == null)
            {
                return null;
            }
            switch (t.Type)
            {
                // SQL Server rejects SUM and AVG over bit ("operand data type bit is invalid").
                // Here bit is summed as int.
                case SqlType.TinyInt: case SqlType.SmallInt: case SqlType.Int: case SqlType.Bit: return TypeInfo.Int;
                case SqlType.Decimal: return TypeInfo.Parse("decimal(38," + t.Scale + ")");
                case SqlType.Real: return TypeInfo.Float;
                default: return t;
            }
        }

        /// <summary>OBJECT_ID('name'[, 'type']): looked up now, so it becomes a constant (or NULL).</summary>
        Ex ObjectId(IList<ScalarExpression> ps, Scope sc)
        {
            Need(ps, 1, 2, "OBJECT_ID");
            string name = ConstText(ps[0]);
            string kind = ps.Count > 1 ? ConstText(ps[1])?.Trim().ToUpperInvariant() : null;
            long? id = name == null ? null : ObjectIdOf(name, kind);
            return new Ex(id.HasValue ? id.Value.ToString(CultureInfo.InvariantCulture) : "NULL", TypeInfo.Int);
        }

        /// <summary>INDEX_COL('table', indid, keyno): the keyno-th column of the table's primary key, which sysindexes shows as index 1; looked up now.</summary>
        Ex IndexCol(IList<ScalarExpression> ps, Scope sc)
        {
            Need(ps, 3, 3, "INDEX_COL");
            List<string> parts = Engine.SplitName(ConstText(ps[0]) ?? "");
            string sch = s.Schema(parts.Count >= 3 && parts[parts.Count - 3].Length > 0 ? parts[parts.Count - 3] : f.Database);
            List<object[]> keys = sch == null ? new List<object[]>() : s.Rows("SELECT name, pk FROM pragma_table_info(@p0, @p1) WHERE pk > 0 ORDER BY pk", new object[] { parts[parts.Count - 1], sch });
            string whens = string.Concat(keys.Select(k => " WHEN " + k[1] + " THEN " + Lit((string)k[0])));
            return new Ex(keys.Count == 0 ? "NULL" : "(CASE WHEN " + Scalar(ps[1], sc).Sql + " = 1 THEN CASE " + Scalar(ps[2], sc).Sql + whens + " END END)", TypeInfo.Parse("sysname"));
        }

        public long? ObjectIdOf(string name, string kind)
        {
            List<string> parts = Engine.SplitName(name);
            string obj = parts[parts.Count - 1];
            string db = parts.Count >= 3 && parts[parts.Count - 3].Length > 0 ? parts[parts.Count - 3] : null;
            if (obj.StartsWith("#"))
            {
                return s.Catalog.Table("temp", obj) != null && kind != "P" ? TsqlFunction.ObjectId("tempdb", obj, 1) : (long?)null;
            }
            string sch = s.Schema(db ?? f.Database);
            if (sch == null)
            {
                return null;
            }
            if ((kind == null || kind == "U") && s.Catalog.Table(sch, obj) != null)
            {
                return TsqlFunction.ObjectId(sch, s.Catalog.Table(sch, obj).Name, 1);
            }
            if ((kind == null || kind == "P") && s.Catalog.Procedure(sch, obj) != null)
            {
                return TsqlFunction.ObjectId(sch, obj, 2);
            }
            if ((kind == null || kind == "V") && s.Catalog.View(sch, obj) != null)
            {
                return TsqlFunction.ObjectId(sch, obj, 3);
            }
            if ((kind == null || kind == "F") && s.Catalog.ForeignKey(sch, obj) != null)
            {
                return TsqlFunction.ObjectId(sch, obj, 0);
            }
            // SQL Server's OBJECT_ID also finds functions, triggers and other object kinds, such
            // as 'FN' or 'TR'. Here only tables, procedures, views and foreign keys are found; any
            // other kind gives NULL.
            return null;
        }

        string ConstText(ScalarExpression e)
        {
            switch (e)
            {
                case StringLiteral sl: return sl.Value;
                case VariableReference v: return f.Var(v.Name).Value == null ? null : SqlConv.ToText(f.Var(v.Name).Value, null, -1);
                case NullLiteral _: return null;
                default: throw Unsupported("OBJECT_ID of " + Text(e));
            }
        }

        // ---------------------------------------------------------------- changes

        /// <summary>A value for a column: converted when SQLite would not store it as SQL Server does.</summary>
        public static string Fit(Ex e, Column col)
        {
            TypeInfo t = col.Type;
            if (t == null)
            {
                return e.Sql;
            }
            bool normal = t.Type == SqlType.DateTime || t.Type == SqlType.Bit || t.Type == SqlType.UniqueIdentifier || t.IsExact;
            if (!normal || e.Type != null && e.Type.Type == t.Type && (!t.IsExact || e.Type.Scale <= t.Scale) || e.Sql == "NULL")
            {
                return e.Sql;
            }
            return "tsql('convert', " + e.Sql + ", " + Lit(t.Name) + ", NULL, " + (e.Type != null ? Lit(e.Type.Name) : "NULL") + ")";
        }

        static string DefaultOf(Column c)
        {
            return c.Default != null ? "(" + c.Default + ")" : "NULL";
        }

        static Column Col(TableInfo t, IList<Identifier> ids)
        {
            string name = ids[ids.Count - 1].Value;
            Column c = t.Find(name);
            if (c == null)
            {
                throw new SqlErrorException("Invalid column name '" + name + "'.", 207);
            }
            return c;
        }

        public Dml Insert(InsertSpecification ins)
        {
            if (ins.OutputClause != null || ins.OutputIntoClause != null || ins.TopRowFilter != null)
            {
                throw Unsupported("INSERT with OUTPUT or TOP");
            }
            string exposed;
            TableInfo t = Target(ins.Target, out exposed);
            List<Column> cols = ins.Columns.Count > 0 ? ins.Columns.Select(c => Col(t, c.MultiPartIdentifier.Identifiers)).ToList() : t.Columns.Where(c => !c.IsIdentity).ToList();
            string head = "INSERT INTO " + t.SqlName + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ")";
            switch (ins.InsertSource)
            {
                case ValuesInsertSource v when v.IsDefaultValues:
                    return new Dml { Table = t, Sql = "INSERT INTO " + t.SqlName + " DEFAULT VALUES" };
                case ValuesInsertSource v:
                    var rows = new List<string>();
                    var sc = new Scope(null);
                    foreach (RowValue row in v.RowValues)
                    {
                        if (row.ColumnValues.Count != cols.Count)
                        {
                            throw new SqlErrorException(row.ColumnValues.Count > cols.Count
                                ? "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement."
                                : "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", row.ColumnValues.Count > cols.Count ? 110 : 109);
                        }
                        rows.Add("(" + string.Join(", ", row.ColumnValues.Select((x, i) => x is DefaultLiteral ? DefaultOf(cols[i]) : Fit(Scalar(x, sc), cols[i])).ToList()) + ")");
                    }
                    // SQL Server allows at most 1000 row values in one VALUES clause (error
                    // 10738). No such check is made here.
                    return new Dml { Table = t, Sql = head + " VALUES " + string.Join(", ", rows) };
                case SelectInsertSource si:
                    Query q = Select(si.Select, null, false, true);
                    if (q.Columns.Count != cols.Count)
                    {
                        throw new SqlErrorException("The select list for the INSERT statement contains " + (q.Columns.Count > cols.Count ? "more" : "fewer") + " items than the insert list. The number of SELECT values must match the number of INSERT columns.", q.Columns.Count > cols.Count ? 121 : 120);
                    }
                    return new Dml { Table = t, Sql = head + " SELECT " + string.Join(", ", cols.Select((c, i) => Fit(new Ex(Q("__c" + i), q.Columns[i].Type), c))) + " FROM (" + q.Sql + ")" };
                default:
                    throw Unsupported(ins.InsertSource);
            }
        }

        /// <summary>The source of UPDATE/DELETE ... FROM that the target names (by alias or table name), or null.</summary>
        static Source TargetSource(Scope sc, TableReference target)
        {
            if (target is NamedTableReference n && n.Alias == null && n.SchemaObject.DatabaseIdentifier == null)
            {
                string name = n.SchemaObject.BaseIdentifier.Value;
                Source named = sc.Sources.Find(x => x.Table != null && x.Table.VirtualSql == null && x.Exposed.Equals(name, StringComparison.OrdinalIgnoreCase));
                // A table that FROM names once, under an alias, is the target too (as SQL Server takes it).
                List<Source> same = sc.Sources.FindAll(x => x.Table != null && x.Table.VirtualSql == null && x.Table.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                return named ?? (same.Count == 1 ? same[0] : null);
            }
            if (target is VariableTableReference v)
            {
                return sc.Sources.Find(x => x.Exposed.Equals(v.Variable.Name, StringComparison.OrdinalIgnoreCase));
            }
            return null;
        }

        /// <summary>UPDATE; with FROM it becomes UPDATE ... FROM (SELECT rowid, new values FROM ...) matched on rowid.</summary>
        public Dml Update(UpdateSpecification u)
        {
            if (u.OutputClause != null || u.OutputIntoClause != null)
            {
                throw Unsupported("UPDATE with OUTPUT");
            }
            var sc = new Scope(null);
            string from = null;
            Source src = null;
            if (u.FromClause != null)
            {
                from = From(u.FromClause.TableReferences, sc);
                src = TargetSource(sc, u.Target);
            }
            if (from == null && u.Target is NamedTableReference vn && ViewQuery(vn) is QuerySpecification vq)
            {
                return UpdateView(u, vn, vq);
            }
            if (src == null)
            {
                string exposed;
                TableInfo tt = Target(u.Target, out exposed);
                src = AddSource(sc, tt, exposed, null);
                if (from != null)
                {
                    from = tt.SqlName + " AS " + Q(src.Alias) + ", " + from;
                }
            }
            TableInfo t = src.Table;
            var names = new List<string>();
            var values = new List<string>();
            foreach (SetClause set in u.SetClauses)
            {
                var a = set as AssignmentSetClause;
                if (a == null || a.Column == null || a.Variable != null)
                {
                    throw Unsupported(set);
                }
                Column c = Col(t, a.Column.MultiPartIdentifier.Identifiers);
                names.Add(Q(c.Name));
                if (a.NewValue is DefaultLiteral)
                {
                    values.Add(DefaultOf(c));
                    continue;
                }
                Ex v = Scalar(a.NewValue, sc);
                if (a.AssignmentKind != AssignmentKind.Equals)
                {
                    v = Arith(Compound(a.AssignmentKind), new Ex(Q(src.Alias) + "." + Q(c.Name), c.Type, c), v);
                }
                values.Add(Fit(v, c));
            }
            string where = u.WhereClause != null ? " WHERE " + Where(u.WhereClause, sc) : "";
            string limit = u.TopRowFilter != null ? " LIMIT " + Scalar(u.TopRowFilter.Expression, sc).Sql : "";
            if (from == null)
            {
                return new Dml { Table = t, Sql = "UPDATE " + t.SqlName + " AS " + Q(src.Alias) + " SET " + string.Join(", ", names.Select((x, i) => x + " = " + values[i])) + where + limit };
            }
            return new Dml { Table = t, Sql = "UPDATE " + t.SqlName + " AS \"__u\" SET " + string.Join(", ", names.Select((x, i) => x + " = \"__f\".\"__v" + i + "\""))
                + " FROM (SELECT " + Q(src.Alias) + ".rowid AS \"__rid\"" + string.Concat(values.Select((x, i) => ", " + x + " AS \"__v" + i + "\"")) + " FROM " + from + where + limit + ") AS \"__f\""
                + " WHERE \"__u\".rowid = \"__f\".\"__rid\"" };
        }

        static Ex BinaryAsInt(Ex e)
        {
            return e.Type?.Type == SqlType.VarBinary && e.Sql.StartsWith("X'") ? new Ex(Convert.ToInt64(e.Sql.Substring(2, e.Sql.Length - 3), 16).ToString(CultureInfo.InvariantCulture), TypeInfo.BigInt) : e;
        }

        /// <summary>The one SELECT of a view of the current database that a name refers to, or null.</summary>
        QuerySpecification ViewQuery(NamedTableReference n)
        {
            string sch = n.SchemaObject.DatabaseIdentifier == null ? s.Schema(f.Database) : null;
            string text = sch == null || s.Catalog.Table(sch, n.SchemaObject.BaseIdentifier.Value) != null ? null : s.Catalog.View(sch, n.SchemaObject.BaseIdentifier.Value);
            return text == null ? null : Interpreter.ViewOf(text).SelectStatement.QueryExpression as QuerySpecification;
        }

        /// <summary>
        /// UPDATE of a view whose columns are columns of its tables: the one table that the SET columns
        /// come from is changed, in the rows the view shows (matched on rowid), as SQL Server does.
        /// </summary>
        Dml UpdateView(UpdateSpecification u, NamedTableReference n, QuerySpecification vq)
        {
            TableInfo vt = Table(n.SchemaObject);
            var vsc = new Scope(null);
            string vfrom = From(vq.FromClause.TableReferences, vsc);
            var cols = new List<Ex>();
            foreach (SelectElement e in vq.SelectElements)
            {
                if (!(e is SelectScalarExpression se && se.Expression is ColumnReferenceExpression))
                {
                    throw Unsupported("changing the view " + vt.Display + ", whose columns are not all columns of its tables");
                }
                cols.Add(Scalar(se.Expression, vsc));
            }
            Source owner = null;
            var sets = new List<AssignmentSetClause>();
            var targets = new List<Column>();
            foreach (SetClause set in u.SetClauses)
            {
                var a = set as AssignmentSetClause;
                if (a == null || a.Column == null || a.Variable != null || a.AssignmentKind != AssignmentKind.Equals || u.TopRowFilter != null)
                {
                    throw Unsupported(set);
                }
                Column c = cols[vt.Columns.IndexOf(Col(vt, a.Column.MultiPartIdentifier.Identifiers))].Col;
                Source o = vsc.Sources.Find(x => x.Table != null && x.Table.VirtualSql == null && x.Columns.Contains(c));
                if (o == null || owner != null && o != owner)
                {
                    throw new SqlErrorException("View or function '" + vt.Display + "' is not updatable because the modification affects multiple base tables.", 4405);
                }
                owner = o;
                sets.Add(a);
                targets.Add(c);
            }
            string inner = "SELECT " + Q(owner.Alias) + ".rowid AS \"__rid\"" + string.Concat(cols.Select((c, i) => ", " + c.Sql + " AS " + Q(vt.Columns[i].Name)))
                + " FROM " + vfrom + (vq.WhereClause != null ? " WHERE " + Where(vq.WhereClause, vsc) : "");
            var sc = new Scope(null);
            Source vs = AddSource(sc, new TableInfo { Schema = vt.Schema, Name = vt.Name, Display = vt.Display, Columns = vt.Columns, VirtualSql = inner }, n.Alias?.Value ?? vt.Name, null);
            List<string> values = sets.Select((a, i) => Fit(Scalar(a.NewValue, sc), targets[i])).ToList();
            string where = u.WhereClause != null ? " WHERE " + Where(u.WhereClause, sc) : "";
            return new Dml { Table = owner.Table, Sql = "UPDATE " + owner.Table.SqlName + " AS \"__u\" SET " + string.Join(", ", targets.Select((c, i) => Q(c.Name) + " = \"__f\".\"__v" + i + "\""))
                + " FROM (SELECT " + Q(vs.Alias) + ".\"__rid\" AS \"__rid\"" + string.Concat(values.Select((x, i) => ", " + x + " AS \"__v" + i + "\"")) + " FROM (" + inner + ") AS " + Q(vs.Alias) + where + ") AS \"__f\""
                + " WHERE \"__u\".rowid = \"__f\".\"__rid\"" };
        }

        public static BinaryExpressionType Compound(AssignmentKind k)
        {
            switch (k)
            {
                case AssignmentKind.AddEquals: return BinaryExpressionType.Add;
                case AssignmentKind.SubtractEquals: return BinaryExpressionType.Subtract;
                case AssignmentKind.MultiplyEquals: return BinaryExpressionType.Multiply;
                case AssignmentKind.DivideEquals: return BinaryExpressionType.Divide;
                case AssignmentKind.ModEquals: return BinaryExpressionType.Modulo;
                default: throw Unsupported("assignment " + k);
            }
        }

        /// <summary>DELETE; with FROM it becomes DELETE ... WHERE rowid IN (SELECT rowid FROM ...).</summary>
        public Dml Delete(DeleteSpecification d)
        {
            if (d.OutputClause != null || d.OutputIntoClause != null)
            {
                throw Unsupported("DELETE with OUTPUT");
            }
            var sc = new Scope(null);
            string exposed;
            if (d.FromClause == null)
            {
                TableInfo only = Target(d.Target, out exposed);
                Source os = AddSource(sc, only, exposed, null);
                return new Dml { Table = only, Sql = "DELETE FROM " + only.SqlName + " AS " + Q(os.Alias) + (d.WhereClause != null ? " WHERE " + Where(d.WhereClause, sc) : "")
                    + (d.TopRowFilter != null ? " LIMIT " + Scalar(d.TopRowFilter.Expression, sc).Sql : "") };
            }
            string from = From(d.FromClause.TableReferences, sc);
            Source src = TargetSource(sc, d.Target);
            if (src == null)
            {
                TableInfo tt = Target(d.Target, out exposed);
                src = AddSource(sc, tt, exposed, null);
                from = tt.SqlName + " AS " + Q(src.Alias) + ", " + from;
            }
            return new Dml { Table = src.Table, Sql = "DELETE FROM " + src.Table.SqlName + " WHERE rowid IN (SELECT " + Q(src.Alias) + ".rowid FROM " + from
                + (d.WhereClause != null ? " WHERE " + Where(d.WhereClause, sc) : "") + (d.TopRowFilter != null ? " LIMIT " + Scalar(d.TopRowFilter.Expression, sc).Sql : "") + ")" };
        }

        // ---------------------------------------------------------------- tables

        /// <summary>CREATE TABLE for SQLite. The SQL Server type names stay the declared types; an IDENTITY column becomes
        /// INTEGER PRIMARY KEY AUTOINCREMENT (its real type goes to __identity), a primary key beside it UNIQUE.</summary>
        public string CreateTable(string sqlName, TableDefinition def, out Column identity, out long seed)
        {
            identity = null;
            seed = 1;
            var pk = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ConstraintDefinition c in def.TableConstraints)
            {
                if (c is UniqueConstraintDefinition u && u.IsPrimaryKey)
                {
                    foreach (ColumnWithSortOrder cs in u.Columns)
                    {
                        pk.Add(cs.Column.MultiPartIdentifier.Identifiers.Last().Value);
                    }
                }
            }
            var parts = new List<string>();
            bool hasIdentity = def.ColumnDefinitions.Any(c => c.IdentityOptions != null);
            foreach (ColumnDefinition cd in def.ColumnDefinitions)
            {
                string sql = ColumnSql(cd, pk.Contains(cd.ColumnIdentifier.Value), hasIdentity, out Column id, out long s0);
                if (id != null)
                {
                    identity = id;
                    seed = s0;
                }
                parts.Add(sql);
            }
            foreach (ConstraintDefinition c in def.TableConstraints)
            {
                if (c is UniqueConstraintDefinition u)
                {
                    var names = u.Columns.Select(cs => Q(cs.Column.MultiPartIdentifier.Identifiers.Last().Value)).ToList();
                    if (!(u.IsPrimaryKey && identity != null && names.Count == 1 && names[0].Equals(Q(identity.Name), StringComparison.OrdinalIgnoreCase)))
                    {
                        // a named key keeps its name (CONSTRAINT "PK_X"), for the duplicate key error (Session.Map)
                        parts.Add((u.ConstraintIdentifier != null ? "CONSTRAINT " + Q(u.ConstraintIdentifier.Value) + " " : "")
                            + (u.IsPrimaryKey && !hasIdentity ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", names) + ")");
                    }
                }
            }
            return "CREATE TABLE " + sqlName + " (" + string.Join(", ", parts) + ")";
        }

        public string ColumnSql(ColumnDefinition cd, bool inPrimaryKey, bool tableHasIdentity, out Column identity, out long seed)
        {
            identity = null;
            seed = 1;
            if (cd.ComputedColumnExpression != null)
            {
                throw Unsupported("computed column " + cd.ColumnIdentifier.Value);
            }
            TypeInfo type = TypeOf(cd.DataType, 0);
            string name = Q(cd.ColumnIdentifier.Value);
            if (cd.IdentityOptions != null)
            {
                if (cd.IdentityOptions.IdentityIncrement != null && Text(cd.IdentityOptions.IdentityIncrement).Trim() != "1")
                {
                    throw Unsupported("IDENTITY increment other than 1");
                }
                if (cd.IdentityOptions.IdentitySeed != null)
                {
                    seed = long.Parse(Text(cd.IdentityOptions.IdentitySeed).Trim(), CultureInfo.InvariantCulture);
                }
                identity = new Column { Name = cd.ColumnIdentifier.Value, Type = type, IsIdentity = true };
                // SQL Server's IDENTITY is neither unique nor a key unless declared so. Here it is
                // SQLite's INTEGER PRIMARY KEY, so duplicate identity values are always refused,
                // and a declared PRIMARY KEY on other columns becomes UNIQUE.
                return name + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL";
            }
            bool notNull = inPrimaryKey, primary = false, unique = false;
            ScalarExpression dflt = cd.DefaultConstraint?.Expression;
            foreach (ConstraintDefinition c in cd.Constraints)
            {
                switch (c)
                {
                    case NullableConstraintDefinition nc:
                        notNull |= !nc.Nullable;
                        break;
                    case UniqueConstraintDefinition uc:
                        notNull |= uc.IsPrimaryKey;
                        primary |= uc.IsPrimaryKey && !tableHasIdentity;
                        unique |= !uc.IsPrimaryKey || tableHasIdentity;
                        break;
                    case DefaultConstraintDefinition dc:
                        dflt = dc.Expression;
                        break;
                }
            }
            notNull &= !type.RowVersion;   // filled by a trigger right after the insert
            var sb = new StringBuilder(name).Append(' ').Append(type.Name);
            if (type.IsString || type.Type == SqlType.UniqueIdentifier)
            {
                // NOCASE folds only the ASCII letters, where SQL Server's case-insensitive
                // collations fold all letters. So É and é compare unequal here.
                sb.Append(" COLLATE NOCASE");
            }
            if (notNull)
            {
                sb.Append(" NOT NULL");
            }
            if (dflt != null)
            {
                sb.Append(" DEFAULT (").Append(Constant(dflt)).Append(')');
            }
            if (primary)
            {
                sb.Append(" PRIMARY KEY");
            }
            if (unique)
            {
                sb.Append(" UNIQUE");
            }
            return sb.ToString();
        }

        /// <summary>A default value: a constant, getdate() or newid(), in SQLite's own terms.</summary>
        string Constant(ScalarExpression e)
        {
            while (e is ParenthesisExpression p)
            {
                e = p.Expression;
            }
            if (e is FunctionCall fc && fc.Parameters.Count == 0)
            {
                switch (fc.FunctionName.Value.ToUpperInvariant())
                {
                    // SQL Server's datetime keeps about a three-hundredth of a second, with
                    // milliseconds ending in 0, 3 or 7. This default stores SQLite's local time
                    // with any three millisecond digits.
                    case "GETDATE": return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
                    case "NEWID": return "upper(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(6)))";
                }
            }
            if (e is ParameterlessCall)
            {
                return "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
            }
            int before = Params.Count;
            Ex x = Scalar(e, new Scope(null));
            if (Params.Count != before || x.Sql.Contains("tsql("))
            {
                throw Unsupported("default " + Text(e));
            }
            return x.Sql;
        }
    }

    internal static class ColumnExtensions
    {
        public static Column WithType(this Column c, TypeInfo t)
        {
            c.Type = t;
            return c;
        }
    }
}
