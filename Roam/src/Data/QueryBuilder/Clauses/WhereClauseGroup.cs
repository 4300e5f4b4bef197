/*
 * Holds conditions that render together in parentheses. Inner clauses are indexed from zero, so
 * the first one omits its operator, and the group's own operator prefixes it unless the group
 * comes first. For example, a then b with Or gives "(a OR b)", or "AND (a OR b)" at index 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Roam.Data.QueryBuilder.Clauses
{
    public class WhereClauseGroup : IClause
    {
        public WhereOperator Op { get; }

        public ICollection<WhereClause> Clauses { get; } = new List<WhereClause>();

        public WhereClauseGroup(WhereOperator op)
        {
            Op = op;
        }

        public void Add(WhereClause whereClause)
        {
            Clauses.Add(whereClause);
        }

        public string Build(int index)
        {
            var clauses = Clauses.Select((wc, i) => wc.Build(i));
            var clauseGroup = string.Join(" ", clauses);

            return index == 0
                ? $"({clauseGroup})"
                : $"{Op.ToString().ToUpper()} ({clauseGroup})";
        }
    }
}
