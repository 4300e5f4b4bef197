/*
 * Combines child conditions with And or Or, both when evaluating loaded record values and when
 * building a database query. Evaluate runs every child over one shared array and folds their
 * results. GetQuery adds each child's query as an EXISTS clause on one outer query. Apply passes a
 * reference-data query to the first dynamic child only. The composite has no sides or condition
 * type of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;

namespace Roam.Conditions
{
    public class CompositeCondition : Condition
    {
        public IEnumerable<ICondition> Conditions { get; set; }

        /// <summary>
        /// True as soon as a direct child is a DynamicCondition. Children nested inside other
        /// composites are not searched.
        /// </summary>
        public override bool IsDynamicFilter => Conditions.Any(c => c is DynamicCondition);
        public CompositeCondition(ConditionOperator conditionOperator, IEnumerable<ICondition> conditions)
            : base(null, null, ConditionType.None, conditionOperator, false)
        {
            // A null list throws, but an empty one is accepted.
            Conditions = conditions ?? throw new ArgumentNullException(nameof(conditions));
        }

        public override IQueryBuilder<TEntity> Apply<TEntity>(IQueryBuilder<TEntity> query, string recordId)
        {
            // Only a reference-data query builder can be changed here. Any other builder is
            // returned untouched, as is one when no child is a DynamicCondition. Dynamic children
            // after the first are ignored.
            var refData = query as IQueryBuilder<AlvovexRefDataRecord>;
            if (refData != null)
            {
                var condition = Conditions.OfType<DynamicCondition>().FirstOrDefault();
                if (condition != null)
                {
                    refData = condition.Apply(refData, recordId);
                    return (IQueryBuilder<TEntity>)refData;
                }
            }

            return query;
        }

        public override IQueryBuilder GetQuery(string recordId, string parentId = null)
        {
            // firstRun turns true once a clause has been added. The first clause therefore joins
            // with And and with false as the last argument, and later clauses use the composite's
            // operator. A child that returns a null query adds nothing.
            var firstRun = false;
            var query = Query.SelectTrue<AlvovexRecordValue>("RecordValue");
            foreach (var condition in Conditions)
            {
                var c = condition.GetQuery(recordId);
                if (c != null)
                {
                    // For an Or composite with three children that all return queries, the clauses
                    // join as And, Or, Or.
                    var op = firstRun ? GetWhereOperator(ConditionOperator) : WhereOperator.And;
                    query.WhereExists(c, op, firstRun);
                    firstRun = true;
                }
            }

            return query;
        }

        public override bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues)
        {
            // The values are materialized once, so every child reads the same array and the source
            // is not enumerated again.
            var alvovexRecordValues = recordValues as AlvovexRecordValue[] ?? recordValues.ToArray();
            var results = Conditions.Select(condition => condition.Evaluate(recordId, alvovexRecordValues));

            // The results are lazy, so All stops at the first false and Any at the first true, and
            // later children are not evaluated. Any operator other than And is folded as Any. With
            // no children, And gives true and every other operator gives false.
            return ConditionOperator == ConditionOperator.And 
                   ? results.All(r => r) 
                   : results.Any(r => r);
        }

        /// <summary>
        /// This is only reached for the second and later clauses. So an operator other than And or
        /// Or throws only when two or more children produce a query.
        /// </summary>
        private static WhereOperator GetWhereOperator(ConditionOperator conditionOperator)
        {
            switch (conditionOperator)
            {
                case ConditionOperator.And:
                    return WhereOperator.And;
                case ConditionOperator.Or:
                    return WhereOperator.Or;
                default:
                    throw new ArgumentOutOfRangeException(nameof(conditionOperator), conditionOperator, null);
            }
        }
    }
}
