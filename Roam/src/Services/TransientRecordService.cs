/*
 * Turns server record data into in-memory transient records and writes them to the local
 * repository. GetRecord builds an empty record shell, and GetRecordValues fills it. It takes the
 * server RecordDto, either passed in or fetched, and maps each locally known form field's JSON
 * token to a TransientRecordValue according to the field's type and security.
 * PersistTransientRecord then stores the record together with its page visibility, its values for
 * visible fields, reference and lookup rows, and file rows, and recurses into visible subform
 * records. A record's values must be loaded into RecordValues before it is persisted, because
 * persisting reads them from there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Utils;

namespace Roam.Services
{
    public class TransientRecordService : ITransientRecordService
    {
        /// <summary>
        /// Server formats, paired in CreateRecordValueForDate and CreateRecordValueForTime with the
        /// compact formats stored locally.
        /// </summary>
        private const string ApiTimeFormat = "HH:mm:ss";
        private const string ApiDateFormat = "yyyy-MM-dd";

        private readonly IRoamApiService _roamApiService;
        private readonly IRepository _repository;

        public TransientRecordService(IRoamApiService roamApiService, IRepository repository)
        {
            _roamApiService = roamApiService;
            _repository = repository;
        }

        /// <summary>
        /// Returns a shell with a fresh local Id and the server id, but no values; GetRecordValues
        /// supplies those.
        /// </summary>
        public TransientRecord GetRecord(string formId, string recordId)
        {
            return GetRecord<TransientRecord>(formId, recordId);
        }

        /// <summary>
        /// A null token gives a null string, which goes to the HasValue string extension; every
        /// CreateRecordValueFor* method uses this as its empty-input guard.
        /// </summary>
        private static bool HasValue(JToken token)
        {
            return (token?.ToString()).HasValue();
        }

        /// <summary>
        /// When the caller already holds the RecordDto, passing it avoids a second server request;
        /// otherwise the record is fetched by FormId and ServerId.
        /// </summary>
        public async Task<ICollection<TransientRecordValue>> GetRecordValues(AlvovexRecord record, RecordDto recordData = null)
        {
            var data = recordData
                        ?? await _roamApiService.GetRecord(record.FormId, record.ServerId);
            return GetRecordValuesUsingProvidedData(record, data);
        }

        /// <summary>
        /// Produces one value per field stored locally for the form, not one per key in the server
        /// data. As a side effect it appends page visibility entries to the passed record, so
        /// calling it twice on the same record adds the entries twice.
        /// </summary>
        public ICollection<TransientRecordValue> GetRecordValuesUsingProvidedData(AlvovexRecord record, RecordDto recordData)
        {
            var recordValues = new List<TransientRecordValue>();
            var fields = _repository.GetFields(record.FormId).ToList();
            
            // A null PageVisibility list is skipped and leaves the record's existing entries
            // untouched.
            if(recordData.PageVisibility != null)
            {
                foreach (var pageVisibility in recordData.PageVisibility)
                {
                    record.PageVisibilityValues.Add(new AlvovexRecordPageVisibility()
                    {
                        Id = Guid.NewGuid().ToString(),
                        RecordId = record.Id,                       
                        SectionId = pageVisibility.PageId,
                        Visible = pageVisibility.Visible
                    });
                }
            }

            fields.ForEach(field =>
            {
                var componentFieldId = field.ComponentFieldId;
                var values = recordData.Values.GetByComponentFieldId(componentFieldId);
                // Missing security data, either the whole dictionary or one field's entry, falls
                // back to a default RecordSecurityDto instead of failing the lookup.
                var securityInfo = (recordData.Security ?? new Dictionary<string, RecordSecurityDto>())
                                    .GetByComponentFieldId(componentFieldId, new RecordSecurityDto());

                TransientRecordValue recordValue;
                // Unreadable fields get an empty value even if the server sent data, so hidden
                // content never reaches Value.
                if (!securityInfo.IsReadable)
                {
                    recordValue = new TransientRecordValue();
                }
                else
                {
                    // The null-coalescing fallback guarantees the assignments below always have an
                    // object to write to.
                    recordValue = CreateRecordValue(values, field) ?? new TransientRecordValue();
                }

                // Records the value as it was loaded from the server, before any local change.
                recordValue.ServerValue = recordValue.Value;
                recordValue.Id = Guid.NewGuid().ToString();
                recordValue.ComponentFieldId = componentFieldId;
                recordValue.RecordId = record.Id;
                recordValue.Record = record;
                recordValue.FieldId = field.UniqueId;
                recordValue.Field = field;
                recordValue.IsReadable = securityInfo.IsReadable;
                // For subform fields, the server's write permission alone is not enough; see
                // GetEffectiveWritablePermission.
                recordValue.IsWritable = GetEffectiveWritablePermission(securityInfo, field);
                
                recordValues.Add(recordValue);
            });

            // Runs only after all values exist, because location values are matched to their
            // parent value across the whole list.
            SetSecurityOnGeoLocationFields(recordValues);

            return recordValues;

        }

        /// <summary>
        /// A subform field is writable only if its referenced form is stored locally with CanCreate
        /// set and the server also grants write access. A form that cannot be found counts as
        /// false.
        /// </summary>
        private bool GetEffectiveWritablePermission(RecordSecurityDto securityInfo, AlvovexFormField field)
        {
            if (!field.IsSubform())
            {
                return securityInfo.IsWritable;
            }

            return (_repository.GetForm(field.Reference, excludeSubforms: false)?.CanCreate ?? false) 
                   && securityInfo.IsWritable;
        }

        /// <summary>
        /// A blank id returns null without a request. The response is parsed as a JSON object and
        /// its imageData property is decoded from base64; a missing property yields null.
        /// </summary>
        public async Task<byte[]> GetImage(string serverId, bool isThumbnail = true)
        {
            if (string.IsNullOrWhiteSpace(serverId))
                return null;

            var str = await _roamApiService.GetImage(serverId, isThumbnail);

            var document = JObject.Parse(str);
            object imageData = document["imageData"];
            return imageData?.ToString().FromBase64ToByteArray();
        }

        /// <summary>
        /// Uses the same endpoint as GetImage with the thumbnail flag off, and additionally returns
        /// the fileName property. A blank id gives (null, null).
        /// </summary>
        public async Task<(string fileName, byte[] fileContents)> GetFile(string serverId)
        {
            if (string.IsNullOrWhiteSpace(serverId))
                return (null, null);
            var str = await _roamApiService.GetImage(serverId, false);

            var document = JObject.Parse(str);
            string fileName = document["fileName"]?.ToString();
            object imageData = document["imageData"];
            var photo = imageData?.ToString().FromBase64ToByteArray();
            return (fileName, photo);
        }

        /// <summary>
        /// Top-level entry point: with no parent the record is stored as an ordinary synced record.
        /// </summary>
        public Task<AlvovexRecord> PersistTransientRecord(TransientRecord transientRecord)
        {
            return PersistTransientRecord(transientRecord, null);
        }

        /// <summary>
        /// Only fields in sections that are visible for this record, judged by IsVisible against
        /// the transient record, get their values persisted.
        /// </summary>
        private async Task<AlvovexRecord> PersistTransientRecord(TransientRecord transientRecord, AlvovexRecord parentRecord)
        {
            var visibleSectionIds = _repository.GetSections(transientRecord.Form).Where(s => s.IsVisible(transientRecord)).Select(s => s.UniqueId).ToArray();
            var visibleFormFields = _repository
                .GetFields(transientRecord.FormId)
                .Where(f => visibleSectionIds.Contains(f.SectionId)).ToArray();

            var recordValues = visibleFormFields.Select(transientRecord.GetValueForField).ToArray();
            // The local Id and server id are kept from the transient record, so rows inserted
            // later can refer to it by Id.
            var record = new AlvovexRecord
            {
                Form = transientRecord.Form,
                FormId = transientRecord.FormId,
                Created = transientRecord.Created,
                Id = transientRecord.Id,
                ServerId = transientRecord.ServerId,
                Status = (int)RecordStatus.Synced,
                IsOnlineRecord = true,
                PageVisibilityValues = transientRecord.PageVisibilityValues
            };

            // Subform children are linked to their parent and get a distinct status so they can be
            // told apart from top-level records.
            if(parentRecord != null)
            {
                record.ParentId = parentRecord.Id;
                record.ParentRecord = parentRecord;
                record.Status = (int)RecordStatus.SyncedSubform;
            }

            // The record row is inserted before its values and visibility rows, which refer to it.
            _repository.Insert(record);

            _repository.InsertAll(recordValues);
            _repository.InsertAll(record.PageVisibilityValues);

            // Walks every record value, not just the visible fields selected above, and stores its
            // reference and lookup data bound to the value's RecordId.
            foreach (var rv in transientRecord.RecordValues)
            {
                foreach (var r in rv.ReferenceData.Select(r => r.ToRecordSpecific(rv.RecordId)))
                {
                    _repository.Insert(r);
                }

                foreach (var l in rv.LookupData.Select(l => l.ToRecordSpecific(rv.RecordId)))
                {
                    _repository.Insert(l);
                }
            }

            // Field types whose values carry FileAttachments; they match the types mapped by
            // CreateRecordValueForPhotos and CreateRecordValueForFile.
            var attachmentFields = new[] { RoamFormFieldType.Files, RoamFormFieldType.File, RoamFormFieldType.Signature };

            foreach (var rv in transientRecord.RecordValues.Where(r => attachmentFields.Contains(r.Field.FieldType)))
            {
                foreach (var f in rv.FileAttachments)
                {
                    // A file id already stored is skipped, so the same attachment is never
                    // inserted twice.
                    var fileExists =_repository.hasPhoto(f.FileId);
                    if (!fileExists)
                    {
                        var file = new AlvovexFile
                        {
                            FileId = f.FileId,
                            RecordId = rv.RecordId,
                            FieldId = rv.FieldId,
                            IsOnline = true,
                            FileName = f.FileName
                        };
                        _repository.Insert(file);
                    }
                }
            }
            
            // Subform records are persisted only for subform fields in visible sections. OfType
            // keeps just the entries that are TransientRecord instances.
            var subformRecords = transientRecord.RecordValues
                .Where(rv => rv.Field.IsSubform() && visibleFormFields.Any(f => f.UniqueId == rv.FieldId))
                .SelectMany(srv => srv.SubformRecords).OfType<TransientRecord>();
            // Each subform record is handled one after another. Its values are fetched from the
            // server because the shell built in CreateRecordValueForSubform has none. The child is
            // then persisted with this record as parent, which recurses again for nested subforms.
            foreach (var subformRecord in subformRecords)
            {
                subformRecord.RecordValues = await GetRecordValues(subformRecord);
                await PersistTransientRecord(subformRecord, record);
            }

            return record;
        }

        public void DeleteOnlineRecords()
        {
            _repository.DeleteOnlineRecords();
        }

        /// <summary>
        /// Dispatches on field type; any type not listed is treated as plain text. Files expects an
        /// array, while File and Signature expect a single object. The three location types share
        /// one handler.
        /// </summary>
        private TransientRecordValue CreateRecordValue(JToken token, AlvovexFormField field)
        {
            switch (field.FieldType)
            {
                case RoamFormFieldType.Date:
                    return CreateRecordValueForDate(token);
                case RoamFormFieldType.Time:
                    return CreateRecordValueForTime(token);
                case RoamFormFieldType.Lookup:
                    return CreateRecordValueForLookup(token, field.Reference);
                case RoamFormFieldType.MultiLookup:
                    return CreateRecordValueForMultiLookup(token, field.Reference);
                case RoamFormFieldType.ComponentLookup:
                    return CreateRecordValueForComponentLookup(token, field.Reference);
                case RoamFormFieldType.MultiComponentLookup:
                    return CreateRecordValueForMultiComponentLookup(token, field.Reference);
                case RoamFormFieldType.Files:
                    return CreateRecordValueForPhotos(token);
                case RoamFormFieldType.Subform:
                    return CreateRecordValueForSubform(token, field.Reference);
                case RoamFormFieldType.Matrix:
                    return CreateRecordValueForMatrix(token);
                case RoamFormFieldType.LocationLatitude:
                case RoamFormFieldType.LocationLongitude:
                case RoamFormFieldType.LocationAddress:
                    return CreateRecordValueForGeoLocation(token, field.Reference);
                case RoamFormFieldType.QuestionnaireTemplatePicker:
                case RoamFormFieldType.WalkthroughTemplatePicker:
                    return CreateRecordValueForTemplateBasedTemplatePicker(token);
                case RoamFormFieldType.File:
                case RoamFormFieldType.Signature:
                    return CreateRecordValueForFile(token);
                default:
                    return CreateRecordValueForText(token);
            }
        }

        /// <summary>
        /// Location values point to their parent field through ParentFieldId. Each parent value's
        /// own readability and writability is overwritten by the OR of its location parts. For
        /// example, if the latitude part is writable and the longitude part is not, the parent
        /// becomes writable.
        /// </summary>
        private static void SetSecurityOnGeoLocationFields(IReadOnlyCollection<TransientRecordValue> recordValues)
        {
            var locationValues = recordValues.Where(f => f.ParentFieldId.HasValue()).ToList();
            var parentRecordValueIds = locationValues.Select(f => f.ParentFieldId).Distinct();
            foreach (var parent in recordValues.Where(f => parentRecordValueIds.Contains(f.FieldId)))
            {
                var parentFields = locationValues.Where(f => f.ParentFieldId == parent.FieldId).ToList();
                parent.IsWritable = parentFields.Aggregate(false, (acc, f) => acc || f.IsWritable);
                parent.IsReadable = parentFields.Aggregate(false, (acc, f) => acc || f.IsReadable);
            }
        }

        /// <summary>
        /// ParentFieldId is set even for an empty token, so the link to the parent still exists for
        /// the security aggregation.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForGeoLocation(JToken token, string fieldReference)
        {
            if (!HasValue(token))
            {
                return new TransientRecordValue { ParentFieldId = fieldReference };
            }

            return new TransientRecordValue
            {
                Value = token.ToString(),
                ParentFieldId = fieldReference
            };
        }

        /// <summary>
        /// Keeps only the selected template's UniqueId; anything other than a JSON object gives an
        /// empty value.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForTemplateBasedTemplatePicker(JToken token)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            var value = token["UniqueId"]?.ToString();

            return new TransientRecordValue
            {
                Value = value,
            };
        }

        /// <summary>
        /// The raw text is used both as the stored value and as the fallback display text.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForText(JToken token)
        {
            if (!HasValue(token))
            {
                return new TransientRecordValue();
            }
            var value = token.ToString();
            return new TransientRecordValue
            {
                Value = value,
                FallbackDisplayValue = value
            };
        }
        
        /// <summary>
        /// Value holds the referenced item's UniqueId. One reference data entry keeps its display
        /// text and bms_ID, with ListId taken from the field's reference.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForComponentLookup(JToken token, string fieldReference)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            var rec = (JObject)token;
            var uniqueId = rec["UniqueId"]?.ToString();
            var display = rec["displayValue"]?.ToString();
            var bmsId = rec["bms_ID"]?.ToString();

            return new TransientRecordValue
            {
                Value = uniqueId,
                ReferenceData = new[]
                {
                    new AlvovexRefDataRecord
                    {
                        UniqueId = uniqueId,
                        BmsId = bmsId,
                        Value = display,
                        ListId = fieldReference
                    }
                }
            };
        }
        
        /// <summary>
        /// Value is the sorted, semicolon-joined UniqueIds (see JoinValues). Reference data
        /// includes only array elements that are objects.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForMultiComponentLookup(JToken token, string fieldReference)
        {
            if (!HasValue(token) || token.Type != JTokenType.Array)
            {
                return new TransientRecordValue();
            }

            JArray values = (JArray) token;
            return new TransientRecordValue
            {
                Value = JoinValues(values, "UniqueId"),
                ReferenceData = values.Where(r => r.Type == JTokenType.Object)
                    .Select(r =>
                    {
                        var uniqueId = r["UniqueId"]?.ToString();
                        var display = r["displayValue"]?.ToString();
                        var bmsId = r["bms_ID"]?.ToString();

                        return new AlvovexRefDataRecord
                        {
                            UniqueId = uniqueId,
                            BmsId = bmsId,
                            Value = display,
                            ListId = fieldReference
                        };
                    }).ToArray()
            };
        }

        /// <summary>
        /// Value is the enumValue. The single lookup entry gets a new Guid as its Id, so each load
        /// creates new lookup rows.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForLookup(JToken token, string lookupId)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            var rec = (JObject) token;
            var value = rec["enumValue"]?.ToString();
            var label = rec["label"]?.ToString();
            return new TransientRecordValue
            {
                Value = value,
                LookupData = new[] {new AlvovexLookupValue { Id = Guid.NewGuid().ToString(), Value = value, Label = label, LookupId = lookupId}}
            };
        }

        /// <summary>
        /// Values are wrapped in pipes before joining. For example, enumValues "b" and "a" become
        /// "|a|;|b|", which keeps each value bounded on both sides.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForMultiLookup(JToken token, string lookupId)
        {
            if (!HasValue(token) || token.Type != JTokenType.Array)
            {
                return new TransientRecordValue();
            }

            JArray values = (JArray)token;
            return new TransientRecordValue
            {
                Value = JoinValues(values, "enumValue", true),
                LookupData = values.Where(r => r.Type == JTokenType.Object)
                    .Select(r =>
                    {
                        var value = r["enumValue"]?.ToString();
                        var label = r["label"]?.ToString();
                        return new AlvovexLookupValue { Id = Guid.NewGuid().ToString(), Value = value, Label = label, LookupId = lookupId };
                    }).ToArray()
            };
        }

        /// <summary>
        /// Values are sorted before joining, so the same selection in any order gives the same
        /// string. A missing property contributes a null, which joins as an empty item.
        /// </summary>
        private static string JoinValues(JArray array, string valueProp, bool wrapValues = false)
        {
            var values = array.Select(x => x[valueProp]?.ToString()).OrderBy(x => x).AsEnumerable();
            if (wrapValues)
            {
                values = values.Select(x => $"|{x}|");
            }

            return string.Join(";", values);
        }

        private static TransientRecordValue CreateRecordValueForDate(JToken token)
        {
            return CreateRecordValueForDateTime(token, ApiDateFormat, "yyyyMMdd");
        }

        private static TransientRecordValue CreateRecordValueForTime(JToken token)
        {
            return CreateRecordValueForDateTime(token, ApiTimeFormat, "HHmm");
        }

        /// <summary>
        /// The server's displayValue is parsed exactly with the invariant culture. For example, the
        /// time "14:05:00" becomes "1405", and the seconds are dropped. If parsing fails, Value
        /// stays unset but FallbackDisplayValue still holds the raw text.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForDateTime(JToken token, string apiFormat, string dbFormat)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            DateTime date;
            var value = ((JObject)token)["displayValue"]?.ToString();
            
            var record = new TransientRecordValue()
            {
                FallbackDisplayValue =  value,
            };
            
            if (DateTime.TryParseExact(value, apiFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                record.Value = date.ToString(dbFormat, CultureInfo.InvariantCulture);
            }

            return record;
        }

        /// <summary>
        /// Each array element becomes an attachment. Only the base64 thumbnail is decoded here;
        /// full content is available through GetImage or GetFile.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForPhotos(JToken token)
        {
            if (!HasValue(token) || token.Type != JTokenType.Array)
            {
                return new TransientRecordValue();
            }

            JArray values = (JArray)token;

            return new TransientRecordValue
            {
                FileAttachments = values.Select(value => new FileAttachment
                {
                    FileId = value["UniqueId"]?.ToString(),
                    FileName = value["fileName"]?.ToString(),
                    ThumbnailData = value["imageThumbnailData"]?.ToString().FromBase64ToByteArray(),
                    IsOnline = true
                }).ToArray()
            };
        }

        /// <summary>
        /// Same mapping as CreateRecordValueForPhotos, but for a single object that yields exactly
        /// one attachment.
        /// </summary>
        private static TransientRecordValue CreateRecordValueForFile(JToken token)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            var rec = (JObject)token;

            return new TransientRecordValue
            {
                FileAttachments = new[]
                {
                    new FileAttachment
                    {
                        FileId = rec["UniqueId"]?.ToString(),
                        FileName = rec["fileName"]?.ToString(),
                        ThumbnailData = rec["imageThumbnailData"]?.ToString().FromBase64ToByteArray(),
                        IsOnline = true
                    }
                }
            };
        }

        /// <summary>
        /// This method is not static because GetRecord reads the repository. Each object element
        /// becomes a questionnaire record shell whose form is the field's reference and whose
        /// server id is the element's UniqueId. Its values are not loaded here.
        /// </summary>
        private TransientRecordValue CreateRecordValueForSubform(JToken token, string fieldReference)
        {
            if (!HasValue(token) || token.Type != JTokenType.Array)
            {
                return new TransientRecordValue();
            }

            JArray values = (JArray)token;

            return new TransientRecordValue
            {
                SubformRecords = values.Where(r => r.Type == JTokenType.Object)
                    .Select(x =>
                    {
                        var uniqueId = x["UniqueId"]?.ToString();
                        var display = x["displayValue"]?.ToString();
                        var questionnaireRelatedData = x["questionnaireRelatedData"];

                        var record = GetRecord<TransientQuestionnaireRecord>(fieldReference, uniqueId);
                        record.DisplayValue = display;
                        AddQuestionnaireDataToSubform(record, questionnaireRelatedData);
                        return record;
                    }).ToArray()
            };
        }

        /// <summary>
        /// Entries are skipped one by one, with no error, if they are not objects, lack a
        /// relatedFieldId, lack a data object, or lack integer indexes.
        /// </summary>
        private static void AddQuestionnaireDataToSubform(TransientQuestionnaireRecord record, JToken questionnaireRelatedData)
        {
            if(questionnaireRelatedData == null || questionnaireRelatedData.Type != JTokenType.Array) { return; }

            foreach (var questionnaireRelatedDataItem in (JArray)questionnaireRelatedData)
            {
                if(questionnaireRelatedDataItem.Type != JTokenType.Object) { continue; }

                var relatedFieldId = questionnaireRelatedDataItem["relatedFieldId"]?.ToString();
                var data = questionnaireRelatedDataItem["data"];

                if(relatedFieldId.IsNullOrWhiteSpace()) { continue; }

                if(data == null || data.Type != JTokenType.Object) { continue; }

                var questionIndex = data["questionIndex"];
                var sectionIndex = data["sectionIndex"];

                // The integer type checks guarantee that the (int) casts below succeed.
                if (questionIndex == null || questionIndex.Type != JTokenType.Integer ||
                    sectionIndex == null || sectionIndex.Type != JTokenType.Integer ) { continue; }

                record.QuestionnaireLinks.Add(new QuestionnaireLink
                {
                    RelatedFieldId = relatedFieldId,
                    QuestionIndex = (int) questionIndex,
                    SectionIndex = (int) sectionIndex
                });
            }
        }

        private static TransientRecordValue CreateRecordValueForMatrix(JToken token)
        {
            if (!HasValue(token) || token.Type != JTokenType.Object)
            {
                return new TransientRecordValue();
            }

            var value = token["enumValue"]?.ToString();
            var display = token["label"]?.ToString();

            return new TransientRecordValue
            {
                Value = value,
                FallbackDisplayValue = display
            };
        }

        /// <summary>
        /// The form is looked up with subforms included, because this also builds subform records.
        /// Id is a new local Guid, while ServerId holds the server's record id.
        /// </summary>
        private T GetRecord<T>(string formId, string recordId) where T : AlvovexRecord, new()
        {
            var form = _repository.GetForm(formId, excludeSubforms: false);

            // Page visibility is read from the local store using the id that was passed in as
            // recordId.
            var pageVisibility = _repository.GetAlvovexRecordPageVisibilityRecords(recordId).ToList();
            return new T
            {
                Id = Guid.NewGuid().ToString(),
                ServerId = recordId,
                Form = form,
                FormId = form.UniqueId,
                Status = (int)RecordStatus.TransientFromServer,
                PageVisibilityValues = pageVisibility
            };
        }
    }
}
