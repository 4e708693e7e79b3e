// Part of the SQL Server stand-in: runs T-SQL batches, procedures and transactions on one shared
// in-memory SQLite database (requests are serialized by locking the engine).
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

class Session
{
    public Tds Out;
    public bool NoCount, Rpc;
    public object Identity, ErrMsg, ErrNum = 0L;
    public long RowCount, TranId;
    public List<string> Temps = new();
}

class Var { public SqlType T; public object V; public Var(SqlType t, object v) { T = t; V = Funcs.Conv(t, v); } }
class Ctx { public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase); public int Ret; public int Depth; }

partial class Engine
{
    readonly SqliteConnection db = new("Data Source=:memory:");
    readonly Dictionary<string, ProcedureStatementBody> procs = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, List<(string Name, string Type)>> cat = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, (string Col, string Type)> idents = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The transaction count and owner belong to the engine, not the session, so all sessions share
    /// one SQLite transaction on one connection; in SQL Server each session has its own
    /// transaction, and one session's BEGIN does not take in another's work.
    /// </summary>
    int tranCount; long tranIds; Session tranOwner;
    Session S; Ctx C;

    public Engine() { db.Open(); Funcs.Register(db); }

    // ---- entry points (the caller holds lock(this)) ----
    public void Load(string file)
    {
        var sql = File.ReadAllText(file); TSqlScript script = null;
        S = new Session { Out = new Tds(null) };
        try { script = Parse(sql); } catch (SqlErr e) { Console.Error.WriteLine($"{file}: {e.Message}"); Environment.Exit(1); }
        foreach (var b in script.Batches)
        {
            C = new Ctx();
            foreach (var st in b.Statements)
                try { Exec(st); S.Out.W = new Tw(); }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{file}: {Msg(e)}\n{sql.Substring(st.StartOffset, st.FragmentLength)}");
                    Environment.Exit(1);
                }
        }
    }

    public void Batch(Session s, string sql)
    {
        S = s; s.Rpc = false; C = new Ctx();
        // Batches split by GO run in one request here, and a RETURN ends all later ones; SQL
        // Server itself rejects GO, which only client tools split on.
        try { foreach (var b in Parse(sql).Batches) if (Run(b.Statements) == 3) break; s.Out.Done(Tds.DoneTok, 0, 0, 0); }
        catch (Exception e) { Err(e); s.Out.Done(Tds.DoneTok, 2, 0, 0); }
    }

    public void Rpc(Session s, byte[] d)
    {
        S = s; s.Rpc = true; C = new Ctx();
        try
        {
            var r = new BinaryReader(new MemoryStream(d)); r.ReadBytes(r.ReadInt32() - 4);
            int nl = r.ReadUInt16(); string name;
            // Of the procedures called by number, only sp_executesql is taken; SQL Server also
            // accepts the others, such as sp_prepare and sp_execute.
            if (nl == 0xFFFF) name = r.ReadUInt16() == 10 ? "sp_executesql" : throw new NotSupportedException("system procedure");
            else name = Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
            r.ReadUInt16();
            var ps = new List<(string Name, bool Out, SqlType T, object V)>();
            while (r.BaseStream.Position < d.Length)
            {
                int len = r.ReadByte(); if (len is 0x80 or 0xFF && ps.Count > 0) throw new NotSupportedException("batched RPC");
                var pn = Encoding.Unicode.GetString(r.ReadBytes(len * 2)); bool o = (r.ReadByte() & 1) != 0;
                var v = Tds.ReadParam(r, out var t); ps.Add((pn, o, t, v));
            }
            // Schema and brackets are dropped, so procedures are known by base name alone, whereas
            // SQL Server tells dbo.P apart from another schema's P.
            name = name.Split('.')[^1].Trim('[', ']');
            Dictionary<string, Var> vars; int ret = 0;
            if (Eq(name, "sp_executesql"))
            {
                foreach (var p in ps.Skip(2)) C.Vars[p.Name] = new Var(p.T, p.V);
                foreach (var b in Parse((string)ps[0].V).Batches) if (Run(b.Statements) == 3) break;
                vars = C.Vars;
            }
            else vars = Call(name, ps.Select(p => (p.Name == "" ? null : "@" + p.Name.TrimStart('@'), p.V)).ToList(), out ret);
            s.Out.ReturnStatus(ret);
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].Out && vars.TryGetValue("@" + ps[i].Name.TrimStart('@'), out var ov)) s.Out.ReturnValue(i, ps[i].Name, ov.T ?? ps[i].T, ov.V);
            s.Out.Done(Tds.DoneProc, 0, 0, 0);
        }
        catch (Exception e) { Err(e); s.Out.Done(Tds.DoneProc, 2, 0, 0); }
    }

    public void Tran(Session s, byte[] d)
    {
        S = s;
        try
        {
            var r = new BinaryReader(new MemoryStream(d)); r.ReadBytes(r.ReadInt32() - 4);
            switch (r.ReadUInt16())
            {
                case 5: Begin(); s.Out.TranEnv(8, s.TranId = ++tranIds); break;
                case 7: tranCount = Math.Min(tranCount, 1); Commit(); s.Out.TranEnv(9, s.TranId); break;
                case 8: Rollback(); s.Out.TranEnv(10, s.TranId); break;
                default: throw new NotSupportedException("distributed transactions");
            }
            s.Out.Done(Tds.DoneTok, 0, 0, 0);
        }
        catch (Exception e) { Err(e); s.Out.Done(Tds.DoneTok, 2, 0, 0); }
    }

    public void Reset(Session s, bool endTran = true)
    {
        if (endTran && tranOwner == s && tranCount > 0) Rollback();
        foreach (var t in s.Temps) NonQuery("DROP TABLE IF EXISTS temp." + Id(t));
        s.Temps.Clear(); s.NoCount = false; cat.Clear();
    }

    void Err(Exception e)
    {
        // Only four numbers come out of SQLite failures: any constraint failure other than NOT
        // NULL is numbered 2627, SQL Server's duplicate-key number, whatever the constraint was.
        var num = e is SqlErr se ? se.Number : e is SqliteException q ? (q.SqliteErrorCode == 19 ? (q.Message.Contains("NOT NULL") ? 515 : 2627) : q.Message.Contains("no such") ? 208 : 50000) : 50000;
        Console.Error.WriteLine($"error {num}: {Msg(e)}");
        S.Out.Error(num, Msg(e));
    }

    static string Msg(Exception e) => e is NotSupportedException ? "Not supported by the SQL Server stand-in: " + e.Message : e.Message;

    static TSqlScript Parse(string sql)
    {
        var f = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out var errs);
        if (errs.Count > 0) throw new SqlErr(102, $"Incorrect syntax near line {errs[0].Line}: {errs[0].Message}");
        return f;
    }

    // ---- SQLite helpers ----
    SqliteCommand Cmd(string sql)
    {
        var c = db.CreateCommand(); c.CommandText = sql;
        foreach (var n in used)
            c.Parameters.AddWithValue("@" + n, n switch
            {
                "__identity" => S.Identity, "__rowcount" => S.RowCount, "__errmsg" => S.ErrMsg, "__errnum" => S.ErrNum,
                _ => C.Vars.TryGetValue("@" + n, out var v) ? v.V : throw new SqlErr(137, $"Must declare the scalar variable \"@{n}\".")
            } ?? DBNull.Value);
        used.Clear();
        return c;
    }
    int NonQuery(string sql) { using var c = Cmd(sql); return c.ExecuteNonQuery(); }
    object Scalar(string sql) { using var c = Cmd(sql); var v = c.ExecuteScalar(); return v is DBNull ? null : v; }
    object Eval(ScalarExpression e) => Scalar("SELECT " + X(e));
    bool Truth(BooleanExpression b) => Convert.ToInt64(Scalar("SELECT CASE WHEN " + B(b) + " THEN 1 ELSE 0 END")) == 1;

    List<object[]> Query(string sql, out List<string> names)
    {
        using var c = Cmd(sql); using var r = c.ExecuteReader();
        names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToList();
        var rows = new List<object[]>();
        while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row.Select(v => v is DBNull ? null : v).ToArray()); }
        return rows;
    }

    List<(string Name, string Type)> Catalog(string table)
    {
        if (cat.TryGetValue(table, out var l)) return l;
        l = new();
        using var c = db.CreateCommand(); c.CommandText = "SELECT name, type FROM pragma_table_info(" + Lit(table) + ")";
        using (var r = c.ExecuteReader())
            while (r.Read()) l.Add((r.GetString(0), idents.TryGetValue(table, out var id) && Eq(id.Col, r.GetString(0)) ? id.Type : r.GetString(1)));
        return cat[table] = l;
    }

    bool ObjectExists(string name)
    {
        var n = name.Split('.')[^1].Trim('[', ']');
        return procs.ContainsKey(n) || Catalog(n).Count > 0;
    }

    void Done(int curCmd, long count) =>
        S.Out.Done(S.Rpc || C.Depth > 0 ? Tds.DoneInProc : Tds.DoneTok, S.NoCount && curCmd != 0xC1 ? 1 : 0x11, curCmd, count);

    // ---- statements ----
    int Run(IList<TSqlStatement> list) { foreach (var st in list) { var r = Exec(st); if (r != 0) return r; } return 0; }

    int Exec(TSqlStatement st)
    {
        switch (st)
        {
            case DeclareVariableStatement d:
                // Declaring a variable a second time silently replaces it here; SQL Server refuses
                // with error 134.
                foreach (var v in d.Declarations) { var t = SqlType.Parse(TypeName(v.DataType)); C.Vars[v.VariableName.Value] = new Var(t, v.Value != null ? Eval(v.Value) : null); }
                break;
            case DeclareTableVariableStatement dt:
                NonQuery("DROP TABLE IF EXISTS temp." + Id(dt.Body.VariableName.Value));
                CreateTable(dt.Body.VariableName.Value, dt.Body.Definition, true); break;
            case SetVariableStatement sv:
                var variable = C.Vars.TryGetValue(sv.Variable.Name, out var declared) ? declared : throw new SqlErr(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                // Only plain = assignment is taken; SQL Server also accepts compound forms such as
                // SET @x += 1.
                if (sv.AssignmentKind != AssignmentKind.Equals) throw new NotSupportedException("compound assignment");
                variable.V = Funcs.Conv(variable.T, Eval(sv.Expression)); break;
            case SelectStatement s: Select(s); break;
            case InsertStatement or UpdateStatement or DeleteStatement:
                var n = NonQuery(Dml(st));
                if (st is InsertStatement i && n > 0 && idents.ContainsKey(Target(i.InsertSpecification.Target))) S.Identity = Scalar("SELECT last_insert_rowid()");
                S.RowCount = n; Done(st is InsertStatement ? 0xC3 : st is UpdateStatement ? 0xC5 : 0xC4, n); break;
            case IfStatement f:
                if (Truth(f.Predicate)) return Exec(f.ThenStatement);
                return f.ElseStatement != null ? Exec(f.ElseStatement) : 0;
            case WhileStatement w:
                while (Truth(w.Predicate)) { var r = Exec(w.Statement); if (r == 1) break; if (r == 3) return 3; }
                break;
            case BreakStatement: return 1;
            case ContinueStatement: return 2;
            case BeginEndBlockStatement b: return Run(b.StatementList.Statements);
            case ReturnStatement ret: C.Ret = ret.Expression != null ? Convert.ToInt32(Eval(ret.Expression)) : 0; return 3;
            case ExecuteStatement e: ExecProc(e.ExecuteSpecification); break;
            case TryCatchStatement tc:
                try { return Run(tc.TryStatements.Statements); }
                catch (Exception ex) when (ex is SqlErr or SqliteException or FormatException or InvalidCastException or OverflowException)
                {
                    S.ErrMsg = ex.Message; S.ErrNum = (long)(ex is SqlErr se ? se.Number : 50000);
                    return Run(tc.CatchStatements.Statements);
                }
            case RaiseErrorStatement re:
                var msg = Funcs.Str(Eval(re.FirstParameter)); var args = re.OptionalParameters.Select(Eval).ToList(); int k = 0;
                // Each format specifier is replaced by its argument's text with flags and width
                // ignored, whereas SQL Server's RAISERROR applies them, so %5d with 42 gives "
                // 42" there and "42" here.
                msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*[sdiuxX]", m => k < args.Count ? Funcs.Str(args[k++]) : m.Value);
                // Severity 10 or below sends nothing to the client, while SQL Server returns such
                // a RAISERROR as an informational message.
                if (Convert.ToInt32(Eval(re.SecondParameter)) > 10) throw new SqlErr(50000, msg, Convert.ToInt32(Eval(re.ThirdParameter)));
                break;
            case ThrowStatement th:
                if (th.Message == null) throw new SqlErr(Convert.ToInt32(S.ErrNum), Funcs.Str(S.ErrMsg));
                throw new SqlErr(Convert.ToInt32(Eval(th.ErrorNumber)), Funcs.Str(Eval(th.Message)), Convert.ToInt32(Eval(th.State)));
            // Temp tables go into the one connection's temp schema, so a #table is visible to
            // every session, unlike SQL Server, where a # table is private to its session.
            case CreateTableStatement ct: CreateTable(ct.SchemaObjectName.BaseIdentifier.Value, ct.Definition, ct.SchemaObjectName.BaseIdentifier.Value.StartsWith('#')); break;
            case AlterTableAddTableElementStatement at:
                foreach (var cd in at.Definition.ColumnDefinitions) NonQuery("ALTER TABLE " + TName(at.SchemaObjectName) + " ADD COLUMN " + ColumnSql(cd, false));
                cat.Clear(); break;
            case ProcedureStatementBody p: Check(p.StatementList.Statements); procs[p.ProcedureReference.Name.BaseIdentifier.Value] = p; break;
            case CreateViewStatement cv: NonQuery("CREATE VIEW " + TName(cv.SchemaObjectName) + " AS " + Q(cv.SelectStatement.QueryExpression)); cat.Clear(); break;
            case DropTableStatement dt:
                foreach (var o in dt.Objects) { NonQuery("DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + TName(o)); idents.Remove(o.BaseIdentifier.Value); }
                cat.Clear(); break;
            case DropProcedureStatement dp: foreach (var o in dp.Objects) procs.Remove(o.BaseIdentifier.Value); break;
            case DropViewStatement dv: foreach (var o in dv.Objects) NonQuery("DROP VIEW " + (dv.IsIfExists ? "IF EXISTS " : "") + TName(o)); cat.Clear(); break;
            // TRUNCATE is a plain DELETE, which leaves the identity counter in sqlite_sequence as
            // it was; SQL Server's TRUNCATE TABLE resets identity to its seed.
            case TruncateTableStatement tt: NonQuery("DELETE FROM " + TName(tt.TableName)); break;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement: Rollback(); break;
            // Of the SET options in this statement form, only NOCOUNT has any effect here.
            case PredicateSetStatement ps: if ((ps.Options & SetOptions.NoCount) != 0) S.NoCount = ps.IsOn; break;
            case DbccStatement db when db.Command == DbccCommand.CheckIdent:
                if (db.Literals.Count > 2 || db.Literals.Any(l => Eq(l.Name, "RESEED")))
                {
                    var tn = Funcs.Str(Eval(db.Literals[0].Value)).Trim('[', ']').Split('.')[^1];
                    var seed = Eval(db.Literals[^1].Value);
                    NonQuery($"DELETE FROM sqlite_sequence WHERE name = {Lit(tn)} COLLATE NOCASE");
                    NonQuery($"INSERT INTO sqlite_sequence (name, seq) SELECT name, {Convert.ToInt64(seed)} FROM sqlite_master WHERE name = {Lit(tn)} COLLATE NOCASE");
                }
                break;
            // These are accepted and ignored: PRINT sends no message, SET ROWCOUNT limits no rows,
            // indexes, constraint changes and savepoints are not made, and DBCC other than
            // CHECKIDENT reseed does nothing, all of which SQL Server acts on.
            case SetOnOffStatement or SetRowCountStatement or SetCommandStatement or SetTransactionIsolationLevelStatement
                or UseStatement or PrintStatement or CreateIndexStatement or DropIndexStatement or AlterTableConstraintModificationStatement
                or DbccStatement or SaveTransactionStatement:
                break;
            default: throw new NotSupportedException(st.GetType().Name);
        }
        return 0;
    }

    // Translates every statement of a procedure body once, so unsupported T-SQL shows at CREATE time.
    void Check(IList<TSqlStatement> list)
    {
        foreach (var st in list)
        {
            switch (st)
            {
                case SelectStatement s: Q(s.QueryExpression); break;
                case InsertStatement or UpdateStatement or DeleteStatement: Dml(st); break;
                case IfStatement f: B(f.Predicate); Check(new[] { f.ThenStatement }); if (f.ElseStatement != null) Check(new[] { f.ElseStatement }); break;
                case WhileStatement w: B(w.Predicate); Check(new[] { w.Statement }); break;
                case BeginEndBlockStatement b: Check(b.StatementList.Statements); break;
                case TryCatchStatement tc: Check(tc.TryStatements.Statements); Check(tc.CatchStatements.Statements); break;
                case SetVariableStatement sv: X(sv.Expression); break;
            }
            used.Clear();
        }
    }

    static string Target(TableReference t) => t switch
    {
        NamedTableReference n => n.SchemaObject.BaseIdentifier.Value,
        VariableTableReference v => v.Variable.Name,
        _ => throw new NotSupportedException(t.GetType().Name)
    };

    string Where(WhereClause w) => w == null ? "" : " WHERE " + B(w.SearchCondition);

    string Dml(TSqlStatement st)
    {
        switch (st)
        {
            case InsertStatement ins:
                var sp = ins.InsertSpecification;
                var cols = sp.Columns.Count > 0 ? " (" + string.Join(", ", sp.Columns.Select(c => Id(Last(c.MultiPartIdentifier)))) + ")" : "";
                var src = sp.InsertSource switch
                {
                    ValuesInsertSource v when v.IsDefaultValues => "DEFAULT VALUES",
                    ValuesInsertSource v => "VALUES " + string.Join(", ", v.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(X)) + ")")),
                    SelectInsertSource s => Q(s.Select),
                    _ => throw new NotSupportedException(sp.InsertSource.GetType().Name)
                };
                return "INSERT INTO " + Id(Target(sp.Target)) + cols + " " + src;
            case UpdateStatement up:
                var u = up.UpdateSpecification; var tgt = Target(u.Target);
                var sets = string.Join(", ", u.SetClauses.Select(c => c is AssignmentSetClause a && a.Column != null && a.Variable == null
                    ? Id(Last(a.Column.MultiPartIdentifier)) + " = " + X(a.NewValue) : throw new NotSupportedException("SET clause")));
                if (u.FromClause == null) return "UPDATE " + Id(tgt) + " SET " + sets + Where(u.WhereClause);
                // UPDATE alias SET ... FROM t alias JOIN ...: the target leaves FROM, inner-join conditions go to WHERE.
                var parts = new List<TableReference>(); var conds = new List<string>();
                void Flat(TableReference t)
                {
                    if (t is QualifiedJoin j && j.QualifiedJoinType == QualifiedJoinType.Inner) { Flat(j.FirstTableReference); Flat(j.SecondTableReference); conds.Add(B(j.SearchCondition)); }
                    else parts.Add(t);
                }
                foreach (var t in u.FromClause.TableReferences) Flat(t);
                var me = parts.OfType<NamedTableReference>().FirstOrDefault(n => Eq(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, tgt))
                    ?? throw new NotSupportedException("UPDATE target not found in FROM");
                parts.Remove(me);
                if (u.WhereClause != null) conds.Add(B(u.WhereClause.SearchCondition));
                return "UPDATE " + From(me) + " SET " + sets + (parts.Count > 0 ? " FROM " + string.Join(", ", parts.Select(From)) : "") + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds) : "");
            case DeleteStatement de:
                var d = de.DeleteSpecification; var dt = Target(d.Target);
                if (d.FromClause == null) return "DELETE FROM " + Id(dt) + Where(d.WhereClause);
                var real = Scope(d.FromClause).FirstOrDefault(s => Eq(s.A, dt)).T ?? dt;
                return "DELETE FROM " + Id(real) + " WHERE rowid IN (SELECT " + Id(dt) + ".rowid FROM " + string.Join(", ", d.FromClause.TableReferences.Select(From)) + Where(d.WhereClause) + ")";
        }
        throw new NotSupportedException(st.GetType().Name);
    }

    void Select(SelectStatement s)
    {
        var q = s.QueryExpression;
        if (s.Into != null)
        {
            var name = s.Into.BaseIdentifier.Value; bool temp = name.StartsWith('#');
            NonQuery("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Id(name) + " AS " + Q(q));
            if (temp) S.Temps.Add(name);
            cat.Clear(); S.RowCount = Convert.ToInt64(Scalar("SELECT count(*) FROM " + Id(name))); Done(0xC3, S.RowCount);
            return;
        }
        var first = q; while (first is BinaryQueryExpression b) first = b.FirstQueryExpression;
        var sets = (first as QuerySpecification)?.SelectElements.OfType<SelectSetVariable>().ToList();
        var cols = sets?.Count > 0 ? null : Cols(q);
        var rows = Query(Q(q), out var names);
        S.RowCount = rows.Count;
        if (sets?.Count > 0)
        {
            if (rows.Count > 0)
                for (int i = 0; i < sets.Count; i++)
                {
                    var v = C.Vars.TryGetValue(sets[i].Variable.Name, out var vv) ? vv : throw new SqlErr(137, $"Must declare the scalar variable \"{sets[i].Variable.Name}\".");
                    v.V = Funcs.Conv(v.T, rows[^1][i]);
                }
            return;
        }
        if (cols != null && cols.Count != names.Count) cols = null;
        var types = names.Select((_, i) => cols?[i].T ?? Infer(rows, i)).ToList();
        var start = S.Out.W.Length;
        try
        {
            S.Out.ColMetadata(names.Select((nm, i) => cols?[i].Name ?? nm).ToList(), types);
            foreach (var r in rows) S.Out.Row(types, r);
        }
        catch { S.Out.W.SetLength(start); S.Out.W.Position = start; throw; }
        Done(0xC1, rows.Count);
    }

    static SqlType Infer(List<object[]> rows, int i)
    {
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        return vals.FirstOrDefault() switch
        {
            long => vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? new("int") : new("bigint"),
            double => new("float"),
            byte[] => new("varbinary"),
            _ => new("nvarchar", 0, 0, -1)
        };
    }

    string ColumnSql(ColumnDefinition c, bool identity)
    {
        var tn = TypeName(c.DataType); var t = SqlType.Parse(tn);
        if (identity) return Id(c.ColumnIdentifier.Value) + " INTEGER PRIMARY KEY AUTOINCREMENT";
        var s = Id(c.ColumnIdentifier.Value) + " " + tn.Replace("max", "-1").ToUpperInvariant();
        if (c.Constraints.OfType<NullableConstraintDefinition>().Any(n => !n.Nullable)) s += " NOT NULL";
        var u = c.Constraints.OfType<UniqueConstraintDefinition>().FirstOrDefault();
        if (u != null) s += u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE";
        if (c.DefaultConstraint != null) s += " DEFAULT (" + X(c.DefaultConstraint.Expression) + ")";
        if (tn is "timestamp" or "rowversion") s += " DEFAULT (trv())";
        // NOCASE folds only ASCII letters, so 'É' and 'é' differ here, while SQL Server's
        // case-insensitive collations treat them as equal.
        if (t?.IsString == true) s += " COLLATE NOCASE";
        used.Clear();
        return s;
    }

    void CreateTable(string name, TableDefinition def, bool temp)
    {
        var id = def.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
        var parts = def.ColumnDefinitions.Select(c => ColumnSql(c, c == id)).ToList();
        if (id != null) parts = parts.Select(p => p.Replace(" PRIMARY KEY", p.Contains("AUTOINCREMENT") ? " PRIMARY KEY" : "")).ToList();
        foreach (var u in def.TableConstraints.OfType<UniqueConstraintDefinition>())
        {
            var cols = u.Columns.Select(c => Last(c.Column.MultiPartIdentifier)).ToList();
            if (id != null && cols.Count == 1 && Eq(cols[0], id.ColumnIdentifier.Value)) continue;
            parts.Add((u.IsPrimaryKey && id == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Id)) + ")");
        }
        NonQuery("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Id(name) + " (" + string.Join(", ", parts) + ")");
        if (temp) S.Temps.Add(name);
        cat.Clear(); idents.Remove(name);
        if (id != null)
        {
            idents[name] = (id.ColumnIdentifier.Value, TypeName(id.DataType));
            // Only the seed is read; the identity increment is ignored and every identity steps by
            // 1, where SQL Server honours IDENTITY(1, 5) as 1, 6, 11.
            var seed = id.IdentityOptions.IdentitySeed != null ? Convert.ToInt64(Eval(id.IdentityOptions.IdentitySeed)) : 1;
            if (seed != 1) NonQuery($"INSERT INTO sqlite_sequence (name, seq) VALUES ({Lit(name)}, {seed - 1})");
        }
        foreach (var rv in def.ColumnDefinitions.Where(c => TypeName(c.DataType) is "timestamp" or "rowversion"))
            NonQuery($"CREATE TRIGGER {Id(name + "_rv")} AFTER UPDATE ON {Id(name)} BEGIN UPDATE {Id(name)} SET {Id(rv.ColumnIdentifier.Value)} = trv() WHERE rowid = NEW.rowid; END");
    }

    // ---- procedures ----
    void ExecProc(ExecuteSpecification spec)
    {
        if (spec.ExecutableEntity is not ExecutableProcedureReference pr) throw new NotSupportedException("EXEC of a string");
        var name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
        var args = pr.Parameters.Select(p => (p.Variable?.Name, Eval(p.ParameterValue))).ToList();
        var vars = Call(name, args, out var ret);
        var proc = procs[name];
        for (int i = 0; i < pr.Parameters.Count; i++)
        {
            var p = pr.Parameters[i];
            if (!p.IsOutput || p.ParameterValue is not VariableReference target) continue;
            var pn = p.Variable?.Name ?? proc.Parameters[i].VariableName.Value;
            C.Vars[target.Name].V = Funcs.Conv(C.Vars[target.Name].T, vars[pn].V);
        }
        if (spec.Variable != null) C.Vars[spec.Variable.Name].V = (long)ret;
    }

    Dictionary<string, Var> Call(string name, List<(string Name, object V)> args, out int ret)
    {
        if (!procs.TryGetValue(name, out var p)) throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        var ctx = new Ctx { Depth = C.Depth + 1 }; var given = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Count; i++)
        {
            var pp = args[i].Name == null ? (i < p.Parameters.Count ? p.Parameters[i] : null) : p.Parameters.FirstOrDefault(q => Eq(q.VariableName.Value, args[i].Name));
            if (pp == null) throw new SqlErr(8145, $"{args[i].Name ?? "Parameter"} is not a parameter for procedure {name}.");
            ctx.Vars[pp.VariableName.Value] = new Var(SqlType.Parse(TypeName(pp.DataType)), args[i].V); given.Add(pp.VariableName.Value);
        }
        foreach (var pp in p.Parameters.Where(q => !given.Contains(q.VariableName.Value)))
        {
            if (pp.Value == null && pp.Modifier != ParameterModifier.Output)
                throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{pp.VariableName.Value}', which was not supplied.");
            ctx.Vars[pp.VariableName.Value] = new Var(SqlType.Parse(TypeName(pp.DataType)), pp.Value != null ? Eval(pp.Value) : null);
        }
        var (oc, nc, temps) = (C, S.NoCount, S.Temps.Count); C = ctx;
        try { Run(p.StatementList.Statements); }
        finally
        {
            C = oc; S.NoCount = nc;
            foreach (var t in S.Temps.Skip(temps)) NonQuery("DROP TABLE IF EXISTS temp." + Id(t));
            S.Temps.RemoveRange(temps, S.Temps.Count - temps); cat.Clear();
        }
        ret = ctx.Ret;
        return ctx.Vars;
    }

    // ---- transactions (one SQLite transaction for the whole server) ----
    void Begin() { if (tranCount++ == 0) { NonQuery("BEGIN"); tranOwner = S; } }
    void Commit()
    {
        if (tranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount == 0) { NonQuery("COMMIT"); tranOwner = null; }
    }
    void Rollback()
    {
        if (tranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0; tranOwner = null; NonQuery("ROLLBACK");
    }
}
