/*
 * Builds SQLite SQL text from typed member selectors and runs it through a sqlite-net connection.
 * Query.Select starts a QueryBuilder whose context collects select, join, where and order-by
 * clause objects in call order. The extension methods turn selectors into "alias.Member" names,
 * format values as SQL literals and pass finished condition strings to QueryBuilder.Where. Build
 * then emits the clauses grouped by kind rather than by call order: SELECT, JOINs, WHERE, ORDER
 * BY, LIMIT, one per line. Builders made by With share one context and alias, while Clone gives an
 * independent copy.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Roam.Conditions;
using Roam.Data.QueryBuilder.Clauses;
using Roam.Utils;
using SQLite;

namespace Roam.Data.QueryBuilder
{
    public static class Query
    {
        /// <summary>
        /// This is the literal that SelectTrue selects. ApplyAlias leaves it unprefixed so that it
        /// never becomes "alias.1".
        /// </summary>
        private const string SqlLiteralTrue = "1";
        
        /// <summary>
        /// When the right side of a condition is null, these operators turn into IS and every other
        /// operator turns into IS NOT.
        /// </summary>
        private static readonly EqualityOperator[] EqualOperators = {EqualityOperator.Equals, EqualityOperator.EqualsCaseInsensitive, EqualityOperator.Like};
        /// <summary>
        /// String values compared with these operators are wrapped in % so they match anywhere in
        /// the text, e.g. "ab" becomes "%ab%".
        /// </summary>
        private static readonly EqualityOperator[] LikeOperators = {EqualityOperator.Like, EqualityOperator.NotLike};
        
        public static IQueryBuilder<TEntity> Select<TEntity>(string clause, string alias)
        {
            // Example: clause "Id, Name" with alias "r" for entity AlvovexRecord gives "r.Id,
            // r.Name FROM AlvovexRecord r". The alias is stored on the builder so that later
            // selectors given no alias use it.
            var fullClause = $"{ApplyAlias(clause, alias)} FROM {typeof(TEntity).Name} {alias}";
            return new QueryBuilder<TEntity> {Alias = alias}.Select(fullClause);
        }
        
        public static IQueryBuilder<TEntity> Select<TEntity>(string alias)
        {
            return Select<TEntity>("*", alias);
        }

        public static IQueryBuilder<TEntity> SelectTrue<TEntity>(string alias)
        {
            return Select<TEntity>(SqlLiteralTrue, alias);
        }
        
        /// <summary>
        /// Selects only the member name. For example, x =&gt; x.Id with alias "r" gives "SELECT
        /// r.Id FROM Entity r", because ApplyAlias adds the prefix.
        /// </summary>
        public static IQueryBuilder<TEntity> Select<TEntity>(Expression<Func<TEntity, object>> selector, string alias)
        {
            return Select<TEntity>(GetName(selector), alias);
        }

        /// <summary>
        /// The inner argument's type fixes TInner. The result is a builder for TInner over the same
        /// context, so selectors used after the join address the inner table.
        /// </summary>
        public static IQueryBuilder<TInner> Join<TEntity, TInner, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            On.TableRef<TInner> inner,
            Expression<Func<TEntity, TKey>> outerKeySelector, 
            Expression<Func<TInner, TKey>> innerKeySelector,
            string innerAlias = null,
            string outerAlias = null
        )
        {
            var table = typeof(TInner).Name;
            // The outer key falls back to the builder's current alias, e.g. "r.ListId".
            var outerKey = GetName(outerKeySelector, outerAlias ?? queryBuilder.Alias);
            // The inner key gets no fallback, so without innerAlias it is the bare member name.
            var innerKey = GetName(innerKeySelector, innerAlias);
            
            // Example: "AlvovexRefDataRecord d ON d.ListId = r.ListId".
            var joinClause = $"{table} {innerAlias} ON {innerKey} = {outerKey}";
            // With switches the shared alias to innerAlias when one is given, which also affects
            // the original builder because both share a context.
            return queryBuilder.Join(joinClause).With<TInner>(innerAlias);
        }

        public static IQueryBuilder<TEntity> WhereExists<TEntity>(this IQueryBuilder<TEntity> queryBuilder,
            IQueryBuilder query, WhereOperator op = WhereOperator.And, bool group = false)
        {
            // The subquery is built at this moment, so clauses added to it later are not included.
            var clause = $"EXISTS ({query.Build()})";
            return queryBuilder.Where(clause, op, group);
        }

        public static IQueryBuilder<TEntity> WhereNotExists<TEntity>(this IQueryBuilder<TEntity> queryBuilder,
            IQueryBuilder query, WhereOperator op = WhereOperator.And, bool group = false)
        {
            var clause = $"NOT EXISTS ({query.Build()})";
            return queryBuilder.Where(clause, op, group);
        }

        public static IQueryBuilder<TEntity> WhereIn<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            IQueryBuilder subQuery,
            Expression<Func<TEntity, TKey>> selector,
            string alias = null
        )
        {
            // Puts the selector's column on the left and the built subquery in parentheses on the
            // right, joined by IN. The condition is always ANDed and never grouped.
            var selectAlias = alias ?? queryBuilder.Alias;
            var lhs = GetName(selector, selectAlias);
            var rhs = $"({subQuery.Build()})";
            return queryBuilder.WhereInternal(lhs, EqualityOperator.In, rhs, WhereOperator.And, false, null, null, null);
        }

        public static IQueryBuilder<TEntity> Where<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            TKey value,
            EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector,
            CastType? castType = null,
            string coalesce = null,
            string alias = null,
            WhereOperator op = WhereOperator.And,
            bool group = false)
        {
            // With a cast type the value goes in as its raw ToString, without quotes or
            // formatting, since the CAST applies to the column side. Otherwise FormatValue turns
            // it into a literal. A null value stays null either way, which turns the condition
            // into IS NULL or IS NOT NULL.
            var convertedValue = castType.HasValue ? value?.ToString() : FormatValue(value, equalityOperator);

            // Here coalesce wraps the column, not the value.
            return queryBuilder.WhereInternal(convertedValue, equalityOperator, selector, alias, op, castType, group,
                coalesce, null);
        }

        public static IQueryBuilder<TEntity> AndWhere<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            TKey value, EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector,
            CastType? castType = null,
            string coalesce = null,
            string alias = null)
        {
            // Passing group as true puts this condition in parentheses with the previous where
            // clause. QueryBuilder.Where throws InvalidOperationException if the last clause added
            // was not a where clause.
            return queryBuilder.Where(value, equalityOperator, selector, castType, coalesce, alias, WhereOperator.And,
                true);
        }

        public static IQueryBuilder<TEntity> OrWhere<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder, 
            TKey value, EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector, 
            CastType? castType = null, 
            string coalesce = null, 
            string alias = null)
        {
            // Example: Where(a) followed by OrWhere(b) gives "WHERE (a OR b)".
            return queryBuilder.Where(value, equalityOperator, selector, castType, coalesce, alias, WhereOperator.Or, true);
        }
      
        public static IQueryBuilder<TEntity> Where<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder, 
            IQueryBuilder query,
            EqualityOperator equalityOperator,
            TKey value,
            CastType? castType = null, 
            string queryCoalesce = null, 
            WhereOperator op = WhereOperator.And,
            bool group = false)
        {
            // Here the built subquery is the left side and the formatted value the right, e.g.
            // "(SELECT ...) = 5". Both queryCoalesce and castType wrap the subquery.
            var lhsValue = "(" + query.Build() + ")";
            var rhsValue = castType.HasValue ? value?.ToString() : FormatValue(value, equalityOperator);


            return queryBuilder.WhereInternal(lhsValue, equalityOperator, rhsValue, op,
                group,
                queryCoalesce, null, castType);
        }

        public static IQueryBuilder<TEntity> Where<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            IQueryBuilder query,
            EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector,
            string queryCoalesce = null, 
            string selectorCoalesce = null, 
            string alias = null,
            WhereOperator op = WhereOperator.And,
            bool group = false)
        {
            // Although named lhsValue, the subquery ends up on the right. WhereInternal puts the
            // selector's column on the left, giving "alias.Member op (SELECT ...)", with
            // selectorCoalesce wrapping the column and queryCoalesce wrapping the subquery.
            var lhsValue = "(" + query.Build() + ")";
                      
            return queryBuilder.WhereInternal(lhsValue, equalityOperator, selector,  alias, op, null, group,
                selectorCoalesce, queryCoalesce);
        }
        
        public static IQueryBuilder<TEntity> OrWhere<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder, 
            IQueryBuilder query,
            EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector, 
            string queryCoalesce = null, 
            string selectorCoalesce = null, 
            string alias = null)
        {
            // This condition is ORed into a parenthesised group with the previous where clause.
            return queryBuilder.Where(query, equalityOperator, selector, queryCoalesce, selectorCoalesce, alias, WhereOperator.Or, true);
        }

        public static IQueryBuilder<TEntity> AndWhere<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            IQueryBuilder query,
            EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector,
            string queryCoalesce = null,
            string selectorCoalesce = null,
            string alias = null)
        {
            return queryBuilder.Where(query, equalityOperator, selector, queryCoalesce, selectorCoalesce, alias, WhereOperator.And,
                true);
        }

        public static IQueryBuilder<TEntity> OrderBy<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            Expression<Func<TEntity, TKey>> selector,
            string alias = null)
        {
            var entityAlias = alias ?? queryBuilder.Alias;
            // Each call appends one term, and Build joins the terms with commas in call order.
            var key = GetName(selector, entityAlias);
            return queryBuilder.OrderBy(key);
        }

        public static System.Collections.Generic.IList<TEntity> Execute<TEntity>(this IQueryBuilder<TEntity> queryBuilder,
            SQLiteConnection db)
            where TEntity : new()
        {
            // sqlite-net maps result columns onto TEntity's properties by name. After a Join,
            // TEntity is the inner type.
            return db.Query<TEntity>(queryBuilder.Build());
        }
        
        public static bool IsTrue(this IQueryBuilder queryBuilder, SQLiteConnection db)
        {
            var query = queryBuilder.Build();
            
            // The first column of the first row is read as a bool, so a query started with
            // SelectTrue reads as true when a row matches.
            return query.HasValue() && db.ExecuteScalar<bool>(query);
        }

        private static IQueryBuilder<TEntity> WhereInternal<TEntity, TKey>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            string value,
            EqualityOperator equalityOperator,
            Expression<Func<TEntity, TKey>> selector, 
            string alias,
            WhereOperator op,
            CastType? castType, bool group,
            string selectorCoalesce,
            string valueCoalesce)
        {
            // Example: selector x => x.ListId with alias "r" gives a left side of "r.ListId".
            var selectAlias = alias ?? queryBuilder.Alias;
            var lhs = GetName(selector, selectAlias);

            return queryBuilder.WhereInternal(lhs, equalityOperator, value, op, group, selectorCoalesce,
                valueCoalesce, castType);
        }

        private static IQueryBuilder<TEntity> WhereInternal<TEntity>
        (
            this IQueryBuilder<TEntity> queryBuilder,
            string lhsValue,
            EqualityOperator equalityOperator,
            string rhsValue,
            WhereOperator op,
            bool group,
            string lhsCoalesce,
            string rhsCoalesce,
            CastType? castType
        )
        {
            // GetOperator throws for an unmapped operator before any text is built.
            var queryOperator = GetOperator(equalityOperator);
            // The wrappers nest in this order, cast first and then coalesce, e.g.
            // COALESCE(CAST(lhs as t), "x"), where t is the cast type's name in lower case.
            if (castType.HasValue)
            {
                lhsValue = $"CAST({lhsValue} as {castType.ToString().ToLower()})";
            }

            if (lhsCoalesce != null)
            {
                // The fallback text is inserted inside double quotes.
                lhsValue = $"COALESCE({lhsValue}, \"{lhsCoalesce}\")";
            }

            if (rhsCoalesce != null)
            {
                rhsValue = $"COALESCE({rhsValue}, \"{rhsCoalesce}\")";
            }

            // Example: Equals with a null right side gives "lhs IS NULL", and NotEquals gives "lhs
            // IS NOT NULL".
            if (rhsValue == null)
            {
                queryOperator = EqualOperators.Contains(equalityOperator) ? "IS" : "IS NOT";
                rhsValue = "NULL";
            }

            var clause = $"{lhsValue} {queryOperator} {rhsValue}";
            // QueryBuilder.Where decides whether the finished text stands alone or joins a group.
            return queryBuilder.Where(clause, op, group);
        }

        private static string ApplyAlias(string clause, string alias)
        {
            // Without an alias the columns are left as given, and the FROM part built by Select
            // carries no alias either.
            if (alias.IsNullOrWhiteSpace())
            {
                return clause;
            }
            
            // Parts that already contain a dot, or equal "1", are kept as they are. Every other
            // part is trimmed and prefixed, so "*" becomes "r.*". The parts are then rejoined with
            // ", ".
            var modifiedClause = clause.Split(',')
                .Select(x => x.Contains(".") || x == SqlLiteralTrue ? x: $"{alias}.{x.Trim()}");

            return string.Join(", ", modifiedClause);
        }

        private static string FormatValue<TKey>(TKey value, EqualityOperator equalityOperator)
        {
            if (value is string)
            {
                // Double quotes are doubled so the value stays one quoted token.
                var escaped = value.ToString().Replace("\"", "\"\"");
                return LikeOperators.Contains(equalityOperator) ? $"\"%{escaped}%\"" : $"\"{escaped}\"";
            }

            // Other values are written as the connection stores them: enums as their number, dates
            // as ticks and numbers in the invariant culture.
            switch (value)
            {
                case Enum enumValue:
                    return Convert.ToInt64(enumValue).ToString();
                case DateTime dateTime:
                    return dateTime.Ticks.ToString();
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.UtcTicks.ToString();
                case IFormattable number:
                    return number.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default:
                    // A null value falls through to here and returns null, which WhereInternal
                    // renders as IS NULL or IS NOT NULL.
                    return value?.ToString();
            }
        }
        
        /// <summary>
        /// EqualsCaseInsensitive uses LIKE without the % wrapping, so it matches the whole value;
        /// SQLite's LIKE ignores case for ASCII letters. Unknown values throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetOperator(EqualityOperator equalityOperator)
        {
            switch (equalityOperator)
            {
                case EqualityOperator.Equals:
                    return "=";
                case EqualityOperator.NotEquals:
                    return "<>";
                case EqualityOperator.NotEqualsCaseInsensitive:
                    return "NOT LIKE";
                case EqualityOperator.Like:
                case EqualityOperator.EqualsCaseInsensitive:
                    return "LIKE";
                case EqualityOperator.NotLike:
                    return "NOT LIKE";
                case EqualityOperator.In:
                    return "IN";
                default:
                    throw new ArgumentOutOfRangeException(nameof(equalityOperator), equalityOperator, null);
            }
        }

        private static string GetName<TEntity, TKey>(Expression<Func<TEntity, TKey>> selector, string alias = null)
        {
            // The selector must be a direct member access, optionally boxed by an object selector;
            // anything else throws InvalidCastException.
            var body = selector.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert
                ? unary.Operand
                : selector.Body;
            var member = ((MemberExpression) body).Member.Name;

            // Example: x => x.Id with alias "r" gives "r.Id"; with no alias it gives just "Id".
            if (!alias.HasValue())
            {
                return member;
            }

            return $"{alias}.{member}";
        }
    }

    /// <summary>
    /// An empty marker type: passing On.Table&lt;T&gt;() to Join lets the compiler infer TInner.
    /// </summary>
    public class On
    {
        public static TableRef<T> Table<T>()
        {
            return new TableRef<T>();
        }
        
        public class TableRef<TEntity>
        {
        }
    }

    public class QueryBuilder<TEntity> : IQueryBuilder<TEntity>
    {
        /// <summary>
        /// Holds every clause, the limit and the alias. Builders created by With point to this same
        /// instance, so a change made through one builder shows in all of them.
        /// </summary>
        private readonly QueryBuilderContext _builderContext;

        public string Alias
        {
            get => _builderContext.Alias;
            set => _builderContext.Alias = value;
        }

        public QueryBuilder()
        {
            _builderContext = new QueryBuilderContext();
        }

        /// <summary>
        /// With and Clone use this constructor to wrap an existing context.
        /// </summary>
        private QueryBuilder(QueryBuilderContext builderContext)
        {
            _builderContext = builderContext ?? throw new ArgumentNullException(nameof(builderContext));
        }

        public IQueryBuilder<TEntity> Select(string clause)
        {
            // A context may have only one select, because Build reads it with SingleOrDefault.
            if (_builderContext.Clauses.Any(c => c is SelectClause))
            {
                throw new InvalidOperationException("A query can only have one Select clause.");
            }

            _builderContext.Add(new SelectClause(clause));
            return this;
        }

        /// <summary>
        /// Adds a where clause with the given operator to the query builder context. If <paramref name="group"/> is provided,
        /// the where clause will be grouped with the last clause.
        /// </summary>
        /// <param name="clause">The where clause.</param>
        /// <param name="op">The operator.</param>
        /// <param name="group">Whether to group the clause with the last clause.</param>
        /// <returns>This query builder.</returns>
        public IQueryBuilder<TEntity> Where(string clause, WhereOperator op = WhereOperator.And, bool group = false)
        {
            if (!group)
            {
                _builderContext.Add(new WhereClause(clause, op));
                return this;
            }

            // "Last" means the most recently added clause of any kind, so a grouped condition
            // added right after a Join or OrderBy reaches the throw below.
            var lastClause = _builderContext.Clauses.LastOrDefault();
            if (lastClause is WhereClauseGroup collection)
            {
                // If already a collection, group with that
                collection.Add(new WhereClause(clause, op));
            }
            else if (lastClause is WhereClause whereClause)
            {
                // If not a collection, but a where clause normal, convert that to a collection
                var collectionClause = new WhereClauseGroup(whereClause.Op);
                collectionClause.Add(whereClause);

                // Add new clause to the collection, remove old clause
                collectionClause.Add(new WhereClause(clause, op));
                // The old clause was the last one added, so putting the group at the end keeps the
                // order of clauses unchanged.
                _builderContext.Clauses.Remove(whereClause);
                _builderContext.Add(collectionClause);
            }
            else
            {
                throw new InvalidOperationException("The last clause was not a Where clause.");
            }

            return this;
        }

        public IQueryBuilder<TEntity> Join(string clause)
        {
            _builderContext.Add(new JoinClause(clause));
            return this;
        }

        public IQueryBuilder<TEntity> OrderBy(string clause)
        {
            _builderContext.Add(new OrderByClause(clause));
            return this;
        }

        public IQueryBuilder<TEntity> Take(int limit)
        {
            // There is one limit per context, so a later Take replaces an earlier one.
            _builderContext.Limit = limit;
            return this;
        }

        public IQueryBuilder<T> With<T>(string alias = null)
        {
            if (alias.HasValue())
            {
                // The alias is set on the shared context, so the original builder switches to it
                // as well.
                Alias = alias;
            }
            
            return new QueryBuilder<T>(_builderContext);
        }

        public IQueryBuilder<TEntity> Clone()
        {
            // This is a deep copy, so clauses added to the clone do not reach this builder, unlike
            // a builder made by With.
            return new QueryBuilder<TEntity>(_builderContext.Clone());
        }

        public string Build()
        {
            var clauses = new System.Collections.Generic.List<string>();

            var select = _builderContext.Clauses
                .OfType<SelectClause>()
                .SingleOrDefault();

            // The select clause is required. Build throws before producing any text if it is
            // missing.
            if (select == null)
            {
                throw new InvalidOperationException("This query does not have a Select clause.");
            }

            clauses.Add(select.Build(0));

            var joins = _builderContext.Clauses
                .OfType<JoinClause>()
                .Select((jc, i) => jc.Build(i))
                .ToArray();

            if (joins.Any())
            {
                clauses.AddRange(joins);
            }

            // Where-type clauses are indexed together, so only the first condition omits its
            // operator. For example, Where(a) followed by Where(b, Or) gives "WHERE a OR b".
            var wheres = _builderContext.Clauses
                .Where(c => c is WhereClause || c is WhereClauseGroup)
                .Select((wc, i) => wc.Build(i))
                .ToArray();

            if (wheres.Any())
            {
                var whereClause = string.Join(" ", wheres);
                clauses.Add($"WHERE {whereClause}");
            }

            var orderBy = _builderContext.Clauses
                .OfType<OrderByClause>()
                .Select((obc, i) => obc.Build(i))
                .ToArray();

            if (orderBy.Any())
            {
                var orderByClauses = string.Join(", ", orderBy);
                clauses.Add($"ORDER BY {orderByClauses}");
            }

            if (_builderContext.Limit.HasValue)
            {
                clauses.Add($"LIMIT {_builderContext.Limit}");
            }

            // The clause kinds come out in this fixed order whatever order they were added in,
            // each on its own line.
            return string.Join(System.Environment.NewLine, clauses);
        }
    }
}
