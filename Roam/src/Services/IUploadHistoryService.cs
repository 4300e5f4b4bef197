/*
 * Adds one history entry from a record and the RecordDto returned for it.
 */
using Roam.Data.Model;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services
{
    public interface IUploadHistoryService
    {
        void AddHistoryItem(AlvovexRecord record, RecordDto recordDataReturnedByServer);
    }
}
