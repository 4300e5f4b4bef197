/*
 * Condition for an attribute-less Condition element. Like NullCondition, it adds no filter and
 * builds no query, but Evaluate returns true.
 */
using System.Collections.Generic;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;

namespace Roam.Conditions
{
    public class TrueCondition : ICondition
    {
        public ConditionLhs LefthandSide => null;

        public ConditionRhs RighthandSide => null;

        public ConditionType ConditionType => ConditionType.None;

        public ConditionOperator ConditionOperator => ConditionOperator.None;

        public bool Entries => false;

        public bool IsDynamicFilter => false;

        public IQueryBuilder<TEntity> Apply<TEntity>(IQueryBuilder<TEntity> query, string recordId) => query;

        public IQueryBuilder GetQuery(string recordId, string parentId = null) => null;

        /// <summary>
        /// True for every record whatever its values, since recordValues is never read.
        /// </summary>
        public bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues) => true;
    }
}
