// Part of the Roam server stand-in: turns the JSON the app uploads (keyed by form id, then record id,
// then field id, as AlvovexRecordSerializer writes it) into stored records, checks required fields,
// and builds the record and component-data replies the app reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Roam.RestApi.DataTransferObjects;

namespace RoamServer
{
    public static class Records
    {
        /// <summary>
        /// Stores every record in the upload and returns the root one. Subform records go first, so
        /// that the subform fields of their parents can point at their stored ids.
        /// </summary>
        public static StoredRecord Save(RoamData data, string bpdId, JObject upload)
        {
            lock (data.Lock)
            {
                var entries = Entries(data, upload);
                var children = Children(entries);
                var ids = entries.ToDictionary(e => e.Id, e => data.Records.TryGetValue(e.Id, out var existing)
                    ? existing
                    : new StoredRecord { Id = RoamData.NewId(e.Form.Id + "_"), FormId = e.Form.Id });
                foreach (var entry in entries.OrderBy(e => children.Contains(e.Id) ? 0 : 1))
                {
                    var record = ids[entry.Id];
                    foreach (var field in entry.Fields.Properties())
                    {
                        var def = entry.Form.Field(field.Name);
                        if (def != null)
                        {
                            SetValue(data, entry.Form, record, def, field, ids);
                        }
                    }
                    record.LastModified = DateTime.UtcNow;
                    data.Records[record.Id] = record;
                }
                return ids[entries.First(e => e.Form.Id == bpdId && !children.Contains(e.Id)).Id];
            }
        }

        /// <summary>
        /// Each required field of each uploaded record that is left empty, by the upload or by the
        /// stored record it changes, gets a message; records without any get an empty map.
        /// </summary>
        public static ValidationResultsDto Validate(RoamData data, JObject upload)
        {
            return new ValidationResultsDto
            {
                Records = Entries(data, upload).Select(entry => new RecordValidationResultDto
                {
                    TorbetecId = entry.Id,
                    FieldValidationResults = entry.Form.Fields
                        .Where(f => f.Required && IsEmpty(entry.Fields[f.Uid], data.Records.GetValueOrDefault(entry.Id)?.Values.GetValueOrDefault(f.AttributeId)))
                        .ToDictionary(f => f.Uid, f => (IEnumerable<string>)new[] { $"{f.Name} is required." })
                }).ToArray()
            };
        }

        private static bool IsEmpty(JToken sent, JToken stored)
        {
            if (sent == null)
            {
                return RoamData.Display(stored) is null or "";
            }
            var value = sent is JArray ? sent : sent["value"] ?? sent["fileValue"];
            return value == null || value.Type == JTokenType.Null || (value is JArray array && array.Count == 0) || value.ToString() == "";
        }

        private static List<(FormDef Form, string Id, JObject Fields)> Entries(RoamData data, JObject upload) =>
            upload.Properties()
                .SelectMany(form => ((JObject)form.Value).Properties().Select(record => (data.Forms[form.Name], record.Name, (JObject)record.Value)))
                .ToList();

        /// <summary>
        /// The ids of the records that subform fields point at: each entry of a subform field holds
        /// the record's id followed by the field's id.
        /// </summary>
        private static HashSet<string> Children(List<(FormDef Form, string Id, JObject Fields)> entries) =>
            entries.SelectMany(e => e.Fields.Properties().Where(p => p.Value is JArray)
                    .SelectMany(p => p.Value.Select(item => ((string)item["value"] ?? "").Replace(p.Name, ""))))
                .ToHashSet();

        private static void SetValue(RoamData data, FormDef form, StoredRecord record, FieldDef def, JProperty property, Dictionary<string, StoredRecord> ids)
        {
            var field = property.Value;
            var raw = (field as JObject)?["value"] is JValue text ? (string)text : null;
            var key = def.AttributeId.Length > 0 ? def.AttributeId : def.Uid;
            JToken value = raw;
            switch (def.Kind)
            {
                case FieldKind.Label:
                case FieldKind.Location:
                    return;
                case FieldKind.AutoNumber:
                    value = string.IsNullOrEmpty(raw) ? (string)record.Values.GetValueOrDefault(key) ?? $"{form.Name.ToUpperInvariant()[..3]}-{data.LiveRecords(form.Id).Count() + 1:D4}" : raw;
                    break;
                case FieldKind.Date when long.TryParse(raw, out var date):
                    var d = date >> 32;
                    value = new JObject { ["displayValue"] = $"{d >> 9:D4}-{(d >> 5) & 15:D2}-{d & 31:D2}" };
                    break;
                case FieldKind.Time when long.TryParse(raw, out var time):
                    value = new JObject { ["displayValue"] = $"{(time >> 22) & 31:D2}:{(time >> 16) & 63:D2}:00" };
                    break;
                case FieldKind.Lookup:
                case FieldKind.Matrix:
                    value = raw == null ? null : new JObject { ["enumValue"] = raw, ["label"] = def.Labels.GetValueOrDefault(raw, raw) };
                    break;
                case FieldKind.MultiLookup:
                    value = new JArray(Split(raw).Select(v => new JObject { ["enumValue"] = v, ["label"] = def.Labels.GetValueOrDefault(v, v) }));
                    break;
                case FieldKind.ComponentLookup:
                    value = Split(raw).Select(id => Reference(data, def, id)).FirstOrDefault();
                    break;
                case FieldKind.MultiComponentLookup:
                    value = new JArray(Split(raw).Select(id => Reference(data, def, id)));
                    break;
                case FieldKind.TemplatePicker:
                    value = raw == null ? null : new JObject { ["UniqueId"] = raw };
                    break;
                case FieldKind.Files:
                    var files = (record.Values.GetValueOrDefault(key) as JArray) ?? new JArray();
                    var names = field["value"]?["fileNames"] as JArray;
                    foreach (var (fileData, index) in (field["value"]?["imageData"] ?? new JArray()).Select((f, i) => ((string)f, i)))
                    {
                        files.Add(StoreFile(data, (string)names?.ElementAtOrDefault(index) ?? $"photo{index + 1}.jpg", fileData));
                    }
                    value = files;
                    break;
                case FieldKind.File:
                    var fileValue = field["fileValue"] as JObject;
                    value = fileValue == null ? null : StoreFile(data, (string)fileValue["fileName"], (string)fileValue["fileData"]);
                    break;
                case FieldKind.Subform:
                    value = new JArray(field.Select(item => ids.GetValueOrDefault(((string)item["value"] ?? "").Replace(property.Name, "")))
                        .Where(child => child != null)
                        .Select(child => new JObject { ["UniqueId"] = child.Id, ["displayValue"] = RecordDisplay(data.Forms[child.FormId], child) }));
                    break;
            }
            record.Values[key] = value;
        }

        private static IEnumerable<string> Split(string raw) =>
            (raw ?? "").Replace("|", "").Split(';', StringSplitOptions.RemoveEmptyEntries);

        private static JObject Reference(RoamData data, FieldDef def, string id)
        {
            var form = data.FormOfList(def.ListId);
            var record = data.Records.GetValueOrDefault(id);
            return new JObject
            {
                ["UniqueId"] = id,
                ["displayValue"] = record == null ? id : RecordDisplay(form, record),
                ["bms_ID"] = id
            };
        }

        private static JObject StoreFile(RoamData data, string fileName, string fileData)
        {
            var id = RoamData.NewId("FILE");
            data.Files[id] = new StoredFile { FileName = fileName, Data = fileData };
            return new JObject { ["UniqueId"] = id, ["fileName"] = fileName, ["imageThumbnailData"] = fileData };
        }

        /// <summary>
        /// A record's display text: the first two list attributes of its form, or its first two
        /// text values when the form has no list.
        /// </summary>
        public static string RecordDisplay(FormDef form, StoredRecord record) =>
            string.Join(", ", (form.ListAttributes.Any() ? form.ListAttributes : form.Fields.Where(f => f.Kind is FieldKind.Text or FieldKind.AutoNumber).Select(f => f.AttributeId))
                .Select(a => RoamData.Display(record.Values.GetValueOrDefault(a))).Where(v => !string.IsNullOrEmpty(v)).Take(2));

        public static RecordDto ToDto(RoamData data, StoredRecord record)
        {
            var form = data.Forms[record.FormId];
            var security = data.Security.GetValueOrDefault(form.Id);
            return new RecordDto
            {
                UniqueId = record.Id,
                Values = record.Values.ToDictionary(v => v.Key, v => v.Value?.DeepClone()),
                Security = form.Fields.Where(f => f.AttributeId.Length > 0).Select(f => f.AttributeId).Distinct().ToDictionary(a => a, a => new RecordSecurityDto
                {
                    IsWritable = security?.AttributeSecurity?.GetValueOrDefault(a)?.IsCreateable ?? true
                }),
                PageVisibility = form.PageIds.Select(p => new PageVisibilityDto { PageId = p, Visible = security?.SectionSecurity?.GetValueOrDefault(p)?.CanView ?? true }).ToArray()
            };
        }

        /// <summary>
        /// The rows of a list: the stored records of its form, those of the asked filters (or all
        /// when unfiltered). Given a time, only records changed since then, or in a filter whose
        /// hash the app holds no longer, plus the ids deleted since then.
        /// </summary>
        public static ComponentDataDto ComponentData(RoamData data, User user, string listId, bool unfiltered, string[] filterIds, DateTime? since, Dictionary<string, string> clientHashes)
        {
            var form = data.FormOfList(listId);
            if (form == null)
            {
                return null;
            }
            var records = data.LiveRecords(form.Id).ToList();
            var members = filterIds.Where(data.Filters.ContainsKey).ToDictionary(f => f, f => records.Where(r => data.Matches(r, data.Filters[f].Where, user)).Select(r => r.Id).ToHashSet());
            var hashes = members.ToDictionary(m => m.Key, m => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Join(",", m.Value.OrderBy(id => id))))));
            var changedFilters = hashes.Where(h => clientHashes?.GetValueOrDefault(h.Key) != h.Value).Select(h => h.Key).ToArray();
            var location = form.LocationField?.LocationAttributes;
            return new ComponentDataDto
            {
                AttributesOrder = string.Join(",", form.ListAttributes),
                References = null,
                ManyToManyReference = null,
                ComponentId = listId,
                ComponentName = form.Name,
                IsDelta = since != null,
                Deleted = since == null ? new string[0] : data.Records.Values.Where(r => r.FormId == form.Id && r.Deleted > since).Select(r => r.Id).ToArray(),
                HashedFilters = hashes,
                ParentChild = new Dictionary<string, string>(),
                Rows = records
                    .Where(r => unfiltered || members.Values.Any(m => m.Contains(r.Id)))
                    .Where(r => since == null || r.LastModified > since || changedFilters.Any(f => members[f].Contains(r.Id)))
                    .ToDictionary(r => r.Id, r => new Row
                    {
                        Attributes = r.Values.ToDictionary(v => v.Key, v => string.Join(";", RoamData.Raw(v.Value))),
                        DisplayValues = r.Values.ToDictionary(v => v.Key, v => RoamData.Display(v.Value)),
                        MatchedFilters = members.Where(m => m.Value.Contains(r.Id)).Select(m => m.Key).ToArray(),
                        Latitude = RoamData.Coordinate(r, location?[0]) ?? 0,
                        Longitude = RoamData.Coordinate(r, location?[1]) ?? 0,
                        BmsId = r.Id,
                        ParentChild = new Dictionary<string, string>()
                    })
            };
        }
    }
}
