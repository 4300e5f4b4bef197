using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.RestApi.DataTransferObjects;

namespace Roam.MobileBpdParsers
{
    /// <summary>
    /// Reads a form definition: the Object of type "form", its "page" children as sections, and
    /// its "defaultComponentList" child, whose uid is the list id and whose Attribute values are
    /// the list's attribute ids. The security entry is keyed by the form uid.
    /// </summary>
    public static class FormParser
    {
        public static FormDto Parse(string bpdXml, Dictionary<string, FormDefinitionSecurityDto> security, string formHash)
        {
            var formElement = XDocument.Parse(bpdXml).Root.DescendantsAndSelf(Bpd.Element.Object)
                .First(e => e.Attribute(Bpd.Attribute.Type)?.Value == Bpd.Value.Form);
            var defaultComponentList = ChildObjects(formElement, Bpd.Value.DefaultComponentList).FirstOrDefault();

            var form = new FormDto
            {
                UniqueId = formElement.Attribute(Bpd.Attribute.UniqueId)?.Value,
                Name = WebUtility.HtmlDecode(formElement.Attribute(Bpd.Attribute.Name)?.Value ?? string.Empty),
                Description = WebUtility.HtmlDecode(formElement.Attribute(Bpd.Attribute.Description)?.Value ?? string.Empty),
                Subform = formElement.Attribute(Bpd.Attribute.IsSubform)?.Value == Bpd.Value.True,
                OrderNo = int.TryParse(formElement.Attribute(Bpd.Attribute.RoamOrderBy)?.Value, out var orderNo) ? orderNo : 0,
                Icon = formElement.Attribute(Bpd.Attribute.RoamIcon)?.Value,
                AllowAddFromNewTaskPage = (formElement.Attribute(Bpd.Attribute.AllowAddNew)?.Value ?? Bpd.Value.True) == Bpd.Value.True,
                DefaultComponentListId = defaultComponentList?.Attribute(Bpd.Attribute.UniqueId)?.Value,
                DefaultComponentListAttributes = defaultComponentList == null
                    ? null
                    : string.Join(",", defaultComponentList.Elements(Bpd.Element.Attribute).Select(a => a.Attribute(Bpd.Attribute.Value)?.Value)),
                Hash = formHash,
                Sections = ChildObjects(formElement, Bpd.Value.Page).Select(FormSectionDto.FromXml).ToArray()
            };

            FormDefinitionSecurityDto formSecurity = null;
            security?.TryGetValue(form.UniqueId, out formSecurity);
            ApplySecurity(form, formSecurity);
            return form;
        }

        private static IEnumerable<XElement> ChildObjects(XElement element, string type)
        {
            return element.Elements(Bpd.Element.Object).Where(e => e.Attribute(Bpd.Attribute.Type)?.Value == type);
        }

        /// <summary>
        /// A missing "create" reads as false for the form; a field with no entry of its own takes
        /// the form's right, and a page with no entry stays visible.
        /// </summary>
        private static void ApplySecurity(FormDto form, FormDefinitionSecurityDto formSecurity)
        {
            form.IsCreatable = formSecurity?.ComponentSecurity?.IsCreateable ?? false;

            foreach (var section in form.Sections)
            {
                if (formSecurity?.SectionSecurity != null && section.UniqueId != null
                    && formSecurity.SectionSecurity.TryGetValue(section.UniqueId, out var sectionSecurity))
                {
                    section.CanView = sectionSecurity.CanView;
                }
            }

            foreach (var field in form.GetFields())
            {
                CreateableSecurityInfoDto fieldSecurity = null;
                var hasEntry = formSecurity?.AttributeSecurity != null && field.ComponentFieldId != null
                               && formSecurity.AttributeSecurity.TryGetValue(field.ComponentFieldId, out fieldSecurity);
                field.IsCreatable = hasEntry ? fieldSecurity.IsCreateable : form.IsCreatable;
            }
        }
    }
}
