/*
 * Defines the SQLite-mapped rows for record values, per-record page visibility, validation errors
 * and reference-data lists, plus helpers that build reference-data rows from transfer objects.
 * AlvovexRefDataRecord.LoadFromDto turns each DTO row into a record whose Value and ExtraInfo come
 * from ordered display attributes. SetHierarchyPaths then walks parent links to fill in the
 * hierarchy text, id path and level, and marks changed records dirty so the caller gets back just
 * those. Properties marked Ignore live only in memory and are not stored as columns.
 * ToRecordSpecific and ToRefDataRecord copy the shared identity and value fields between list-wide
 * and per-record reference rows.
 */
using SQLite;

namespace Roam.Data.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Roam.Infrastructure;
    using Roam.Utils;
    using Roam.View.Pages.Fields;
    using Roam.Views.Infrastructure;
    using RestApi.DataTransferObjects;
    using DictionaryExtensions = Utils.DictionaryExtensions;

    /// <summary>
    /// Stores whether a section is visible for a given record; RecordId and SectionId are indexed
    /// so lookups can go by either.
    /// </summary>
    public class AlvovexRecordPageVisibility
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string RecordId { get; set; }

        [Indexed]
        public string SectionId { get; set; }

        public bool Visible { get; set; }
    }

    /// <summary>
    /// Per-record copy of a reference-data entry, keyed by an auto-incremented Id and linked to its
    /// record by RecordId.
    /// </summary>
    public class AlvovexRecordRefData
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [Indexed]
        public string RecordId { get; set; }

        [Indexed]
        public string UniqueId { get; set; }

        [Indexed]
        public string ListId { get; set; }

        public string BmsId { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Copies back only the four shared fields; hierarchy and location data are not carried,
        /// since this type does not store them.
        /// </summary>
        public AlvovexRefDataRecord ToRefDataRecord()
        {
            return new AlvovexRefDataRecord
                       {
                           UniqueId = this.UniqueId,
                           BmsId = this.BmsId,
                           Value = this.Value,
                           ListId = this.ListId,
                       };
        }
    }

    public class AlvovexRecordValidationError
    {
        [PrimaryKey]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [Indexed]
        public string TorbetecId { get; set; }

        public string HierarchyPath { get; set; }
        public string FieldId { get; set; }
        public string Message { get; set; }
    }

    public class AlvovexRecordValue
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }

        public string ServerValue { get; set; }

        [Indexed]
        public string RecordId { get; set; }

        /// <summary>
        /// Not stored, so a value read from the database has this unset until the caller attaches
        /// it.
        /// </summary>
        [Ignore]
        public AlvovexRecord Record { get; set; }

        [Indexed]
        public string ComponentFieldId { get; set; }

        [Indexed]
        public string FieldId { get; set; }

        public bool IsDirty { get; set; }

        public bool IsReadable { get; set; }

        public bool IsWritable { get; set; }

        /// <summary>
        /// Not stored; DisplayValue reads Field.Placeholder when the handler's display value is
        /// empty, so Field must be set by then.
        /// </summary>
        [Ignore]
        public AlvovexFormField Field { get; set; }

        /// <summary>
        /// Created on first use of FieldHandler and reused afterwards, so one handler stays bound
        /// to this value.
        /// </summary>
        private FieldHandler _fieldHandler;

        [Ignore]
        public FieldHandler FieldHandler => _fieldHandler ?? (_fieldHandler = FieldHandler.For(this));

        [Ignore]
        public string DisplayValue
        {
            // Falls back in three steps: the field model's form display value, then the field
            // placeholder, then a single space, so the result is never empty.
            get
            {
                var formDisplayValue = this.FieldHandler.FieldModel.FormDisplayValue;
                if (!String.IsNullOrEmpty(formDisplayValue))
                {
                    return formDisplayValue;
                }

                if (!String.IsNullOrEmpty(this.Field.Placeholder))
                {
                    return this.Field.Placeholder;
                }

                return " ";
            }
        }

        /// <summary>
        /// Writing needs both flags: a value marked writable but not readable still reports false.
        /// </summary>
        public bool CanWrite => this.IsReadable && this.IsWritable;

        public bool CanRead => this.IsReadable;

        [Ignore]
        public bool IsDefaultedFieldValue { get; set; }
    }

    public class TransientRecordValue : AlvovexRecordValue
    {
        public string FallbackDisplayValue { get; set; }

        public string ParentFieldId { get; set; }

        /// <summary>
        /// These collections default to empty sequences so consumers can enumerate them without
        /// null checks.
        /// </summary>
        public IEnumerable<AlvovexRefDataRecord> ReferenceData { get; set; } = Enumerable.Empty<AlvovexRefDataRecord>();

        public IEnumerable<AlvovexLookupValue> LookupData { get; set; } = Enumerable.Empty<AlvovexLookupValue>();

        public IEnumerable<AlvovexRecord> SubformRecords { get; set; } = Enumerable.Empty<AlvovexRecord>();

        public IEnumerable<FileAttachment> FileAttachments { get; set; } = Enumerable.Empty<FileAttachment>();
    }

    public class AlvovexRecordValueSplitView : AlvovexRecordValue
    {
    }

    public class AlvovexRefDataRecord
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// LoadFromDto sets this from the DTO row key, and UniqueIdComparer treats two records with
        /// the same value as equal.
        /// </summary>
        [Indexed(Unique = true)]
        public string UniqueId { get; set; }

        [Indexed]
        public string BmsId { get; set; }

        public string Value { get; set; }

        public string ExtraInfo { get; set; }

        /// <summary>
        /// The three hierarchy fields are filled by SetHierarchyPaths: level 0 and the record's own
        /// value for roots, one more than the parent's level otherwise.
        /// </summary>
        public int HierarchyLevel { get; set; }

        public string HierarchyValue { get; set; }

        public string HierarchyIdPath { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        [Indexed]
        public string ParentId { get; set; }

        [Indexed]
        public string ListId { get; set; }

        /// <summary>
        /// Selection state for display only; SelectedColor derives from it, and neither is stored.
        /// </summary>
        [Ignore]
        public bool Selected { get; set; }

        [Ignore]
        public Xamarin.Forms.Color SelectedColor => Selected ? Xamarin.Forms.Color.Default : Xamarin.Forms.Color.Gray;

        [Ignore]
        public string DisplayValue
        {
            // A positive Distance wins only when Value is non-empty: Value "Depot" at 3.456 in a
            // metric region gives "Depot (3.46 km)", the 0.## pattern dropping trailing zeros.
            // Otherwise the hierarchy text, then Value, then a single space are tried.
            get
            {
                if (this.Distance > 0 && !String.IsNullOrEmpty(this.Value))
                {
                    var unit = App.Region.IsMetric ? "km" : "mi";
                    var distanceValue = this.Distance.ToString($" (0.## {unit})");
                    return this.Value + distanceValue;
                }

                if (!String.IsNullOrEmpty(HierarchyValue))
                {
                    return this.HierarchyValue;
                }

                if (String.IsNullOrEmpty(this.Value))
                {
                    return " ";
                }

                return this.Value;
            }
        }

        /// <summary>
        /// Zero until CalculateDistanceFrom runs; it already holds miles when the region is not
        /// metric, so DisplayValue only picks the unit label.
        /// </summary>
        [Ignore]
        public double Distance { get; set; }

        [Ignore]
        public bool IsDirty { get; set; }

        /// <summary>
        /// Shared comparer for de-duplicating records by UniqueId, for example with LINQ Distinct
        /// or a HashSet.
        /// </summary>
        public static AlvovexRefDataRecord.UniqueIdComparer Comparer = new UniqueIdComparer();

        private double ToRad(double num)
        {
            return num * Math.PI / 180;
        }

        /// <summary>
        /// Great-circle distance by the spherical law of cosines, scaled by a mean Earth radius of
        /// 6371 km, then divided by 1.609344 km per mile for non-metric regions. The arguments are
        /// the current position in degrees; the target is this record's Latitude and Longitude.
        /// </summary>
        public void CalculateDistanceFrom(double latitude, double longitude)
        {
            var currentLat = ToRad(latitude);
            var currentLon = ToRad(longitude);
            var targetLat = ToRad(this.Latitude);
            var targetLon = ToRad(this.Longitude);

            this.Distance = Math.Acos(Math.Sin(currentLat) * Math.Sin(targetLat) +
                                 Math.Cos(currentLat) * Math.Cos(targetLat) *
                                 Math.Cos(targetLon - currentLon)) * 6371;

            if (!App.Region.IsMetric)
            {
                this.Distance /= 1.609344;
            }
        }

        public class UniqueIdComparer : IEqualityComparer<AlvovexRefDataRecord>
        {
            /// <summary>
            /// Records with equal UniqueId match regardless of Id or Value; a null on either side
            /// never matches.
            /// </summary>
            public bool Equals(AlvovexRefDataRecord x, AlvovexRefDataRecord y)
            {
                return x != null && y != null && x.UniqueId == y.UniqueId;
            }

            public int GetHashCode(AlvovexRefDataRecord obj)
            {
                return obj.UniqueId.GetHashCode();
            }
        }

        /// <summary>
        /// The first two display values make up Value; any beyond that go into ExtraInfo.
        /// </summary>
        private const int AttributesInDisplayValueCount = 2;
        public const string AttributesSeparator = ", ";

        /// <summary>
        /// Display values are resolved in the order of orderedDisplayableAttributes. For example,
        /// attributes Name, Code, City resolving to "Depot", null, "Leeds" give Value "Depot" and
        /// ExtraInfo "Leeds". ParentId is read only when both a parent attribute and the row's
        /// parent-child map exist.
        /// </summary>
        public static AlvovexRefDataRecord LoadFromDto(KeyValuePair<string, Row> row, string listId, string[] orderedDisplayableAttributes, string parentAttribute, string[] referenceAttributes)
        {
            var displayValues = orderedDisplayableAttributes.Select(a => GetDisplayValue(row.Value, a, referenceAttributes)).ToArray();
            var refDataRecord = new AlvovexRefDataRecord
            {
                UniqueId = row.Key,
                BmsId = row.Value.BmsId,
                Value = GetValue(displayValues),
                ExtraInfo = GetExtraInfo(displayValues),
                ParentId = parentAttribute != null && row.Value.ParentChild != null ? row.Value.ParentChild[parentAttribute] : null,
                Latitude = row.Value.Latitude,
                Longitude = row.Value.Longitude,
                ListId = listId
            };

            return refDataRecord;
        }

        /// <summary>
        /// Indexes the batch by UniqueId, so duplicate UniqueIds in the input make ToDictionary
        /// throw. Each record is resolved up its parent chain. The result is taken from the
        /// lookup's values, skipping null entries and records whose hierarchy fields did not
        /// change.
        /// </summary>
        public static List<AlvovexRefDataRecord> SetHierarchyPaths(IReadOnlyCollection<AlvovexRefDataRecord> refDataRecords, string componentName, Func<string, AlvovexRefDataRecord> refDataRecordProvider)
        {
            var refDataRecordsLookup = refDataRecords.ToDictionary(r => r.UniqueId);

            foreach (var refDataRecord in refDataRecords)
            {
                SetHierarchyPaths(refDataRecord, refDataRecordProvider, refDataRecordsLookup, componentName);
            }
            
            return refDataRecordsLookup.Values.Where(r => r != null && r.IsDirty).ToList();
        }

        private static void SetHierarchyPaths(AlvovexRefDataRecord refDataRecord,
                                              Func<string, AlvovexRefDataRecord> refDataRecordProvider,
                                              IDictionary<string, AlvovexRefDataRecord> refDataRecordsLookup,
                                              string componentName, 
                                              int depth = 0)
        {
            // Runs before anything else, so a loop longer than one step, such as A to B to A,
            // keeps recursing until depth passes 100 and then throws.
            CheckHierarchyDepth(refDataRecord, depth);

            // A record with no parent is a root: level 0, its own value as the text (empty if
            // Value is null), and its Id followed by a slash as the id path.
            if (!refDataRecord.ParentId.HasValue())
            {
                SetHierarchyPath(refDataRecord, refDataRecord.Value ?? "", $"{refDataRecord.Id}/", 0);
                return;
            }

            // Only a record naming itself as parent is caught here; longer loops are stopped by
            // the depth check.
            if (refDataRecord.UniqueId == refDataRecord.ParentId)
            {
                throw new CircularReferenceException("Circular reference found in the '" + componentName + "' hierarchy, please check data for '" + refDataRecord.DisplayValue + "'");
            }

            // The factory passed here calls the provider when one is given and yields null
            // otherwise; a parent that cannot be found leaves this record's hierarchy fields
            // unchanged.
            var parentRecord = refDataRecordsLookup.GetValueOrAdd(refDataRecord.ParentId, parentId => refDataRecordProvider?.Invoke(parentId));
            if (parentRecord != null)
            {
                // The parent is resolved first so its fields are current before being extended.
                // Example: root Id 5 "Europe" gets "Europe", "5/", 0; its child Id 9 "France" then
                // gets "Europe / France", "5/9/", 1. Shared ancestors are recomputed for each
                // descendant, but only a real difference marks them dirty.
                SetHierarchyPaths(parentRecord, refDataRecordProvider, refDataRecordsLookup, componentName, depth + 1);

                SetHierarchyPath(refDataRecord, parentRecord.HierarchyValue + " / " + refDataRecord.Value, $"{parentRecord.HierarchyIdPath}{refDataRecord.Id}/", parentRecord.HierarchyLevel + 1);
            }
        }

        private static void SetHierarchyPath(AlvovexRefDataRecord refDataRecord, string newHierarchyValue, string newHierarchyIdPath, int newHierarchyLevel)
        {
            // Only a real change sets IsDirty, which the public SetHierarchyPaths filters on to
            // return the records that need saving.
            if (HasHierarchyPathChanged(refDataRecord, newHierarchyValue, newHierarchyIdPath, newHierarchyLevel))
            {
                refDataRecord.IsDirty = true;
                refDataRecord.HierarchyValue = newHierarchyValue;
                refDataRecord.HierarchyIdPath = newHierarchyIdPath;
                refDataRecord.HierarchyLevel = newHierarchyLevel;
            }
        }

        private static bool HasHierarchyPathChanged(AlvovexRefDataRecord refDataRecord, string hierarchyValue, string hierarchyIdPath, int hierarchyLevel)
        {
            return refDataRecord.HierarchyValue != hierarchyValue ||
                   refDataRecord.HierarchyIdPath != hierarchyIdPath ||
                   refDataRecord.HierarchyLevel != hierarchyLevel;
        }

        private static void CheckHierarchyDepth(AlvovexRefDataRecord refDataRecord, int depth)
        {
            // Depth counts parent steps from the record first passed in; reaching 10 only logs a
            // warning-level message.
            if (depth == 10)
            {
                Serilog.Log.Information("Unexpectedly deep hierarchy level found, if referential data fails to download please check hierarchy for '" + refDataRecord.DisplayValue + "'");
            }

            if (depth > 100)
            {
                throw new DeepHierarchyException("Hierarchy deeper than 100 levels cannot be processed, please check data for '" + refDataRecord.DisplayValue + "'");
            }
        }

        private static string GetDisplayValue(Row row, string attributeKey, string[] referenceAttributes)
        {
            // A display value supplied by the row takes precedence. Reference attributes without
            // one yield null rather than their raw attribute value, as do attributes the row
            // lacks.
            if (row.DisplayValues?.ContainsKey(attributeKey) ?? false)
            {
                return row.DisplayValues[attributeKey];
            }

            if (referenceAttributes.Contains(attributeKey) || !row.Attributes.ContainsKey(attributeKey))
            {
                return null;
            }

            return row.Attributes[attributeKey];
        }

        private static string GetValue(string[] displayValues)
        {
            // Empties are dropped after taking the first two, so a missing second value does not
            // pull the third into Value; an all-empty pair gives an empty string.
            var values = displayValues.Take(AttributesInDisplayValueCount).Where(a => a.HasValue());
            return string.Join(AttributesSeparator, values);
        }

        private static string GetExtraInfo(string[] displayValues)
        {
            // With two or fewer attributes the result is null; with more that are all empty, it is
            // an empty string.
            if (displayValues.Length <= AttributesInDisplayValueCount)
            {
                return null;
            }

            var values = displayValues.Skip(AttributesInDisplayValueCount).Where(a => a.HasValue());
            return string.Join(AttributesSeparator, values);
        }

        /// <summary>
        /// Copies only identity, value and list; the hierarchy fields, coordinates and key stay at
        /// their defaults, so the copy gets its own auto-incremented Id when inserted.
        /// </summary>
        public AlvovexRecordRefData ToRecordSpecific(string recordId)
        {
            return new AlvovexRecordRefData
            {
                UniqueId = this.UniqueId,
                BmsId = this.BmsId,
                Value = this.Value,
                ListId = this.ListId,
                RecordId = recordId
            };
        }
    }

    public class AlvovexRefDataRecordFilter
    {
        [PrimaryKey]
        public string Id { get; set; }
        
        /// <summary>
        /// Both properties share this index name, which forms one composite unique index, so a
        /// ref-data record can be linked to a given filter only once.
        /// </summary>
        private const string IndexName = "AlvovexRefDataRecordFilterId";

        [Indexed(Name = IndexName, Unique = true)]
        public string AlvovexRefDataRecordUniqueId { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string FilterId { get; set; }

        public AlvovexRefDataRecordFilter(string alvovexRefDataRecordUniqueId, string filterId)
        {
            this.AlvovexRefDataRecordUniqueId = alvovexRefDataRecordUniqueId;
            this.FilterId = filterId;
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Produces one link per filter id the row matched, or none when MatchedFilters is null.
        /// </summary>
        public static IEnumerable<AlvovexRefDataRecordFilter> LoadFromDto(KeyValuePair<string, Row> row)
        {
            return row.Value.MatchedFilters?.Select(filterId => new AlvovexRefDataRecordFilter(row.Key, filterId)) ?? Enumerable.Empty<AlvovexRefDataRecordFilter>();
        }

        /// <summary>
        /// Equality ignores the generated Id and compares only the record/filter pair, so links
        /// rebuilt from a DTO match existing ones.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AlvovexRefDataRecordFilter;

            return other != null && 
                   this.AlvovexRefDataRecordUniqueId == other.AlvovexRefDataRecordUniqueId &&
                   this.FilterId == other.FilterId; 
        }
        /// <summary>
        /// Combines the two string hashes so equal pairs always hash alike, consistent with Equals;
        /// the default comparer hashes null strings without throwing.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 890918697;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.AlvovexRefDataRecordUniqueId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.FilterId);
            return hashCode;
        }
    }
    class AlvovexRefDataRecordQRTarget
    {
        /// <summary>
        /// The three indexed properties form one composite unique index, so each record holds at
        /// most one value per list and attribute.
        /// </summary>
        private const string IndexName = "AlvovexRefDataRecordQRTargetId";

        [Indexed(Name = IndexName, Unique = true)]
        public string RecordId { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string ListId { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string Attribute { get; set; }

        public string Value { get; set; }

        public static AlvovexRefDataRecordQRTarget LoadFromDto(string listId, string recordId, string attribute, string value)
        {
            return new AlvovexRefDataRecordQRTarget
            {
                ListId = listId,
                RecordId = recordId,
                Attribute = attribute,
                Value = value
            };
        }
    }

    public class AlvovexRefDataType
    {
        [PrimaryKey]
        public string ListId { get; set; }

        public string ComponentId { get; set; }

        public string ComponentName { get; set; }

        /// <summary>
        /// Keyed by list id; the component id and name are copied from the DTO.
        /// </summary>
        public static AlvovexRefDataType LoadFromDto(ComponentDataDto componentDataDto, string listId)
        {
            return new AlvovexRefDataType
                   {
                       ListId = listId,
                       ComponentId = componentDataDto.ComponentId,
                       ComponentName = componentDataDto.ComponentName,
                   };
        }
    }
}
