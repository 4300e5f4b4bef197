/*
 * Uploads one record with its form and returns a RecordDto, or uploads every outstanding record
 * under a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Roam.Data.Model;
using Roam.RestApi.DataTransferObjects;

namespace Roam.Services
{
    public interface IRecordUploadService
    {
        Task<RecordDto> Upload(AlvovexRecord record, AlvovexForm form, bool isBackgroundUpload = false);
        Task UploadAllOutstandingRecords(CancellationToken cancellationToken);
    }
}
