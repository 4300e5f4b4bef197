/*
 * Holds the tiles shown as map pins and the command run when a pin is tapped. Initialise must be
 * given the tiles before the map reads Tiles. A tapped pin's record is fetched through the
 * transient record service by form and record id and opened modally in a form page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Roam.Infrastructure;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Tiles;

namespace Roam.View.Pages.LocationAware.MapPage
{
    /// <summary>
    /// Model of the map of the location-aware tiles: one pin per tile that has a position. Tapping
    /// a pin opens its record as tapping the tile does.
    /// </summary>
    [Page(typeof(LocationAwareMapPage))]
    public class LocationAwareMapPageModel : BaseModel
    {
        private readonly INavigationService _navigationService;
        private readonly ITransientRecordService _transientRecordService;

        public LocationAwareMapPageModel(INavigationService navigationService, ITransientRecordService transientRecordService)
        {
            _navigationService = navigationService;
            _transientRecordService = transientRecordService;

            PinClickedCommand = new DebouncedCommand(async (parameter, tcs) =>
            {
                if (parameter is TileCellViewModel tile)
                {
                    var record = _transientRecordService.GetRecord(tile.FormId, tile.RecordId);
                    await _navigationService.PushModalAsync(new FormPage(record.Form, record, false, null), false);
                }
                // The completion source is set whether or not the parameter was a tile, and only
                // after the modal push has been awaited.
                tcs.SetResult(true);
            });
        }

        public IEnumerable<TileCellViewModel> Tiles { get; private set; }

        public ICommand PinClickedCommand { get; }

        public void Initialise(IEnumerable<TileCellViewModel> tiles)
        {
            // Tiles without a location are dropped. ToArray takes a snapshot, so later changes to
            // the passed sequence do not reach the pins.
            Tiles = tiles.Where(t => t.Location != null).ToArray();
        }
    }
}
