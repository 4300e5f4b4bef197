using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Utils;

namespace Roam.View.Pages.Fields
{
    /// <summary>
    /// Base of the field models. A model holds the value of one record value while it is edited;
    /// Save writes its database value back to the record value and the store.
    /// </summary>
    public abstract class BaseFieldModel : BaseModel, IValidatableModel
    {
        private bool _isDirty;
        private bool _showErrors;

        /// <summary>
        /// Raised after the field's value has been written back, so the form can re-check its
        /// conditions.
        /// </summary>
        public event EventHandler ValueSaved;

        public AlvovexRecordValue RecordValue { get; }

        public string FieldName => RecordValue.Field.Name;

        public string FieldIcon { get; }

        public int FieldIconSize { get; }

        /// <summary>
        /// Shown instead of the value of a field the user may not read.
        /// </summary>
        public string ReadOnlyMask => "******";

        public string FormDisplayValue => RecordValue.CanRead ? GetDisplayValue() : ReadOnlyMask;

        public bool IsMultiControlFieldChanged { get; set; }

        /// <summary>
        /// Set by the form page when it shows its record read-only.
        /// </summary>
        public bool IsReadOnlyMode { get; set; }

        public List<string> ServerValidationMessages { get; private set; } = new List<string>();

        protected BaseFieldModel(AlvovexRecordValue recordValue, string icon = null, int iconSize = 22)
        {
            RecordValue = recordValue;
            FieldIcon = icon;
            FieldIconSize = iconSize;
        }

        public abstract string GetDisplayValue();

        public abstract string GetDatabaseValue();

        public abstract bool ActiveInReadOnlyMode();

        public abstract void SetModelValueToEmpty();

        public virtual void SaveFieldValue()
        {
            Save();
        }

        public virtual void OnShow()
        {
        }

        /// <summary>
        /// Keeps the messages the server gave for this field of this record.
        /// </summary>
        public virtual void SetServerValidationMessages(IEnumerable<AlvovexRecordValidationError> serverValidationMessages)
        {
            ServerValidationMessages = serverValidationMessages
                .Where(v => v.FieldId == RecordValue.FieldId && v.TorbetecId == RecordValue.Record?.TorbetecId)
                .Select(v => v.Message)
                .ToList();
        }

        /// <summary>
        /// Writes the database value to the record value when it changed, then refreshes the
        /// validation state.
        /// </summary>
        public void Save()
        {
            var value = GetDatabaseValue();
            if (IsMultiControlFieldChanged || !string.Equals(RecordValue.Value, value, StringComparison.Ordinal))
            {
                IsMultiControlFieldChanged = false;
                RecordValue.Value = value;
                MarkAsDirty();
            }

            UpdateValidationStateAndDisplayErrors();
        }

        /// <summary>
        /// The shown value is refreshed even when no stored value changed, as with a value that was
        /// chosen automatically and never stored.
        /// </summary>
        public void ClearFieldValue()
        {
            SetModelValueToEmpty();
            Save();
            OnPropertyChanged(nameof(FormDisplayValue));
        }

        public bool ElementEditable()
        {
            return !IsReadOnlyMode
                   && RecordValue.CanWrite
                   && !RecordValue.Field.ReadOnly
                   && (RecordValue.Record?.IsEditable ?? false);
        }

        /// <summary>
        /// Files, subforms and the like keep no database value; their display value tells whether
        /// anything is there.
        /// </summary>
        public bool HasValue()
        {
            return GetDatabaseValue().HasValue() || GetDisplayValue().HasValue();
        }

        public bool HasServerValue()
        {
            return RecordValue.ServerValue.HasValue();
        }

        /// <summary>
        /// Flags the value as changed by the user and stores it; a stored record value of a
        /// transient record is never written.
        /// </summary>
        protected void MarkAsDirty()
        {
            _isDirty = true;
            RecordValue.Value = GetDatabaseValue();
            RecordValue.IsDirty = true;
            ServerValidationMessages.Clear();

            if (!(RecordValue is TransientRecordValue))
            {
                App.DB.InsertOrReplace(RecordValue);
            }

            OnPropertyChanged(nameof(FormDisplayValue));
            ValueSaved?.Invoke(this, EventArgs.Empty);
        }

        public bool IsRequired => RecordValue.Field.Required;

        public bool IsValid => !(IsRequired && ElementEditable() && !HasValue()) && !ServerValidationMessages.Any();

        public bool IsInvalid => !IsValid;

        public bool ShouldDisplayAsInvalid => IsInvalid && (_isDirty || _showErrors);

        public string ValidationMessage => ServerValidationMessages.Any()
            ? string.Join(Environment.NewLine, ServerValidationMessages)
            : IsInvalid ? AppResources.RequiredField : null;

        public void UpdateValidationStateAndDisplayErrors(bool ignoreDirtyFlag = false)
        {
            _showErrors |= ignoreDirtyFlag;
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(IsInvalid));
            OnPropertyChanged(nameof(ShouldDisplayAsInvalid));
            OnPropertyChanged(nameof(ValidationMessage));
        }
    }
}
