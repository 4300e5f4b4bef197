/*
 * Backs an attachment field's view. It exposes camera, photo-picker and file-picker commands that
 * hand the work to an attachments service, and it keeps the repository's AlvovexFile rows in step
 * with what the user adds or removes. The service reports each new or removed attachment through
 * the OnNewAttachment and OnAttachmentRemoved callbacks. Each callback writes to the repository
 * first, then lets the subclass update its list, and finally marks the field dirty. Derived types
 * supply the local count, the list updates and thumbnail loading, and may assign the selection and
 * delete commands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Plugin.Media;
using Roam.Data;
using Roam.Data.Model;
using Roam.Resources;
using Roam.Services;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields
{
    /// <summary>
    /// Base model for attachment fields. Attached files are kept as AlvovexFile rows keyed by this
    /// field's record and field ids, not in the field's stored value. Subclasses keep the displayed
    /// list and thumbnails.
    /// </summary>
    public abstract class BaseAttachmentsModel : BaseFieldModel
    {
        /// <summary>
        /// Each service comes from the constructor or, when omitted, from the app container, and is
        /// not replaced after construction.
        /// </summary>
        protected readonly INavigationService _navigationService;
        protected readonly IRepository _repository;
        protected readonly IAttachmentsService _attachmentsService;
        private ICommand _attachmentSelectedCommand;
        private ICommand _deleteAttachmentCommand;
        private ICommand _takePhotoCommand;
        private ICommand _pickPhotosCommand;
        private ICommand _pickFilesCommand;
        /// <summary>
        /// AttachmentSelected sets this for the span of a preview so the view can show progress.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// The commands read this through a lambda each time they run, so the service sees the
        /// current count, including files added by earlier commands.
        /// </summary>
        protected abstract int LocalFilesAttachedCount { get; }

        protected abstract void NewAttachmentAdded(FileAttachment attachment);

        protected abstract void LoadThumbnailData();

        protected abstract void AttachmentRemoved(FileAttachment fileAttachment);

        /// <summary>
        /// Each command setter returns early when the value is unchanged, so PropertyChanged fires
        /// only on a real swap. This command and DeleteAttachmentCommand are not assigned in this
        /// class; they stay null until a derived type sets them.
        /// </summary>
        public ICommand AttachmentSelectedCommand
        {
            get { return _attachmentSelectedCommand; }
            protected set
            {
                if (Equals(_attachmentSelectedCommand, value)) return;
                _attachmentSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteAttachmentCommand
        {
            get { return _deleteAttachmentCommand; }
            protected set
            {
                if (Equals(_deleteAttachmentCommand, value)) return;
                _deleteAttachmentCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TakePhotoCommand
        {
            get { return _takePhotoCommand; }
            protected set
            {
                if (Equals(_takePhotoCommand, value)) return;
                _takePhotoCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PickPhotosCommand
        {
            get { return _pickPhotosCommand; }
            protected set
            {
                if (Equals(_pickPhotosCommand, value)) return;
                _pickPhotosCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PickFilesCommand
        {
            get { return _pickFilesCommand; }
            protected set
            {
                if (Equals(_pickFilesCommand, value)) return;
                _pickFilesCommand = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any service left null is resolved from App.IocContainer, so callers can pass their own
        /// instances instead of using the container.
        /// </summary>
        public BaseAttachmentsModel(AlvovexRecordValue recordValue, bool multiple, INavigationService navigationService = null, IRepository repository = null, IAttachmentsService attachmentsService = null)
            : base(recordValue, null, UserControls.Attachment)
        {
            _repository = repository ?? App.IocContainer.Resolve<IRepository>();
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            _attachmentsService = attachmentsService ?? App.IocContainer.Resolve<IAttachmentsService>();

            // Each command's action receives a completion source and passes it to the service. The
            // second lambda is the can-execute check: taking a photo needs a camera, picking
            // photos needs picker support, and picking files is always allowed. Only the two
            // picker calls get the multiple flag.
            TakePhotoCommand = new DebouncedCommand(async tcs => await _attachmentsService.TakePhoto(tcs, OnNewAttachment, () => LocalFilesAttachedCount), () => CrossMedia.Current.IsCameraAvailable);
            PickPhotosCommand = new DebouncedCommand(async tcs => await _attachmentsService.PickPhotos(tcs, OnNewAttachment, () => LocalFilesAttachedCount, multiple), () => CrossMedia.Current.IsPickPhotoSupported);
            PickFilesCommand = new DebouncedCommand(async tcs => await _attachmentsService.PickFiles(tcs, OnNewAttachment, () => LocalFilesAttachedCount, multiple), () => true);
        }

        /// <summary>
        /// Null because the field keeps no stored value; its files are the repository rows written
        /// by OnNewAttachment and removed by OnAttachmentRemoved.
        /// </summary>
        public override string GetDatabaseValue()
        {
            return null;
        }

        /// <summary>
        /// Queries rows by this field's record and field ids, the same pair AttachmentToAlvovexFile
        /// writes, and maps each row to a FileAttachment. The Select is lazy, so the mapping runs
        /// again on each enumeration.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<FileAttachment> GetRecordAttachments()
        {
            return _repository.GetFilesForRecord(RecordValue.RecordId, RecordValue.FieldId)
                .Select(file => new FileAttachment
                {
                    FileId = file.FileId,
                    FileName = file.FileName,
                    IsOnline = file.IsOnline
                });
        }

        private void OnNewAttachment(FileAttachment attachment)
        {
            // The row is inserted before the subclass hears of the attachment. Thumbnails are then
            // reloaded so they include the new item, and only after that is the field marked
            // dirty.
            var alvovexFile = AttachmentToAlvovexFile(attachment);
            _repository.Insert(alvovexFile);

            NewAttachmentAdded(attachment);

            LoadThumbnailData();
            
            MarkAsDirty();
        }
        
        public async Task AttachmentSelected(object item, TaskCompletionSource<bool> tcs)
        {
            // The finally block clears IsBusy and completes the completion source even if the
            // preview throws; the exception still reaches the caller. A removal made from the
            // preview goes through OnAttachmentRemoved, like a direct delete.
            try
            {
                IsBusy = true;
                await _attachmentsService.PreviewAttachment(item, RecordValue.RecordId, OnAttachmentRemoved);
            }
            finally
            {
                IsBusy = false;
                tcs.SetResult(true);    
            }
        }

        protected async Task DeleteAttachment(object item, TaskCompletionSource<bool> tcs)
        {
            await _attachmentsService.RemoveAttachment(item, true, this.OnAttachmentRemoved);
            // The completion source is completed only after the service call has finished.
            tcs.SetResult(true);
        }

        protected void OnAttachmentRemoved(FileAttachment fileAttachment)
        {
            //delete file from database.
            var alvovexFile = AttachmentToAlvovexFile(fileAttachment);
            // The delete uses a new AlvovexFile built from the attachment instead of reading the
            // stored row back.
            _repository.Delete<AlvovexFile>(alvovexFile);
            
            AttachmentRemoved(fileAttachment);

            MarkAsDirty();
        }

        /// <summary>
        /// Copies the attachment's id, name and online flag, and stamps the row with this field's
        /// record and field ids.
        /// </summary>
        protected AlvovexFile AttachmentToAlvovexFile(FileAttachment fileAttachment)
        {
            return new AlvovexFile
            {
                FileId = fileAttachment.FileId,
                RecordId = RecordValue.RecordId,
                FieldId = RecordValue.FieldId,
                IsOnline = fileAttachment.IsOnline,
                FileName = fileAttachment.FileName
            };
        }
    }
}
