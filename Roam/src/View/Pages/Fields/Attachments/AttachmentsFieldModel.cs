/*
 * Keeps an observable list of a record value's file attachments, taken from a transient record
 * value's own list or from the record's stored attachments. Every change to the list re-raises the
 * empty message, the limit flag and the display text. Thumbnails load for entries that lack them,
 * and clearing removes only local files, from both the store and the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Attachments
{
    /// <summary>
    /// Field holding several photos and files. Files already on the server can only be viewed;
    /// local ones can be deleted, up to MaxLocalAttachments of them.
    /// </summary>
    public class AttachmentsFieldModel : BaseAttachmentsModel
    {
        /// <summary>
        /// Only local files count toward this cap; files already on the server do not.
        /// </summary>
        public const int MaxLocalAttachments = 6;

        public ObservableCollection<FileAttachment> Attachments { get; }

        public bool ShowNoAttachmentsMessage => !Attachments.Any();

        /// <summary>
        /// For example, with 2 server files and 6 local ones the limit is reached; with 8 server
        /// files and 5 local ones it is not.
        /// </summary>
        public bool AttachmentMaxReached => LocalFilesAttachedCount >= MaxLocalAttachments;

        public string DisplayValue => GetDisplayValue();

        protected override int LocalFilesAttachedCount => Attachments.Count(a => !a.IsOnline);

        public AttachmentsFieldModel(AlvovexRecordValue recordValue, INavigationService navigationService = null, IRepository repository = null, IAttachmentsService attachmentsService = null)
            : base(recordValue, true, navigationService, repository, attachmentsService)
        {
            AttachmentSelectedCommand = new DebouncedCommand(async (item, tcs) => await AttachmentSelected(item, tcs));
            DeleteAttachmentCommand = new DebouncedCommand(async (item, tcs) => await DeleteAttachment(item, tcs));

            Attachments = new ObservableCollection<FileAttachment>(recordValue is TransientRecordValue transientRecordValue
                ? transientRecordValue.FileAttachments
                : GetRecordAttachments());
            Attachments.CollectionChanged += (sender, args) => RaiseCountChanged();
            LoadThumbnailData();
        }

        private void RaiseCountChanged()
        {
            OnPropertyChanged(nameof(ShowNoAttachmentsMessage));
            OnPropertyChanged(nameof(AttachmentMaxReached));
            OnPropertyChanged(nameof(DisplayValue));
        }

        protected override void NewAttachmentAdded(FileAttachment attachment)
        {
            Attachments.Add(attachment);
        }

        protected override async void LoadThumbnailData()
        {
            // Thumbnails load one at a time; the ToList snapshot keeps an add made during an await
            // from breaking the loop.
            foreach (var attachment in Attachments.Where(a => a.ThumbnailData == null).ToList())
            {
                await _attachmentsService.LoadThumbnailData(attachment);
            }
        }

        protected override void AttachmentRemoved(FileAttachment fileAttachment)
        {
            // The match is made by FileId because the removed attachment may be a different
            // instance from the listed one.
            var item = Attachments.FirstOrDefault(a => a.FileId == fileAttachment.FileId);
            if (item != null)
            {
                Attachments.Remove(item);
            }
        }

        public override string GetDisplayValue()
        {
            // Null when the list is empty, so an empty field reports no display value.
            return Attachments.Any() ? string.Format(AppResources.FilesAttached, Attachments.Count) : null;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        /// <summary>
        /// Clearing deletes the local files; files already on the server stay.
        /// </summary>
        public override void SetModelValueToEmpty()
        {
            // The snapshot lets each item be removed from Attachments inside the loop; each
            // removal raises the change notifications.
            foreach (var attachment in Attachments.Where(a => !a.IsOnline).ToList())
            {
                _repository.Delete(AttachmentToAlvovexFile(attachment));
                _repository.DeletePhotoFiles(attachment.FileId);
                Attachments.Remove(attachment);
            }
        }
    }
}
