/*
 * Turns condition XML into ICondition objects and supplies the default behaviour they share. The
 * public string overload parses the text and hands the root element to a private recursive parser.
 * That parser returns one of the shared NullCondition or TrueCondition instances, a
 * CompositeCondition built from the child elements, or one leaf condition chosen by the type
 * attribute and the shape of its operands. Operator and type text go through lookup tables, and a
 * leaf is rejected when its operator has no equality mapping or an operand is a constant. Anything
 * unrecognised in well-formed XML therefore comes back as NullCondition rather than as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;
using Roam.Utils;

namespace Roam.Conditions
{
    public abstract class Condition : ICondition
    {
        /// <summary>
        /// An operand starting with one of these prefixes is excluded from IsConstant;
        /// ConditionOperand strips the first two to read ProfileProperty and FieldId, and tests the
        /// third in IsCurrentObjId.
        /// </summary>
        public const string ProfilePropertyPrefix = ".Profile_";
        public const string FormFieldPrefix = ".FORMFIELD_";
        public const string CurrentObjIdPrefix = ".CURRENT_OBJ_ID";

        public ConditionLhs LefthandSide { get; }
        public ConditionRhs RighthandSide { get; }
        public ConditionType ConditionType { get; }
        public ConditionOperator ConditionOperator { get; }
        /// <summary>
        /// Parsed from the entries attribute; it is false when the attribute is missing or is not a
        /// boolean.
        /// </summary>
        public bool Entries { get; }

        /// <summary>
        /// True only when a right-hand operand exists and is a form-field or current-object-id
        /// reference; a null RighthandSide gives false.
        /// </summary>
        public virtual bool IsDynamicFilter => RighthandSide?.IsDynamic ?? false;

        protected Condition(
            ConditionLhs lefthandSide, 
            ConditionRhs righthandSide, 
            ConditionType conditionType, 
            ConditionOperator conditionOperator, 
            bool entries)
        {
            LefthandSide = lefthandSide;
            RighthandSide = righthandSide;
            ConditionType = conditionType;
            ConditionOperator = conditionOperator;
            Entries = entries;
        }

        public static ICondition FromXml(string xmlString)
        {
            // Blank input yields NullCondition without parsing, but malformed XML makes
            // XDocument.Parse throw, so callers see an exception in that case.
            return xmlString.IsNullOrWhiteSpace()
                       ? NullCondition
                       : FromXml(XDocument.Parse(xmlString).Root);
        }

        /// <summary>
        /// Shared instances: the parser hands out these same objects instead of allocating new
        /// ones.
        /// </summary>
        public static readonly ICondition NullCondition = new NullCondition();
        private static readonly ICondition TrueCondition = new TrueCondition();

        private static ICondition FromXml(XElement xml)
        {
            if (xml == null)
            {
                return NullCondition;
            }
            // An element named Condition with no attributes means always true, even if it has
            // child elements, because this check runs before the composite case.
            if (xml.Name == "Condition" && !xml.HasAttributes)
            {
                return TrueCondition;
            }
            // Reaching this point with a true test means the element is not named Condition, since
            // the attribute-less Condition case already returned; such elements become
            // NullCondition.
            if (xml.Name != "Condition" || !xml.HasAttributes)
            {
                return NullCondition;
            }
            bool.TryParse(xml.Attribute("entries")?.Value, out var entries);
            
            string lhsString = xml.Attribute("lhs")?.Value;
            string rhsString = xml.Attribute("rhs")?.Value;

            // Operator text is trimmed and lower-cased, so op=" EQ " maps to Eq; missing or
            // unknown text gives ConditionOperator.None.
            ConditionOperator conditionOperator = ParseConditionOperator(xml.Attribute("op")?.Value?.Trim()?.ToLower());
            // Composite case: an operator plus child elements and no lhs or rhs, e.g. op="and"
            // wrapping two leaf conditions. Each child is parsed by this same method, and Select
            // is lazy, so the children are parsed only when the sequence is enumerated.
            if (conditionOperator != ConditionOperator.None 
                && rhsString.IsNullOrWhiteSpace() 
                && lhsString.IsNullOrWhiteSpace() 
                && xml.HasElements)
            {
                var childConditions = xml.Elements().Select(FromXml);
                return new CompositeCondition(conditionOperator, childConditions);
            }

            var conditionType = ParseConditionType(xml.Attribute("type")?.Value?.Trim()?.ToLower());
            // And/or arrive here only when lhs or rhs is present, and they have no equality
            // mapping, so such leaves become NullCondition, as do unknown types and constant
            // operands.
            if (!ConditionIsSupported(conditionOperator, conditionType, lhsString, rhsString))
            {
                return NullCondition;
            }
            
            var lhs = new ConditionLhs(lhsString);
            
            // When rhs is blank, the right operand comes from the first child element, which must
            // carry an rhs attribute; with no child either, rhs is null.
            var rhs = GetConditionRhs(xml, rhsString);

            switch (conditionType)
            {
                case ConditionType.Object:
                    // A relationship lhs (bms_FK_, ASSOCIATIVE or PRIMARY prefix) with a
                    // form-field or current-object-id rhs needs relationship joins, so it becomes
                    // a DynamicCondition. The == true test sends a null rhs to the plain branch.
                    return lhs.IsRelationship && rhs?.IsDynamic == true 
                             ? new DynamicCondition(lhs, rhs, conditionType, conditionOperator, entries) as ICondition 
                             : new ValueCondition(lhs, rhs, conditionType, conditionOperator, entries);
                case ConditionType.Attrib:
                    return lhs.IsRelationship && rhs?.IsDynamic == true 
                             ? new DynamicCondition(lhs, rhs, conditionType, conditionOperator, entries) as ICondition 
                             : new AttributeCondition(lhs, rhs, conditionType, conditionOperator, entries);
                // Scalar types never take the dynamic path, even with a relationship lhs.
                case ConditionType.Text:
                case ConditionType.Int:
                case ConditionType.Double:
                case ConditionType.Date:
                case ConditionType.Lookup:
                    return new ValueCondition(lhs, rhs, conditionType, conditionOperator, entries);

                // Covers any ConditionType value not listed above; None cannot reach this point
                // because ConditionIsSupported rejects it.
                default:
                    return NullCondition;
            }
        }

        private static readonly Dictionary<string, ConditionOperator> OpMap = new Dictionary<string, ConditionOperator>
        {
            { "eq", ConditionOperator.Eq }, { "ne", ConditionOperator.Ne }, { "and", ConditionOperator.And }, { "or", ConditionOperator.Or }, { "in", ConditionOperator.In }, { "contains", ConditionOperator.Contains }
        };

        /// <summary>
        /// In and Contains both become Like; And and Or have no entry, so they only work as
        /// composite operators.
        /// </summary>
        private static readonly Dictionary<ConditionOperator, EqualityOperator> OpEqualityMap = new Dictionary<ConditionOperator, EqualityOperator>
        {
            { ConditionOperator.Eq, EqualityOperator.EqualsCaseInsensitive }, { ConditionOperator.Ne, EqualityOperator.NotEqualsCaseInsensitive }, { ConditionOperator.In, EqualityOperator.Like }, { ConditionOperator.Contains, EqualityOperator.Like }
        };

        private static readonly Dictionary<string, ConditionType> TypeMap = new Dictionary<string, ConditionType>
        {
            { "object", ConditionType.Object }, { "attrib", ConditionType.Attrib }, { "text", ConditionType.Text }, { "int", ConditionType.Int }, { "double", ConditionType.Double }, { "date", ConditionType.Date }, { "i18n", ConditionType.Lookup }
        };

        /// <summary>
        /// A constant is a dot-prefixed literal longer than one character that has none of the
        /// three prefixes. For example, ".X" is a constant and is rejected, while "." alone and
        /// ".FORMFIELD_F1" are not constants.
        /// </summary>
        private static bool IsConstant(string value) => value.HasValue() 
                                                     && value.StartsWith(".") 
                                                     && value.Length > 1 
                                                     && !value.StartsWith(ProfilePropertyPrefix) 
                                                     && !value.StartsWith(FormFieldPrefix)
                                                     && !value.StartsWith(CurrentObjIdPrefix);

        /// <summary>
        /// All four tests must pass for a leaf to be built; any failure makes the parser return
        /// NullCondition rather than throw.
        /// </summary>
        private static bool ConditionIsSupported(ConditionOperator conditionOperator, ConditionType type, string lhsString, string rhsString)
        {
            EqualityOperator equalityOperator = GetEqualityOperator(conditionOperator);
            bool isConstantValueExpression = IsConstant(lhsString) || IsConstant(rhsString);
            return conditionOperator != ConditionOperator.None
                && equalityOperator != EqualityOperator.None
                && type != ConditionType.None
                && !isConstantValueExpression;
        }

        /// <summary>
        /// Defaults for subclasses that do not override them: no filter is added, no standalone
        /// query is built, and Evaluate reports false.
        /// </summary>
        public virtual IQueryBuilder<TEntity> Apply<TEntity>(IQueryBuilder<TEntity> query, string recordId) => query;

        public virtual IQueryBuilder GetQuery(string recordId, string parentId = null) => null; 

        public virtual bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues) => 
            false;

        /// <summary>
        /// Descendants() runs in document order, so its first item is the first child element.
        /// </summary>
        private static ConditionRhs GetConditionRhs(XElement xml, string rhsString) =>
            rhsString.IsNullOrWhiteSpace()
                ? xml.Descendants().FirstOrDefault() != null 
                    ? ConditionRhs.FromXml(xml.Descendants().FirstOrDefault()) 
                    : null
                : new ConditionRhs(rhsString, null);

        /// <summary>
        /// Used both by the support check and by subclasses; an operator without a mapping gives
        /// None.
        /// </summary>
        protected static EqualityOperator GetEqualityOperator(ConditionOperator conditionOperator) => 
            OpEqualityMap.TryGetValue(conditionOperator, out var normalEqOp) ? normalEqOp : EqualityOperator.None;

        /// <summary>
        /// Only Int and Double have casts (Int and Real); every other type returns null.
        /// </summary>
        protected static CastType? GetCastType(ConditionType conditionType) => 
            CastTypeMap.TryGetValue(conditionType, out var cast) ? cast : (CastType?) null;

        private static readonly Dictionary<ConditionType, CastType> CastTypeMap = new Dictionary<ConditionType, CastType>
        {
            { ConditionType.Int, CastType.Int }, { ConditionType.Double, CastType.Real }
        };

        /// <summary>
        /// The caller passes trimmed, lower-cased text, so "I18N" selects Lookup; missing or
        /// unknown text gives None.
        /// </summary>
        private static ConditionType ParseConditionType(string typeString) => 
            typeString != null && TypeMap.TryGetValue(typeString, out var type) ? type : ConditionType.None;

        private static ConditionOperator ParseConditionOperator(string opString) =>
            opString != null && OpMap.TryGetValue(opString, out var op) ? op : ConditionOperator.None;
    }
}
