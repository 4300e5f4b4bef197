/*
 * A clause that renders itself as a string given an integer index.
 */
namespace Roam.Data.QueryBuilder.Clauses
{
    public interface IClause
    {
        string Build(int index);
    }
}
