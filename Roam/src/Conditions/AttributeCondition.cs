/*
 * Checks one field of a record against another field of the same record. It does this either in
 * memory over the loaded record values or as a query the database runs. Evaluate finds both fields
 * by ComponentFieldId, lowercases their values and compares them. GetQuery expresses the same
 * comparison by testing the left field's value against a subquery on the right field's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;

namespace Roam.Conditions
{
    public class AttributeCondition : Condition
    {
        public AttributeCondition(ConditionLhs lefthandSide,
                                  ConditionRhs righthandSide,
                                  ConditionType conditionType,
                                  ConditionOperator conditionOperator,
                                  bool entries)
            : base(lefthandSide, righthandSide, conditionType, conditionOperator, entries)
        {
        }

        /// <summary>
        /// The first value whose ComponentFieldId matches each side is used. A field with no value
        /// gives null, so two absent fields compare equal under Eq.
        /// </summary>
        public override bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues)
        {
            var lhsValue = recordValues.FirstOrDefault(rv => rv.ComponentFieldId == LefthandSide.Value);
            var rhsValue = recordValues.FirstOrDefault(rv => rv.ComponentFieldId == RighthandSide?.Value);

            return Evaluate(lhsValue?.Value, ConditionOperator, rhsValue?.Value);
        }

        private static bool Evaluate(string recordValue, ConditionOperator conditionOperator, string rhsValue)
        {
            // Lowercasing makes the match ignore case: "Abc" and "ABC" both become "abc", so Eq
            // returns true and Ne returns false. A null value stays null.
            recordValue = recordValue?.ToLower();
            rhsValue = rhsValue?.ToLower();

            switch (conditionOperator)
            {
                // In and Contains compare as the query's LIKE with the other field's value does,
                // which holds no wildcard: equal, ignoring case.
                case ConditionOperator.Eq:
                case ConditionOperator.In:
                case ConditionOperator.Contains:
                    return recordValue == rhsValue;
                case ConditionOperator.Ne:
                    return recordValue != rhsValue;
                // Operators other than Eq, In, Contains and Ne have no in-memory form and throw
                // here.
                default:
                    throw new InvalidOperationException("Not supported");
            }
        }

        public override IQueryBuilder GetQuery(string recordId, string parentId = null)
        {
            // The subquery, aliased RecordValueOther, selects the right-hand field's value for the
            // same record.
            var innerQuery =
                Query.Select<AlvovexRecordValue>(r => r.Value, "RecordValueOther")
                     .Where(recordId, EqualityOperator.Equals, r => r.RecordId)
                     .Where(RighthandSide?.Value, EqualityOperator.Equals, r => r.ComponentFieldId);

            // The outer query returns true when the record's left-hand field value stands in the
            // relation GetEqualityOperator picks for ConditionOperator against the subquery's
            // value.
            var query =
                    Query.SelectTrue<AlvovexRecordValue>("RecordValue")
                         .Where(recordId, EqualityOperator.Equals, r => r.RecordId)
                         .Where(LefthandSide.Value, EqualityOperator.Equals, r => r.ComponentFieldId)
                         .Where(innerQuery, GetEqualityOperator(ConditionOperator), r => r.Value);

            return query;
        }
    }
}
