/*
 * Manages a field that holds a single file attachment, taken as the first attachment of the
 * record, or of a transient record's own list. Opening and deleting go through debounced commands
 * that act on whichever attachment is current when they run. Adding a new file first removes the
 * current one, then stores the new one, loads its thumbnail and saves. The value written to the
 * database is the attachment's file id, or null when there is none.
 */
using System;
using System.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.File
{
    public class FileFieldModel : BaseAttachmentsModel
    {
        private FileAttachment _attachment;

        public FileAttachment Attachment
        {
            get => _attachment;
            set
            {
                if (Equals(_attachment, value))
                    return;
                
                _attachment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Deleting is allowed only while the field is editable.
        /// </summary>
        public bool CanDelete => ElementEditable();

        protected override int LocalFilesAttachedCount => -1;

        public FileFieldModel(AlvovexRecordValue recordValue, INavigationService navigationService = null, IRepository repository = null, IAttachmentsService attachmentsService = null) : base(recordValue, false, navigationService: navigationService, repository: repository, attachmentsService: attachmentsService)
        {
            // The lambdas read Attachment when they run, not at construction, so they always act
            // on the attachment held at that moment.
            AttachmentSelectedCommand = new DebouncedCommand(async (tcs) => await AttachmentSelected(Attachment, tcs));
            DeleteAttachmentCommand = new DebouncedCommand(async (tcs) => await DeleteAttachment(Attachment, tcs));

            var attachments = recordValue is TransientRecordValue transientRecordValue
                ? transientRecordValue.FileAttachments
                : GetRecordAttachments();
            // Only the first attachment is kept; any others in the list are ignored by this field.
            Attachment = attachments.FirstOrDefault();
            LoadThumbnailData();
        }
        
        public override string GetDatabaseValue()
        {
            return Attachment?.FileId;
        }

        public override string GetDisplayValue()
        {
            return null;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public override void SetModelValueToEmpty()
        {
            Attachment = null;
        }

        protected override async void NewAttachmentAdded(FileAttachment attachment)
        {
            // The old attachment is removed before being replaced, so the field never keeps two
            // files; the thumbnail load and save run only after removal completes.
            await _attachmentsService.RemoveAttachment(Attachment, false, OnAttachmentRemoved);
            Attachment = attachment;
            LoadThumbnailData();
            Save();
        }

        protected override async void LoadThumbnailData()
        {
           await _attachmentsService.LoadThumbnailData(Attachment);
        }

        protected override void AttachmentRemoved(FileAttachment attachment)
        {
            Attachment = null;
        }

        public override void SaveFieldValue()
        {
        }
    }
}
