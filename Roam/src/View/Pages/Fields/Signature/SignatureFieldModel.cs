/*
 * Manages a signature field's attachment: loading the existing one, letting the user capture or
 * clear it on SignatureFieldPage, and keeping the repository's file rows and photo files in step.
 * Construction resolves any missing services from the app container, wires SignCommand and then
 * loads the current signature. The page receives OnSave and OnClear callbacks. Saving replaces any
 * old file with a new one under a fresh id. Clearing deletes the file after the user confirms and
 * then closes the page. Both paths mark the field dirty and call Save, and the field's stored
 * value is the attachment's FileId.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;
using Serilog;

namespace Roam.View.Pages.Fields.Signature
{
    public class SignatureFieldModel : BaseFieldModel
    {
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        private readonly ITransientRecordService _transientRecordService;
        private ICommand _signCommand;
        private FileAttachment _signature;

        public ICommand SignCommand
        {
            get { return _signCommand; }
            set
            {
                if (Equals(_signCommand, value)) return;
                _signCommand = value;
                OnPropertyChanged();
            }
        }

        public FileAttachment Signature
        {
            get { return _signature; }
            set
            {
                if (Equals(_signature, value)) return;
                _signature = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any service left null is resolved from App.IocContainer, so callers can inject
        /// substitutes or rely on the container.
        /// </summary>
        public SignatureFieldModel(AlvovexRecordValue recordValue,
            ITransientRecordService transientRecordService = null,
            IRepository repository = null,
            INavigationService navigationService = null)
            : base(recordValue)
        {
            _transientRecordService = transientRecordService ?? App.IocContainer.Resolve<ITransientRecordService>();
            _repository = repository ?? App.IocContainer.Resolve<IRepository>();
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            // DebouncedCommand hands OnSign a TaskCompletionSource, and OnSign must complete it on
            // every path.
            SignCommand = new DebouncedCommand(OnSign);

            // This runs last because loading needs _repository and _transientRecordService already
            // assigned.
            LoadSignature();
        }

        /// <summary>
        /// Does nothing, so resetting the field leaves the signature and its file in place.
        /// </summary>
        public override void SetModelValueToEmpty()
        {
            return;
        }


        public override string GetDisplayValue()
        {
            return null;
        }

        /// <summary>
        /// Returns the current attachment's FileId, or null when no signature is set.
        /// </summary>
        public override string GetDatabaseValue()
        {
            return this.Signature?.FileId;
        }

        /// <summary>
        /// Reports the field as inactive in read-only mode whether or not a signature exists.
        /// </summary>
        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        /// <summary>
        /// Builds the repository row from the attachment's FileId plus this value's RecordId and
        /// FieldId. Insert and Delete both use this shape, so the same ids identify the row.
        /// </summary>
        private AlvovexFile AttachmentToAlvovexFile(FileAttachment fileAttachment)
        {
            return new AlvovexFile
            {
                FileId = fileAttachment.FileId,
                RecordId = this.RecordValue.RecordId,
                FieldId = this.RecordValue.FieldId,
                IsOnline = fileAttachment.IsOnline,
                FileName = fileAttachment.FileName
            };
        }

        /// <summary>
        /// Runs from the page's clear button. After a confirmed clear it deletes the file and
        /// saves. The finally pops the modal in every case, including a non-editable field, a
        /// declined prompt or an exception, so the signing page always closes.
        /// </summary>
        private async Task OnClear()
        {
            try
            {
                if (!ElementEditable()) return;

                var clearConfirmed = await _navigationService.DisplayAlert(AppResources.Clear,
                    AppResources.FieldClearConfirmation, AppResources.Yes, AppResources.No);

                if (clearConfirmed)
                {
                    ClearSignature();
                    Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                await _navigationService.PopModalAsync();
            }
        }

        /// <summary>
        /// When the field is not editable no page is pushed. The configuration callback hands the
        /// page this model's OnSave and OnClear, and tcs is completed once the push returns.
        /// </summary>
        private async void OnSign(TaskCompletionSource<bool> tcs)
        {
            if (!ElementEditable())
            {
                tcs.SetResult(true);
                return;
            }

            await _navigationService.PushModalPageAsync<SignatureFieldPage>(page =>
                {
                    page.OnSave = OnSave;
                    page.OnClear = OnClear;
                }
            );

            tcs.SetResult(true);
        }

        /// <summary>
        /// A null byte array leaves the signature unchanged, because SetSignature ignores it, but
        /// Save still runs.
        /// </summary>
        private void OnSave(byte[] signature)
        {
            SetSignature(signature);
            Save();
        }

        /// <summary>
        /// Any old file is removed first, so the field holds at most one attachment. The new
        /// attachment keeps the raw bytes in Data, so LoadSignatureData would not reload them. Its
        /// name, signature.jpg, matches the JPEG that the page exports.
        /// </summary>
        private void SetSignature(byte[] signatureData)
        {
            if (signatureData == null) return;
            ClearSignature();

            var signatureFileId = Guid.NewGuid().ToString();
            _repository.ResizePhotoAndCreateThumbnail(signatureData, signatureFileId);

            Signature = new FileAttachment { FileId = signatureFileId, IsOnline = false, Data = signatureData, FileName = "signature.jpg" };

            var alvovexFile = AttachmentToAlvovexFile(Signature);
            _repository.Insert(alvovexFile);
            MarkAsDirty();
        }

        /// <summary>
        /// With no signature this does nothing. Otherwise it removes the row and photo files and
        /// then sets Signature to null, which switches the cell to the placeholder.
        /// </summary>
        private void ClearSignature()
        {
            if (Signature == null) return;

            var existingFile = AttachmentToAlvovexFile(Signature);
            _repository.Delete(existingFile);
            _repository.DeletePhotoFiles(Signature.FileId);
            this.Signature = null;
            MarkAsDirty();
        }

        /// <summary>
        /// Only the first attachment is used. Repository files are mapped without Data, so
        /// LoadSignatureData fills it in afterwards.
        /// </summary>
        private void LoadSignature()
        {
            if (this.RecordValue is TransientRecordValue transientRecordValue)
            {
                Signature = transientRecordValue.FileAttachments.FirstOrDefault();
            }
            else
            {
                var files = _repository.GetFilesForRecord(RecordValue.RecordId, RecordValue.FieldId)
                    .Select(p => new FileAttachment { FileId = p.FileId, IsOnline = p.IsOnline, FileName = p.FileName });

                Signature = files.FirstOrDefault();
            }

            LoadSignatureData();
        }

        /// <summary>
        /// Called from the constructor without being awaited, so Data may arrive after the model is
        /// built. Online images come from the service, and local ones come from local storage. A
        /// failed load is logged and leaves Data empty.
        /// </summary>
        private async void LoadSignatureData()
        {
            if (Signature == null) return;

            // Loading is skipped when Data is already set.
            if (Signature.Data == null)
            {
                try
                {
                    Signature.Data = Signature.IsOnline
                        ? await _transientRecordService.GetImage(Signature.FileId, isThumbnail: false)
                        : _repository.LoadPhotoData(Signature.FileId, thumbnail: false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Left empty: the signature reaches storage through the Insert and Delete calls in
        /// SetSignature and ClearSignature.
        /// </summary>
        public override void SaveFieldValue()
        {
        }

    }
}
