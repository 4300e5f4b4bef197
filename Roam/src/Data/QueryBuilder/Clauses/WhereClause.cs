/*
 * Renders one condition. At index 0 it is written bare, and otherwise it is prefixed by its
 * operator in upper case, so b with Or at index 1 becomes "OR b".
 */
using System;

namespace Roam.Data.QueryBuilder.Clauses
{
    public class WhereClause : IClause
    {
        public string Clause { get; }
        
        public WhereOperator Op { get; }
        
        public WhereClause(string clause, WhereOperator op)
        {
            Clause = clause ?? throw new ArgumentNullException(nameof(clause));
            Op = op;
        }

        public string Build(int index)
        {
            return index == 0  
                ? Clause
                : $"{Op.ToString().ToUpper()} {Clause}";
        }
    }
}
