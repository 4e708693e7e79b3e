// Part of the SQL Server stand-in: translates the T-SQL syntax tree (ScriptDom) into SQLite SQL,
// and infers the T-SQL type of result columns.
using Microsoft.SqlServer.TransactSql.ScriptDom;

partial class Engine
{
    readonly HashSet<string> used = new();   // parameters referenced by the SQL being built
    const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    static string Id(string n) => "\"" + n + "\"";
    static string Last(MultiPartIdentifier m) => m.Identifiers[^1].Value;
    /// <summary>
    /// Schema and database parts are dropped, so dbo.T and any other schema's T name the same
    /// table; SQL Server keeps them apart.
    /// </summary>
    static string TName(SchemaObjectName n) => Id(n.BaseIdentifier.Value);
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    string Var(string name) { var n = name.TrimStart('@').ToLowerInvariant(); used.Add(n); return "@" + n; }

    static string TypeName(DataTypeReference t) => t switch
    {
        SqlDataTypeReference s => s.SqlDataTypeOption.ToString().ToLowerInvariant() +
            (s.Parameters.Count > 0 ? "(" + string.Join(",", s.Parameters.Select(p => p.Value)) + ")" : ""),
        _ => t.Name.BaseIdentifier.Value
    };

    string Q(QueryExpression q)
    {
        switch (q)
        {
            case QueryParenthesisExpression p: return Q(p.QueryExpression) + Order(q);
            case BinaryQueryExpression b:
                var op = b.BinaryQueryExpressionType switch { BinaryQueryExpressionType.Union => b.All ? " UNION ALL " : " UNION ", BinaryQueryExpressionType.Except => " EXCEPT ", _ => " INTERSECT " };
                return Q(b.FirstQueryExpression) + op + Q(b.SecondQueryExpression) + Order(q);
            case QuerySpecification s:
                var sql = "SELECT " + (s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", s.SelectElements.Select(e => e switch
                {
                    SelectScalarExpression x => X(x.Expression) + (x.ColumnName != null ? " AS " + Id(x.ColumnName.Value) : ""),
                    SelectStarExpression st => st.Qualifier != null ? Id(Last(st.Qualifier)) + ".*" : "*",
                    SelectSetVariable v => X(v.Expression),
                    _ => throw new NotSupportedException(e.GetType().Name)
                }));
                if (s.FromClause != null) sql += " FROM " + string.Join(", ", s.FromClause.TableReferences.Select(From));
                if (s.WhereClause != null) sql += " WHERE " + B(s.WhereClause.SearchCondition);
                if (s.GroupByClause != null) sql += " GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g => X(((ExpressionGroupingSpecification)g).Expression)));
                if (s.HavingClause != null) sql += " HAVING " + B(s.HavingClause.SearchCondition);
                // TOP always becomes a plain row count: PERCENT and WITH TIES are ignored, unlike
                // in SQL Server.
                return sql + Order(q) + (s.TopRowFilter != null && s.OffsetClause == null ? " LIMIT " + X(s.TopRowFilter.Expression) : "");
            default: throw new NotSupportedException(q.GetType().Name);
        }
    }

    string Order(QueryExpression q) =>
        (q.OrderByClause == null ? "" : " ORDER BY " + string.Join(", ", q.OrderByClause.OrderByElements.Select(o => X(o.Expression) + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))))
        + (q.OffsetClause == null ? "" : " LIMIT " + (q.OffsetClause.FetchExpression != null ? X(q.OffsetClause.FetchExpression) : "-1") + " OFFSET " + X(q.OffsetClause.OffsetExpression));

    string From(TableReference t) => t switch
    {
        NamedTableReference n => TName(n.SchemaObject) + (n.Alias != null ? " AS " + Id(n.Alias.Value) : ""),
        VariableTableReference v => Id(v.Variable.Name) + (v.Alias != null ? " AS " + Id(v.Alias.Value) : ""),
        QualifiedJoin j => From(j.FirstTableReference) + j.QualifiedJoinType switch
        {
            QualifiedJoinType.LeftOuter => " LEFT JOIN ", QualifiedJoinType.RightOuter => " RIGHT JOIN ", QualifiedJoinType.FullOuter => " FULL JOIN ", _ => " JOIN "
        } + From(j.SecondTableReference) + " ON " + B(j.SearchCondition),
        UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin => From(u.FirstTableReference) + " CROSS JOIN " + From(u.SecondTableReference),
        QueryDerivedTable d => "(" + Q(d.QueryExpression) + ") AS " + Id(d.Alias.Value),
        JoinParenthesisTableReference p => "(" + From(p.Join) + ")",
        _ => throw new NotSupportedException(t.GetType().Name)
    };

    /// <summary>
    /// Every comparison uses the case-insensitive NOCASE collation with trailing spaces
    /// significant, so 'a' = 'a ' is false here but true in SQL Server. LIKE is SQLite's, without
    /// SQL Server's [ ] character ranges.
    /// </summary>
    string B(BooleanExpression b) => b switch
    {
        BooleanComparisonExpression c => "(" + X(c.FirstExpression) + c.ComparisonType switch
        {
            BooleanComparisonType.Equals => " = ", BooleanComparisonType.GreaterThan => " > ", BooleanComparisonType.LessThan => " < ",
            BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => " >= ",
            BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => " <= ", _ => " <> "
        } + X(c.SecondExpression) + " COLLATE NOCASE)",
        BooleanBinaryExpression bb => "(" + B(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + B(bb.SecondExpression) + ")",
        BooleanNotExpression n => "(NOT " + B(n.Expression) + ")",
        BooleanParenthesisExpression p => "(" + B(p.Expression) + ")",
        BooleanIsNullExpression i => "(" + X(i.Expression) + (i.IsNot ? " IS NOT NULL)" : " IS NULL)"),
        InPredicate i => "(" + X(i.Expression) + (i.NotDefined ? " NOT IN (" : " IN (") + (i.Subquery != null ? Q(i.Subquery.QueryExpression) : string.Join(", ", i.Values.Select(X))) + "))",
        ExistsPredicate e => "EXISTS (" + Q(e.Subquery.QueryExpression) + ")",
        LikePredicate l => "(" + X(l.FirstExpression) + (l.NotDefined ? " NOT LIKE " : " LIKE ") + X(l.SecondExpression) + (l.EscapeExpression != null ? " ESCAPE " + X(l.EscapeExpression) : "") + ")",
        BooleanTernaryExpression t => "(" + X(t.FirstExpression) + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ") + X(t.SecondExpression) + " AND " + X(t.ThirdExpression) + ")",
        _ => throw new NotSupportedException(b.GetType().Name)
    };

    string X(ScalarExpression e) => e switch
    {
        ColumnReferenceExpression c => c.ColumnType == ColumnType.Wildcard ? "*" : string.Join(".", c.MultiPartIdentifier.Identifiers.TakeLast(2).Select(i => Id(i.Value))),
        IntegerLiteral or NumericLiteral or RealLiteral => ((Literal)e).Value,
        MoneyLiteral m => m.Value.TrimStart('$'),
        StringLiteral s => Lit(s.Value),
        NullLiteral => "NULL",
        BinaryLiteral b => "X'" + (b.Value.Length % 2 == 1 ? "0" : "") + b.Value[2..] + "'",
        VariableReference v => Var(v.Name),
        GlobalVariableExpression g => g.Name.ToUpperInvariant() switch
        {
            "@@IDENTITY" => Var("__identity"), "@@ROWCOUNT" => Var("__rowcount"), "@@TRANCOUNT" => tranCount.ToString(), "@@ERROR" => Var("__errnum"),
            "@@SPID" => "51", _ => throw new NotSupportedException(g.Name)
        },
        BinaryExpression b => b.BinaryExpressionType switch
        {
            BinaryExpressionType.Add => "tadd(" + X(b.FirstExpression) + ", " + X(b.SecondExpression) + ")",
            BinaryExpressionType.BitwiseXor => "((" + X(b.FirstExpression) + ") | (" + X(b.SecondExpression) + ")) - ((" + X(b.FirstExpression) + ") & (" + X(b.SecondExpression) + "))",
            _ => "(" + X(b.FirstExpression) + b.BinaryExpressionType switch
            {
                BinaryExpressionType.Subtract => " - ", BinaryExpressionType.Multiply => " * ", BinaryExpressionType.Divide => " / ",
                BinaryExpressionType.Modulo => " % ", BinaryExpressionType.BitwiseAnd => " & ", _ => " | "
            } + X(b.SecondExpression) + ")"
        },
        UnaryExpression u => u.UnaryExpressionType switch { UnaryExpressionType.Negative => "(-" + X(u.Expression) + ")", UnaryExpressionType.BitwiseNot => "(~" + X(u.Expression) + ")", _ => X(u.Expression) },
        ParenthesisExpression p => "(" + X(p.Expression) + ")",
        ScalarSubquery s => "(" + Q(s.QueryExpression) + ")",
        CastCall c => "tconv('" + TypeName(c.DataType) + "', " + X(c.Parameter) + ")",
        TryCastCall c => "tconv('" + TypeName(c.DataType) + "', " + X(c.Parameter) + ")",
        ConvertCall c => "tconv('" + TypeName(c.DataType) + "', " + X(c.Parameter) + (c.Style != null ? ", " + X(c.Style) : "") + ")",
        TryConvertCall c => "tconv('" + TypeName(c.DataType) + "', " + X(c.Parameter) + ")",
        SearchedCaseExpression s => "CASE" + string.Concat(s.WhenClauses.Select(w => " WHEN " + B(w.WhenExpression) + " THEN " + X(w.ThenExpression))) + (s.ElseExpression != null ? " ELSE " + X(s.ElseExpression) : "") + " END",
        SimpleCaseExpression s => "CASE " + X(s.InputExpression) + string.Concat(s.WhenClauses.Select(w => " WHEN " + X(w.WhenExpression) + " THEN " + X(w.ThenExpression))) + (s.ElseExpression != null ? " ELSE " + X(s.ElseExpression) : "") + " END",
        CoalesceExpression c => "coalesce(" + string.Join(", ", c.Expressions.Select(X)) + ")",
        NullIfExpression n => "nullif(" + X(n.FirstExpression) + ", " + X(n.SecondExpression) + ")",
        IIfCall i => "CASE WHEN " + B(i.Predicate) + " THEN " + X(i.ThenExpression) + " ELSE " + X(i.ElseExpression) + " END",
        LeftFunctionCall l => "substr(" + X(l.Parameters[0]) + ", 1, " + X(l.Parameters[1]) + ")",
        RightFunctionCall r => "tright(" + X(r.Parameters[0]) + ", " + X(r.Parameters[1]) + ")",
        ParameterlessCall p when p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp => Now,
        FunctionCall f => Func(f),
        _ => throw new NotSupportedException(e.GetType().Name)
    };

    string Func(FunctionCall f)
    {
        var name = f.FunctionName.Value.ToUpperInvariant(); var a = f.Parameters;
        string A(int i) => X(a[i]);
        string All() => string.Join(", ", a.Select(X));
        string Part() => "'" + (a[0] is ColumnReferenceExpression c ? Last(c.MultiPartIdentifier) : ((Literal)a[0]).Value) + "'";
        switch (name)
        {
            case "ISNULL": return "ifnull(" + All() + ")";
            case "COUNT": case "COUNT_BIG": case "SUM": case "AVG": case "MIN": case "MAX":
                return (name == "COUNT_BIG" ? "COUNT" : name) + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + All() + ")";
            case "GETDATE": case "SYSDATETIME": return Now;
            case "GETUTCDATE": case "SYSUTCDATETIME": return "strftime('%Y-%m-%d %H:%M:%f','now')";
            case "SCOPE_IDENTITY": return Var("__identity");
            // Only a bare table name matches sqlite_sequence, so 'dbo.T' gives NULL; SQL Server
            // accepts the qualified name.
            case "IDENT_CURRENT": return "(SELECT seq FROM sqlite_sequence WHERE name = " + A(0) + " COLLATE NOCASE)";
            case "LEN": return "tlen(" + A(0) + ")";
            case "DATALENGTH": return "length(CAST(" + A(0) + " AS BLOB))";
            case "SUBSTRING": return "substr(" + All() + ")";
            case "REPLACE": case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER": case "ABS": return name + "(" + All() + ")";
            // The third ROUND argument is dropped, and SQLite's round takes a negative length as
            // 0. So ROUND(1234, -2) gives 1234 here and 1200 in SQL Server.
            case "ROUND": return "round(" + A(0) + ", " + A(1) + ")";
            case "CHARINDEX": case "FLOOR": case "CEILING": case "CONCAT": return "t" + name.ToLowerInvariant() + "(" + All() + ")";
            case "NEWID": return "tnewid()";
            case "DATEADD": case "DATEDIFF": return "t" + name.ToLowerInvariant() + "(" + Part() + ", " + A(1) + ", " + A(2) + ")";
            case "DATEPART": return "tdatepart(" + Part() + ", " + A(1) + ")";
            case "YEAR": case "MONTH": case "DAY": return "tdatepart('" + name + "', " + A(0) + ")";
            // OBJECT_ID gives 1 for any existing object rather than its id, and the answer is
            // fixed while the SQL is built.
            case "OBJECT_ID": return ObjectExists(((StringLiteral)a[0]).Value) ? "1" : "NULL";
            case "ERROR_MESSAGE": return Var("__errmsg");
            case "ERROR_NUMBER": return Var("__errnum");
            // ERROR_SEVERITY is always 16, and ERROR_STATE and ERROR_LINE are always 1, whatever
            // error was caught, unlike in SQL Server.
            case "ERROR_SEVERITY": return "16";
            case "ERROR_STATE": case "ERROR_LINE": return "1";
            case "XACT_STATE": return tranCount > 0 ? "1" : "0";
            default: throw new NotSupportedException("function " + name);
        }
    }

    // Result column names and T-SQL types of a query (null where a type is left to the values).
    List<(string Name, SqlType T)> Cols(QueryExpression q)
    {
        while (q is QueryParenthesisExpression p) q = p.QueryExpression;
        // A UNION takes its column types from the first query only, where SQL Server combines both
        // sides by type precedence.
        if (q is BinaryQueryExpression b) return Cols(b.FirstQueryExpression);
        var s = (QuerySpecification)q; var sc = Scope(s.FromClause); var res = new List<(string, SqlType)>();
        foreach (var e in s.SelectElements)
            if (e is SelectScalarExpression x)
                res.Add((x.ColumnName?.Value ?? (x.Expression is ColumnReferenceExpression c ? Last(c.MultiPartIdentifier) : ""), T(x.Expression, sc)));
            else if (e is SelectStarExpression st)
                foreach (var (al, tb) in sc.Where(t => st.Qualifier == null || Eq(t.A, Last(st.Qualifier))))
                {
                    if (tb == null) return null;
                    res.AddRange(Catalog(tb).Select(c => (c.Name, SqlType.Parse(c.Type))));
                }
        return res;
    }

    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static List<(string A, string T)> Scope(FromClause f)
    {
        var l = new List<(string, string)>();
        void Walk(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n: l.Add((n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, n.SchemaObject.BaseIdentifier.Value)); break;
                case VariableTableReference v: l.Add((v.Alias?.Value ?? v.Variable.Name, v.Variable.Name)); break;
                case JoinTableReference j: Walk(j.FirstTableReference); Walk(j.SecondTableReference); break;
                case JoinParenthesisTableReference p: Walk(p.Join); break;
                case TableReferenceWithAlias a: l.Add((a.Alias?.Value, null)); break;
            }
        }
        if (f != null) foreach (var t in f.TableReferences) Walk(t);
        return l;
    }

    static int Rank(SqlType t) => t?.Kind switch { "float" or "real" => 5, "decimal" => 4, "bigint" => 3, "int" => 2, "datetime" => 6, null => 0, _ => 1 };

    SqlType T(ScalarExpression e, List<(string A, string T)> sc)
    {
        switch (e)
        {
            case ColumnReferenceExpression c:
                var ids = c.MultiPartIdentifier.Identifiers; var col = ids[^1].Value; var qual = ids.Count > 1 ? ids[^2].Value : null;
                foreach (var (al, tb) in sc)
                    if (tb != null && (qual == null || Eq(al, qual)))
                        foreach (var cc in Catalog(tb)) if (Eq(cc.Name, col)) return SqlType.Parse(cc.Type);
                return null;
            case VariableReference v: return C.Vars.TryGetValue(v.Name, out var vv) ? vv.T : null;
            case GlobalVariableExpression g: return g.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? new("decimal", 38, 0) : new("int");
            // Integers of ten or more digits are typed bigint, where SQL Server types literals
            // beyond the int range as decimal. 1000000000 fits int, yet it is typed bigint here.
            case IntegerLiteral i: return new(i.Value.Length > 9 ? "bigint" : "int");
            case NumericLiteral n: return new("decimal", 38, n.Value.Contains('.') ? n.Value.Length - n.Value.IndexOf('.') - 1 : 0);
            case RealLiteral: return new("float");
            case MoneyLiteral: return new("decimal", 19, 4);
            case StringLiteral: case LeftFunctionCall: case RightFunctionCall: return new("nvarchar", 0, 0, -1);
            case CastCall x: return SqlType.Parse(TypeName(x.DataType));
            case ConvertCall x: return SqlType.Parse(TypeName(x.DataType));
            case TryCastCall x: return SqlType.Parse(TypeName(x.DataType));
            case TryConvertCall x: return SqlType.Parse(TypeName(x.DataType));
            case ParenthesisExpression p: return T(p.Expression, sc);
            case UnaryExpression u: return T(u.Expression, sc);
            case ScalarSubquery q: return Cols(q.QueryExpression)?.FirstOrDefault().T;
            case SearchedCaseExpression s: return T(s.WhenClauses[0].ThenExpression, sc) ?? (s.ElseExpression != null ? T(s.ElseExpression, sc) : null);
            case SimpleCaseExpression s: return T(s.WhenClauses[0].ThenExpression, sc) ?? (s.ElseExpression != null ? T(s.ElseExpression, sc) : null);
            case CoalesceExpression co: return co.Expressions.Select(x => T(x, sc)).FirstOrDefault(t => t != null);
            case NullIfExpression ni: return T(ni.FirstExpression, sc);
            case IIfCall ii: return T(ii.ThenExpression, sc) ?? T(ii.ElseExpression, sc);
            case ParameterlessCall: return new("datetime");
            case BinaryExpression b:
                SqlType t1 = T(b.FirstExpression, sc), t2 = T(b.SecondExpression, sc);
                if (t1?.IsString == true || t2?.IsString == true) return b.BinaryExpressionType == BinaryExpressionType.Add ? new("nvarchar", 0, 0, -1) : (t1?.IsString == true ? t2 : t1);
                return Rank(t1) >= Rank(t2) ? (t1?.Kind is "bit" or "tinyint" or "smallint" ? new("int") : t1) : t2;
            case FunctionCall f:
                var a = f.Parameters;
                switch (f.FunctionName.Value.ToUpperInvariant())
                {
                    case "COUNT": case "LEN": case "CHARINDEX": case "DATEDIFF": case "DATEPART": case "YEAR": case "MONTH": case "DAY":
                    case "OBJECT_ID": case "ERROR_NUMBER": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_LINE": case "XACT_STATE": case "DATALENGTH": return new("int");
                    case "COUNT_BIG": return new("bigint");
                    // AVG of an int column is typed int, and SQLite's fractional average is
                    // rounded when Tds sends it as int. So the average of 1, 2 and 2 is 2 here but
                    // 1 in SQL Server, which truncates.
                    case "SUM": case "AVG": var st = T(a[0], sc); return st?.Kind == "decimal" ? st with { P = 38 } : st?.Kind is "bit" or "tinyint" or "smallint" ? new("int") : st;
                    case "MIN": case "MAX": case "ROUND": case "ABS": case "FLOOR": case "CEILING": return T(a[0], sc);
                    case "ISNULL": return T(a[0], sc) ?? T(a[1], sc);
                    case "SCOPE_IDENTITY": case "IDENT_CURRENT": return new("decimal", 38, 0);
                    case "GETDATE": case "SYSDATETIME": case "GETUTCDATE": case "SYSUTCDATETIME": case "DATEADD": return new("datetime");
                    case "NEWID": return new("uniqueidentifier");
                    case "SUBSTRING": case "REPLACE": case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER": case "CONCAT": case "ERROR_MESSAGE": return new("nvarchar", 0, 0, -1);
                }
                return null;
        }
        return null;
    }
}
