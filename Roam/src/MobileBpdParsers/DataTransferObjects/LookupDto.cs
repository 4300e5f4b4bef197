/*
 * Parses a lookup object and its option list. LookupDto.FromXml returns null for a null element,
 * so a field without a lookup child gets a null Lookup. Otherwise it reads the lookup's XML
 * attributes and turns each direct Attribute child into a LookupValueDto, in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Roam.Infrastructure;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class LookupDto
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string DynamicLayouts { get; set; }
        public string Datasource { get; set; }
        public string Exclusion { get; set; }
        public string MandatoryFilter { get; set; }

        /// <summary>
        /// One entry per direct Attribute child, kept in document order and not sorted by OrderNo.
        /// </summary>
        [DoNotMap]
        public IEnumerable<LookupValueDto> LookupValues { get; set; }

        public static LookupDto FromXml(XElement lookupElement)
        {
            if (lookupElement == null)
            {
                return null;
            }

            var lookupValues = lookupElement.Elements("Attribute");

            return new LookupDto
            {
                UniqueId = lookupElement.Attribute("uid")?.Value,
                Name = WebUtility.HtmlDecode(lookupElement.Attribute("name")?.Value ?? string.Empty),
                DynamicLayouts = lookupElement.Attribute("dynamicLayouts")?.Value,
                Datasource = lookupElement.Attribute("Datasource")?.Value,
                Exclusion = lookupElement.Attribute("Exclusion")?.Value,
                MandatoryFilter = lookupElement.Attribute("MandatoryFilter")?.Value,
                LookupValues = lookupValues.Select(LookupValueDto.FromXml).ToArray()
            };
        }
    }

    public class LookupValueDto
    {
        /// <summary>
        /// Display text, HTML-decoded from the value attribute, while Value comes from the name
        /// attribute.
        /// </summary>
        public string Label { get; set; }
        public string Value { get; set; }
        public int OrderNo { get; set; }

        public string LayoutsToShow { get; set; }

        /// <summary>
        /// FromXml always sets this to false.
        /// </summary>
        public bool IsHidden { get; set; }

        public static LookupValueDto FromXml(XElement lookupValueElement)
        {
            // The explicit int conversion of the order attribute throws when the attribute is
            // missing or not an integer. For example, order="2" gives 2, while a missing order
            // throws ArgumentNullException and fails the enclosing parse.
            return new LookupValueDto
            {
                Label = WebUtility.HtmlDecode(lookupValueElement.Attribute("value")?.Value ?? string.Empty),
                Value = lookupValueElement.Attribute("name")?.Value,
                LayoutsToShow = lookupValueElement.Attribute("layoutsToShow")?.Value,
                OrderNo = (int)lookupValueElement.Attribute("order"),
                IsHidden = false
            };
        }
    }
}
