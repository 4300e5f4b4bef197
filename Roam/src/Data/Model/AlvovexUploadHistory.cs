/*
 * Records an uploaded form in SQLite, keyed by its server id, with its field details kept as a
 * JSON string. RecordDetails deserializes that string with Json.NET on every read and is left out
 * of the table by Ignore. It has no setter, so callers must write SerializedRecordDetails
 * directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;

namespace Roam.Data.Model
{
    public class AlvovexUploadHistory
    {
        [PrimaryKey]
        public string ServerId { get; set; }

        public string FormId { get; set; }

        public string FormName { get; set; }

        public DateTimeOffset UploadedOn { get; set; }

        public string SerializedRecordDetails { get; set; }

        [Ignore]
        public HistoryRecordDetails RecordDetails
        {
            get
            {
                return JsonConvert.DeserializeObject<HistoryRecordDetails>(SerializedRecordDetails);
            }
            
        }
    }

    public class HistoryRecordDetails
    {
        public HistoryFieldDetails[] FieldDetails { get; set; }
    }

    public class HistoryFieldDetails
    {
        public string Label { get; set; }

        public string Value { get; set; }

        public RoamFormFieldType FormFieldType { get; set; }
    }
}
