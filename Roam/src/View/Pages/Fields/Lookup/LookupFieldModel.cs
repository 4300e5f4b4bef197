/*
 * Holds the state of a lookup field: the lookup definition, its available values and the selected
 * value. The display and database strings come from the selection's Label and Value. Values are
 * loaded from App.DB, and for a transient record value they are topped up with its own lookup
 * data. A reload keeps the selection by its Value string rather than by object. The selection also
 * supplies the layouts to show for dynamic row visibility.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Roam.Data.Model;
using Xamarin.Forms;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Lookup
{
    public class LookupFieldModel : BaseFieldModel, IDynamicRowVisibilityModel
    {
        private IEnumerable<AlvovexLookupValue> _lookupValues;
        private AlvovexLookupValue _selectedValue;
        private AlvovexLookup _lookup;

        public IEnumerable<AlvovexLookupValue> LookupValues
        {
            get => _lookupValues;
            set
            {
                if (Equals(LookupValues, value)) return;

                _lookupValues = value;
                OnPropertyChanged(nameof(LookupValues));
            }
        }

        public AlvovexLookupValue SelectedValue
        {
            get => _selectedValue;
            set
            {
                if (Equals(_selectedValue, value)) return;

                _selectedValue = value;
                OnPropertyChanged(nameof(SelectedValue));
            }
        }

        public AlvovexLookup Lookup
        {
            get => _lookup;
            set
            {
                if (Equals(this._lookup, value)) return;

                this._lookup = value;
                // binding to DynamicLayouts so row visibility can be set
                OnPropertyChanged(nameof(DynamicLayouts));
                OnPropertyChanged(nameof(Lookup));
            }
        }

        public ICommand FocusCommand { get; }

        /// <summary>
        /// Loads the lookup and its values and restores the stored choice; the values are
        /// reloaded each time the picker takes focus.
        /// </summary>
        public LookupFieldModel(AlvovexRecordValue recordValue) : base(recordValue, null, 22)
        {
            // Lookup is set first so DynamicLayouts has a lookup to read, and the values must be
            // loaded before the selection is matched against them.
            Lookup = App.DB.GetLookup(recordValue.Field);
            LookupValues = GetLookupValues();
            // Matching is on the stored string; if the record has no value or no loaded value
            // matches, SelectedValue stays null.
            SelectedValue = LookupValues.FirstOrDefault(v => v.Value == recordValue.Value);
            FocusCommand = new Command(SetLookupValues);
        }

        private IEnumerable<AlvovexLookupValue> GetLookupValues()
        {
            // The stored value goes to the database query as a one-element array, or an empty
            // array when it has none.
            var values = RecordValue.Value.HasValue()
                ? new[] { RecordValue.Value }
                : new string[] { };
            var lookupValues = App.DB.GetLookupValues(RecordValue.Field, RecordValue.Record, values).ToList();
            
            if (RecordValue is TransientRecordValue transientRecordValue)
            {
                // Transient record values can have some temp/transient values. Make sure we show them here
                var transient = transientRecordValue.LookupData.Except(lookupValues, new AlvovexLookupValue.ValueComparer());
                // Only entries the comparer finds missing are appended; for example, database
                // values A and B plus transient data B and C give A, B, C.
                lookupValues.AddRange(transient);
            }

            return lookupValues;
        }

        public void SetLookupValues()
        {
            // The value string is kept because the reload returns new objects; the selection is
            // found again by value and becomes null if that value is no longer offered.
            var currentSelectedValue = SelectedValue?.Value;

            LookupValues = GetLookupValues();
            SelectedValue = LookupValues.FirstOrDefault(v => v.Value == currentSelectedValue);
        }

        public override void SetModelValueToEmpty()
        {
            SelectedValue = null;
        }

        public override string GetDisplayValue() => SelectedValue?.Label;

        public override string GetDatabaseValue() => SelectedValue?.Value;

        public override bool ActiveInReadOnlyMode() => false;

        public string DynamicLayouts => this.Lookup.DynamicLayouts ?? string.Empty;

        /// <summary>
        /// Returns an empty string, not null, when nothing is selected.
        /// </summary>
        public string GetLayoutsToShow() => SelectedValue?.LayoutsToShow ?? string.Empty;
    }
}
