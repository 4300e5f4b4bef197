/*
 * Renders one order-by term as bare text; QueryBuilder.Build adds the ORDER BY keyword and the
 * commas between terms.
 */
using System;

namespace Roam.Data.QueryBuilder.Clauses
{
    public class OrderByClause : IClause
    {
        public string Clause { get; }

        public OrderByClause(string clause)
        {
            Clause = clause ?? throw new ArgumentNullException(nameof(clause));
        }

        public string Build(int index)
        {
            return Clause;
        }
    }
}
