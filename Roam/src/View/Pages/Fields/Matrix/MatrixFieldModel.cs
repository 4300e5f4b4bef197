/*
 * Models a matrix field whose result is picked by choosing one value on a column axis and one on a
 * row axis of the matrix the field references. The axes, their values and the results all come
 * from App.DB. Changing either selection recomputes MatrixValue through UpdateMatrixValue, which
 * also flags the field as changed. MatrixValue supplies the display and database values. The
 * constructor restores both selections from the stored result and then clears the changed flag.
 */
using Roam.Data.Model;
using System.Collections.Generic;
using System.Linq;

namespace Roam.View.Pages.Fields.Matrix
{
    public class MatrixFieldModel : BaseFieldModel
    {
        private AlvovexMatrixValue _selectedColumnValue;
        private AlvovexMatrixValue _selectedRowValue;

        public MatrixFieldModel(AlvovexRecordValue recordValue)
            : base(recordValue, null, 22)
        {
            var matrix = RecordValue.Field.Reference;

            // Axis index 0 serves as the column axis and index 1 as the row axis.
            ColumnAxis = App.DB.GetMatrixAxis(matrix, 0);
            ColumnValues = App.DB.GetAxisValues(ColumnAxis);

            RowAxis = App.DB.GetMatrixAxis(matrix, 1);
            RowValues = App.DB.GetAxisValues(RowAxis);

            // The stored record value is resolved to a result whose RowValue and ColumnValue
            // strings are then matched against the loaded axis values.
            var matrixValue = App.DB.GetMatrixResult(recordValue.Value);

            if (matrixValue != null)
            {
                // Setting the row first leaves MatrixValue null because the column is still unset.
                // Setting the column then looks up GetMatrixResult for the pair, so MatrixValue is
                // recomputed from the two selections rather than taken from matrixValue directly.
                SelectedRowValue = RowValues?.FirstOrDefault(r => r.Value == matrixValue.RowValue);
                SelectedColumnValue = ColumnValues?.FirstOrDefault(c => c.Value == matrixValue.ColumnValue);
            }

            // initialise the MultiControlField to false as setting the SelectedColumnValue 
            // and SelectedRowValue will change the IsMultiControlFieldChanged to true
            IsMultiControlFieldChanged = false;
        }

        public AlvovexMatrixAxis ColumnAxis
        {
            get => _columnAxis;
            set
            {
                if (Equals(_columnAxis, value)) return;

                _columnAxis = value;
                // ColumnLabel and ResultInfo are derived from the axis, so their listeners are
                // notified along with ColumnAxis itself; RowAxis does the same for RowLabel.
                OnPropertyChanged(nameof(ColumnLabel));
                OnPropertyChanged(nameof(ResultInfo));
                OnPropertyChanged(nameof(ColumnAxis));
            }
        }

        public string ColumnLabel => ColumnAxis?.Name;
        private AlvovexMatrixAxis _columnAxis;

        public IList<AlvovexMatrixValue> ColumnValues
        {
            get => _columnValues;
            set
            {
                if (Equals(ColumnValues, value)) return;

                _columnValues = value;
                OnPropertyChanged(nameof(ColumnValues));
            }
        }
        private IList<AlvovexMatrixValue> _columnValues;

        public AlvovexMatrixValue SelectedColumnValue
        {
            get => _selectedColumnValue;
            set
            {
                if (Equals(_selectedColumnValue, value)) return;

                _selectedColumnValue = value;
                // These notifications go out before UpdateMatrixValue runs; if that changes
                // MatrixValue, its setter notifies MatrixValue and ResultInfo again with the new
                // result.
                OnPropertyChanged(nameof(MatrixValue));
                OnPropertyChanged(nameof(ResultInfo));
                OnPropertyChanged(nameof(ReadOnlyColumnValue));
                OnPropertyChanged(nameof(SelectedColumnValue));
                UpdateMatrixValue();
            }
        }

        public AlvovexMatrixAxis RowAxis
        {
            get => _rowAxis;
            set
            {
                if (Equals(_rowAxis, value)) return;

                _rowAxis = value;
                OnPropertyChanged(nameof(RowLabel));
                OnPropertyChanged(nameof(ResultInfo));
                OnPropertyChanged(nameof(RowAxis));
            }
        }

        public string RowLabel => RowAxis?.Name;
        private AlvovexMatrixAxis _rowAxis;

        public IList<AlvovexMatrixValue> RowValues
        {
            get => _rowValues;
            set
            {
                if (Equals(RowValues, value)) return;

                _rowValues = value;
                OnPropertyChanged(nameof(RowValues));
            }
        }
        private IList<AlvovexMatrixValue> _rowValues;


        public AlvovexMatrixValue SelectedRowValue
        {
            get => _selectedRowValue;
            set
            {
                if (Equals(_selectedRowValue, value)) return;

                _selectedRowValue = value;
                OnPropertyChanged(nameof(MatrixValue));
                OnPropertyChanged(nameof(ResultInfo));
                OnPropertyChanged(nameof(ReadOnlyRowValue));
                OnPropertyChanged(nameof(SelectedRowValue));
                UpdateMatrixValue();
            }
        }

        /// <summary>
        /// When the record value cannot be read, ReadOnlyMask is shown in place of the label, for
        /// both row and column.
        /// </summary>
        public string ReadOnlyRowValue => RecordValue.CanRead ? SelectedRowValue?.Label : ReadOnlyMask;
        public string ReadOnlyColumnValue => RecordValue.CanRead ? SelectedColumnValue?.Label : ReadOnlyMask;

        public AlvovexMatrixResult MatrixValue
        {
            get => _matrixValue;
            set
            {
                if (Equals(_matrixValue, value)) return;

                _matrixValue = value;
                OnPropertyChanged(nameof(ResultInfo));
                OnPropertyChanged(nameof(MatrixValue));
            }
        }
        private AlvovexMatrixResult _matrixValue;

        /// <summary>
        /// With no result, the prompt is formatted from both axis names, so ColumnAxis and RowAxis
        /// must be set whenever MatrixValue is null.
        /// </summary>
        public string ResultInfo => MatrixValue != null ? GetDisplayValue() : string.Format(AppResources.MatrixResultInfo, ColumnAxis.Name, RowAxis.Name);

        public override string GetDisplayValue()
        {
            // A transient record value with no result yet falls back to its own display text
            // instead of returning null.
            if (RecordValue is TransientRecordValue transientRecordValue && MatrixValue == null)
            {
                return transientRecordValue.FallbackDisplayValue;
            }

            return MatrixValue?.Label;
        }

        public override string GetDatabaseValue() => MatrixValue?.Value;

        /// <summary>
        /// The field is active in read-only mode only when a result exists.
        /// </summary>
        public override bool ActiveInReadOnlyMode() => MatrixValue != null;

        public override void SetModelValueToEmpty()
        {
            // Clearing the column makes UpdateMatrixValue set MatrixValue to null and mark the
            // field as changed, so an emptied field counts as modified.
            SelectedColumnValue = null;
            SelectedRowValue = null;
            MatrixValue = null;
        }

        private void UpdateMatrixValue()
        {
            // The flag is raised on every selection change, including ones that leave MatrixValue
            // null.
            IsMultiControlFieldChanged = true;

            // Both selections are needed; for example, a column chosen with no row gives a null
            // MatrixValue rather than a partial lookup.
            if (SelectedColumnValue == null || SelectedRowValue == null)
            {
                MatrixValue = null;
                return;
            }

            MatrixValue = App.DB.GetMatrixResult(SelectedColumnValue.Value, SelectedRowValue.Value);
        }
    }
}
