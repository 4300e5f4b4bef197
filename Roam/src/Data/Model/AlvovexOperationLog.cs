/*
 * Stores one log entry per row, with two display-only properties that are not saved.
 */
using System;
using Roam.Utils;
using SQLite;
using Xamarin.Forms;
namespace Roam.Data.Model
{
    public class AlvovexOperationLog
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public DateTime Timestamp { get; set; }

        public OperationLogLevel Level { get; set; }

        public string Info { get; set; }

        public string Exception { get; set; }

        public string StackTrace { get; set; }

        /// <summary>
        /// Entries with any exception text show in red, and all others use the default colour.
        /// </summary>
        [Ignore]
        public Color TextColor => Exception.IsNullOrWhiteSpace()
            ? Color.Default
            : Color.Red;

        [Ignore]
        public string TimestampInfo
        {
            get
            {
                // A Utc timestamp is converted to local time, while a Local or Unspecified one is
                // treated as local and left as it is. The "g" format gives the current culture's
                // short date and short time.
                var localDateTime = TimeZoneInfo.ConvertTime(Timestamp, TimeZoneInfo.Local);
                return localDateTime.ToString("g");
            }
        }
    }
}
