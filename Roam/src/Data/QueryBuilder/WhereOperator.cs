/*
 * Operator taken by IQueryBuilder.Where, where its parameter defaults to And.
 */
namespace Roam.Data.QueryBuilder
{
    public enum WhereOperator
    {
        And,
        Or
    }
}
