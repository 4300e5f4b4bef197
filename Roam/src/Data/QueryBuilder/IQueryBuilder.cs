/*
 * Fluent query builder in which each method returns a builder, so calls chain. Build produces the
 * final string, and With<T> switches the chain to another entity type.
 */
using Roam.Data.QueryBuilder.Clauses;

namespace Roam.Data.QueryBuilder
{
    public interface IQueryBuilder
    {
        string Alias { get; set; }

        string Build();
    }

    public interface IQueryBuilder<TEntity> : IQueryBuilder
    {
        IQueryBuilder<TEntity> Where(string clause, WhereOperator op = WhereOperator.And, bool group = false);

        IQueryBuilder<TEntity> Join(string clause);

        IQueryBuilder<TEntity> OrderBy(string clause);

        IQueryBuilder<TEntity> Take(int limit);

        IQueryBuilder<T> With<T>(string alias = null);

        IQueryBuilder<TEntity> Clone();
    }
}
