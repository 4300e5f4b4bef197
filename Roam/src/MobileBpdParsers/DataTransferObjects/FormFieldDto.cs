/*
 * Builds one form-field description from an XML field or label element. FromXml finds child Object
 * elements by their type attribute: validation, lookup, matrix and conditionalKeyword. It reads
 * the field's settings through the FieldAttribute, FieldIntAttribute and FieldBoolAttribute
 * helpers. TypeOfField maps the numeric field and input type ids onto a RoamFormFieldType. The
 * lookup and matrix parsers receive null when their child is absent and return null, so Lookup and
 * Matrix stay null for such fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Roam.Data.Model;
using Roam.Infrastructure;
using Roam.Utils;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class FormFieldDto
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Holds the RoamFormFieldType chosen by TypeOfField, stored as an int.
        /// </summary>
        public int Type { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public string Placeholder { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>
        /// True when the element has any validation child object; that object's contents are not
        /// read.
        /// </summary>
        public bool Required { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// Set by FieldFilter from the first of three sources that gives a non-empty value.
        /// </summary>
        public string FilterId { get; set; }
        /// <summary>
        /// An empty string rather than null when AttributeId is absent.
        /// </summary>
        public string ComponentFieldId { get; set; }
        public bool Searchable { get; set; }

        [DoNotMap]
        public string SubformId { get; set; }

        [DoNotMap]
        public string RelatedFieldId { get; set; }

        [DoNotMap]
        public LookupDto Lookup { get; set; }

        [DoNotMap]
        public MatrixDto Matrix { get; set; }


        [DoNotMap]
        public string LocationLatitudeField { get; set; }

        [DoNotMap]
        public string LocationLongitudeField { get; set; }

        [DoNotMap]
        public string LocationAddressField { get; set; }

        public bool IsCreatable { get; set; }

        public int? InputSize { get; set; }

        /// <summary>
        /// True only when AllowQrScanInRoam parses as true with bool.TryParse; missing or
        /// unparsable text gives false.
        /// </summary>
        public bool AllowQrScan { get; set; }

        public string QrCodeTarget { get; set; }

        public string RichLinkTitle { get; set; }

        public string RichLinkSummary { get; set; }

        public string RichLinkIconCode { get; set; }

        public string RichLinkExternalLink { get; set; }

        [DoNotMap]
        public IEnumerable<TemplateBasedTemplateKeywordDto> TemplateBasedTemplateKeywords { get; set; }

        public string KeywordField { get; set; }

        public static FormFieldDto FromXml(XElement fieldElement)
        {
            // Only the first validation, lookup and matrix children are used, while every
            // conditionalKeyword child is kept.
            XElement validation = fieldElement.Elements("Object").FirstOrDefault(p => p.Attribute("type")?.Value == "validation");
            XElement lookup = fieldElement.Elements("Object").FirstOrDefault(e => e.Attribute("type")?.Value == "lookup");
            XElement matrix = fieldElement.Elements("Object").FirstOrDefault(e => e.Attribute("type")?.Value == "matrix");
            IEnumerable<XElement> conditionalKeywords = fieldElement.Elements("Object").Where(e => e.Attribute("type")?.Value == "conditionalKeyword");

            // A missing id is cast from -1. Unless the enum gives -1 a case below, TypeOfField
            // then falls through to the input-type switch or to Unsupported.
            BmsFormFieldType fieldTypeId = (BmsFormFieldType)(fieldElement.FieldIntAttribute("FieldTypeId") ?? -1);
            BmsFormInputType inputTypeId = (BmsFormInputType)(fieldElement.FieldIntAttribute("InputTypeId") ?? -1);

            // Either attribute set to true turns a questionnaire or walkthrough field into its
            // template-picker variant.
            bool isTemplateBasedTemplatePicker = fieldElement.FieldBoolAttribute("QuestionnaireTemplateSelect") == true || fieldElement.FieldBoolAttribute("TemplateBasedTemplateSelect") == true;
            bool isHeader = fieldElement.FieldBoolAttribute("IsHeader") == true;
            // Labels are recognised by the element's own type attribute, not by a field attribute;
            // FormLayoutDto sends both field and label elements here.
            bool isLabel = fieldElement.Attribute("type")?.Value == "label";

            // Name, Placeholder and DefaultValue are HTML-decoded. ReadOnly and Searchable are
            // true whenever their attribute is present, whatever its value.
            return new FormFieldDto
            {
                UniqueId = fieldElement.Attribute("uid")?.Value,
                Name = WebUtility.HtmlDecode(fieldElement.FieldAttribute("Description")),
                Type = (int)TypeOfField(fieldTypeId, inputTypeId, isTemplateBasedTemplatePicker, isLabel, isHeader),
                Hidden = IsHidden(inputTypeId),
                ReadOnly = fieldElement.FieldAttribute("Readonly") != null,
                Placeholder = WebUtility.HtmlDecode(fieldElement.FieldAttribute("ToolTip")),
                DefaultValue = WebUtility.HtmlDecode(fieldElement.FieldAttribute("DefaultValue")),
                Required = validation != null,
                Reference = fieldElement.FieldAttribute("LookupFieldFormId"),
                FilterId = FieldFilter(fieldElement),
                ComponentFieldId = fieldElement.FieldAttribute("AttributeId") ?? string.Empty,
                Searchable = fieldElement.FieldAttribute("Searchable") != null,
                TemplateBasedTemplateKeywords = conditionalKeywords.Select(TemplateBasedTemplateKeywordDto.FromXml).ToArray(),
                SubformId = fieldElement.FieldAttribute("SubformId"),
                RelatedFieldId = fieldElement.FieldAttribute("RelatedFieldId"),
                Lookup = LookupDto.FromXml(lookup),
                Matrix = MatrixDto.FromXml(matrix),
                LocationLatitudeField = fieldElement.FieldAttribute("LocationLatitudeField"),
                LocationLongitudeField = fieldElement.FieldAttribute("LocationLongitudeField"),
                LocationAddressField = fieldElement.FieldAttribute("LocationAddressField"),
                InputSize = fieldElement.FieldIntAttribute("InputSize"),
                AllowQrScan = bool.TryParse(fieldElement.FieldAttribute("AllowQrScanInRoam"), out var allowQrScan) && allowQrScan,
                QrCodeTarget = fieldElement.FieldAttribute("QrCodeTarget"),
                RichLinkTitle = fieldElement.FieldAttribute("RichLinkTitle"),
                RichLinkSummary = fieldElement.FieldAttribute("RichLinkSummary"),
                RichLinkIconCode = fieldElement.FieldAttribute("RichLinkIconCode"),
                RichLinkExternalLink = fieldElement.FieldAttribute("RichLinkExternalLink"),
                KeywordField = fieldElement.FieldAttribute("KeywordField"),
            };
        }

        /// <summary>
        /// Sources are tried in order, and the next one is used when a value is null or empty. For
        /// example, a lookupFieldFilter with an empty uid falls through to LookupFieldFilterId,
        /// then to Keyword. If all three are empty, the Keyword result, null or empty, is returned.
        /// </summary>
        static string FieldFilter(XElement fieldElement)
        {
            var filterFieldId = GetLookupFieldFilterElement(fieldElement)?.Attribute("uid")?.Value;
            if (string.IsNullOrEmpty(filterFieldId))
            {
                filterFieldId = fieldElement.FieldAttribute("LookupFieldFilterId");
            }
            if (string.IsNullOrEmpty(filterFieldId))
            {
                filterFieldId = fieldElement.FieldAttribute("Keyword");
            }

            return filterFieldId;
        }
        /// <summary>
        /// Searches all descendants, not just direct children, so a lookupFieldFilter nested inside
        /// another Object, such as the lookup, also counts.
        /// </summary>
        static XElement GetLookupFieldFilterElement(XContainer fieldElement)
        {
            return fieldElement.Descendants("Object")
                .FirstOrDefault(e => e.Attribute("type")?.Value == "lookupFieldFilter");
        }

        /// <summary>
        /// Labels are decided first. Otherwise the field type decides, and the input type is
        /// consulted only when the field type has no case here, ending at Unsupported. For example,
        /// field type BmsFldInteger with input type BmsInputTextBox yields Integer, not Text.
        /// </summary>
        static RoamFormFieldType TypeOfField(BmsFormFieldType fieldTypeId, BmsFormInputType inputTypeId, bool isTemplateBasedTemplatePicker, bool isLabel, bool isHeader)
        {
            if (isLabel)
            {
                return isHeader ? RoamFormFieldType.Header : RoamFormFieldType.Note;
            }

            switch (fieldTypeId)
            {
                case BmsFormFieldType.BmsFldCompMultiLookup:
                    return RoamFormFieldType.MultiComponentLookup;
                case BmsFormFieldType.BmsFldCompSngLookup:
                    return RoamFormFieldType.ComponentLookup;
                case BmsFormFieldType.BmsFldInteger:
                    return RoamFormFieldType.Integer;
                case BmsFormFieldType.BmsFldFloat:
                    return RoamFormFieldType.Decimal;
                case BmsFormFieldType.BmsFldMatrix:
                    return RoamFormFieldType.Matrix;
                case BmsFormFieldType.BmsFldAutoString:
                    return RoamFormFieldType.AutoNumber;
                case BmsFormFieldType.BmsFldLocation:
                    return RoamFormFieldType.Location;
                case BmsFormFieldType.BmsFldDate:
                    return RoamFormFieldType.Date;
                case BmsFormFieldType.BmsFldTime:
                    return RoamFormFieldType.Time;
                case BmsFormFieldType.BmsFldQuestionnaire:
                    return isTemplateBasedTemplatePicker
                        ? RoamFormFieldType.QuestionnaireTemplatePicker
                        : RoamFormFieldType.Questionnaire;
                case BmsFormFieldType.BmsFldWalkthrough:
                    return isTemplateBasedTemplatePicker
                        ? RoamFormFieldType.WalkthroughTemplatePicker
                        : RoamFormFieldType.Walkthrough;
                case BmsFormFieldType.BmsFldRichLink:
                    return RoamFormFieldType.RichLink;
                case BmsFormFieldType.BmsFldLookup:
                // Both lookup kinds map to the same Lookup type.
                case BmsFormFieldType.BmsFldExtLookup:
                    return RoamFormFieldType.Lookup;
                case BmsFormFieldType.BmsFldMultiLookup:
                    return RoamFormFieldType.MultiLookup;
            }

            // Reached only when the field type matched no case above.
            switch (inputTypeId)
            {
                case BmsFormInputType.BmsInputTextBox:
                    return RoamFormFieldType.Text;
                case BmsFormInputType.BmsInputMemo:
                    return RoamFormFieldType.Memo;
                case BmsFormInputType.BmsInputCreateRelated:
                    return RoamFormFieldType.Files;
                case BmsFormInputType.BmsInputAdvCr:
                    return RoamFormFieldType.Subform;
                case BmsFormInputType.BmsInputFile:
                    return RoamFormFieldType.File;
                case BmsFormInputType.BmsInputSignature:
                    return RoamFormFieldType.Signature;
            }

            // Also returned for hidden inputs whose field type matched nothing; hiding is carried
            // separately by Hidden.
            return RoamFormFieldType.Unsupported;
        }

        static bool IsHidden(BmsFormInputType inputTypeId)
        {
            return inputTypeId == BmsFormInputType.BmsInputHidden;
        }
    }
}
