using System.Collections.Generic;
using System.Linq;
using Roam.Infrastructure;

namespace Roam.MobileBpdParsers.DataTransferObjects
{
    /// <summary>
    /// A parsed form definition; everything but the icon and sections maps onto AlvovexForm.
    /// </summary>
    public class FormDto
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Subform { get; set; }
        public int OrderNo { get; set; }
        public string DefaultComponentListId { get; set; }
        public string DefaultComponentListAttributes { get; set; }
        public bool IsCreatable { get; set; }
        public bool AllowAddFromNewTaskPage { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Base64 image data, or null when the form has no icon.
        /// </summary>
        [DoNotMap]
        public string Icon { get; set; }

        [DoNotMap]
        public IEnumerable<FormSectionDto> Sections { get; set; }

        /// <summary>
        /// Every field of every layout of every section, in document order.
        /// </summary>
        public IEnumerable<FormFieldDto> GetFields()
        {
            return Sections.SelectMany(s => s.Layouts).SelectMany(l => l.Fields);
        }
    }
}
