using System;
using System.Collections.Generic;
using System.Linq;
using Roam.RestApi.DataTransferObjects;
using SQLite;

namespace Roam.Data.Model
{
   
    /// <summary>
    /// Links one record to another through a named relationship; one row per (relationship, primary
    /// key value, foreign key value) triple.
    /// </summary>
    public class AlvovexRelationship
    {
        private const string IndexName = "AlvovexRelationshipId";

        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// The three columns share one unique index name, so the uniqueness applies to the
        /// combination, not to each column alone.
        /// </summary>
        [Indexed(Name = IndexName, Unique = true)]
        public string RelationshipId { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string PrimaryKeyValue { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string ForeignKeyValue { get; set; }

        public AlvovexRelationship(string relationshipId, string primaryKeyValue, string foreignKeyValue)
        {
            RelationshipId = relationshipId;
            PrimaryKeyValue = primaryKeyValue;
            ForeignKeyValue = foreignKeyValue;
            // Id is a fresh GUID on every construction, so two objects for the same link differ in
            // Id; Equals ignores it for that reason.
            Id = Guid.NewGuid().ToString();
        }

       
        /// <summary>
        /// Only attributes whose key is listed in referenceAttributes yield relationships; an empty
        /// list yields none.
        /// </summary>
        public static IEnumerable<AlvovexRelationship> LoadFromDto(string[] referenceAttributes, KeyValuePair<string, Row> row)
        {
            return row.Value.Attributes
                .Where(att => referenceAttributes.Contains(att.Key))
                .SelectMany(refAtt => GetRelationships(row.Key, refAtt));
        }


        private static IEnumerable<AlvovexRelationship> GetRelationships(string rowKey, KeyValuePair<string, string> refAtt)
        {
            // "R-" keys hold a comma-separated list, for example "R-12" with "a, b" gives two
            // links with id "F12", primary values "a" and "b", and this row as foreign value.
            if (refAtt.Key.StartsWith("R-"))
            {//Multi reference, meaning 1 relationship per reference
                var relationshipId = "F" + refAtt.Key.Substring(2);
                // An empty value still splits into one empty entry, so it produces one link with
                // an empty primary key value.
                return refAtt.Value.Split(new[] { ',' })
                    .Select(refAttValue => new AlvovexRelationship(relationshipId, refAttValue.Trim(), rowKey));
            }
            else //single reference, meaning just 1 AlvovexRelationship
            {
                // Single references keep the attribute key as the relationship id, with this row
                // as primary and the attribute value as foreign.
                return new List<AlvovexRelationship>() { new AlvovexRelationship(refAtt.Key, rowKey, refAtt.Value) };
            }
        }


        /// <summary>
        /// This is inverse compared to the other one, which looks for 
        /// attributes with R-. This is the inverse LoadFromDto, because
        /// it looks for simple reference attributes and only loads
        /// the inverse. We have to do this because whenever the Reference field
        /// appears in the Template, the array will contain the primary
        /// key values of all the records in the array, which might be like
        /// a 1000 strings, and thus the sync will break because the URL
        /// becomes too long.
        /// </summary>
        public static IEnumerable<AlvovexRelationship> LoadFromDtoInverse(string[] referenceAttributes, KeyValuePair<string, Row> row)
        {
            // Blank values are skipped here, so no link is made for an unset reference.
            return row.Value.Attributes
                .Where(att => referenceAttributes.Contains(att.Key) && !string.IsNullOrWhiteSpace(att.Value))
                .SelectMany(refAtt => GetInverseRelationships(row.Key, refAtt));
        }

        private static IEnumerable<AlvovexRelationship> GetInverseRelationships(string rowKey, KeyValuePair<string, string> refAtt)
        {

            // Same "F" renaming as above, but the row becomes the primary side and each listed
            // value the foreign side.
            if (refAtt.Key.StartsWith("R+"))
            {//Multi reference, meaning 1 relationship per reference
                var relationshipId = "F" + refAtt.Key.Substring(2);
                return refAtt.Value.Split(new[] { ',' })
                    .Select(refAttValue => new AlvovexRelationship(relationshipId, rowKey, refAttValue.Trim()));
            }
            else //single reference, meaning just 1 AlvovexRelationship
            {
                // Here the attribute value is the primary side and this row the foreign side, the
                // reverse of the single case in GetRelationships.
                return new List<AlvovexRelationship>() { new AlvovexRelationship(refAtt.Key, refAtt.Value, rowKey) };
            }

        }

        /// <summary>
        /// Equality compares only the three key values, matching the unique index; GetHashCode is
        /// not overridden, so hashed collections do not use this equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlvovexRelationship objCast)
            {
                return objCast.RelationshipId == this.RelationshipId && 
                    objCast.PrimaryKeyValue == this.PrimaryKeyValue && 
                    objCast.ForeignKeyValue == this.ForeignKeyValue;
            }

            return false;
        }
    }
}
