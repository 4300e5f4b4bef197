/*
 * Renders the single select clause as "SELECT " plus its text, which Query.Select fills with
 * columns and the FROM part.
 */
using System;

namespace Roam.Data.QueryBuilder.Clauses
{
    public class SelectClause : IClause
    {
        public string Clause { get; }
        
        public SelectClause(string clause)
        {
            Clause = clause ?? throw new ArgumentNullException(nameof(clause));
        }

        public string Build(int index)
        {
            return $"SELECT {Clause}";
        }
    }
}
