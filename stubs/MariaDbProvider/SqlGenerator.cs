// Part of the MariaDB stand-in provider: writes MariaDB SQL for the command-tree kinds that LansaLix's
// queries and saves produce. Each relational expression becomes a SELECT; a Filter, Project, Sort or Limit
// over a plain SELECT extends it instead of nesting it, so correlated EXISTS subqueries and ORDER BY stay
// in one statement. Join results are flattened into columns named `Var.Column`.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using MySqlConnector;

namespace MariaDbProvider
{
    internal class SqlGenerator
    {
        private readonly MySqlCommand command;
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        public SqlGenerator(MySqlCommand command)
        {
            this.command = command;
        }

        private class Select
        {
            public string Columns, From, Alias, Where, OrderBy, Limit;
            public EdmType Element;

            public override string ToString() =>
                "SELECT " + (Columns ?? string.Join(", ", Flatten(Element).Select(c => Quote(Alias) + "." + Quote(c.Key))))
                + " FROM " + From
                + (Where == null ? "" : " WHERE " + Where)
                + (OrderBy == null ? "" : " ORDER BY " + OrderBy)
                + (Limit == null ? "" : " LIMIT " + Limit);
        }

        public string Generate(DbCommandTree tree, out Type[] resultTypes)
        {
            resultTypes = null;
            switch (tree)
            {
                case DbQueryCommandTree query:
                    Select select = Relation(query.Query);
                    resultTypes = ClrTypes(select.Element);
                    return select.ToString();
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    string table = Target(insert.Target);
                    string sql = "INSERT INTO " + table
                        + " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) + ")"
                        + " VALUES (" + string.Join(", ", clauses.Select(c => Scalar(c.Value))) + ")";
                    if (insert.Returning == null)
                    {
                        return sql;
                    }
                    // The store-generated columns of the row just inserted, found by its identity key.
                    var key = ((DbScanExpression)insert.Target.Expression).Target.ElementType.KeyMembers[0].Name;
                    resultTypes = ClrTypes(insert.Returning.ResultType.EdmType);
                    return sql + "; SELECT " + string.Join(", ", Projection(insert.Returning, ""))
                        + " FROM " + table + " WHERE " + table + "." + Quote(key) + " = LAST_INSERT_ID()";
                case DbUpdateCommandTree update:
                    // The update's Returning clause is not written, so store-computed values are
                    // not read back after an UPDATE, whereas EF's SQL Server provider appends a
                    // SELECT for them.
                    return "UPDATE " + Target(update.Target) + " SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Property) + " = " + Scalar(c.Value)))
                        + " WHERE " + Scalar(update.Predicate);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + Target(delete.Target) + " WHERE " + Scalar(delete.Predicate);
            }
            // Only query, insert, update and delete trees are handled. A function command tree, as
            // used for stored procedures, throws here, whereas EF's SQL Server provider turns it
            // into SQL.
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        // The table a modification works on; the tree's variable names it directly.
        private string Target(DbExpressionBinding target)
        {
            string table = Table((DbScanExpression)target.Expression);
            aliases[target.VariableName] = table;
            return Quote(table);
        }

        private static string Table(DbScanExpression scan) => ((EntitySet)scan.Target).Table ?? scan.Target.Name;

        private static string Quote(string name) => "`" + name.Replace("`", "``") + "`";

        private static EdmType Element(DbExpression relation) => ((CollectionType)relation.ResultType.EdmType).TypeUsage.EdmType;

        // The primitive columns of a row or entity type, those of nested rows named `Outer.Inner`.
        private static IEnumerable<KeyValuePair<string, EdmType>> Flatten(EdmType type)
        {
            foreach (var property in ((StructuralType)type).Members.OfType<EdmProperty>())
            {
                EdmType propertyType = property.TypeUsage.EdmType;
                if (propertyType is PrimitiveType)
                {
                    yield return new KeyValuePair<string, EdmType>(property.Name, propertyType);
                }
                else
                {
                    foreach (var column in Flatten(propertyType))
                    {
                        yield return new KeyValuePair<string, EdmType>(property.Name + "." + column.Key, column.Value);
                    }
                }
            }
        }

        private static Type[] ClrTypes(EdmType row) => Flatten(row).Select(c => ((PrimitiveType)c.Value).ClrEquivalentType).ToArray();

        private Select Relation(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return Source(scan, Table(scan), false);
                case DbFilterExpression filter:
                    Select filtered = Source(filter.Input.Expression, filter.Input.VariableName, false);
                    string predicate = Scalar(filter.Predicate);
                    filtered.Where = filtered.Where == null ? predicate : "(" + filtered.Where + ") AND " + predicate;
                    return filtered;
                case DbProjectExpression project:
                    Select projected = Source(project.Input.Expression, project.Input.VariableName, false);
                    projected.Columns = string.Join(", ", Projection(project.Projection, ""));
                    projected.Element = Element(project);
                    return projected;
                case DbSortExpression sort:
                    Select sorted = Source(sort.Input.Expression, sort.Input.VariableName, true);
                    sorted.OrderBy = string.Join(", ", sort.SortOrder.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                    return sorted;
                case DbLimitExpression limit:
                    Select limited = Relation(limit.Argument);
                    limited.Limit = limit.Limit is DbConstantExpression count ? Convert.ToString(count.Value) : Scalar(limit.Limit);
                    return limited;
                // A GroupBy with keys throws here, while full EF providers such as the SQL Server
                // one write a GROUP BY clause.
                case DbGroupByExpression groupBy when groupBy.Keys.Count == 0:
                    Select grouped = Source(groupBy.Input.Expression, groupBy.Input.VariableName, false);
                    aliases[groupBy.Input.GroupVariableName] = Alias(groupBy.Input.VariableName);
                    var names = ((RowType)Element(groupBy)).Properties;
                    grouped.Columns = string.Join(", ", groupBy.Aggregates.Select((a, i) => Aggregate(a) + " AS " + Quote(names[i].Name)));
                    grouped.Element = Element(groupBy);
                    return grouped;
                // Inner, cross and full outer joins, and CROSS or OUTER APPLY, throw here, while
                // EF's SQL Server provider writes all of them.
                case DbJoinExpression join when join.ExpressionKind == DbExpressionKind.LeftOuterJoin:
                    var sides = new[] { join.Left, join.Right };
                    return new Select
                    {
                        Columns = string.Join(", ", sides.SelectMany(side => Flatten(Element(side.Expression))
                            .Select(c => Quote(side.VariableName) + "." + Quote(c.Key) + " AS " + Quote(side.VariableName + "." + c.Key)))),
                        From = JoinSource(join.Left) + " LEFT OUTER JOIN " + JoinSource(join.Right) + " ON " + Scalar(join.JoinCondition),
                        Element = Element(join),
                    };
            }
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        // The SELECT that a Filter, Project, Sort or GroupBy over `variable` extends: the input's own SELECT
        // while that still only picks rows, otherwise the input as a derived table named after the variable.
        private Select Source(DbExpression input, string variable, bool sorting)
        {
            if (input is DbScanExpression scan)
            {
                return new Select { From = Quote(Table(scan)) + " AS " + Quote(variable), Alias = variable, Element = Element(input) };
            }
            Select select = Relation(input);
            if (select.Columns == null && select.Limit == null && !(sorting && select.OrderBy != null))
            {
                aliases[variable] = select.Alias;
                return select;
            }
            return new Select { From = "(" + select + ") AS " + Quote(variable), Alias = variable, Element = Element(input) };
        }

        private string JoinSource(DbExpressionBinding side) =>
            (side.Expression is DbScanExpression scan ? Quote(Table(scan)) : "(" + Relation(side.Expression) + ")")
            + " AS " + Quote(side.VariableName);

        private string Alias(string variable) => aliases.TryGetValue(variable, out string alias) ? alias : variable;

        private string Aggregate(DbAggregate aggregate)
        {
            // The aggregate's Distinct flag is never read, so a distinct aggregate comes out in
            // its plain form, unlike EF's SQL Server provider, which writes DISTINCT.
            var function = (DbFunctionAggregate)aggregate;
            return function.Function.Name.ToUpperInvariant() + "(" + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
        }

        // A projection's columns, named as the flattened columns of its row type.
        private IEnumerable<string> Projection(DbExpression projection, string prefix)
        {
            if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
            {
                return row.Arguments.Zip(rowType.Properties, (argument, property) => Projection(argument, prefix + property.Name + "."))
                    .SelectMany(columns => columns);
            }
            return new[] { Scalar(projection) + " AS " + Quote(prefix.TrimEnd('.')) };
        }

        // `Alias`.`Property.Chain` for a chain of property accesses on a variable.
        private string Column(DbExpression expression)
        {
            var names = new List<string>();
            while (expression is DbPropertyExpression property)
            {
                names.Insert(0, property.Property.Name);
                expression = property.Instance;
            }
            return Quote(Alias(((DbVariableReferenceExpression)expression).VariableName)) + "." + Quote(string.Join(".", names));
        }

        private string Scalar(DbExpression expression)
        {
            switch (expression)
            {
                case DbConstantExpression constant:
                    string name = "@c" + command.Parameters.Count;
                    command.Parameters.AddWithValue(name, constant.Value);
                    return name;
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression property:
                    return Column(property);
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + " " + Comparisons[comparison.ExpressionKind] + " " + Scalar(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Relation(isEmpty.Argument) + "))";
                case DbCaseExpression caseExpression:
                    return "(CASE" + string.Concat(caseExpression.When.Zip(caseExpression.Then, (w, t) => " WHEN " + Scalar(w) + " THEN " + Scalar(t)))
                        + " ELSE " + Scalar(caseExpression.Else) + " END)";
            }
            // Arithmetic, function calls, LIKE, casts and the other scalar kinds not listed above
            // throw here, whereas EF's SQL Server provider translates them.
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        private static readonly Dictionary<DbExpressionKind, string> Comparisons = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" },
            { DbExpressionKind.NotEquals, "<>" },
            { DbExpressionKind.LessThan, "<" },
            { DbExpressionKind.LessThanOrEquals, "<=" },
            { DbExpressionKind.GreaterThan, ">" },
            { DbExpressionKind.GreaterThanOrEquals, ">=" },
        };
    }
}
