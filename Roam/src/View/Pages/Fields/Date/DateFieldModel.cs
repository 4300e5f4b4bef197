/*
 * Keeps a date field's value as a nullable DateTime and converts it between the stored "yyyyMMdd"
 * text and the displayed short date. The constructor parses the record's stored text;
 * GetDatabaseValue writes it back in the same invariant format, so a stored value survives the
 * round trip. A transient record with no date shows its fallback text instead.
 */
using System;
using System.Globalization;
using Roam.Data.Model;
using Roam.Services;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Date
{
    public class DateFieldModel : BaseFieldModel
    {
        private DateTime? _dateValue;
        
        /// <summary>
        /// For example, a stored "20240315" becomes 15 March 2024.
        /// </summary>
        public DateFieldModel(AlvovexRecordValue value ) : base(value, "\uE90E", 22)
        {
            SetDateValue(value.Value);
        }
        public DateTime? DateValue
        {
            get => _dateValue;
            set
            {
                if(Equals(DateValue, value))
                    return;

                _dateValue = value;
                OnPropertyChanged();
            }
        }
        public override string GetDisplayValue()
        {
            // A transient record with no parsed date falls back to its own display text; a normal
            // record with no date shows null.
            if (RecordValue is TransientRecordValue transientRecordValue && !DateValue.HasValue)
            {
                return transientRecordValue.FallbackDisplayValue;
            }
            return !DateValue.HasValue ? null : DateValue.Value.ToString("d");
        }

        public const string DateDatabaseFormat = "yyyyMMdd";
        
        public override string GetDatabaseValue()
        {
            return !DateValue.HasValue ? null : DateValue.Value.ToString(DateDatabaseFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Packs a date into one number: day in bits 0–4, month in bits 5–8, year in bits 9–24. For
        /// 2024-03-15: 15 | (3&lt;&lt;5 = 96) | (2024&lt;&lt;9 = 1036288) = 1036399. Values too
        /// large for their field are cut by the mask, so day 32 becomes 0.
        /// </summary>
        public static long EncodeValue(int year = 1900, int month = 1, int day = 1)
        {
            const long yearMask = 0b0001_1111_1111_1111_1110_0000_0000;
            const long monthMask = 0b0000_0000_0001_1110_0000;
            const long dayMask = 0b0000_0000_0000_0000_0001_1111;
            return (day & dayMask) | ((month << 5) & monthMask) | ((year << 9) & yearMask);
        }
        
        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }
        
        public override void SetModelValueToEmpty()
        {
            SetDateValue(null);
        }

        private void SetDateValue(string value)
        {
            if (value.IsNullOrWhiteSpace())
            {
                DateValue = null;
                return;
            }

            // Text that does not match the exact format leaves DateValue as it was, so bad input
            // neither throws nor clears the date.
            if (DateTime.TryParseExact(value, DateDatabaseFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedValue))
            {
                DateValue = parsedValue;
            }
        }
    }
}
