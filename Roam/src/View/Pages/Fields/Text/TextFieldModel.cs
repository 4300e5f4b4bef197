/*
 * Keeps a text field's value and normalises each assignment to TextValue. Single-line fields lose
 * their line breaks, and text longer than the field's InputSize is refused once length capping is
 * active.
 */
using Roam.Data.Model;
using Roam.Utils;
using System;

namespace Roam.View.Pages.Fields.Text
{
    public class TextFieldModel : BaseFieldModel
    {
        private readonly int _inputSize;
        private bool _doCapLength;
        private string _textValue;

        public bool IsMemo { get; }

        /// <summary>
        /// Order matters here: _inputSize, _doCapLength and IsMemo must be set before TextValue,
        /// because its setter reads all three.
        /// </summary>
        public TextFieldModel(AlvovexRecordValue value): base(value, null, 22)
        {
            _inputSize = value.Field.InputSize ?? int.MaxValue;
            // Capping starts off when the stored value is already too long, so that value loads
            // unchanged. For example, with InputSize 10 a 12-character value leaves capping off.
            // It switches on once an assignment of 10 characters or fewer arrives, and after that
            // 11 characters are refused.
            _doCapLength = (value.Value?.Length ?? 0) <= _inputSize;

            IsMemo = value.Field.Type == (int)RoamFormFieldType.Memo;

            TextValue = value.Value;
        }

        public string TextValue
        {
            get { return _textValue; }
            set
            {
                if (string.Equals(_textValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (value == null)
                {
                    _textValue = null;

                    OnPropertyChanged();
                    return;
                }

                if (!IsMemo
                    && value.Contains(Environment.NewLine))
                {
                    // The platform newline sequence becomes a space, and trailing whitespace left
                    // behind is trimmed.
                    value = value.Replace(Environment.NewLine, " ").TrimEnd();
                }
                
                if (!_doCapLength || value.Length <= _inputSize)
                {
                    _textValue = value;
                }

                if (!_doCapLength && value.Length <= _inputSize)
                {
                    _doCapLength = true;
                }

                // This is raised even when the value was refused, so bound views read back the
                // unchanged text.
                OnPropertyChanged();
            }
        }

        public override string GetDisplayValue()
        {
            return TextValue;
        }

        public override string GetDatabaseValue()
        {
            return !TextValue.HasValue() ? null : TextValue;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public override void SetModelValueToEmpty()
        {
            TextValue = null;
        }
    }
}
