/*
 * Attachment fields call in with callbacks and keep the list of attachments themselves; the
 * service keeps no state beyond its injected services. The three add methods share AddFiles, which
 * checks the limit, gets media from the Media plugin, copies each file into memory, stores it
 * through the repository under a new GUID and hands a FileAttachment to the callback. Preview,
 * thumbnail loading and removal read or delete data through the transient record service when
 * IsOnline is set and through the repository otherwise. In those three, a null FileName counts as
 * a photo, as does IsImage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Roam.Data;
using Roam.Data.Model;
using Roam.Font;
using Roam.Utils;
using Roam.Utils.PhotoAnnotation;
using Roam.View.Controls;
using Roam.View.Pages.Fields.Attachments;
using Serilog;
using Xamarin.Forms;

namespace Roam.Services
{
    /// <summary>
    /// Takes, picks, shows and removes the photos and files of attachment fields. Photos are kept
    /// resized with a thumbnail; other files are kept as they are. A field that counts its local
    /// files may hold AttachmentsFieldModel.MaxLocalAttachments of them; a count below zero means
    /// no limit.
    /// </summary>
    public class AttachmentsService : IAttachmentsService
    {
        private readonly IRepository _repository;
        private readonly ITransientRecordService _transientRecordService;
        private readonly IDialogService _dialogService;
        private readonly INavigationService _navigationService;

        public AttachmentsService(IRepository repository, ITransientRecordService transientRecordService, IDialogService dialogService, INavigationService navigationService)
        {
            _repository = repository;
            _transientRecordService = transientRecordService;
            _dialogService = dialogService;
            _navigationService = navigationService;
        }

        /// <summary>
        /// The camera yields at most one photo; a null result is passed on as no files. The plugin
        /// stores the taken photo in a "Roam" directory before it is copied here.
        /// </summary>
        public async Task TakePhoto(TaskCompletionSource<bool> tcs, Action<FileAttachment> onPhotoTaken, Func<int> LocalFilesAttachedCount)
        {
            await AddFiles(tcs, onPhotoTaken, LocalFilesAttachedCount, true, async () =>
            {
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Roam" });
                return file == null ? null : new List<MediaFile> { file };
            });
        }

        /// <summary>
        /// photosOnly is true, so every picked file is given a ".jpg" name.
        /// </summary>
        public async Task PickPhotos(TaskCompletionSource<bool> tcs, Action<FileAttachment> onPhotoPicked, Func<int> LocalFilesAttachedCount, bool multiple = true)
        {
            await AddFiles(tcs, onPhotoPicked, LocalFilesAttachedCount, true, () => PickMedia(multiple));
        }

        /// <summary>
        /// Uses the same photo picker as PickPhotos; only photosOnly differs, so a picked file
        /// keeps its name unless HasImageExtension is true for it.
        /// </summary>
        public async Task PickFiles(TaskCompletionSource<bool> tcs, Action<FileAttachment> onFilePicked, Func<int> LocalFilesAttachedCount, bool multiple = true)
        {
            await AddFiles(tcs, onFilePicked, LocalFilesAttachedCount, false, () => PickMedia(multiple));
        }

        /// <summary>
        /// The single pick is wrapped in a list so that both modes return the same shape; a null
        /// result is passed on for AddFiles to treat as empty.
        /// </summary>
        private static async Task<List<MediaFile>> PickMedia(bool multiple)
        {
            if (multiple)
            {
                return await CrossMedia.Current.PickPhotosAsync();
            }

            var file = await CrossMedia.Current.PickPhotoAsync();
            return file == null ? null : new List<MediaFile> { file };
        }

        /// <summary>
        /// Stores each file under a new id and reports it, up to the field's limit. tcs is always
        /// completed.
        /// </summary>
        private async Task AddFiles(TaskCompletionSource<bool> tcs, Action<FileAttachment> onFileAdded, Func<int> localFilesAttachedCount,
            bool photosOnly, Func<Task<List<MediaFile>>> getFiles)
        {
            // A failure in picking, copying or storing is logged and not rethrown; files stored
            // before it have already been reported through onFileAdded.
            try
            {
                // Checked before the picker opens, so the user is not asked to choose files that
                // could not be kept.
                if (LimitReached(localFilesAttachedCount))
                {
                    await _dialogService.DisplayAlert(AppResources.Info, AppResources.FilesLimitReached, AppResources.OK);
                    return;
                }

                // Called before each use of the camera or picker.
                await CrossMedia.Current.Initialize();
                var files = await getFiles() ?? new List<MediaFile>();

                foreach (var file in files)
                {
                    // Checked again for each file, in case the caller's count rises as onFileAdded
                    // adds to the field. With a maximum of 5, 3 files attached and 4 picked, two
                    // are stored and the other two are dropped without a message.
                    if (LimitReached(localFilesAttachedCount)) break;

                    // The whole file is read into memory, since the repository methods take a byte
                    // array.
                    byte[] data;
                    using (var stream = file.GetStream())
                    using (var memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);
                        data = memoryStream.ToArray();
                    }

                    // With photosOnly, "scan.png" becomes "scan.jpg"; without it, a name for which
                    // HasImageExtension is false, such as "report.pdf", is kept as it is.
                    var fileName = Path.GetFileName(file.Path);
                    var attachment = new FileAttachment
                    {
                        FileId = Guid.NewGuid().ToString(),
                        FileName = photosOnly || fileName.HasImageExtension() ? Path.ChangeExtension(fileName, ".jpg") : fileName,
                        IsOnline = false
                    };

                    // Images are resized and get a thumbnail, other files are saved unchanged.
                    // Preview and removal later choose the store by a similar test on the
                    // attachment.
                    if (attachment.IsImage)
                    {
                        _repository.ResizePhotoAndCreateThumbnail(data, attachment.FileId);
                    }
                    else
                    {
                        _repository.SaveAttachmentFile(data, attachment.FileId);
                    }

                    onFileAdded(attachment);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                // TrySetResult does not throw if tcs is already complete. The caller can await tcs
                // to learn that the add has ended, whether files were added, the limit alert was
                // shown or an error was logged.
                tcs?.TrySetResult(true);
            }
        }

        /// <summary>
        /// A null counter or a negative count means no limit. If the maximum were 10, a count of 10
        /// would stop further files and a count of 9 would let one more through.
        /// </summary>
        private static bool LimitReached(Func<int> localFilesAttachedCount)
        {
            var count = localFilesAttachedCount?.Invoke() ?? -1;
            return count >= 0 && count >= AttachmentsFieldModel.MaxLocalAttachments;
        }

        /// <summary>
        /// Shows the file on a page of its own; a local file can be deleted from there.
        /// </summary>
        public async Task PreviewAttachment(object item, string downloadFolder, Action<FileAttachment> onAttachmentRemoved)
        {
            // Anything other than a FileAttachment is ignored, so a list's selected item can be
            // passed as it is.
            if (!(item is FileAttachment attachment)) return;

            // Data is loaded only once and then kept on the attachment. Passing false to GetImage
            // and LoadPhotoData asks for the full photo, whereas LoadThumbnailData asks the
            // repository with true.
            if (attachment.Data == null)
            {
                attachment.Data = attachment.IsOnline
                    ? attachment.FileName == null || attachment.IsImage
                        ? await _transientRecordService.GetImage(attachment.FileId, false)
                        : (await _transientRecordService.GetFile(attachment.FileId)).fileContents
                    : attachment.FileName == null || attachment.IsImage ? _repository.LoadPhotoData(attachment.FileId, false) : _repository.LoadFileData(attachment.FileId);
            }

            var page = new ContentPage { Title = attachment.FileName, BackgroundColor = Color.White };
            var header = new NavBar(attachment.FileName, Icons.Close, new Command(async () => await _navigationService.PopModalAsync()), Color.White, 10);
            // Delete and Edit are offered only for local files; files on the server are not
            // changed from here.
            if (!attachment.IsOnline)
            {
                // RemoveAttachment asks for confirmation first. On removal the caller is told
                // before the preview closes.
                header.AddActionButton(Icons.Delete, new Command(async () =>
                {
                    await RemoveAttachment(attachment, true, removed =>
                    {
                        onAttachmentRemoved?.Invoke(removed);
                        _navigationService.PopModalAsync();
                    });
                }));
                if (attachment.IsImage)
                {
                    // The annotated photo replaces the attachment's photo and thumbnail.
                    header.AddActionButton(Icons.Edit, new Command(() => ImageEditor.Instance.Open(attachment.Data, data =>
                    {
                        attachment.Data = data;
                        _repository.ResizePhotoAndCreateThumbnail(data, attachment.FileId);
                        // The thumbnail is read back from the repository, so the field's tile
                        // shows the annotated photo.
                        attachment.ThumbnailData = _repository.LoadPhotoData(attachment.FileId, true);
                    })));
                }
            }

            // Bound, so the preview shows the photo again once the editor has saved it.
            var image = new Image { BindingContext = attachment, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };
            image.SetBinding(Image.SourceProperty, nameof(FileAttachment.FullImageSource));
            // A photo with an image source fills the page. Any other file, or a photo whose
            // FullImageSource is null, shows only its file name.
            page.Content = new StackLayout
            {
                Children =
                {
                    header,
                    attachment.FullImageSource != null && (attachment.FileName == null || attachment.IsImage)
                        ? (Xamarin.Forms.View)image
                        : new Label { Text = attachment.FileName, Margin = 20, FontFamily = RobotoFont.Light, FontSize = 17 }
                }
            };

            // The page is pushed modally, so Close and Delete leave it with PopModalAsync.
            await _navigationService.PushModalAsync(page);
        }

        /// <summary>
        /// Does nothing if a thumbnail is already held or the file is not a photo. A failed load is
        /// logged and leaves ThumbnailData null, so a later call tries again.
        /// </summary>
        public async Task LoadThumbnailData(FileAttachment attachment)
        {
            if (attachment == null || attachment.ThumbnailData != null) return;
            if (attachment.FileName != null && !attachment.IsImage) return;

            try
            {
                attachment.ThumbnailData = attachment.IsOnline
                    ? await _transientRecordService.GetImage(attachment.FileId)
                    : _repository.LoadPhotoData(attachment.FileId, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// A local file's stored data is deleted too; a file on the server stays there.
        /// </summary>
        public async Task RemoveAttachment(object item, bool requireConfirmation, Action<FileAttachment> onFileRemoved)
        {
            if (!(item is FileAttachment attachment)) return;

            // If the user answers No, nothing is deleted and onFileRemoved is not called.
            if (requireConfirmation
                && !await _dialogService.DisplayAlert(AppResources.Clear, AppResources.FieldClearConfirmation, AppResources.Yes, AppResources.No))
            {
                return;
            }

            if (!attachment.IsOnline)
            {
                if (attachment.FileName == null || attachment.IsImage)
                {
                    // Photos are deleted through DeletePhotoFiles, which is given only the file
                    // id.
                    _repository.DeletePhotoFiles(attachment.FileId);
                }
                else
                {
                    _repository.DeleteAttachmentFile(attachment.FileId);
                }
            }

            // Also called for online files, so the caller drops them from the field's list even
            // though they remain on the server.
            onFileRemoved?.Invoke(attachment);
        }
    }
}
