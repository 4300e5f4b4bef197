/*
 * Parses one raw operand string once, in the constructor, into flags and extracted ids that
 * conditions consult when choosing and building queries. Each derived property depends only on the
 * prefix of the raw value, so the parsing steps do not depend on one another.
 */
using System.Text.RegularExpressions;
using Roam.Utils;

namespace Roam.Conditions
{
    public abstract class ConditionOperand
    {
        /// <summary>
        /// Group 1 captures seven letters or digits, an underscore and more digits. For example,
        /// "bms_FK_abc1234_56" yields the group "abc1234_56" and the RelationshipId "Fabc1234_56".
        /// </summary>
        public const string BmsIdPattern = "[a-zA-Z_+-]*([0-9a-zA-Z]{7}_[0-9]+)[0-9A-Z_]*";

        public string Value { get; }
        public string RelationshipId { get; }
        public bool IsRelationship { get; }
        public string ProfileProperty { get; }
        public bool IsProfileProperty => ProfileProperty.HasValue();
        public string FieldId { get; }
        public bool IsDynamic => FieldId.HasValue() || IsCurrentObjId();
        /// <summary>
        /// DynamicCondition.Apply uses this to join ASSOCIATIVE relationships with the key columns
        /// swapped.
        /// </summary>
        public bool ShouldRelationshipBeReversed => Value.HasValue() && Value.StartsWith("ASSOCIATIVE");

        protected ConditionOperand(string value)
        {
            Value = value;
            RelationshipId = ParseRelationshipId(value);
            ProfileProperty = ParseProfileProperty(value);
            IsRelationship = IsARelationship(value);
            FieldId = ParseFieldId(value);
        }

        private static bool IsARelationship(string value) => 
            value.HasValue() && (value.StartsWith("bms_FK_") || 
                                 value.StartsWith("ASSOCIATIVE")||
                                 value.StartsWith("PRIMARY"));

        /// <summary>
        /// ".Profile_Name" gives "Name"; any other value gives null, which makes IsProfileProperty
        /// false.
        /// </summary>
        private static string ParseProfileProperty(string value) => 
            value.HasValue() && value.StartsWith(Condition.ProfilePropertyPrefix)
                ? value.Substring(Condition.ProfilePropertyPrefix.Length)
                : null;

        private static string ParseRelationshipId(string value)
        {
            if (!IsARelationship(value))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
          
            // If the pattern finds no match, Groups[1].Value is empty and the result is just "F".
            return 'F' + Regex.Match(value, BmsIdPattern).Groups[1].Value;
        }

        private static string ParseFieldId(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || !value.StartsWith(Condition.FormFieldPrefix))
            {
                return null;
            }
            // ".FORMFIELD_F1" gives "F1", the field id that DynamicCondition looks up among the
            // record's values.
            return value.Substring(Condition.FormFieldPrefix.Length);
        }

        public bool IsCurrentObjId()
        {
            return !string.IsNullOrWhiteSpace(Value) && Value.StartsWith(Condition.CurrentObjIdPrefix);
        }
    }
}
