/*
 * Stores a file's name and raw bytes in SQLite and links the file to a record through an indexed
 * RecordId.
 */
using Roam.RestApi.DataTransferObjects;
using SQLite;

namespace Roam.Data.Model.Templates
{
    public class AlvovexTemplateFile
    {
        [PrimaryKey]
        public string FileId { get; set; }
        /// <summary>
        /// This is the <see cref="AlvovexRecord"/>.PrimaryKeyValue
        /// </summary>
        [Indexed]
        public string RecordId { get; set; }
        public string FileName { get; set; }
        public byte[] FileData { get; set; }

        /// <summary>
        /// The DTO's UniqueId becomes the primary key, so a second file with the same id collides
        /// with the stored row. FileDataBytes is assigned as given.
        /// </summary>
        internal static AlvovexTemplateFile LoadFromDto(string recordId, FileUpdateDto fileUpdateDto)
        {
            return new AlvovexTemplateFile()
            {
                RecordId = recordId,
                FileId = fileUpdateDto.UniqueId,
                FileName = fileUpdateDto.FileName,
                FileData = fileUpdateDto.FileDataBytes
            };
        }
    }
}
