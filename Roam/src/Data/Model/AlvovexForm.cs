/*
 * Defines the SQLite-stored description of a form: the form itself, its fields and its sections,
 * plus a plain pair type for parent and child field links. Section rows point to their form
 * through FormId, and field rows point to their section and layout through SectionId and LayoutId.
 * The query methods do no work of their own and hand each request to the shared App.DB database.
 * Each FromDto factory fills in the parent keys it is given and then copies the rest from the
 * parser DTO with the Map helper. Field defaults and section visibility are worked out at run time
 * from macros, the user profile and conditions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Roam.Features;
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;
using SQLite;
using Xamarin.Forms;
namespace Roam.Data.Model
{
    public class AlvovexForm
    {
        [PrimaryKey]
        public string UniqueId { get; set; }

        public string Name { get; set; }

        public bool Subform { get; set; }

        public string Description { get; set; }

        public string DynamicLayouts { get; set; } = string.Empty;

        /// <summary>
        /// Holds the icon once it has been built, so later reads reuse the same ImageSource. It is
        /// never cleared, so changing IconId after the first read does not change the icon.
        /// </summary>
        private ImageSource _icon;

        public int OrderNo { get; set; }

        public string DefaultComponentListId { get; set; }

        public string DefaultComponentListAttributes { get; set; }

        public string IconId { get; set; }

        public bool IsCreatable { get; set; }

        public bool CanCreate => IsCreatable;

        public bool AllowAddFromNewTaskPage { get; set; }

        public string Hash { get; set; }

        [Ignore]
        public ImageSource Icon
        {
            get
            {
                if (_icon != null) return _icon;
                if (IconId.IsNullOrWhiteSpace())
                {
                    // The string converts implicitly to a file-based ImageSource, which serves as
                    // the fallback icon when no IconId is set.
                    _icon = "plus";
                }
                else
                {
                    var iconData = App.DB.GetFormIcon(IconId);
                    // The icon bytes are read once, but the factory wraps them in a new
                    // MemoryStream each time the image source opens a stream.
                    _icon = ImageSource.FromStream(() => new MemoryStream(iconData));
                }

                return _icon;
            }
        }

        /// <summary>
        /// Splits the comma-separated list without trimming, so "a, b" gives "a" and " b". A null,
        /// empty or whitespace value gives an empty sequence.
        /// </summary>
        [Ignore]
        public IEnumerable<string> DefaultComponentListAttributesAsArray =>
            DefaultComponentListAttributes.IsNullOrWhiteSpace()
                ? Enumerable.Empty<string>()
                : DefaultComponentListAttributes?.Split(new[] { ',' });

        public IEnumerable<AlvovexFormSection> GetSections()
        {
            return App.DB.GetSections(this);
        }

        public IEnumerable<AlvovexFormSection> GetSectionsToUpload(string recordId)
        {
            return App.DB.GetSectionsToUpload(this, recordId);
        }


        public AlvovexRecord GetCurrentlyEditedRecord()
        {
            return App.DB.GetCurrentlyEditedRecord(this);
        }

        public AlvovexRecord NewSubformRecord(AlvovexRecord parentRecord)
        {
            return App.DB.NewRecord(this, parentRecord);
        }

        public IList<AlvovexRecord> GetSubformRecords(AlvovexRecord parentRecord)
        {
            return App.DB.GetSubformRecords(this, parentRecord);
        }

        public IList<AlvovexRecord> GetQuestionRelatedRecords(AlvovexRecord parentRecord, AlvovexFormField linkField,
            JObject linkData)
        {
            return App.DB.GetQuestionRelatedRecords(this, parentRecord, linkField, linkData);
        }

        /// <summary>
        /// Builds a new form whose values are copied from the DTO by the Map helper.
        /// </summary>
        public static AlvovexForm FromDto(FormDto formDto)
        {
            return formDto.Map<FormDto, AlvovexForm>();
        }
    }

    public class AlvovexFormField
    {
        [PrimaryKey] public string UniqueId { get; set; }

        public string Name { get; set; }

        public int Type { get; set; }

        /// <summary>
        /// Casts the stored integer straight to the enum with no check, so an unknown number yields
        /// an enum value with no name.
        /// </summary>
        [Ignore] public RoamFormFieldType FieldType => (RoamFormFieldType)Type;

        public string Placeholder { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// Returns a default value, but expand macro.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultValue()
        {
            // Expands macros. A Date field whose default ends in "TODAY" gives today's date as
            // year, month and day digits with no separators, and any other Date default gives
            // null. A Time field whose default ends in "TIME" gives the current 24-hour hour and
            // minute, so 14:05 becomes "1405", and any other Time default gives null. For the
            // remaining types, ".Profile.username" looks up the profile value "username", and any
            // other text is returned unchanged.
            if (DefaultValue != null)
            {
                if (Type == (int)RoamFormFieldType.Date)
                {
                    if (!DefaultValue.EndsWith("TODAY"))
                        return null;
                    return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }

                if (Type == (int)RoamFormFieldType.Time)
                {
                    if (!DefaultValue.EndsWith("TIME"))
                        return null;
                    return DateTime.Now.ToString("HHmm");
                }

                if (DefaultValue.StartsWith(".Profile."))
                {
                    var propertyName = DefaultValue.Substring(".Profile.".Length);
                    return App.DB.GetProfileValue(propertyName);
                }
            }

            return DefaultValue;
        }

        /// <summary>
        /// Non-subform fields always pass. A subform field passes only when Reference names a form
        /// that the database can find.
        /// </summary>
        public bool HasValidReference()
        {
            return !IsSubform() || App.DB.GetForm(Reference, false) != null;
        }

        public bool Hidden { get; set; }

        public bool ReadOnly { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// For 'LookUp' field, this will have the value of the Lookup Datasource
        /// </summary>
        public string Reference { get; set; }

        public string FilterId { get; set; }

        public string LookupFilterCondition { get; set; }

        public string ComponentFieldId { get; set; }

        /// <summary>
        /// For 'LookUp' field, show searchbar on Android device.
        /// </summary>
        public bool Searchable { get; set; }

        /// <summary>
        /// For 'LookUp' field, allow barcode scan to search. (Android Only)
        /// </summary>
        public bool AllowQrScan { get; set; }

        /// <summary>
        /// For 'LookUp' field, allow new lookup value to be created by the user.
        /// </summary>
        public bool CanCreate => IsCreatable;

        /// <summary>
        /// For 'LookUp' field, allow new lookup value to be created by the user.
        /// </summary>
        public bool IsCreatable { get; set; }

        /// <summary>
        /// This is hashed value being used to map to QrVocabulary table for finding the form barcode target.
        /// </summary>
        public string QrCodeTarget { get; set; }

        public string RichLinkTitle { get; set; }

        public string RichLinkSummary { get; set; }

        public string RichLinkIconCode { get; set; }

        public string RichLinkExternalLink { get; set; }

        public string KeywordField { get; set; }

        [Indexed]
        public string SectionId { get; set; }

        public int? InputSize { get; set; }

        [Indexed]
        public string LayoutId { get; set; }

        public bool IsSubform()
        {
            return Type == (int)RoamFormFieldType.Subform;
        }

        public bool IsLocation()
        {
            return FieldType == RoamFormFieldType.Location;
        }

        public bool IsDisplayText => Type == (int)RoamFormFieldType.Note || Type == (int)RoamFormFieldType.Header;

        /// <summary>
        /// Parses the lookup filter condition XML and returns the field id on its right-hand side,
        /// or null when that side has no field.
        /// </summary>
        public string GetRelatedFieldId()
        {
            var condition = Conditions.Condition
                .FromXml(LookupFilterCondition)
                .AsDynamicCondition();
            return condition.RighthandSide?.FieldId;
        }

        /// <summary>
        /// True only for the exact strings "0", "1" and "2". Values such as " 1" or "01" fail.
        /// </summary>
        public bool isFieldValueQuestionYN(string value)
        {
            return new List<string>() { "0", "1", "2" }.Contains(value);
        }

        public IEnumerable<AlvovexFormField> GetDynamicChildFields()
        {
            return App.DB.GetDynamicChildFields(this);
        }

        /// <summary>
        /// The section and layout keys come from the caller because they belong to the parent. Map
        /// then fills in the remaining values from the DTO.
        /// </summary>
        public static AlvovexFormField FromDto(FormFieldDto formFieldDto, string sectionId, string layoutId)
        {
            var formField = new AlvovexFormField
            {
                SectionId = sectionId,
                LayoutId = layoutId
            };

            formFieldDto.Map(formField);

            return formField;
        }
    }

    /// <summary>
    /// To create a list of field relationship based on the LookupFilterCondition.
    /// </summary>
    public class AlvovexFormFieldRelationship
    {
        public string ParentFieldId { get; set; }

        public string ChildFieldId { get; set; }
    }

    public class AlvovexFormSection
    {
        [PrimaryKey] public string UniqueId { get; set; }

        public string Name { get; set; }

        public string VisibilityCondition { get; set; }

        public bool ShowOnCreate { get; set; }

        public bool CanView { get; set; }

        /// <summary>
        /// The section with DisplayOrder 0 counts as the root, and IsVisible shows it whenever
        /// CanView is true.
        /// </summary>
        [Ignore] public bool IsRootSection => DisplayOrder == 0;

        [Indexed]
        public string FormId { get; set; }

        public int DisplayOrder { get; set; }

        public IEnumerable<AlvovexFormField> GetFields()
        {
            return App.DB.GetFields(this);
        }

        /// <summary>
        /// CanView is checked first and, when it is false, hides the section whatever its
        /// condition.
        /// </summary>
        public bool IsVisible(AlvovexRecord record)
        {
            if (!CanView)
                return false;

            bool noCondition;
            bool visible;

            // When the feature is enabled and the record is transient or online, visibility comes
            // from the record's precomputed PageVisibilityValues. A section with no entry there
            // counts as having no condition and is not visible by itself.
            if (Feature.IsEnabled<SectionVisibilityFeature>() && (record is TransientRecord || record.IsOnlineRecord))
            {
                var sectionValue = record.PageVisibilityValues.FirstOrDefault(f => f.SectionId == UniqueId);
                
                noCondition = sectionValue == null;
                visible = !noCondition && sectionValue.Visible;
            }
            else
            {
                // Otherwise the section's XML condition is evaluated, and a NullCondition means
                // the section has no condition.
                var condition = Conditions.Condition.FromXml(VisibilityCondition);
                noCondition = condition is Roam.Conditions.NullCondition;

                if (record is TransientRecord)
                {
                    // we need to take into account in the current values
                    var transientRecord = record as TransientRecord;
                    
                    // Evaluates against the record's in-memory values, so edits that have not been
                    // saved yet count.
                    visible = App.DB.IsConditionTrue(transientRecord.Id, transientRecord.RecordValues, condition);
                }
                else
                {
                    visible = App.DB.IsConditionTrue(record.Id, condition);
                }
            }

            // Because && binds tighter than ||, take a non-root section with ShowOnCreate true and
            // no condition: it shows even when visible is false. With ShowOnCreate false, only the
            // condition result decides.
            return (IsRootSection || ShowOnCreate && noCondition) || visible;
        }

        /// <summary>
        /// FormId comes from the caller to link the section to its form. The other values are
        /// copied from the DTO by Map.
        /// </summary>
        public static AlvovexFormSection FromDto(FormSectionDto formSectionDto, string formId)
        {
            var formSection = new AlvovexFormSection
            {
                FormId = formId
            };
            formSectionDto.Map(formSection);

            return formSection;
        }
    }
}
