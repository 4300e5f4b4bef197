/*
 * Builds TransientRecord values, fetches images and files by server id, and persists a
 * TransientRecord as an AlvovexRecord.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Roam.Data.Model;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services
{
    public interface ITransientRecordService
    {
        TransientRecord GetRecord(string formId, string recordId);
        /// <summary>
        /// recordData is optional here, while GetRecordValuesUsingProvidedData requires it and
        /// returns synchronously.
        /// </summary>
        Task<ICollection<TransientRecordValue>> GetRecordValues(AlvovexRecord record, RecordDto recordData = null);
        ICollection<TransientRecordValue> GetRecordValuesUsingProvidedData(AlvovexRecord record, RecordDto recordData);
        Task<byte[]> GetImage(string serverId, bool isThumbnail = true);
        /// <summary>
        /// Returns the file name and its contents together as a named tuple.
        /// </summary>
        Task<(string fileName, byte[] fileContents)> GetFile(string serverId);
        Task<AlvovexRecord> PersistTransientRecord(TransientRecord transientRecord);
        void DeleteOnlineRecords();
    }
}
