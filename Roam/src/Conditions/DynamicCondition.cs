/*
 * Narrows a reference-data query to rows linked through a named relationship to the current
 * object, or to a value stored in one of the current record's form fields. Apply joins the
 * relationship table from one side or the other, depending on whether the relationship is
 * associative, and filters by relationship id. In the current-object case it then stops, using the
 * record returned by AlvovexRecordProvider. Otherwise it adds a second join and a subquery on the
 * record's stored field value. Any other query type is returned untouched.
 */
using System;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;

namespace Roam.Conditions
{
    public class DynamicCondition : Condition
    {
        public DynamicCondition(ConditionLhs lefthandSide, ConditionRhs righthandSide, ConditionType conditionType, ConditionOperator conditionOperator, bool entries) 
            : base(lefthandSide, righthandSide, conditionType, conditionOperator, entries)
        {
        }

        /// <summary>
        /// Looks up the entry record for the current-object case. If no provider is set, or the
        /// record has no row, entryRecord is null and the server id is compared as NULL.
        /// </summary>
        public AlvovexRecordProvider AlvovexRecordProvider { get; set; }

        public override IQueryBuilder<TEntity> Apply<TEntity>(IQueryBuilder<TEntity> query, string recordId)
        {
            // Only query against reference data (splitview refdata) not record data..
            if (query is IQueryBuilder<AlvovexRefDataRecord> refDataQuery)
            {
                // In this branch the refdata row matches the relationship's ForeignKeyValue and
                // the other end is PrimaryKeyValue; the else branch swaps the two columns.
                if (LefthandSide.ShouldRelationshipBeReversed)
                {
                    // Current-object case: no field lookup is needed, so the query is finished
                    // here and returned without the subquery below.
                    if (RighthandSide.IsCurrentObjId())
                    {
                        AlvovexRecord entryRecord = AlvovexRecordProvider?.Invoke(recordId);
                        return (IQueryBuilder<TEntity>) refDataQuery
                            .Join<AlvovexRefDataRecord, AlvovexRelationship, string>(On.Table<AlvovexRelationship>(),
                                                            rd => rd.UniqueId,
                                                            v => v.ForeignKeyValue,
                                                            "AssocRel")
                            .Where<AlvovexRelationship, string>(LefthandSide.RelationshipId,
                                                             EqualityOperator.Equals,
                                                             v => v.RelationshipId)
                            .AndWhere<AlvovexRelationship, string>(entryRecord?.ServerId,
                                                                EqualityOperator.Equals,
                                                                v => v.PrimaryKeyValue).With<AlvovexRefDataRecord>(null);
                    }

                    // Adds a second join, aliased AssocForeignRefData, to the refdata row at the
                    // relationship's PrimaryKeyValue end.
                    refDataQuery = refDataQuery
                        .Join<AlvovexRefDataRecord, AlvovexRelationship, string>(
                             On.Table<AlvovexRelationship>(),
                             rd => rd.UniqueId,
                             v => v.ForeignKeyValue,
                             "AssocRel")
                        .Where<AlvovexRelationship, string>(LefthandSide.RelationshipId,
                                                         EqualityOperator.Equals,
                                                         v => v.RelationshipId)
                        .Join<AlvovexRelationship, AlvovexRefDataRecord, string>(
                             On.Table<AlvovexRefDataRecord>(),
                             v => v.PrimaryKeyValue,
                             rd => rd.UniqueId,
                             "AssocForeignRefData");
                }
                else
                {
                    if (RighthandSide.IsCurrentObjId())
                    {
                        // Same as the associative case with the key columns swapped: the current
                        // record's ServerId is compared with ForeignKeyValue.
                        AlvovexRecord entryRecord = AlvovexRecordProvider?.Invoke(recordId);
                        return (IQueryBuilder<TEntity>) refDataQuery
                            .Join<AlvovexRefDataRecord, AlvovexRelationship, string>(On.Table<AlvovexRelationship>(),
                                                            rd => rd.UniqueId,
                                                            v => v.PrimaryKeyValue,
                                                            "Rel")
                            .Where<AlvovexRelationship, string>(LefthandSide.RelationshipId,
                                                             EqualityOperator.Equals,
                                                             v => v.RelationshipId)
                            .AndWhere<AlvovexRelationship, string>(entryRecord?.ServerId,
                                                                EqualityOperator.Equals,
                                                                v => v.ForeignKeyValue).With<AlvovexRefDataRecord>(null);
                    }

                    // Joins through PrimaryKeyValue and reaches the far refdata row through
                    // ForeignKeyValue, under the alias ForeignRefData.
                    refDataQuery = refDataQuery
                        .Join<AlvovexRefDataRecord, AlvovexRelationship, string>(
                             On.Table<AlvovexRelationship>(),
                             rd => rd.UniqueId,
                             v => v.PrimaryKeyValue,
                             "Rel")
                        .Where<AlvovexRelationship, string>(LefthandSide.RelationshipId,
                                                         EqualityOperator.Equals,
                                                         v => v.RelationshipId)
                        .Join<AlvovexRelationship, AlvovexRefDataRecord, string>(
                             On.Table<AlvovexRefDataRecord>(),
                             v => v.ForeignKeyValue,
                             rd => rd.UniqueId,
                             "ForeignRefData");
                }

                // Subquery that yields the value stored in record recordId for the rhs form field;
                // the branches below compare it with refdata UniqueId.
                IQueryBuilder recordValueForFieldIdQuery = Query
                       .Select<AlvovexRecordValueSplitView>(r => r.Value, "RecordValue")
                       .Where<AlvovexRecordValueSplitView, string>(recordId, EqualityOperator.Equals, x => x.RecordId)
                       .Where<AlvovexRecordValueSplitView, string>(RighthandSide.FieldId, EqualityOperator.Equals, x => x.FieldId);
                
                // A recursive rhs matches the chosen node and everything beneath it in the
                // hierarchy, not the node alone.
                if (RighthandSide.IsRecursive)
                {
                    // Builds a LIKE pattern by appending % to the chosen row's HierarchyIdPath.
                    // For example, "/a/b" becomes "/a/b%", which matches "/a/b" and "/a/b/c" but
                    // not "/a/c".
                    IQueryBuilder subHierarchyIdPathsFromCurrentValueQuery = Query
                        .Select<AlvovexRefDataRecord>("HierarchyIdPath || \"%\"", "SubRefData")
                        .Where<AlvovexRefDataRecord, string>(recordValueForFieldIdQuery, EqualityOperator.Equals, x => x.UniqueId);

                    refDataQuery = refDataQuery
                       .Where<AlvovexRefDataRecord, string>(subHierarchyIdPathsFromCurrentValueQuery, EqualityOperator.Like, x => x.HierarchyIdPath);
                }
                else
                {
                    // With In, the subquery results serve as an IN list through WhereIn; every
                    // other operator needs an exact UniqueId match.
                    refDataQuery = ConditionOperator == ConditionOperator.In 
                                       ? refDataQuery.WhereIn<AlvovexRefDataRecord,string>(recordValueForFieldIdQuery, x => x.UniqueId) 
                                       : refDataQuery.Where<AlvovexRefDataRecord, string>(recordValueForFieldIdQuery, EqualityOperator.Equals, x => x.UniqueId);
                }

                return (IQueryBuilder<TEntity>)refDataQuery;                    
            }
            
            // Any other entity type is returned as given, with no filter added.
            return query;
        }
     
    }
}
