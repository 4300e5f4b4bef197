/*
 * Builds the record tiles shown in lists: TileCellViewModel turns search-result dictionaries,
 * stored records, location-aware results or upload-history items into an id plus ordered
 * label/value pairs, and TileCellView draws a bordered card holding a TileView with a validation
 * marker over it. Search and location results are mapped lazily, and items are dropped unless
 * their id passes HasValue and they have at least one field model. The location path looks up the
 * coordinate fields once, computes each item's distance from the user and appends it as an extra
 * field. TileFieldModel compares by type, label and value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Roam.Data.Model;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using UnitsNet;
using UnitsNet.Units;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages.Tiles
{
    public class TileCellView : CustomViewCell
    {
        private readonly ValidationIndicator _validationIndicator;

        public TileCellView()
        {
            // Starts hidden in the Invalid state; OnBindingContextChanged decides visibility. A
            // 20x20 size with corner radius 10 makes it round, and the Start/End options pin it to
            // the top-right of the card.
            _validationIndicator = new ValidationIndicator
            {
                HeightRequest = 20,
                WidthRequest = 20,
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                ValidationState = ValidationState.Invalid,
                IsVisible = false,
            };

            // The 1-unit margin inside the outer frame, which has zero padding, lets the outer
            // frame's border color show as a thin outline around this card.
            var innerFrame = new Frame
            {
                BackgroundColor = CellStyles.BackgroundColor,
                HasShadow = false,
                CornerRadius = 10,
                Margin = 1,
                Padding = new Thickness(20, 15, 20, 20),
                Content = new TileView()
            };   

            // The grid has one cell, so the indicator is drawn over the inner frame's corner
            // instead of beside it.
            var outerFrame = new Frame
            {
                BackgroundColor = CellStyles.BorderColor,
                HasShadow = false,
                CornerRadius = 10,
                Margin = new Thickness(20, 0, 20, 20),
                Padding = 0,
                Content = new Grid
                {
                    Children = {innerFrame, _validationIndicator}
                }
            };

            View = outerFrame;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or foreign binding context returns early and leaves the indicator's
            // visibility as it was.
            var vm = BindingContext as TileCellViewModel;
            if (vm == null)
                return;

            // Read once per binding context change; the view model raises no change notifications,
            // so setting HasValidationErrors later does not update the marker.
            _validationIndicator.IsVisible = vm.HasValidationErrors;
        }
    }

    public class TileCellViewModel
    {
        public string RecordId { get; set; }
        public string FormId { get; set; }
        public string FormName { get; set; }
        public string ListViewName { get; set; }
        public AlvovexRecord Record { get; set; }
        public DateTime? LastModified { get; set; }
        public DateTime? UploadedOn { get; set; }
        public string UploadedStatus { get; set; }
        public bool IsLocal { get; set; }
        public bool HasValidationErrors { get; set; }

        /// <summary>
        /// Uses the first auto-number field's value; falls back to FormName when there are no
        /// fields, none is auto-number, or that value is null.
        /// </summary>
        public string Summary =>
            TileFieldModels?.FirstOrDefault(x => x.IsAutoNumber)?.Value ?? FormName;

        public IEnumerable<TileFieldModel> TileFieldModels { get; set; }
        public double? DistanceInKm { get; set; }
        public Location Location { get; set; }

        /// <summary>
        /// Each dictionary is keyed by component field id plus "id" and, optionally,
        /// "bms_LastModified". The outer sequence is deferred, so every enumeration builds new view
        /// models. Field models follow componentListAttributes order; attributes with no searchable
        /// field are dropped, while a matched attribute missing from the dictionary still yields a
        /// model with a null Value.
        /// </summary>
        public static IEnumerable<TileCellViewModel> FromSearchResults(
            IEnumerable<Dictionary<string, string>> resultItems,
            IEnumerable<string> componentListAttributes, 
            IEnumerable<AlvovexFormField> searchableFields, string formName, string formId, string listViewName = null)
        {
            return resultItems.Select(resultItem => new TileCellViewModel
            {
                RecordId = resultItem.TryGetValue("id", out string id) ? id : null,
                LastModified = GetLastModified(resultItem),
                FormId = formId,
                FormName = formName,
                ListViewName = listViewName,
                TileFieldModels = componentListAttributes.Select(attr =>
                {
                    var field = searchableFields
                        .FirstOrDefault(f => f.ComponentFieldId == attr);
                    if (field == null) return null;
                    return new TileFieldModel
                    {
                        Label = field.Name, FormFieldType = field.Type,
                        Value = resultItem.TryGetValue(attr, out var value) ? value : null,
                    };
                }).Where(f => f != null).ToArray()
            }).Where(srm => srm.RecordId.HasValue() && srm.TileFieldModels.Any());
        }

        /// <summary>
        /// Unlike the search paths, this always returns a view model, even with no fields. FormId
        /// and ListViewName stay unset, and LastModified takes the record's creation time.
        /// </summary>
        public static TileCellViewModel FromAlvovexRecord(
            AlvovexRecord record, IEnumerable<string> componentListAttributes,
            IEnumerable<AlvovexFormField> formFields,
            bool isLocal = true, bool hasValidationErrors = false, bool setUploadStatus=false)
        {
            var alvovexFieldModels = new List<TileFieldModel>();
            foreach (var attribute in componentListAttributes)
            {
                var formField = formFields.FirstOrDefault(ff => ff.ComponentFieldId == attribute);
                if (formField != null)
                {
                    var value = record.GetValueForField(formField);
                    // Fields with no stored value are skipped rather than shown empty.
                    if (value == null) continue;

                    string displayValue = value.FieldHandler.FieldModel.FormDisplayValue;
                    alvovexFieldModels.Add(new TileFieldModel
                    {
                        Label = formField.Name,
                        Value = displayValue,
                        FormFieldType = formField.Type
                    });
                }
            }

            // Only computed on request; otherwise UploadedStatus stays null.
            var uploadStatus = setUploadStatus ? GetUploadStatus(record.Status) : null;

            return new TileCellViewModel
            {
                TileFieldModels = alvovexFieldModels,
                RecordId = record.Id,
                FormName = record.Form.Name,
                Record = record,
                LastModified = record.Created,
                UploadedStatus = uploadStatus,
                IsLocal = isLocal,
                HasValidationErrors = hasValidationErrors
            };
        }
        
        /// <summary>
        /// Same mapping as FromSearchResults, but the coordinate fields are resolved once for all
        /// items and each item also carries its location and distance from the user.
        /// </summary>
        public static IEnumerable<TileCellViewModel> FromLocationAware(
            IEnumerable<Dictionary<string, string>> resultItems,
            IEnumerable<string> componentListAttributes,
            IEnumerable<AlvovexFormField> formFields,
            string formName,
            string formId,
            string listViewName,
            Location userLocation,
            string latitudeAttribute,
            string longitudeAttribute)
        {
            var (latitudeField, longitudeField) = GetLocationFields(latitudeAttribute, longitudeAttribute, formFields);
            return resultItems.Select(resultItem =>
            {
                var recordLocation = GetRecordLocation(resultItem, (latitudeField, longitudeField));
                // Both locations must exist; otherwise the distance is null and no distance field
                // is added.
                double? distanceInKm = recordLocation != null && userLocation != null
                    ? userLocation.CalculateDistance(recordLocation, DistanceUnits.Kilometers)
                    : (double?) null;

                return new TileCellViewModel
                {
                    RecordId = resultItem.TryGetValue("id", out string id) ? id : null,
                    LastModified = GetLastModified(resultItem),
                    FormId = formId,
                    FormName = formName,
                    ListViewName = listViewName,
                    DistanceInKm = distanceInKm,
                    Location = recordLocation,
                    TileFieldModels = componentListAttributes.Select(attr =>
                    {
                        var field = formFields
                            .FirstOrDefault(f => f.ComponentFieldId == attr);
                        if (field == null) return null;
                        return new TileFieldModel
                        {
                            Label = field.Name,
                            FormFieldType = field.Type,
                            Value = resultItem.TryGetValue(attr, out var value) ? value : null,
                        };
                    })
                    .Concat(GetDistanceTileFieldModel(distanceInKm))
                    .Where(f => f != null).ToArray()
                };
            }).Where(srm => srm.RecordId.HasValue() && srm.TileFieldModels.Any());
        }

        /// <summary>
        /// Returns an empty sequence rather than null so the result can be passed straight to
        /// Concat.
        /// </summary>
        private static IEnumerable<TileFieldModel> GetDistanceTileFieldModel(double? distanceInKm)
        {
            if (!distanceInKm.HasValue)
            {
                return Enumerable.Empty<TileFieldModel>();
            }

            return new[] {
                new TileFieldModel(){ Label = AppResources.Distance, Value = GetDisplayDistance(distanceInKm.Value), FormFieldType = (int)RoamFormFieldType.Location }
            };
        }

        /// <summary>
        /// Always shows metres or feet, rounded up, never kilometres or miles. Example: 1.5 km
        /// gives "1500 m" when the region is metric and "4922 ft" otherwise (4921.26 ft rounded
        /// up).
        /// </summary>
        private static string GetDisplayDistance(double distanceInKm)
        {
            var isMetric = App.Region.IsMetric;
            var distance = new Length(distanceInKm, LengthUnit.Kilometer);
            if (isMetric)
            {
                return $"{Math.Ceiling(distance.Meters)} m";
            }
            else
            {
                return $"{Math.Ceiling(distance.Feet)} ft";
            }
        }

        /// <summary>
        /// A null field, from a blank attribute or an unmatched id, gives a null id and so a null
        /// coordinate; either coordinate missing makes the whole location null.
        /// </summary>
        private static Location GetRecordLocation(IReadOnlyDictionary<string, string> resultItem, (AlvovexFormField LatitudeField, AlvovexFormField LongitudeField) locationFields)
        {
            var (latField, lonField) = locationFields;
            var latitude = GetCoordinate(resultItem, latField?.ComponentFieldId);
            var longitude = GetCoordinate(resultItem, lonField?.ComponentFieldId);
            if (latitude == null || longitude == null)
                return null;

            return new Location(latitude.Value, longitude.Value);
        }

        /// <summary>
        /// Both attributes must be non-blank or neither field is returned; a non-blank attribute
        /// with no matching form field yields null for that side only.
        /// </summary>
        private static (AlvovexFormField LatitudeField, AlvovexFormField LongitudeField) GetLocationFields(string latitudeAttribute,
            string longitudeAttribute, IEnumerable<AlvovexFormField> formFields)
        {
            if (latitudeAttribute.IsNullOrWhiteSpace() || longitudeAttribute.IsNullOrWhiteSpace())
                return (null, null);

            var latField = formFields.FirstOrDefault(f => f.ComponentFieldId == latitudeAttribute);
            var lonField = formFields.FirstOrDefault(f => f.ComponentFieldId == longitudeAttribute);

            return (latField, lonField);
        }

        private static double? GetCoordinate(IReadOnlyDictionary<string, string> resultItem, string componentFieldId)
        {
            // A missing field id, a missing key, or text that does not parse as a double all give
            // null. Parsing uses the invariant culture.
            if (!componentFieldId.HasValue() ||
                !resultItem.TryGetValue(componentFieldId, out var coordinateString) ||
                !double.TryParse(coordinateString, NumberStyles.Float, CultureInfo.InvariantCulture, out var coordinate))
                return null;
            return coordinate;
        }

        /// <summary>
        /// Only the two in-progress statuses get a label; any other status gives null.
        /// </summary>
        private static string GetUploadStatus(int recordStatus)
        {
            switch (recordStatus)
            {
                case (int)RecordStatus.SubmittedAwaitingUpload:
                    return "Awaiting Upload";
                case (int)RecordStatus.Uploading:
                    return "Uploading";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Field details are copied as stored, with no filtering, so the tile can have zero fields.
        /// The upload time is converted to the device's local offset and the offset is then
        /// dropped.
        /// </summary>
        public static TileCellViewModel FromUploadHistoryItem(AlvovexUploadHistory historyItem)
        {
            var fields = historyItem.RecordDetails.FieldDetails.Select(f => new TileFieldModel
            {
                FormFieldType = (int) f.FormFieldType,
                Label = f.Label,
                Value = f.Value,
            }).ToList();

            return new TileCellViewModel
            {
                TileFieldModels = fields,
                RecordId = historyItem.ServerId,
                FormId = historyItem.FormId,
                FormName = historyItem.FormName,
                UploadedOn = historyItem.UploadedOn.ToLocalTime().DateTime,
                IsLocal = false,
                HasValidationErrors = false
            };
        }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws on text it cannot parse; because
        /// callers map lazily, that exception surfaces when the results are enumerated.
        /// </summary>
        private static DateTime? GetLastModified(Dictionary<string, string> resultItem)
        {
            if (resultItem.TryGetValue("bms_LastModified", out string strLastModified))
            {
                return DateTime.Parse(strLastModified);
            }

            return null;
        }
    }

    /// <summary>
    /// A label/value pair with the numeric field type; equality and hashing use all three
    /// properties, so two models with the same content count as equal.
    /// </summary>
    public class TileFieldModel
    {
        public int FormFieldType { get; set; }
        
        public string Label { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// FormFieldType holds the numeric value of RoamFormFieldType. These flags compare against it.
        /// </summary>
        public bool IsLocation => FormFieldType == (int) RoamFormFieldType.Location;
        public bool IsAutoNumber => FormFieldType == (int) RoamFormFieldType.AutoNumber;
        public bool IsDate => FormFieldType == (int) RoamFormFieldType.Date;
        /// <summary>
        /// Memo fields count as text too.
        /// </summary>
        public bool IsText => FormFieldType == (int) RoamFormFieldType.Text || FormFieldType == (int) RoamFormFieldType.Memo;
        
        public override bool Equals(object obj)
        {
            var model = obj as TileFieldModel;
            // Label and Value compare as strings by content; null on both sides counts as equal.
            return model != null &&
                   FormFieldType == model.FormFieldType &&
                   Label == model.Label &&
                   Value == model.Value;
        }

        public override int GetHashCode()
        {
            // Mixes the three properties with a fixed seed and multiplier; overflow wraps in the
            // default unchecked context, and hashing the int as int? gives the same result as
            // hashing the int itself.
            var hashCode = -1609931248;
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FormFieldType);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Label);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }
    }
}
