using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Roam.Infrastructure;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Fields;
using Roam.View.Pages.Fields.Subform;
using Serilog;

namespace Roam.View.Pages
{
    /// <summary>
    /// Model of the form page: the record's sections and field models, which of them are shown,
    /// and saving, submitting and discarding the record.
    /// </summary>
    public class FormModel : BaseModel
    {
        private readonly IRepository _repository;
        private readonly INavigationService _navigationService;
        private readonly IRecordUploadService _recordUploadService;
        private readonly ITransientRecordService _transientRecordService;
        private readonly HashSet<BaseFieldModel> _hiddenFields = new HashSet<BaseFieldModel>();

        public AlvovexForm Form { get; }

        public AlvovexRecord RecordData { get; private set; }

        public string Name => Form.Name;

        public bool IsReadOnly { get; }

        public bool IsNewRecord { get; }

        public IList<FormSectionModel> Sections { get; private set; }

        public IEnumerable<FormSectionModel> FilteredSections { get; private set; }

        public bool CanSave => !IsReadOnly && RecordData.IsEditable;

        /// <summary>
        /// Raised after sections or fields were shown or hidden.
        /// </summary>
        public event EventHandler VisibilityChanged;

        public FormModel(AlvovexForm form, AlvovexRecord record, bool isNewRecord, IEnumerable<AlvovexRecordValidationError> validationErrors, bool isReadOnly)
        {
            _repository = App.IocContainer.Resolve<IRepository>();
            _navigationService = App.IocContainer.Resolve<INavigationService>();
            _recordUploadService = App.IocContainer.Resolve<IRecordUploadService>();
            _transientRecordService = App.IocContainer.Resolve<ITransientRecordService>();

            Form = form;
            RecordData = record;
            RecordData.Form = RecordData.Form ?? form;
            if (RecordData.ParentRecord == null && RecordData.ParentId.HasValue())
            {
                RecordData.ParentRecord = _repository.GetAlvovexRecord(RecordData.ParentId);
            }
            IsNewRecord = isNewRecord;
            IsReadOnly = isReadOnly;

            // A new subform record is in progress until saved, so an abandoned one is cleaned up
            // and it is never taken for the form being edited.
            if (IsNewRecord && RecordData.IsLocalRecord)
            {
                RecordData.Status = (int)RecordStatus.InProgress;
                _repository.Update(RecordData);
            }

            BuildSections(validationErrors);
        }

        private void BuildSections(IEnumerable<AlvovexRecordValidationError> validationErrors)
        {
            Sections = Form.GetSections()
                .Select(s => new FormSectionModel(s, GetFieldModels(s).ToList()))
                .ToList();

            var errors = (validationErrors ?? (RecordData is TransientRecord ? null : _repository.GetRecordValidationErrors(RecordData)))?.ToList();
            foreach (var fieldModel in AllFields)
            {
                fieldModel.ValueSaved += OnValueSaved;
                if (errors != null && errors.Any())
                {
                    fieldModel.SetServerValidationMessages(errors);
                    fieldModel.UpdateValidationStateAndDisplayErrors(fieldModel.ServerValidationMessages.Any());
                }
            }

            UpdateVisibility();
        }

        /// <summary>
        /// A record opened from the server comes without its values; they are fetched with their
        /// security and page visibility, and the sections are built again. False when there was
        /// nothing to load.
        /// </summary>
        public async Task<bool> LoadRecordValues()
        {
            if (!(RecordData is TransientRecord transientRecord) || transientRecord.RecordValues.Any())
            {
                return false;
            }

            transientRecord.RecordValues = await _transientRecordService.GetRecordValues(transientRecord);
            BuildSections(null);
            return true;
        }

        /// <summary>
        /// Subform rows show the records added on their pages, so they are reloaded each time the
        /// form page appears again.
        /// </summary>
        public override void OnAppearing()
        {
            foreach (var subform in AllFields.OfType<SubformFieldModel>())
            {
                subform.Refresh();
            }
        }

        private IEnumerable<BaseFieldModel> AllFields => Sections.SelectMany(s => s.Fields);

        private IEnumerable<BaseFieldModel> VisibleFields => FilteredSections.SelectMany(s => s.Fields).Where(IsFieldVisible);

        /// <summary>
        /// Component fields of a location are kept by the location field, and hidden fields and
        /// subforms whose form is missing are left out.
        /// </summary>
        private IEnumerable<BaseFieldModel> GetFieldModels(AlvovexFormSection section)
        {
            foreach (var field in section.GetFields())
            {
                if (field.Hidden || !field.HasValidReference()
                    || field.FieldType == RoamFormFieldType.LocationLatitude
                    || field.FieldType == RoamFormFieldType.LocationLongitude
                    || field.FieldType == RoamFormFieldType.LocationAddress)
                {
                    continue;
                }

                var recordValue = RecordData.GetValueForField(field);
                if (recordValue == null) continue;

                recordValue.Record = recordValue.Record ?? RecordData;
                recordValue.Field = recordValue.Field ?? field;

                var fieldModel = recordValue.FieldHandler.FieldModel;
                fieldModel.IsReadOnlyMode = IsReadOnly;
                yield return fieldModel;
            }
        }

        public bool IsFieldVisible(BaseFieldModel fieldModel) => !_hiddenFields.Contains(fieldModel);

        /// <summary>
        /// Shows the sections whose visibility holds, and the fields of dynamic layouts only while
        /// a lookup value that names their layout is chosen.
        /// </summary>
        public void UpdateVisibility()
        {
            foreach (var section in Sections)
            {
                section.IsVisible = section.Section.IsVisible(RecordData);
            }
            FilteredSections = Sections.Where(s => s.IsVisible).ToList();

            var dynamicLayouts = SplitLayouts(Form.DynamicLayouts);
            var layoutsToShow = FilteredSections.SelectMany(s => s.Fields)
                .OfType<IDynamicRowVisibilityModel>()
                .SelectMany(m => SplitLayouts(m.GetLayoutsToShow()))
                .ToList();

            _hiddenFields.Clear();
            foreach (var fieldModel in AllFields)
            {
                var layoutId = fieldModel.RecordValue.Field.LayoutId;
                if (layoutId.HasValue() && dynamicLayouts.Contains(layoutId) && !layoutsToShow.Contains(layoutId))
                {
                    _hiddenFields.Add(fieldModel);
                }
            }

            VisibilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private static IList<string> SplitLayouts(string layouts)
        {
            return (layouts ?? string.Empty).Split(',').Select(l => l.Trim()).Where(l => l.HasValue()).ToList();
        }

        /// <summary>
        /// A saved value resets the fields that depend on it and can change what is shown.
        /// </summary>
        private void OnValueSaved(object sender, EventArgs e)
        {
            var fieldModel = (BaseFieldModel)sender;
            foreach (var childField in fieldModel.RecordValue.Field.GetDynamicChildFields())
            {
                ClearFormField(childField.UniqueId);
            }

            UpdateVisibility();
            foreach (var section in FilteredSections.Where(s => s.ValidationState != ValidationState.None))
            {
                section.UpdateValidationState(section.Fields.Where(IsFieldVisible));
            }
        }

        public void ClearFormField(string fieldUniqueId)
        {
            AllFields.FirstOrDefault(f => f.RecordValue.FieldId == fieldUniqueId)?.ClearFieldValue();
        }

        /// <summary>
        /// Shows every error of the visible fields; true when all of them are valid.
        /// </summary>
        public bool Validate()
        {
            foreach (var fieldModel in VisibleFields)
            {
                fieldModel.UpdateValidationStateAndDisplayErrors(true);
            }

            foreach (var section in FilteredSections)
            {
                section.UpdateValidationState(section.Fields.Where(IsFieldVisible));
            }

            return VisibleFields.All(f => f.IsValid);
        }

        /// <summary>
        /// Writes every field. A draft stays editable and the page closes. A submitted subform
        /// record is kept for its parent; a submitted record is queued and, when online, uploaded
        /// at once. A refused record stays open with the server's messages on its fields.
        /// </summary>
        public async Task SaveForm(TaskCompletionSource<bool> tcs, bool saveAsDraft)
        {
            try
            {
                if (!CanSave) return;

                foreach (var fieldModel in VisibleFields)
                {
                    fieldModel.SaveFieldValue();
                }

                if (saveAsDraft)
                {
                    if (RecordData.ParentId.HasValue())
                    {
                        SaveSubformRecord();
                    }
                    await _navigationService.PopModalAsync();
                    return;
                }

                if (!Validate())
                {
                    var firstInvalid = VisibleFields.First(f => f.IsInvalid);
                    await _navigationService.DisplayAlert(firstInvalid.FieldName, firstInvalid.ValidationMessage, AppResources.OK);
                    return;
                }

                if (RecordData.ParentId.HasValue())
                {
                    SaveSubformRecord();
                    await _navigationService.PopModalAsync();
                    return;
                }

                // A record from the server is kept on the device first, as an online record that
                // uploads only its changed values.
                if (RecordData is TransientRecord transientRecord)
                {
                    RecordData = await _transientRecordService.PersistTransientRecord(transientRecord);
                }

                RecordData.Status = (int)RecordStatus.SubmittedAwaitingUpload;
                _repository.Update(RecordData);

                if (await App.ConnectivityOn() && !await Upload())
                {
                    return;
                }

                await _navigationService.PopModalAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                tcs?.TrySetResult(true);
            }
        }

        private void SaveSubformRecord()
        {
            if (RecordData.IsLocalRecord)
            {
                RecordData.Status = (int)RecordStatus.SubmittedAwaitingUpload;
                _repository.Update(RecordData);
            }

            var parentRecord = RecordData.ParentRecord ?? _repository.GetAlvovexRecord(RecordData.ParentId);
            _repository.SetSubformRecordValueDirtyFlag(parentRecord, Form, true);
        }

        /// <summary>
        /// False when the record stays open: refused by the server validation, or not uploaded.
        /// </summary>
        private async Task<bool> Upload()
        {
            try
            {
                await _recordUploadService.Upload(RecordData, Form);
                return true;
            }
            catch (ValidationException)
            {
                RecordData.Status = (int)RecordStatus.Draft;
                _repository.Update(RecordData);

                var errors = _repository.GetRecordValidationErrors(RecordData).ToList();
                foreach (var fieldModel in AllFields)
                {
                    fieldModel.SetServerValidationMessages(errors);
                }
                Validate();

                await _navigationService.DisplayAlert(AppResources.Info, AppResources.RecordValidationFailed, AppResources.OK);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                await _navigationService.DisplayAlert(AppResources.Info, AppResources.RecordUploadFailure, AppResources.OK);
            }

            return false;
        }

        /// <summary>
        /// Closing a record that can be edited discards it once the user agrees; a saved subform
        /// record or an online record only drops its unsaved changes, and a record opened from the
        /// server, which is stored only when saved, has nothing to drop.
        /// </summary>
        public async Task Close(TaskCompletionSource<bool> tcs)
        {
            try
            {
                if (CanSave)
                {
                    if (!await _navigationService.DisplayAlert(AppResources.Info, AppResources.DiscardChangesQuestion, AppResources.Yes, AppResources.No))
                    {
                        return;
                    }

                    if (RecordData is TransientRecord)
                    {
                        // Nothing of it is stored on the device until it is saved.
                    }
                    else if (RecordData.IsOnlineRecord && RecordData.ParentId.HasValue())
                    {
                        _repository.RestoreOnlineRecord(RecordData);
                    }
                    else if (IsNewRecord || !RecordData.ParentId.HasValue())
                    {
                        _repository.DeleteSavedRecord(RecordData);
                    }
                }

                await _navigationService.PopModalAsync();
            }
            finally
            {
                tcs?.TrySetResult(true);
            }
        }
    }
}
