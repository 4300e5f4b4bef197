/*
 * A map that frames its tiles whenever its item source is set and forwards pin taps to a bindable
 * command. The helper class gives great-circle distance and midpoint on a sphere. IntialiseView
 * takes the bounding box of the tile locations, centres the map on the midpoint of its two corners
 * and uses the scaled distance between those corners as the radius.
 */
using System.Linq;
using System.Windows.Input;
using Roam.View.Pages.Tiles;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;

namespace Roam.View.Pages.LocationAware.MapPage
{
    public class LocationAwareMap : Map
    { 
        /// <summary>
        /// A one-way bindable command that lets the page model receive pin taps.
        /// </summary>
        public static readonly BindableProperty PinClickedProperty = BindableProperty.Create(
            propertyName: nameof(PinClicked),
            returnType: typeof (ICommand),
            declaringType: typeof (LocationAwareMap),
            defaultBindingMode: BindingMode.OneWay);

        private const double BufferKm = 0.1;

        public ICommand PinClicked
        {
            get => (ICommand)GetValue(PinClickedProperty);
            set
            {
                if (Equals(PinClicked, value)) return;
                SetValue(PinClickedProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only ItemsSource changes with a non-null source reframe the map.
            if(propertyName != nameof(Map.ItemsSource) || ItemsSource == null)
                return;

            IntialiseView();
        }

        private void IntialiseView()
        {
            // Items that are not tiles are ignored. With no tiles, the current region is kept.
            var items = ItemsSource.OfType<TileCellViewModel>().ToArray();

            if(!items.Any()) 
                return;
            
            var lowerLat = items.Min(x => x.Location.Latitude);
            var upperLat = items.Max(x => x.Location.Latitude);
            var lowerLong = items.Min(x => x.Location.Longitude);
            var upperLong = items.Max(x => x.Location.Longitude);

            var calculator = new GreatCircleDistanceCalculator();
            // With corners (0, 0) and (0, 2), the centre is (0, 1). The distance is about 222,390
            // m, and after scaling by 0.7 the radius is about 155,673 m.
            var midPoint = calculator.CalculateHalfWayPoinAlongGreatCirclePath(
                lowerLat, lowerLong, upperLat, upperLong);

            var distance = calculator.CalculateGreatCircleDistance(
                lowerLat, lowerLong, upperLat, upperLong);

            MoveToRegion(MapSpan.FromCenterAndRadius(midPoint, distance));
        }

        public void SendPinClicked(Pin pin)
        {
            var command = PinClicked;
            // The command receives the pin's binding context, or null when no pin is passed, and
            // runs only if CanExecute allows it.
            var parameter = pin?.BindingContext;
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }

    internal class GreatCircleDistanceCalculator 
    {
        /// <summary>
        /// 6,371 km expressed in metres, so the Distance returned is in metres.
        /// </summary>
        private const double EarthRadiusInMeters = 6371 * 1000;

        private static double ToRadian(double val) => (System.Math.PI / 180) * val;
        private static double ToDegree(double val) => (180 / System.Math.PI) * val;

        public Distance CalculateGreatCircleDistance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            var lat1Radians = ToRadian(latitude1);
            var lat2Radians = ToRadian(latitude2);
            var deltaLat = ToRadian(latitude2 - latitude1);
            var deltaLon = ToRadian(longitude2 - longitude1);
            // Haversine formula: aa is the squared half-chord between the points and cc is their
            // angular distance in radians. The arc length is multiplied by 0.7 before it becomes
            // the result.
            var aa = System.Math.Pow(System.Math.Sin(deltaLat / 2), 2) + System.Math.Cos(lat1Radians) * System.Math.Cos(lat2Radians) * System.Math.Pow(System.Math.Sin(deltaLon / 2), 2);
            var cc = 2 * System.Math.Atan2(System.Math.Sqrt(aa), System.Math.Sqrt(1 - aa));

            return new Distance(EarthRadiusInMeters * cc * 0.7);
        }

        public Position CalculateHalfWayPoinAlongGreatCirclePath(
                                    double latitude1, 
                                    double longitude1, 
                                    double latitude2, 
                                    double longitude2)
        {
            var lat1Radians = ToRadian(latitude1);
            var lat2Radians = ToRadian(latitude2);
            var lon1Radians = ToRadian(longitude1);
            var deltaLon = ToRadian(longitude2 - longitude1);

            // Spherical midpoint: x and y project the second point into the first point's meridian
            // frame, and the midpoint's latitude and longitude come from atan2 of the summed
            // vectors.
            var x = System.Math.Cos(lat2Radians) * System.Math.Cos(deltaLon); 
            var y = System.Math.Cos(lat2Radians) * System.Math.Sin(deltaLon); 
            var lat3 = System.Math.Atan2(System.Math.Sin(lat1Radians) + System.Math.Sin(lat2Radians), System.Math.Sqrt((System.Math.Cos(lat1Radians) + x) * (System.Math.Cos(lat1Radians) + x) + y * y)); 
            var lon3 = lon1Radians + System.Math.Atan2(y, System.Math.Cos(lat1Radians) + x);

            return new Position(ToDegree(lat3), ToDegree(lon3));
        }
    }
}
