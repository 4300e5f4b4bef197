/*
 * Holds a file's id, name and base64 text; FileDataBytes converts that text on each read.
 */
using Roam.Utils;

namespace Roam.RestApi.DataTransferObjects
{
    public class FileUpdateDto
    {
        public string UniqueId { get; set; }
        
        public string FileName { get; set; }
        
        public string FileData { get; set; }

        public byte[] FileDataBytes => FileData.FromBase64ToByteArray();
    }
}
