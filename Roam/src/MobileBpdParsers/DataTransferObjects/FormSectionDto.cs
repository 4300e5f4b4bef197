/*
 * Parses a form section element into its uid, decoded name, visibility condition, ShowOnCreate
 * flag and layouts. The layouts are taken from its direct Object children typed layout, and the
 * display order comes from the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Roam.Infrastructure;
using Roam.Utils;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    public class FormSectionDto
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }

        [DoNotMap]
        public IEnumerable<FormLayoutDto> Layouts { get; set; }

        /// <summary>
        /// The raw inner XML of the Condition attribute element, or null when there is no
        /// pageVisibilityCondition object or no Condition inside it.
        /// </summary>
        public string VisibilityCondition { get; set; }
        public bool ShowOnCreate { get; set; }
        public int DisplayOrder { get; set; }
        /// <summary>
        /// FromXml always sets this to true.
        /// </summary>
        public bool CanView { get; set; }

        /// <summary>
        /// displayOrder is stored as given, not read from the XML, so the caller fixes the section
        /// ordering.
        /// </summary>
        public static FormSectionDto FromXml(XElement sectionElement, int displayOrder)
        {
            var layouts = sectionElement.Elements("Object")
                .Where(e => e.Attribute("type")?.Value == "layout");

            // Name becomes an empty string when the name attribute is missing. ShowOnCreate is
            // false unless its attribute parses as true.
            return new FormSectionDto
            {
                UniqueId = sectionElement.Attribute("uid")?.Value,
                Name = WebUtility.HtmlDecode(sectionElement.Attribute("name")?.Value ?? string.Empty),
                VisibilityCondition = GetVisibilityCondition(sectionElement),
                ShowOnCreate = bool.TryParse(sectionElement.FieldAttribute("ShowOnCreate"), out var showOnCreate) && showOnCreate,
                DisplayOrder = displayOrder,
                Layouts = layouts.Select(FormLayoutDto.FromXml).ToArray(),
                CanView = true
            };
        }

        static string GetVisibilityCondition(XContainer sectionElement)
        {
            // Only the first pageVisibilityCondition child and its first Condition attribute
            // element are read.
            var pageVisibilityCondition = sectionElement.Elements("Object").FirstOrDefault(e => e.Attribute("type")?.Value == "pageVisibilityCondition");
            var condition = pageVisibilityCondition?.Elements("Attribute").FirstOrDefault(e => e.Attribute("name")?.Value == "Condition");

            return condition?.InnerXml();
        }
    }
}
