/*
 * Renders a join as "JOIN " followed by the stored text, which Query.Join fills with table, alias
 * and ON condition.
 */
using System;

namespace Roam.Data.QueryBuilder.Clauses
{
    public class JoinClause : IClause
    {
        public string Clause { get; }

        public JoinClause(string clause)
        {
            Clause = clause ?? throw new ArgumentNullException(nameof(clause));
        }

        public string Build(int index)
        {
            return $"JOIN {Clause}";
        }
    }
}
