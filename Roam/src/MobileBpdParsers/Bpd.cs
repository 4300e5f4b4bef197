/*
 * String constants used when reading mobile form definitions: a form name prefix plus nested
 * classes for attribute names, element names, field attribute names and values. The grouping
 * matters because some strings collide or differ only by case. For example, Attribute.Keyword and
 * FieldAttribute.Keyword are both "Keyword", while Attribute.Description is "description" and
 * FieldAttribute.Description is "Description". Take each name from the class that matches where it
 * appears.
 */
namespace Roam.MobileBpdParsers
{
    // Static class for BPD types.
    public static class Bpd
    {
        /// <summary>
        /// The prefix includes the trailing hyphen, so removing it from "MOBILE-Inspection" leaves
        /// "Inspection".
        /// </summary>
        public const string MobileFormNamePrefix = "MOBILE-";
        public static class Attribute
        {
            public const string Type = "type";
            public const string Name = "name";
            public const string UniqueId = "uid";
            public const string IsSubform = "issubform";
            public const string Description = "description";
            public const string RoamOrderBy = "roamOrderby";
            public const string RoamIcon = "roamIcon";
            public const string Keyword = "Keyword";
            public const string Value = "value";
            public const string Order = "order";
            public const string Col = "col";
            public const string Row = "row";
            public const string DynamicLayouts = "dynamicLayouts";
            public const string LayoutsToShow = "layoutsToShow";
            /// <summary>
            /// These three attribute names start with a capital letter while their neighbours are
            /// camel case, so copy each string exactly.
            /// </summary>
            public const string Datasource = "Datasource";
            public const string Exclusion = "Exclusion";
            public const string MandatoryFilter = "MandatoryFilter";
            public const string AllowAddNew = "allowAddNew"; // "Note: it's 'allowAddNew', with a lower case 'a' at the beginning. Different to 'SubformAllowAddNew'."
        }

        /// <summary>
        /// Names of the two element kinds.
        /// </summary>
        public static class Element
        {
            public const string Object = "Object";
            public const string Attribute = "Attribute";
        }

        public static class FieldAttribute
        {
            public const string Description = "Description";
            public const string FieldTypeId = "FieldTypeId";
            public const string InputTypeId = "InputTypeId";
            /// <summary>
            /// Marked obsolete, so each use draws a build warning that points to
            /// TemplateBasedTemplateSelect. The string itself is unchanged.
            /// </summary>
            [System.Obsolete("This attribute is deprecated, use TemplateBasedTemplateSelect instead")]
            public const string QuestionnaireTemplateSelect = "QuestionnaireTemplateSelect";
            public const string TemplateBasedTemplateSelect = "TemplateBasedTemplateSelect";
            public const string Readonly = "Readonly";
            public const string ToolTip = "ToolTip";
            public const string DefaultValue = "DefaultValue";
            public const string LookupFieldFormId = "LookupFieldFormId";
            public const string LookupFieldFilterId = "LookupFieldFilterId";
            public const string Keyword = "Keyword";
            public const string AttributeId = "AttributeId";
            public const string Searchable = "Searchable";
            public const string SubformId = "SubformId";
            public const string RelatedFieldId = "RelatedFieldId";
            public const string LocationLatitudeField = "LocationLatitudeField";
            public const string LocationLongitudeField = "LocationLongitudeField";
            public const string LocationAddressField = "LocationAddressField";
            public const string InputSize = "InputSize";
            public const string IsHeader = "IsHeader";
            /// <summary>
            /// The stored string "AllowQrScanInRoam" is longer than the constant's name, so search
            /// definitions for the string, not the name.
            /// </summary>
            public const string AllowQrScan = "AllowQrScanInRoam";
            public const string QrCodeTarget = "QrCodeTarget";
            public const string RichLinkTitle = "RichLinkTitle";
            public const string RichLinkSummary = "RichLinkSummary";
            public const string RichLinkIconCode = "RichLinkIconCode";
            public const string RichLinkExternalLink = "RichLinkExternalLink";
            public const string KeywordField = "KeywordField";
        }

        public static class Value
        {
            public const string Form = "form";
            public const string Page = "page";
            public const string Layout = "layout";
            public const string Field = "field";
            public const string Label = "label";
            public const string DefaultComponentList = "defaultComponentList";
            /// <summary>
            /// These are lowercase text forms. bool.ToString() yields "True" and "False", so
            /// comparing against it needs a case-insensitive match.
            /// </summary>
            public const string True = "true";
            public const string False = "false";
            public const string ShowOnCreate = "ShowOnCreate";
            public const string PageVisibilityCondition = "pageVisibilityCondition";
            public const string Condition = "Condition"; // the name of the condition node in the BPD
            public const string Validation = "validation";
            public const string LookupFieldFilter = "lookupFieldFilter";
            public const string ConditionalKeyword = "conditionalKeyword";
            public const string ConditionalKeywordCondition = "conditionalKeywordCondition";
            public const string Lookup = "lookup";
            public const string Matrix = "matrix";
            public const string MatrixAxis = "matrixAxis";
            public const string MatrixResult = "matrixResult";
        }
    }
}
