using System.Globalization;
using Roam.Data.Model;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Number
{
    /// <summary>
    /// Integer and decimal fields: text that does not parse as the field's number type is refused
    /// and the last valid value kept.
    /// </summary>
    public class NumberFieldModel : BaseFieldModel
    {
        private string _numberValue;

        public NumberFieldModel(AlvovexRecordValue recordValue) : base(recordValue, null, 22)
        {
            NumberValue = recordValue.Value;
        }

        public string NumberValue
        {
            get => _numberValue;
            set
            {
                if (value.IsNullOrWhiteSpace())
                {
                    _numberValue = null;
                }
                else if (IsNumber(value))
                {
                    _numberValue = value.Trim();
                }

                // Raised for refused text too, so the bound entry shows the kept value again.
                OnPropertyChanged();
            }
        }

        private bool IsNumber(string value)
        {
            return RecordValue.Field.FieldType == RoamFormFieldType.Integer
                ? long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
                : double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        public override string GetDisplayValue()
        {
            return NumberValue;
        }

        public override string GetDatabaseValue()
        {
            return NumberValue;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public override void SetModelValueToEmpty()
        {
            NumberValue = null;
        }
    }
}
