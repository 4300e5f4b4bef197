/*
 * Holds a time field's value as a nullable TimeSpan. It converts that value to and from the
 * four-digit 24-hour text stored for the record, and to a short-time string for display.
 */
using Roam.Data.Model;
using Roam.Utils;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Time
{
    public class TimeFieldModel : BaseFieldModel
    {
        public const string TimeDatabaseFormat = "HHmm";

        private TimeSpan? _timeValue;
        public TimeSpan? TimeValue
        {
            get { return _timeValue; }
            set
            {
                if (Nullable.Equals(TimeValue, value))
                {
                    return;
                }

                _timeValue = value;

                OnPropertyChanged();
            }
        }

        public TimeFieldModel(AlvovexRecordValue value): base(value, "\uE90F", 26)
        {
            SetObjectValue(value.Value);
        }

        public override string GetDisplayValue()
        {
            var fieldValue = RecordValue as TransientRecordValue;

            // A transient record with no time shows its fallback text. Otherwise the ticks become
            // a time on the first day so that the culture's short time pattern can format it.
            if (fieldValue != null
                && !TimeValue.HasValue)
            {
                return fieldValue.FallbackDisplayValue;
            }

            return TimeValue.HasValue ? new DateTime(TimeValue.Value.Ticks).ToString("t") : null;
        }

        public override string GetDatabaseValue()
        {
            // Seconds are dropped: 14:05:30 is stored as "1405".
            return !TimeValue.HasValue ? null : new DateTime(TimeValue.Value.Ticks).ToString(TimeDatabaseFormat);
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        public override void SetModelValueToEmpty()
        {
            SetObjectValue(null);
        }

        public void SetObjectValue(string value)
        {
            // Null or whitespace text clears the time.
            if (value.IsNullOrWhiteSpace())
            {
                TimeValue = null;
                return;
            }

            DateTime dateTime;
            // Parsing "0930" gives 09:30:00; text that fails to parse leaves TimeValue as it was,
            // which after construction means null.
            if (DateTime.TryParseExact(value, TimeDatabaseFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                TimeValue = new TimeSpan(dateTime.Hour, dateTime.Minute,dateTime.Second);
            }
        }
    }
}
