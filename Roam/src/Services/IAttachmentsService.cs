/*
 * Takes, picks, previews and removes FileAttachment items. Results reach the caller through
 * callbacks and the TaskCompletionSource that the caller passes in.
 */
using System;
using System.Threading.Tasks;
using Roam.Data.Model;

namespace Roam.Services
{
    public interface IAttachmentsService
    {
        /// <summary>
        /// LocalFilesAttachedCount is a function, so the count is read whenever the implementation
        /// invokes it rather than fixed when this method is called.
        /// </summary>
        Task TakePhoto(TaskCompletionSource<bool> tcs, Action<FileAttachment> onPhotoTaken, Func<int> LocalFilesAttachedCount);
        Task PickPhotos(TaskCompletionSource<bool>  tcs, Action<FileAttachment> onPhotoPicked, Func<int> LocalFilesAttachedCount, bool multiple = true);
        Task PickFiles(TaskCompletionSource<bool>  tcs, Action<FileAttachment> onFilePicked, Func<int> LocalFilesAttachedCount, bool multiple = true);
        Task PreviewAttachment(object item, string downloadFolder, Action<FileAttachment> onAttachmentRemoved);

        Task LoadThumbnailData(FileAttachment attachment);
        Task RemoveAttachment(object item, bool requireConfirmation, Action<FileAttachment> onFileRemoved);
    }
}
