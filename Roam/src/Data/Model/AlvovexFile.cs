using SQLite;

namespace Roam.Data.Model
{
    /// <summary>
    /// Local bookkeeping for a file attached to a record field.
    /// </summary>
    public class AlvovexFile
    {   
        [PrimaryKey]
        public string FileId { get; set; }

        /// <summary>
        /// Indexed for lookups of a record's or a field's files.
        /// </summary>
        [Indexed]
        public string RecordId { get; set; }

        [Indexed]
        public string FieldId { get; set; }

        /// <summary>
        /// Whether the file has been uploaded to server
        /// </summary>
        public bool IsOnline { get; set; }

        public string FileName { get; set; }
    }
}
