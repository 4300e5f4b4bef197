/*
 * Holds a record whose values live in memory rather than in stored rows, raising change
 * notifications so bound views refresh its summary and editability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Views.Infrastructure;

namespace Roam.Data.Model
{
    public class TransientRecord : AlvovexRecord
    {
        private ICollection<TransientRecordValue> recordValues = new List<TransientRecordValue>();
        public ICollection<TransientRecordValue> RecordValues
        {
            get => this.recordValues;
            set
            {
                // Replacing the collection also notifies HasAtLeastOneEditableField, because that
                // property is computed from it.
                if (Equals(this.RecordValues, value))
                {
                    return;
                }

                this.recordValues = value;
                this.OnPropertyChanged(nameof(this.HasAtLeastOneEditableField));
                this.OnPropertyChanged(nameof(this.RecordValues));
            }
        }

        private string displayValue;

        public string DisplayValue
        {
            get => this.displayValue;
            set
            {
                // An ordinal comparison skips identical text; SummaryInfo is notified too because
                // it returns this value.
                if (string.Equals(this.displayValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.displayValue = value;
                this.OnPropertyChanged(nameof(this.SummaryInfo));
                this.OnPropertyChanged(nameof(this.DisplayValue));
            }
        }

        public override string SummaryInfo { get => this.DisplayValue; }

        /// <summary>
        /// Matches FieldId against the field's UniqueId and returns the first hit, or null when the
        /// record has no value for that field.
        /// </summary>
        public override AlvovexRecordValue GetValueForField(AlvovexFormField field)
        {
            return this.RecordValues.FirstOrDefault(rv => rv.FieldId == field.UniqueId);
        }

        /// <summary>
        /// Editable when at least one of its values may be written.
        /// </summary>
        public override bool IsEditable => this.HasAtLeastOneEditableField;

        /// <summary>
        /// Evaluated on each read, so an empty collection gives false.
        /// </summary>
        public bool HasAtLeastOneEditableField => this.RecordValues.Any(rv => rv.CanWrite);
    }
}
