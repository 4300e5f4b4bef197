/*
 * Stores downloaded lookup definitions in SQLite, keyed by UniqueId, and extends lookup values
 * with the id of a record.
 */
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;
using SQLite;
namespace Roam.Data.Model
{
    public class AlvovexLookup
    {
        /// <summary>
        /// Saving a lookup whose UniqueId already exists targets that row.
        /// </summary>
        [PrimaryKey]
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string DynamicLayouts { get; set; }
        public string Datasource { get; set; }

        public string Exclusion { get; set; }

        public string MandatoryFilter { get; set; }

        /// <summary>
        /// Builds the lookup from the DTO's matching properties; anything the mapping leaves unset
        /// keeps its default.
        /// </summary>
        public static AlvovexLookup FromDto(LookupDto lookupDto)
        {
            return lookupDto.Map<LookupDto, AlvovexLookup>();
        }
    }

    /// <summary>
    /// RecordId raises change notification like the base class properties, through the woven
    /// setter.
    /// </summary>
    public class AlvovexRecordLookupValue : AlvovexLookupValue
    {
        private string _recordId;

        public string RecordId
        {
            get => _recordId;
            set => _recordId = value;
        }
    }
}
