/*
 * Parses a layout element into its uid and a field array. The array is built from its direct
 * Object children typed field or label, in document order, and other child types are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class FormLayoutDto
    {
        public string UniqueId { get; set; }
        public IEnumerable<FormFieldDto> Fields { get; set; }

        public static FormLayoutDto FromXml(XElement layoutElement)
        {
            var fields = layoutElement.Elements("Object")
                .Where(e => e.Attribute("type")?.Value == "field" || e.Attribute("type")?.Value == "label");

            return new FormLayoutDto
            {
                UniqueId = layoutElement.Attribute("uid")?.Value,
                Fields = fields.Select(FormFieldDto.FromXml).ToArray()
            };
        }
    }
}
