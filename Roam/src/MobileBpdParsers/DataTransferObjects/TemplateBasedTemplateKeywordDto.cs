/*
 * Parses a conditionalKeyword object into its keyword and the raw inner XML of its condition;
 * FormFieldDto builds one of these per conditionalKeyword child of a field.
 */
using System.Linq;
using System.Xml.Linq;
using Roam.Utils;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class TemplateBasedTemplateKeywordDto
    {
        public string Keyword { get; set; }
        public string Condition { get; set; }

        /// <summary>
        /// Keyword is an XML attribute on the element itself, whereas the condition sits in a
        /// nested Attribute element.
        /// </summary>
        public static TemplateBasedTemplateKeywordDto FromXml(XElement conditionalKeywordElement)
        {
            return new TemplateBasedTemplateKeywordDto
            {
                Keyword = conditionalKeywordElement.Attribute("Keyword")?.Value,
                Condition = GetTemplateBasedTemplateKeywordCondition(conditionalKeywordElement)
            };
        }

        /// <summary>
        /// Reads the first conditionalKeywordCondition child and its first Condition attribute
        /// element, the same shape FormSectionDto reads for visibility. If either is missing the
        /// result is null.
        /// </summary>
        static string GetTemplateBasedTemplateKeywordCondition(XContainer conditionalKeyword)
        {
            var conditionalKeywordCondition = conditionalKeyword.Elements("Object").FirstOrDefault(e => e.Attribute("type")?.Value == "conditionalKeywordCondition");
            if (conditionalKeywordCondition == null)
            {
                return null;
            }

            var condition = conditionalKeywordCondition.Elements("Attribute").FirstOrDefault(p => p.Attribute("name")?.Value == "Condition");
            return condition?.InnerXml();
        }
    }
}
