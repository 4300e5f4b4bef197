/*
 * Loads the three component values of a location field at construction and parses their latitude
 * and longitude into PinPosition. A tap runs CapturePosition through a debounced command. It reads
 * the device location, writes the latitude, longitude and address back to the components, then
 * calls Save. Display and database values are worked out from PinPosition and Address alone, so
 * the components are read only in the constructor.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data.Model;
using Roam.Utils;
using Roam.View.Pages.LocationAware;
using Serilog;
using Xamarin.Forms.Maps;

namespace Roam.View.Pages.Fields.Location
{
    /// <summary>
    /// Location field: its latitude, longitude and address are kept in the component fields that
    /// refer to it; the field itself stores "1" once a position is set. A tap takes the device's
    /// current position.
    /// </summary>
    public class LocationFieldModel : BaseFieldModel
    {
        /// <summary>
        /// Each of these may be null when the form has no related component field or the record
        /// value has no record; every write skips a null component.
        /// </summary>
        private readonly AlvovexRecordValue _latitude;
        private readonly AlvovexRecordValue _longitude;
        private readonly AlvovexRecordValue _address;

        public string Address { get; set; }

        public Position? PinPosition { get; set; }

        public ICommand TappedCommand { get; }

        public LocationFieldModel(AlvovexRecordValue recordValue) : base(recordValue, null, 22)
        {
            _latitude = GetComponentValue(RoamFormFieldType.LocationLatitude);
            _longitude = GetComponentValue(RoamFormFieldType.LocationLongitude);
            _address = GetComponentValue(RoamFormFieldType.LocationAddress);

            Address = _address?.Value;
            // Both coordinates must parse with the invariant culture, so "52.1" is read the same
            // on any device locale; if either is missing or fails to parse, PinPosition stays
            // null.
            if (double.TryParse(_latitude?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(_longitude?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                PinPosition = new Position(latitude, longitude);
            }

            // The debounced command hands in a completion source, and setting its result after the
            // capture tells the command that the work has finished.
            TappedCommand = new DebouncedCommand(async tcs =>
            {
                await CapturePosition();
                tcs.SetResult(true);
            });
        }

        private AlvovexRecordValue GetComponentValue(RoamFormFieldType type)
        {
            var field = App.DB.GetRelatedFormFieldOfType(type, RecordValue.Field);
            return field == null || RecordValue.Record == null ? null : RecordValue.Record.GetValueForField(field);
        }

        /// <summary>
        /// Does nothing on a read-only field or when no location comes back. Any exception is
        /// logged and swallowed, and Address is left as it was.
        /// </summary>
        private async Task CapturePosition()
        {
            if (!ElementEditable()) return;

            try
            {
                var location = await LocationAwarePageModel.TryGetCurrentLocation();
                if (location == null) return;

                PinPosition = new Position(location.Latitude, location.Longitude);
                SaveComponentValues();
                Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Writes the position and address into the component values.
        /// </summary>
        private void SaveComponentValues()
        {
            // Coordinates are stored with full invariant precision, unlike the five decimals
            // shown: 52.123456789 is stored as is but shown as 52.12346.
            SetComponentValue(_latitude, PinPosition?.Latitude.ToString(CultureInfo.InvariantCulture));
            SetComponentValue(_longitude, PinPosition?.Longitude.ToString(CultureInfo.InvariantCulture));
            SetComponentValue(_address, Address);
        }

        private void SetComponentValue(AlvovexRecordValue componentValue, string value)
        {
            // A value that is unchanged under an ordinal comparison is neither marked dirty nor
            // written. Transient values are marked dirty but kept out of the database.
            if (componentValue == null || string.Equals(componentValue.Value, value, StringComparison.Ordinal)) return;

            componentValue.Value = value;
            componentValue.IsDirty = true;
            if (!(componentValue is TransientRecordValue))
            {
                App.DB.InsertOrReplace(componentValue);
            }
        }

        /// <summary>
        /// An address takes priority. Otherwise the position is shown with at most five decimals
        /// and no trailing zeros, in the current culture, so (52.1234567, 4.9) gives "52.12346,
        /// 4.9".
        /// </summary>
        public override string GetDisplayValue()
        {
            return Address.HasValue()
                ? Address
                : PinPosition.HasValue ? $"{PinPosition.Value.Latitude:0.#####}, {PinPosition.Value.Longitude:0.#####}" : null;
        }

        public override string GetDatabaseValue()
        {
            return PinPosition.HasValue || Address.HasValue() ? "1" : null;
        }

        public override bool ActiveInReadOnlyMode()
        {
            return false;
        }

        /// <summary>
        /// Clears the model and writes null coordinates and a null address to the components, but
        /// does not call Save itself.
        /// </summary>
        public override void SetModelValueToEmpty()
        {
            PinPosition = null;
            Address = null;
            SaveComponentValues();
        }
    }
}
