/*
 * Keeps the list of choices for a lookup field together with which of them are selected.
 * LoadValues runs at construction and on each OnShow: it parses the stored value, fetches the
 * choices from the database or the transient record value, and marks the stored ones selected.
 * ToggleValue changes the selection in memory only. GetDisplayValue reads the selection back in
 * list order, and GetDatabaseValue reads it back sorted.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Utils;

namespace Roam.View.Pages.Fields.MultiLookup
{
    /// <summary>
    /// Lookup fields picked from a list page: several lookup values ("|a|;|b|"), or one or several
    /// reference records of a component list ("id1;id2"). Reference records are shown as lookup
    /// values whose Value is the record's UniqueId.
    /// </summary>
    public class MultiLookupFieldModel : BaseFieldModel
    {
        private readonly bool _isComponentLookup;

        public bool IsMultiple { get; }

        public IEnumerable<AlvovexLookupValue> LookupValues { get; private set; }

        public MultiLookupFieldModel(AlvovexRecordValue recordValue) : base(recordValue, "\uE915", 22)
        {
            var type = recordValue.Field.FieldType;
            _isComponentLookup = type == RoamFormFieldType.ComponentLookup || type == RoamFormFieldType.MultiComponentLookup;
            // Every type except ComponentLookup allows several choices, so a plain lookup counts
            // as multiple too; ComponentLookup alone is a component lookup with a single choice.
            IsMultiple = type != RoamFormFieldType.ComponentLookup;

            LoadValues();
        }

        /// <summary>
        /// Reloads the values with the stored choice selected, dropping choices left unsaved.
        /// </summary>
        private void LoadValues()
        {
            // Splits on ';', trims bar characters from both ends of each part and drops empty
            // parts. "|a|;|b|" gives a and b, "id1;id2" gives id1 and id2, and a null value gives
            // no selection.
            var selected = (RecordValue.Value ?? string.Empty)
                .Split(';')
                .Select(v => v.Trim('|'))
                .Where(v => v.HasValue())
                .ToArray();

            var values = _isComponentLookup ? GetReferenceValues(selected) : GetLookupValues(selected);
            foreach (var value in values)
            {
                // Selection is an exact match on Value, so any value missing from the stored text
                // ends up unselected.
                value.IsSelected = selected.Contains(value.Value);
            }

            LookupValues = values;
            OnPropertyChanged(nameof(FormDisplayValue));
        }

        private List<AlvovexLookupValue> GetLookupValues(string[] selected)
        {
            var values = App.DB.GetLookupValues(RecordValue.Field, RecordValue.Record, selected).ToList();
            if (RecordValue is TransientRecordValue transientRecordValue)
            {
                // Choices carried by a transient record value are added only where the value
                // comparer finds no equal database entry, so on a duplicate the database entry is
                // kept.
                values.AddRange(transientRecordValue.LookupData.Except(values, new AlvovexLookupValue.ValueComparer()));
            }

            return values;
        }

        private List<AlvovexLookupValue> GetReferenceValues(string[] selected)
        {
            // Stored records come first, then all referential data. Distinct keeps the first
            // occurrence, so with B stored and A, B, C available the list is B, A, C with OrderNo
            // 0, 1, 2.
            var records = RecordValue is TransientRecordValue transientRecordValue
                ? transientRecordValue.ReferenceData.ToList()
                : App.DB.GetSelectedReferentialData(RecordValue.Field, selected, RecordValue.RecordId)
                    .Concat(App.DB.GetReferentialData(RecordValue.RecordId, RecordValue.Field, null))
                    .ToList();

            return records
                .Distinct(AlvovexRefDataRecord.Comparer)
                .Select((r, index) => new AlvovexLookupValue { Id = r.UniqueId, Value = r.UniqueId, Label = r.DisplayValue, OrderNo = index })
                .ToList();
        }

        /// <summary>
        /// Picks or drops a value; a single-choice field keeps only the last one picked.
        /// </summary>
        public void ToggleValue(AlvovexLookupValue value)
        {
            // On a single-choice field, picking an unselected value first clears all the others.
            // Tapping the selected value only drops it, so the field can become empty.
            if (!IsMultiple && !value.IsSelected)
            {
                foreach (var other in LookupValues)
                {
                    other.IsSelected = false;
                }
            }

            value.IsSelected = !value.IsSelected;
        }

        private IEnumerable<AlvovexLookupValue> SelectedValues => LookupValues.Where(v => v.IsSelected);

        public override string GetDisplayValue()
        {
            var labels = SelectedValues.OrderBy(v => v.OrderNo).Select(v => v.Label).ToList();
            return labels.Any() ? string.Join(", ", labels) : null;
        }

        public override string GetDatabaseValue()
        {
            // Values are sorted with the default string comparer, so the stored text does not
            // depend on pick order. Picking b then a stores "|a|;|b|", or "a;b" for component
            // lookups; no selection stores null.
            var values = SelectedValues.Select(v => v.Value).OrderBy(v => v)
                .Select(v => _isComponentLookup ? v : $"|{v}|")
                .ToList();
            return values.Any() ? string.Join(";", values) : null;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        /// <summary>
        /// Clears the selection in memory only; nothing is written here.
        /// </summary>
        public override void SetModelValueToEmpty()
        {
            foreach (var value in LookupValues)
            {
                value.IsSelected = false;
            }
        }

        public override void OnShow()
        {
            LoadValues();
        }
    }
}
