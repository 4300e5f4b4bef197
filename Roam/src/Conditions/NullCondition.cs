/*
 * Inert condition returned for blank, unrecognised or unsupported XML. It has no operands, type or
 * operator, it passes the query through unchanged, and Evaluate reports false.
 */
using System.Collections.Generic;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;

namespace Roam.Conditions
{
    public class NullCondition : ICondition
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
        /// Always false, so no record satisfies a condition that failed to parse.
        /// </summary>
        public bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues) => false;
    }
}
