using Roam.Utils;
using Roam.View.Pages.Tiles;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Roam.View.Pages.LocationAware.MapPage
{
    /// <summary>
    /// The location-aware records on a map, framed around their pins. Binds to
    /// LocationAwareMapPageModel.
    /// </summary>
    public class LocationAwareMapPage : BaseContentPage
    {
        public LocationAwareMapPage()
        {
            Title = AppResources.LocationAware;
            Content = new LocationAwareMap
            {
                ItemTemplate = new DataTemplate(CreatePin)
            }
            .Bind(Map.ItemsSourceProperty, nameof(LocationAwareMapPageModel.Tiles))
            .Bind(LocationAwareMap.PinClickedProperty, nameof(LocationAwareMapPageModel.PinClickedCommand));
        }

        /// <summary>
        /// The pin takes its position and label from its tile.
        /// </summary>
        private static Pin CreatePin()
        {
            var pin = new Pin { Type = PinType.Place };
            pin.BindingContextChanged += (sender, args) =>
            {
                if (!(pin.BindingContext is TileCellViewModel tile)) return;
                pin.Position = new Position(tile.Location.Latitude, tile.Location.Longitude);
                pin.Label = tile.Summary;
            };
            return pin;
        }
    }
}
