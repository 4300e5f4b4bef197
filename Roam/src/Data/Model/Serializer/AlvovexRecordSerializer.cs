/*
 * Turns one stored record value into a JSON property for sending a record. The property is keyed
 * by the field's UniqueId and holds pageId, a value, and SubformParentFieldId when the field
 * belongs to a subform. RetrieveFieldProperties picks an encoder by field type. Dates and times
 * are packed into longs, files are read from the repository or an in-memory transient value and
 * sent as base64, questionnaire JSON has its attachment ids swapped for file data, and lookup
 * values are checked against an id pattern. Subform fields recurse into child records. They add
 * each child's JSON to the caller's subformRecords list, which is passed by ref and shared across
 * every level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Roam.Services;
using Roam.Utils;
using System.Collections.ObjectModel;
using System.Globalization;
using Roam.Features;
using Roam.View.Pages.Fields.Time;
using Roam.View.Pages.Fields.Date;

namespace Roam.Data.Model.Serializer
{
    public class AlvovexRecordSerializer
    {
        /// <summary>
        /// Returns null for a File or Signature field with no attachments when empty file fields
        /// may not be saved, for a Files field with no attachments, for a questionnaire with a null
        /// value, and for a subform with no child records. The repository is needed for file and
        /// subform fields. The transient record service is only passed on to subforms.
        /// </summary>
        public static JProperty RetrieveFieldProperties(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId, ref IList<JProperty> subformRecords, IRepository repository = null, ITransientRecordService transientRecordService = null)
        {
            JProperty fieldProperties = null;
            // The type comes from recordValue.Field, not from the field argument, while the output
            // key comes from field.UniqueId.
            switch ((RoamFormFieldType)recordValue.Field.Type)
            {
                case RoamFormFieldType.Date:
                    fieldProperties = RetrieveDate(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Time:
                    fieldProperties = RetrieveTime(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Files:
                    fieldProperties = RetrieveFiles(recordValue, section, field, subformParentFieldId, repository);
                    break;
                case RoamFormFieldType.File:
                // Signatures share the single-file path, so only the first attachment is sent.
                case RoamFormFieldType.Signature:
                    fieldProperties = RetrieveFile(recordValue, section, field, repository);
                    break;
                case RoamFormFieldType.Questionnaire:
                case RoamFormFieldType.Walkthrough:
                    fieldProperties = RetrieveQuestionnaire(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Text:
                    fieldProperties = RetrieveText(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Memo:
                    fieldProperties = RetrieveMemo(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Lookup:
                case RoamFormFieldType.MultiLookup:
                    fieldProperties = RetrieveLookup(recordValue, section, field, subformParentFieldId);
                    break;
                case RoamFormFieldType.Subform:
                    fieldProperties = RetrieveSubFormData(section, subformParentFieldId, repository, ref recordValue, ref subformRecords, transientRecordService);
                    break;
                // Any other type sends its stored string unchanged, in the same shape as text.
                default:
                    fieldProperties = RetrieveDefault(recordValue, section, field, subformParentFieldId);
                    break;
            }

            return fieldProperties;
        }

        private static JProperty RetrieveDefault(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            var properties = new JObject();

            properties.Add(new JProperty("pageId", section.UniqueId));
            properties.Add(new JProperty("value", recordValue.Value));

            if (subformParentFieldId != null)
            {
                properties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, properties);
        }

        /// <summary>
        /// Parses the stored yyyyMMdd string with the invariant culture. An empty or unparseable
        /// value still emits the property, with a null value.
        /// </summary>
        private static JProperty RetrieveDate(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            string value = null;
            
            if (!string.IsNullOrEmpty(recordValue.Value))
            {
                var format = "yyyyMMdd";
                DateTime dt;
                if (DateTime.TryParseExact(recordValue.Value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    // The packed date goes in the high 32 bits and is sent as a decimal string.
                    // For example, 19000101 encodes to 972833, and shifting it left 32 gives
                    // 4178285919469568.
                    value = ((EncodeDate(dt.Year, dt.Month, dt.Day)) << 32).ToString();
                }
            }

            var properties = new JObject();
            properties.Add(new JProperty("pageId", section.UniqueId));
            properties.Add(new JProperty("value", value));

            if (subformParentFieldId != null)
            {
                properties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, properties);
        }

        private static JProperty RetrieveTime(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            string value = null;
            // The time is read from the field handler's TimeFieldModel, not from
            // recordValue.Value. If the model is not a time model or has no time, value stays
            // null.
            var fieldModel = recordValue.FieldHandler.FieldModel as TimeFieldModel;
            var timeSpanValue = fieldModel?.TimeValue;
            if (timeSpanValue != null)
            {

                var timespan = timeSpanValue.Value;
                // Minutes go in bits 16–21 (mask 0x3F0000) and hours in bits 22–26 (mask
                // 0x7C00000). TimeSpan.Hours is only the hours component, so whole days are
                // dropped. For example, 13:45 gives 45<<16 = 2949120 plus 13<<22 = 54525952, which
                // is 57475072.
                var encodedTime =  ((timespan.Minutes << 16) & 0x3F0000) | ((timespan.Hours << 22) & 0x7C00000);

                // The high 32 bits carry a fixed 1900-01-01 date from DateFieldModel.EncodeValue,
                // and the time sits in the low bits.
                value = ((DateFieldModel.EncodeValue(1900, 1, 1) << 32) | encodedTime).ToString();
            }

            var properties = new JObject();
            properties.Add(new JProperty("pageId", section.UniqueId));
            properties.Add(new JProperty("value", value));

            if (subformParentFieldId != null)
            {
                properties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, properties);
        }

        /// <summary>
        /// Day takes bits 0–4, month bits 5–8, and year bits 9–24. The masks drop anything outside
        /// those widths, so a year above 65535 loses its high bits. With the defaults: 1 |
        /// (1&lt;&lt;5 = 32) | (1900&lt;&lt;9 = 972800) = 972833.
        /// </summary>
        private static long EncodeDate(int year = 1900, int month = 1, int day = 1)
        {
            // Bits swizzled around to facilitate sorting by date
            return (day & 31) | ((month << 5) & 480) | ((year << 9) & 33553920);
        }

        /// <summary>
        /// A TransientRecordValue already holds its attachments in memory. Any other value is
        /// looked up by RecordId and FieldId, so repository must not be null then. Either way the
        /// result is a new, non-null collection.
        /// </summary>
        private static ObservableCollection<FileAttachment> GetFileAttachments(AlvovexRecordValue recordValue, IRepository repository)
        {
            ObservableCollection<FileAttachment> fileAttachments = null;
            var transientRecordValue = recordValue as TransientRecordValue;
            if (transientRecordValue != null)
            {
                fileAttachments = new ObservableCollection<FileAttachment>(transientRecordValue.FileAttachments);
            }
            else
            {
                fileAttachments = new ObservableCollection<FileAttachment>(repository
                   .GetFilesForRecord(recordValue.RecordId, recordValue.FieldId)
                   .Select(p => new FileAttachment { FileId = p.FileId, IsOnline = p.IsOnline, FileName = p.FileName }));
            }
            return fileAttachments;
        }

        /// <summary>
        /// Sends at most the first attachment, whether or not it is already online. The output uses
        /// the key fileValue and never adds SubformParentFieldId. Json.NET writes the byte array as
        /// a base64 string.
        /// </summary>
        private static JProperty RetrieveFile(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, IRepository repository)
        {
            var fileAttachments = GetFileAttachments(recordValue, repository);

            //if the app is configured for single file fields, dont save the field if there are no files
            //We still save the field, regardless, in the event the field was previously carrying an image
            
            if (fileAttachments.IsNullOrEmpty() && !Feature.IsEnabled<CanSaveEmptyFileFieldsFeature>())
            {
                return null;
            }

            JObject fileAttachmentPropertyValues = null;

            if (fileAttachments.Any())
            {
                var fileAttachment = fileAttachments[0];

                // The file name decides between the photo store and the file store. When no bytes
                // are found, fileValue stays null.
                var imageData = fileAttachment.IsImage ? repository.LoadPhotoData(fileAttachment.FileId, false) : repository.LoadFileData(fileAttachment.FileId);
                if (imageData != null)
                {
                    fileAttachmentPropertyValues = new JObject();
                    fileAttachmentPropertyValues.Add(new JProperty("fileName", fileAttachment.FileName));
                    fileAttachmentPropertyValues.Add(new JProperty("fileData", imageData));
                }
            }

            var fileProperties = new JObject();
            fileProperties.Add(new JProperty("pageId", section.UniqueId));
            fileProperties.Add(new JProperty("fileValue", fileAttachmentPropertyValues));
            
            return new JProperty(field.UniqueId, fileProperties);
        }

        /// <summary>
        /// The property is emitted whenever any attachment exists, but only attachments not yet
        /// online contribute data. If every attachment is online, imageData is an empty array.
        /// </summary>
        private static JProperty RetrieveFiles(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId, IRepository repository)
        {
            var fileAttachments = GetFileAttachments(recordValue, repository);

            if (fileAttachments.Any())
            {
                var fileProperties = new JObject();
                var jarrayImageData = new JArray();
                var jarrayFileNames = new JArray();

                foreach (var fileAttachment in fileAttachments)
                {
                    //if offline, file is therefore new and needs to be sent up to the server
                    if (!fileAttachment.IsOnline)
                    {
                        // imageData and fileNames are appended in the same branch, so their
                        // entries stay in matching order.
                        var imageData = fileAttachment.IsImage ? repository.LoadPhotoData(fileAttachment.FileId, false) : repository.LoadFileData(fileAttachment.FileId);
                        if (imageData != null)
                        {
                            var file = Convert.ToBase64String(imageData);
                            jarrayImageData.Add(file);

                            jarrayFileNames.Add(fileAttachment.FileName);
                        }
                    }
                }

                var filePropertyValues = new JObject();
                filePropertyValues.Add(new JProperty("imageData", jarrayImageData));
                
                // The fileNames array is built in every case but only sent when
                // AttachNonImageFilesFeature is enabled.
                if (Feature.IsEnabled<AttachNonImageFilesFeature>())
                {
                    filePropertyValues.Add(new JProperty("fileNames", jarrayFileNames));
                }

                fileProperties.Add(new JProperty("pageId", section.UniqueId));
                fileProperties.Add(new JProperty("value", filePropertyValues));

                if (subformParentFieldId != null)
                {
                    fileProperties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
                }

                return new JProperty(field.UniqueId, fileProperties);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Serves both Questionnaire and Walkthrough fields. The value is the rewritten
        /// questionnaire JSON string, not a nested object.
        /// </summary>
        private static JProperty RetrieveQuestionnaire(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            if (recordValue.Value == null)
            {
                return null;
            }

            var questionsProperties = new JObject();

            questionsProperties.Add(new JProperty("pageId", section.UniqueId));

            var transformedAnswers = RetrieveQuestionnaireAttachments(recordValue); 

            questionsProperties.Add(new JProperty("value", transformedAnswers));

            if (subformParentFieldId != null)
            {
                questionsProperties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, questionsProperties);
        }

        /// <summary>
        /// The value must parse as a JSON object whose sections array holds items that each carry a
        /// questions array. An object entry in photosAttached (fileId, fileName) goes to filesData
        /// and fileNames. A plain id string is read from the photo store into photosData. This
        /// method uses App.DB, not a repository argument.
        /// </summary>
        private static string RetrieveQuestionnaireAttachments(AlvovexRecordValue recordValue)
        {
            //walk questions, look for photos attached ids, remove them from values and add image data
            if (recordValue != null)
            {
                var json = JObject.Parse(recordValue.Value);

                foreach (var section in json["sections"].Children())
                {
                    foreach (var question in section["questions"].Children())
                    {
                        var photos = question["photosAttached"];

                        if(photos is JArray)
                        {
                            //assumes every photo id in question exists locally. May not be true.
                            JArray files = new JArray();
                            JArray fileNames = new JArray();
                            JArray photosToSync = new JArray();

                            foreach (var file in photos)
                            {
                                if(file is JObject)
                                {
                                    var fileId = file["fileId"].ToString();
                                    var fileName = file["fileName"].ToString();

                                    var bytes = fileName.HasImageExtension()
                                        ? App.DB.LoadPhotoData(fileId, false)
                                        : App.DB.LoadFileData(fileId);

                                    if (bytes != null)
                                    {
                                        files.Add(Convert.ToBase64String(bytes));
                                    }

                                    // A file name is recorded even when its bytes were not found.
                                    fileNames.Add(fileName);
                                }
                                else
                                {
                                    var bytes = App.DB.LoadPhotoData((string)file, false);
                                    if (bytes != null)
                                    {
                                        photosToSync.Add(Convert.ToBase64String(bytes));
                                    }
                                }
                            }

                            if (!files.IsNullOrEmpty())
                            {
                                question["filesData"] = files;
                                question["fileNames"] = fileNames;
                            }

                            if (!photosToSync.IsNullOrEmpty())
                            {
                                question["photosData"] = photosToSync;
                            }

                            //Technically, we don't have to remove photosAttached since the server checks if valueobj.photosData is defined when processing
                            ((JProperty)question["photosAttached"].Parent).Remove();
                        }
                    }
                }
                // The JSON is re-serialized without indentation so it can travel as a compact
                // string.
                return json.ToString(Formatting.None);
            }
            return null;
        }

        /// <summary>
        /// Sends the stored string unchanged, the same as the default case.
        /// </summary>
        private static JProperty RetrieveText(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            var textProperties = new JObject();
            textProperties.Add(new JProperty("pageId", section.UniqueId));
            textProperties.Add(new JProperty("value", recordValue.Value));

            if (subformParentFieldId != null)
            {
                textProperties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, textProperties);
        }

        /// <summary>
        /// Sends the stored string unchanged, the same as text fields.
        /// </summary>
        private static JProperty RetrieveMemo(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            var memoProperties = new JObject();
            memoProperties.Add(new JProperty("pageId", section.UniqueId));
            memoProperties.Add(new JProperty("value", recordValue.Value));

            if (subformParentFieldId != null)
            {
                memoProperties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, memoProperties);
        }

        /// <summary>
        /// Emits an array of references ("TorbetecId + field UniqueId") for the parent field. Each
        /// child record's full JSON is merged into a single subformRecords entry per subform
        /// UniqueId.
        /// </summary>
        public static JProperty RetrieveSubFormData(AlvovexFormSection section, string subformParentFieldId, IRepository repository, ref AlvovexRecordValue recordValue, ref IList<JProperty> subformRecords, ITransientRecordService transientRecordService)
        {
            // The field's Reference names the subform's form. Its UniqueId keys the shared
            // subformRecords entry.
            var subform = repository.GetForm(recordValue.Field.Reference, false);
            var subformItems = GetSubformRecords(recordValue, subform, repository);

            if (subformItems != null && subformItems.Count > 0)
            {
                JObject subformRecordsContent = new JObject();
                var subformName = recordValue.Field.UniqueId;
                // If an entry for this subform already exists, its content is reused and removed
                // so that new children merge into it. It is added back after the loop, which keeps
                // one entry per subform. The loop breaks right after the removal.
                foreach (var subformRecordProperty in subformRecords)
                {
                    if (subformRecordProperty.Name.Equals(subform.UniqueId))
                    {
                        subformRecordsContent = (JObject)subformRecordProperty.Value;
                        subformRecords.Remove(subformRecordProperty);
                        break;
                    }
                }

                var subformRecordsPropertiesValues = new JArray();
                foreach (var subformItem in subformItems)
                {
                    // Each child's reference is its TorbetecId followed by this field's UniqueId.
                    // For example, "R1" and "F9" give "R1F9".
                    var recordFids = GetFieldValue(section.UniqueId, value: subformItem.TorbetecId + subformName, subformParentFieldId: subformParentFieldId);
                    subformRecordsPropertiesValues.Add(recordFids);
                    // The child record is serialized with this field's UniqueId as its parent
                    // field and the same subformRecords list. Nested subforms therefore add their
                    // entries to that list too.
                    var subrecordProperties = subformItem.ToJsonThreadSafe(subform, subformParentFieldId: subformName, subformRecords: ref subformRecords, repository: repository, transientRecordService: transientRecordService);
                    subformRecordsContent.Add(subrecordProperties);
                }

                if (subformRecordsPropertiesValues.Count > 0)
                {
                    var srp = new JProperty(subform.UniqueId, subformRecordsContent);
                    subformRecords.Add(srp);

                    return new JProperty(subformName, subformRecordsPropertiesValues);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the shared pageId/value/SubformParentFieldId object. valueName lets callers
        /// rename the value key.
        /// </summary>
        private static JObject GetFieldValue(string pageId, object value, string subformParentFieldId, string valueName = "value")
        {
            var fieldPropertyValues = new JObject();
            fieldPropertyValues.Add(new JProperty("pageId", pageId));
            fieldPropertyValues.Add(new JProperty(valueName, value));
            if (subformParentFieldId != null)
            {
                fieldPropertyValues.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }
            return fieldPropertyValues;
        }

        /// <summary>
        /// A transient value returns a copy of its in-memory children with Form set to the subform.
        /// Otherwise the children are loaded from the subform for the parent record. A child's
        /// HasValidationErrors is set only when the parent record has some validation errors.
        /// </summary>
        private static IList<AlvovexRecord> GetSubformRecords(AlvovexRecordValue recordValue, AlvovexForm subform, IRepository repository)
        {
            // use subformrecords in current record value, else get subform records from the subform instance in recordvalue's field and record.
            var transientRecordValue = recordValue as TransientRecordValue;
            if (transientRecordValue != null)
            {
                var subformRecords = transientRecordValue.SubformRecords.ToList();
                subformRecords.ForEach(s => s.Form = subform);
                return subformRecords;
            } 
            var subformItems = subform.GetSubformRecords(parentRecord: recordValue.Record);

            var validationErrors = repository.GetRecordValidationErrors(recordValue.Record).ToList();
            if (validationErrors.Any())
            {
                foreach (var subformRecord in subformItems)
                {
                    // A child is flagged when any error's HierarchyPath contains the child's Id.
                    subformRecord.HasValidationErrors = validationErrors.Any(v => v.HierarchyPath.Contains(subformRecord.Id));
                }
            }
                
            return subformItems;
        }

        private static JProperty RetrieveLookup(AlvovexRecordValue recordValue, AlvovexFormSection section, AlvovexFormField field, string subformParentFieldId)
        {
            // Removes every '|' before validation. A null value skips the checks and is sent as
            // null.
            var cleansedValue = recordValue.Value?.Replace("|","");

            if (cleansedValue != null)
            {
                // Regex.IsMatch is not anchored, so an item passes when any part of it has 7
                // letters or digits, an underscore and digits. For example, "abc1234_5;xyz" fails
                // on "xyz". An empty value gives one empty item, which also fails.
                bool hasExternalLookup = cleansedValue.Split(';')
                                               .Any(item => !Regex.IsMatch(item, @"[a-zA-Z_+-]*([0-9a-zA-Z]{7}_[0-9]+)[0-9A-Z_]*"));

                // A failing value is kept only when the field accepts it as a Y/N answer.
                // Otherwise the whole value is sent as null.
                if (hasExternalLookup && !field.isFieldValueQuestionYN(cleansedValue))
                {
                    //not null, not a recordguid,  not Y/N...its invalid drop it.
                    cleansedValue = null;
                }
            }

            var lookupProperties = new JObject();
            lookupProperties.Add(new JProperty("pageId", section.UniqueId));
            lookupProperties.Add(new JProperty("value", cleansedValue));
            

            if (subformParentFieldId != null)
            {
                lookupProperties.Add(new JProperty("SubformParentFieldId", subformParentFieldId));
            }

            return new JProperty(field.UniqueId, lookupProperties);
        }
    }
}
