// Stands in for Xamarin.Forms.Maps: the map control and its pins, positions and regions, with no renderer; pins
// are made from ItemTemplate for each item of ItemsSource.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Map data is held but never drawn. Pins are rebuilt only when ItemsSource or ItemTemplate is
    /// replaced, not on the source's collection changes as in Forms, and Position keeps its
    /// coordinates unclamped.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum PinType
    {
        Place
    }

    public class Pin : Element
    {
        /// <summary>
        /// These are plain properties here, not bindable as in Forms, so a binding in the pin
        /// template cannot set them.
        /// </summary>
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }
    }

    public class MapElement : Element
    {
    }

    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).CreatePins());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).CreatePins());

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        private void CreatePins()
        {
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            Pins.Clear();
            foreach (var item in ItemsSource)
            {
                var pin = (Pin)ItemTemplate.CreateContent();
                pin.BindingContext = item;
                Pins.Add(pin);
            }
        }
    }
}
