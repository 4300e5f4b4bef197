/*
 * Field model for a subform: it lists the parent record's child records under a referenced form,
 * adds new ones through a modal FormPage and opens existing ones read-only. The subform is looked
 * up by the field's Reference. Records come either from a transient value's SubformRecords or from
 * the subform's records for the parent record. Server validation errors are kept to flag child
 * records and to add a summary message. Refresh reloads Records only when the value is dirty,
 * while OnShow always reloads them.
 */
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;

namespace Roam.View.Pages.Fields.Subform
{
    public class SubformFieldModel : BaseFieldModel
    {
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;

        private IEnumerable<AlvovexRecordValidationError> _validationErrors;
        private object _objectValue;
        private IList<AlvovexRecord> _records;
        private IEnumerable<ActionButton> _actionButtons;

        public IEnumerable<AlvovexRecordValidationError> ValidationErrors
        {
            get { return _validationErrors; }
            private set
            {
                if (Equals(ValidationErrors, value)) return;
                _validationErrors = value;
                OnPropertyChanged();
            }
        }
        public AlvovexForm Subform { get; }

        public object ObjectValue
        {
            get { return _objectValue; }
            set
            {
                if (Equals(_objectValue, value)) return;
                _objectValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DisplayFooter is derived from Records, so its change is raised here too.
        /// </summary>
        public IList<AlvovexRecord> Records
        {
            get { return _records; }
            set
            {
                if (Equals(Records, value)) return;
                _records = value;
                OnPropertyChanged(nameof(DisplayFooter));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The footer is shown only for a non-null empty list. Null gives ?? true, negated to
        /// false. An empty list gives Any() false, so true. One record gives false.
        /// </summary>
        public bool DisplayFooter => !(Records?.Any() ?? true);

        public IEnumerable<ActionButton> ActionButtons
        {
            get { return _actionButtons; }
            set
            {
                if (Equals(ActionButtons, value)) return;
                _actionButtons = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddRecordCommand { get; }

        /// <summary>
        /// The getter always returns null, so the two-way list binding clears the selection after
        /// each tap and the same row can be tapped again. The setter opens the tapped record.
        /// </summary>
        public AlvovexRecord SelectedRecord
        {
            get { return null; }
            set
            {
                RecordSelected(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Subform must be resolved before GetSubformRecords uses it. AddRecordCommand must exist
        /// before SetActionButtons captures it.
        /// </summary>
        public SubformFieldModel(AlvovexRecordValue value, IRepository repository = null, INavigationService navigationService = null) : base(value)
        {
            _repository = repository ?? App.IocContainer.Resolve<IRepository>();
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            Subform = _repository.GetForm(value.Field.Reference);

            Records = GetSubformRecords();
            AddRecordCommand = new DebouncedCommand(AddRecord);
            SetActionButtons();
        }

        /// <summary>
        /// A new child record is created from the parent record and shown in an editable FormPage.
        /// The field is marked dirty and tcs completed once the push returns.
        /// </summary>
        private async void AddRecord(TaskCompletionSource<bool> tcs)
        {
            var newRecord = Subform.NewSubformRecord(RecordValue.Record);

            var formPage = new FormPage(Subform, newRecord, true);

            await _navigationService.PushModalAsync(formPage, false);
            MarkAsDirty();
            tcs.SetResult(true);
        }

        /// <summary>
        /// Only editable fields get the add button. Otherwise ActionButtons stays null.
        /// </summary>
        private void SetActionButtons()
        {
            if (!ElementEditable()) return;
            ActionButtons = new List<ActionButton>(new []   {
                        new ActionButton
                        {
                            Command = AddRecordCommand,
                            Icon = "\uE927",
                            IconSize=32
                        }
            });
        }

        /// <summary>
        /// Transient records get their Form set but no validation flags. A stored record is flagged
        /// when any error's HierarchyPath contains its Id, and null paths count as no match. Flags
        /// apply only on loads after ValidationErrors is set, not on the one in the constructor.
        /// </summary>
        private IList<AlvovexRecord> GetSubformRecords()
        {
            if (this.RecordValue is TransientRecordValue transientRecordValue)
            {
                var subformRecords = transientRecordValue.SubformRecords.ToList();
                subformRecords.ForEach(s => s.Form = Subform);
                return subformRecords;
            }

            var records = Subform.GetSubformRecords(RecordValue.Record);

            if (ValidationErrors != null)
            {
                foreach (var subformRecord in records)
                {
                    subformRecord.HasValidationErrors = ValidationErrors.Any(v => v.HierarchyPath?.Contains(subformRecord.Id) ?? false);
                }
            }

            return records;
        }

        /// <summary>
        /// The null this setter receives when the selection is cleared is ignored. A real record
        /// opens read-only with the current validation errors.
        /// </summary>
        private async void RecordSelected(AlvovexRecord selectedRecord)
        {
            if (selectedRecord == null) return;

            var formPage = new FormPage(Subform, selectedRecord, isReadOnly: true, validationErrors: ValidationErrors);

            await _navigationService.PushModalAsync(formPage, false);
        }

        /// <summary>
        /// A null or zero count gives null. Three records give RecordsAttached formatted with 3.
        /// </summary>
        public override string GetDisplayValue()
        {
            int? count = Records?.Count;

            if (!(count > 0))
            {
                return null;
            }

            return string.Format(AppResources.RecordsAttached, count);
        }

        public override string GetDatabaseValue()
        {
            return null;
        }

        /// <summary>
        /// The errors are stored for later record flagging. For RecordId "r1" and Reference "F" the
        /// key is "r1/F", and any error path containing it adds one summary message. Existing
        /// Records are not reflagged until the next load.
        /// </summary>
        public override void SetServerValidationMessages(IEnumerable<AlvovexRecordValidationError> serverValidationMessages)
        {
            base.SetServerValidationMessages(serverValidationMessages);

            ValidationErrors = serverValidationMessages;
            var hierarchyKey = $"{RecordValue.RecordId}/{RecordValue.Field.Reference}";

            if (ValidationErrors.Any(v => v.HierarchyPath?.Contains(hierarchyKey) ?? false))
            {
                ServerValidationMessages.Add(AppResources.SubformValidationErrors);
            }
        }

        /// <summary>
        /// A null Records makes the lifted comparison false, so only a field with at least one
        /// record is active.
        /// </summary>
        public override bool ActiveInReadOnlyMode()
        {
            return Records?.Count > 0;
        }

        /// <summary>
        /// Only ObjectValue is reset. Child records are removed separately by DeleteRecords.
        /// </summary>
        public override void SetModelValueToEmpty()
        {
            ObjectValue = null;
        }

        public void Refresh()
        {
            // The stored dirty flag is read only while the local one is false, so a locally set
            // true is never overwritten; a value not stored yet is clean. Records are reloaded
            // only when dirty.
            if (!RecordValue.IsDirty)
            {
                var recordValueById = _repository.GetRecordValueById(RecordValue.Id);
                RecordValue.IsDirty = recordValueById?.IsDirty ?? false;
            }

            if (RecordValue.IsDirty)
            {
                Records = GetSubformRecords();
                // These notifications make bindings re-read the display text and the record value
                // after the reload.
                OnPropertyChanged(nameof(FormDisplayValue));
                OnPropertyChanged(nameof(RecordValue));
            }
        }

        public override void OnShow()
        {
            base.OnShow();
            // This reload is unconditional, so records shown after server validation carry their
            // error flags.
            Records = GetSubformRecords();
        }

        public override void SaveFieldValue()
        {
            return;
        }

        /// <summary>
        /// Online records are restored and local ones deleted. Records itself is not reassigned
        /// here, so the list keeps its old items until the next reload.
        /// </summary>
        public void DeleteRecords()
        {
            foreach (var record in Records)
            {
                if (record.IsOnlineRecord)
                {
                    _repository.RestoreOnlineRecord(record);
                }
                else
                {
                    _repository.DeleteSavedRecord(record);
                }
            }
            MarkAsDirty();
        }
    }
}
