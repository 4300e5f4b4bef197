using Roam.Data.Model;
using Roam.Data.QueryBuilder;
using System.Collections.Generic;

namespace Roam.Conditions
{
    /// <summary>
    /// A condition can run as SQL through Apply or GetQuery, or in memory through Evaluate.
    /// </summary>
    public interface ICondition
    {
        ConditionLhs LefthandSide { get; }

        ConditionRhs RighthandSide { get; }

        ConditionType ConditionType { get; }

        ConditionOperator ConditionOperator { get; }

        // whether this condition uses the entries table instead of the records table.
        // e.g. true for list properties like "Records Count", false for regular attributes like Color = Red
        bool Entries { get; }

        bool IsDynamicFilter { get; }

        /// <summary>
        /// Adds this condition's clauses to an existing query and returns it so calls can be
        /// chained.
        /// </summary>
        IQueryBuilder<TEntity> Apply<TEntity>(IQueryBuilder<TEntity> query, string recordId);

        IQueryBuilder GetQuery(string recordId, string parentId = null);

        /// <summary>
        /// Checks values already in memory, so unsaved edits count.
        /// </summary>
        bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues);
    }
}
