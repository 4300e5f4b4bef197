using System.Linq;
using System.Xml.Linq;

namespace Roam.Utils
{
    /// <summary>
    /// Reads the form definition XML, where a field's settings are child Attribute elements with a
    /// name and a value.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// The value of the child Attribute element with the given name, or null when there is none.
        /// </summary>
        public static string FieldAttribute(this XElement element, string name)
        {
            return element.Elements("Attribute").FirstOrDefault(e => e.Attribute("name")?.Value == name)?.Attribute("value")?.Value;
        }

        public static int? FieldIntAttribute(this XElement element, string name)
        {
            return int.TryParse(element.FieldAttribute(name), out var value) ? value : (int?) null;
        }

        public static bool? FieldBoolAttribute(this XElement element, string name)
        {
            return bool.TryParse(element.FieldAttribute(name), out var value) ? value : (bool?) null;
        }

        /// <summary>
        /// The element's content as XML text, without the element's own tags.
        /// </summary>
        public static string InnerXml(this XElement element)
        {
            return string.Concat(element.Nodes().Select(n => n.ToString()));
        }
    }
}
