/*
 * Comparison operators for building queries; None is the zero default.
 */
namespace Roam.Data.QueryBuilder
{
    public enum EqualityOperator
    {
        None,
        Equals,
        EqualsCaseInsensitive,
        NotEquals,
        NotEqualsCaseInsensitive,
        Like,
        NotLike,
        In
    }
}
