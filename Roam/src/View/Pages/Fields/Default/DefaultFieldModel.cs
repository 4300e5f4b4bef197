/*
 * Holds a field's raw text value and uses that same string as both the display value and the
 * database value, with no parsing or formatting.
 */
using System;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Default
{
    public class DefaultFieldModel : BaseFieldModel
    {
        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                // Ordinal comparison means a change of letter case counts as a new value and
                // raises a notification.
                if (string.Equals(_value, value, StringComparison.Ordinal))
                    return;

                _value = value;
                OnPropertyChanged();
            }
        }
        
        public DefaultFieldModel(AlvovexRecordValue recordValue ) : base(recordValue, null, 22)
        {
            // Copies the stored text as-is; a null record value leaves the model empty.
            Value = recordValue.Value;
        }
        
        public override void SetModelValueToEmpty()
        {
            Value = null;
        }

        public override string GetDisplayValue()
        {
            return Value;
        }

        public override string GetDatabaseValue()
        {
            return Value;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }
    }
}
