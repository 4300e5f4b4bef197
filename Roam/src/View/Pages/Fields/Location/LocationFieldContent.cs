/*
 * Builds a location field that shows either a plain field row with the address text or, once a pin
 * position is set, the field label above a framed map. Address and PinPosition are two-way
 * bindable properties. Both visual states sit in the same grid cell, and whether PinPosition is
 * null decides which one is visible. The OnPropertyChanged override watches PinPosition and keeps
 * one pin on the map in step with it by adding, moving or removing it, then centres the map on it.
 * Every change to the map's pins and region is posted to the main thread.
 */
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using AppLanguage = Roam.AppResources;

namespace Roam.View.Pages.Fields.Location
{
    public class LocationFieldContent : BaseFieldContent
    {
        public static BindableProperty AddressProperty = BindableProperty.Create(
            propertyName: "Address"
            , returnType: typeof(string)
            , declaringType: typeof(LocationFieldContent)
            , defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty PinPositionProperty = BindableProperty.Create(
            propertyName: "PinPosition"
            , returnType: typeof(Position?)
            , declaringType: typeof(LocationFieldContent)
            , defaultBindingMode: BindingMode.TwoWay);

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set
            {
                // The ordinal comparison skips SetValue and the change notification when the text
                // is unchanged, so assigning the same address raises no redundant PropertyChanged.
                if (string.Equals(Address, value, StringComparison.Ordinal)) return;

                SetValue(AddressProperty, value);
                OnPropertyChanged(nameof(Address));
            }
        }

        public Position? PinPosition
        {
            get { return (Position?)GetValue(PinPositionProperty); }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares coordinates otherwise, so
                // assigning the same position again does not rerun the pin update in
                // OnPropertyChanged.
                if (Nullable.Equals(PinPosition, value)) return;

                SetValue(PinPositionProperty, value);
                OnPropertyChanged(nameof(PinPosition));
            }
        }


        private readonly Map _map;
        /// <summary>
        /// The pin this view has placed on the map, or null when none is placed; OnPropertyChanged
        /// keeps it matching PinPosition.
        /// </summary>
        private Pin _pin;


        public LocationFieldContent(bool isElementEditable)
        {
            var MainLabel = new Label { BindingContext = this, FontFamily = RobotoFont.Regular, FontSize = 14 }
                .Bind(Xamarin.Forms.Label.TextProperty, nameof(LabelText));

            // Text comes from Address and the placeholder from LabelText, each through a converter
            // constructed with a single space.
            var label = new PlaceholderLabel(LineBreakMode.WordWrap) { BindingContext = this }
                            .Bind(PlaceholderLabel.TextProperty, nameof(Address), converter: new ValueConverters.NullOrEmptyStringConverter(" "))
                            .Bind(PlaceholderLabel.PlaceholderProperty, nameof(LabelText), converter: new ValueConverters.NullOrEmptyStringConverter(" "));

            var container = new FieldContainer(MainLabel, label, isElementEditable, true) { BindingContext = this };

            SetFieldContainer(container);

            // InputTransparent lets taps pass through the map to the surrounding frame, whose
            // gesture recognizer runs TappedCommand.
            _map = new FormMap
            {
                InputTransparent = true

            };

            var mapContainer = new Frame()
            {
                HeightRequest = 200,
                BackgroundColor = Palette.Common.OffWhite,
                Padding = 5,
                HasShadow = false,
                CornerRadius = 5,
                Content = _map
            };
            mapContainer.GestureRecognizers.Add(new TapGestureRecognizer()
                .Bind(TapGestureRecognizer.CommandProperty, nameof(TappedCommand)));

            // This label repeats LabelText because the field container, which holds the other
            // label, is hidden while a pin is shown.
            var fieldContents = new StackLayout { Margin = new Thickness(20, 0, 0, 0), Spacing = 0 };
            fieldContents.Children.Add(new Label { BindingContext = this, FontFamily = RobotoFont.Regular, FontSize = 14 }
                .Bind(Xamarin.Forms.Label.TextProperty, nameof(LabelText)));
            fieldContents.Children.Add(mapContainer);

            var mainContainer = new Grid() { BindingContext = this, RowSpacing = 0 };
            // A single Auto row holds both children in the same cell, so only their visibility
            // bindings decide which of them appears.
            mainContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Visible through IsNullConverter while PinPosition has no value; the map stack below
            // is bound through IsNotNullConverter for the opposite case.
            mainContainer.Children.Add(
                    container
                    .Bind(IsVisibleProperty, nameof(PinPosition), converter: new ValueConverters.IsNullConverter())
            );

            mainContainer.Children.Add(
            fieldContents
                .Bind(IsVisibleProperty, nameof(PinPosition), converter: new ValueConverters.IsNotNullConverter())
            );

            Content = mainContainer;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only PinPosition changes touch the map; every other property just goes to the base
            // class.
            if (propertyName == nameof(PinPosition))
            {
                if (!PinPosition.HasValue)
                {
                    // The pin is copied into a local before _pin is cleared, so the deferred
                    // removal still removes that instance even though the field is already null
                    // when it runs.
                    if (_pin != null)
                    {
                        var pin = _pin;
                        Device.BeginInvokeOnMainThread(() => _map.Pins.Remove(pin));
                        _pin = null;
                    }
                    return;
                }

                // A fresh Position is built from the nullable value's latitude and longitude and
                // is used for both the pin and the map region.
                var position = new Position(PinPosition.Value.Latitude, PinPosition.Value.Longitude);
                // An existing pin is moved in place and a new one is created only when none is
                // held, so repeated positions move one pin rather than stacking new ones.
                if (_pin != null)
                {
                    _pin.Position = position;
                }
                else
                {
                    var pin = _pin = new Pin { Type = PinType.Place, Position = position, Label = AppLanguage.LocationSetInfo };
                    Device.BeginInvokeOnMainThread(() => _map.Pins.Add(pin));
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        //UWP has a weird rendering issue on the map with the FormMaps polyline...so we need to clear the map element now
                        _map.MapElements.Clear();
                    }
                    // Centres on the pin with a 20 metre radius; for example, setting PinPosition
                    // to a new point both moves the pin and pans the map there.
                    _map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(20)));
                });
            }
        }
    }
}
