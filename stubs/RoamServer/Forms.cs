// Part of the Roam server stand-in: reads the form definitions in the data folder (the same XML the
// app's MobileBpdParsers read) into what the server needs to store, check and list records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace RoamServer
{
    /// <summary>
    /// How the server treats a field's value; worked out from FieldTypeId and InputTypeId as the
    /// app's FormFieldDto does.
    /// </summary>
    public enum FieldKind
    {
        Text, Label, AutoNumber, Date, Time, Lookup, MultiLookup, ComponentLookup, MultiComponentLookup,
        Matrix, Files, File, Subform, Location, Template, TemplatePicker
    }

    public class FieldDef
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public string AttributeId { get; set; }
        public FieldKind Kind { get; set; }
        public bool Required { get; set; }
        public string PageId { get; set; }
        public string ListId { get; set; }
        public string SubformId { get; set; }
        public Dictionary<string, string> Labels { get; } = new Dictionary<string, string>();
        public string[] LocationAttributes { get; set; }
    }

    public class FormDef
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Xml { get; set; }
        public string Hash { get; set; }
        public bool IsSubform { get; set; }
        public string AllowAddNew { get; set; }
        public string ListId { get; set; }
        public string[] ListAttributes { get; set; }
        public string[] PageIds { get; set; }
        public List<FieldDef> Fields { get; set; }

        /// <summary>
        /// The field an upload key names: a field uid, an attribute id, or a part (latitude,
        /// longitude, address) of a location field.
        /// </summary>
        public FieldDef Field(string key) =>
            Fields.FirstOrDefault(f => f.Uid == key) ?? Fields.FirstOrDefault(f => f.AttributeId == key && f.AttributeId.Length > 0)
            ?? (Fields.Any(f => f.Kind == FieldKind.Location && f.LocationAttributes.Contains(key)) ? new FieldDef { Uid = key, AttributeId = key } : null);

        public FieldDef LocationField => Fields.FirstOrDefault(f => f.Kind == FieldKind.Location);

        /// <summary>
        /// Reads a form file; the "defaultComponentList" object names the form's list and, in its
        /// Attribute values, the list's attributes.
        /// </summary>
        public static FormDef Load(string path)
        {
            var xml = File.ReadAllText(path);
            var form = XDocument.Parse(xml).Descendants("Object").First(o => (string)o.Attribute("type") == "form");
            var list = form.Elements("Object").FirstOrDefault(o => (string)o.Attribute("type") == "defaultComponentList");
            return new FormDef
            {
                Id = (string)form.Attribute("uid"),
                Name = (string)form.Attribute("name"),
                Xml = xml,
                Hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(xml))),
                IsSubform = (string)form.Attribute("issubform") == "true",
                AllowAddNew = (string)form.Attribute("allowAddNew") ?? "true",
                ListId = (string)list?.Attribute("uid"),
                ListAttributes = list?.Elements("Attribute").Select(a => (string)a.Attribute("value")).ToArray() ?? new string[0],
                PageIds = form.Elements("Object").Where(o => (string)o.Attribute("type") == "page").Select(o => (string)o.Attribute("uid")).ToArray(),
                Fields = form.Descendants("Object").Where(o => (string)o.Attribute("type") is "field" or "label").Select(ReadField).ToList()
            };
        }

        private static FieldDef ReadField(XElement field)
        {
            string Attr(string name) => (string)field.Elements("Attribute").FirstOrDefault(a => (string)a.Attribute("name") == name)?.Attribute("value");
            int.TryParse(Attr("FieldTypeId"), out var fieldType);
            int.TryParse(Attr("InputTypeId"), out var inputType);
            var picker = Attr("TemplateBasedTemplateSelect") == "true" || Attr("QuestionnaireTemplateSelect") == "true";
            var def = new FieldDef
            {
                Uid = (string)field.Attribute("uid"),
                Name = Attr("Description"),
                AttributeId = Attr("AttributeId") ?? "",
                Required = field.Elements("Object").Any(o => (string)o.Attribute("type") == "validation"),
                PageId = (string)field.Ancestors("Object").FirstOrDefault(o => (string)o.Attribute("type") == "page")?.Attribute("uid"),
                ListId = Attr("LookupFieldFormId"),
                SubformId = Attr("SubformId"),
                LocationAttributes = new[] { Attr("LocationLatitudeField"), Attr("LocationLongitudeField"), Attr("LocationAddressField") },
                Kind = (string)field.Attribute("type") == "label" ? FieldKind.Label : fieldType switch
                {
                    -12 => FieldKind.MultiComponentLookup,
                    -11 => FieldKind.ComponentLookup,
                    6 or 7 => FieldKind.Lookup,
                    8 => FieldKind.MultiLookup,
                    9 => FieldKind.Date,
                    10 => FieldKind.Time,
                    14 => FieldKind.Matrix,
                    18 => FieldKind.AutoNumber,
                    24 => FieldKind.Location,
                    25 or 26 => picker ? FieldKind.TemplatePicker : FieldKind.Template,
                    27 => FieldKind.Label,
                    _ => inputType switch
                    {
                        16 => FieldKind.Files,
                        20 => FieldKind.Subform,
                        21 or 33 => FieldKind.File,
                        _ => FieldKind.Text
                    }
                }
            };
            // Lookup values and matrix results: "name" is the stored value, "value" its label.
            foreach (var option in field.Descendants("Attribute").Where(a => a.Parent != field))
            {
                def.Labels[(string)option.Attribute("name") ?? ""] = (string)option.Attribute("value");
            }
            return def;
        }
    }
}
