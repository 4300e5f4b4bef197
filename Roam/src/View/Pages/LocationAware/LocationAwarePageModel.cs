/*
 * Loads records near the device's position from the API and shows them as tiles sorted by
 * distance, with a filter by list view name. Each appearance or refresh runs Initialise, which
 * checks connectivity and location and then builds the full tile set and the filter values.
 * UpdateTileCellViewModels derives the visible list from that full set and the selected filter,
 * and it enables the map command only when that list has items. Tapping a tile opens its record in
 * a modal form, and the map command pushes a map page with the tiles currently shown. ShowLoading
 * doubles as a guard, so a second Initialise started while one is running returns at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data;
using Roam.Data.Model;
using Roam.RestApi;
using Roam.RestApi.DataTransferObjects;
using Roam.Services;
using Roam.Utils;
using Roam.View.Pages.Tiles;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages.LocationAware
{
    public class LocationAwarePageModel : BaseToolbarModel
    {
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamService;
        private readonly ITransientRecordService _transientRecordService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Read once, in the constructor, from the stored profile and sent with every location
        /// request, so a later profile change is not picked up by this instance.
        /// </summary>
        private readonly string _languageId;
        private string _selectedFilterValue;
        /// <summary>
        /// The unfiltered tile set from the last successful load. It starts empty so filtering and
        /// sorting work before any load.
        /// </summary>
        private IEnumerable<TileCellViewModel> _allTileCellViewModels;
        private TileCellViewModel _selectedRecord;
        private Location _currentLocation;
        private bool _canShowMap;
        /// <summary>
        /// Starts true, so ShowTiles is true until the first connectivity check says otherwise.
        /// </summary>
        private bool _isOnline = true;
        private bool _showLoading;
        private bool _filterPickerIsShowing;
        private bool _scrollToTop;
        private bool _isRefreshing;
        private bool _showTiles;
        private bool _isUnlocatable;
        private ICommand _filterPickerTapCommand;
        private IEnumerable<TileCellViewModel> _tileCellViewModels;
        private IEnumerable<string> _filterValues;

        public LocationAwarePageModel(INavigationService navigationService,
                                      IRepository repository,
                                      IRoamApiService roamService, 
                                      ITransientRecordService transientRecordService, 
                                      IDialogService dialogService, 
                                      ILinkCountService linkCountService) : base(
            linkCountService)
        {
            _navigationService = navigationService;
            _repository = repository;
            _roamService = roamService;
            _transientRecordService = transientRecordService;
            _dialogService = dialogService;
            _allTileCellViewModels = Enumerable.Empty<TileCellViewModel>();

            _languageId = _repository.GetProfileValue("languageUid");

            _selectedFilterValue = AppResources.All;
            Title = AppResources.LocationAware;

            FilterPickerTapCommand = new DebouncedCommand(OnFilterPickerTap);
            RefreshCommand = new DebouncedCommand(OnRefresh);
            // The map command's can-execute reads CanShowMap, and the CanShowMap setter asks the
            // command to re-query it.
            ShowMapCommand = new DebouncedCommand(OnShowMap, () => CanShowMap);
        }

        public bool IsOnline
        {
            get { return _isOnline; }
            private set
            {
                if (_isOnline == value) return;
                _isOnline = value;
                // ShowTiles depends on this value, so its change is raised as well.
                OnPropertyChanged(nameof(ShowTiles));
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public bool ShowLoading
        {
            get => _showLoading;
            private set
            {
                if (_showLoading == value) return;
                _showLoading = value;
                OnPropertyChanged();
            }
        }

        public bool FilterPickerIsShowing
        {
            get => _filterPickerIsShowing;
            set
            {
                if (_filterPickerIsShowing == value) return;
                _filterPickerIsShowing = value;
                OnPropertyChanged();
            }
        }

        public bool ScrollToTop
        {
            get => _scrollToTop;
            set
            {
                if (_scrollToTop == value) return;
                _scrollToTop = value;
                OnPropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value) return;
                _isRefreshing = value;
                OnPropertyChanged();
            }
        }

        public bool IsUnlocatable
        {
            get { return _isUnlocatable; }
            set
            {
                if (_isUnlocatable == value) return;
                _isUnlocatable = value;
                OnPropertyChanged(nameof(ShowTiles));
                OnPropertyChanged(nameof(IsUnlocatable));
            }
        }

        /// <summary>
        /// Derived rather than stored. The IsOnline and IsUnlocatable setters raise its change
        /// notification.
        /// </summary>
        public bool ShowTiles => IsOnline && !IsUnlocatable;

        public ICommand FilterPickerTapCommand
        {
            get => _filterPickerTapCommand;
            set
            {
                if (Equals(_filterPickerTapCommand, value)) return;
                _filterPickerTapCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand RefreshCommand { get; }
        public DebouncedCommand ShowMapCommand { get; }

        public IEnumerable<TileCellViewModel> TileCellViewModels
        {
            get => _tileCellViewModels;
            private set
            {
                // Equals is reference equality here, and UpdateTileCellViewModels always builds a
                // new array, so every rebuild notifies.
                if (Equals(TileCellViewModels, value)) return;
                _tileCellViewModels = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<string> FilterValues
        {
            get => _filterValues;
            set
            {
                if (Equals(FilterValues, value)) return;
                _filterValues = value;
                OnPropertyChanged();
            }
        }

        public bool CanShowMap
        {
            get => _canShowMap;
            set
            {
                _canShowMap = value;
                ShowMapCommand?.ChangeCanExecute();
            }
        }

        public string SelectedFilterValue
        {
            get => _selectedFilterValue;
            set
            {
                // Null and unchanged values are ignored. A new value scrolls to the top and
                // rebuilds the visible tiles before its own change is raised.
                if (value == _selectedFilterValue || value == null) return;
                _selectedFilterValue = value;

                ScrollToTop = true;
                UpdateTileCellViewModels();

                OnPropertyChanged();
            }
        }

        public TileCellViewModel SelectedRecord
        {
            get => _selectedRecord;
            set
            {
                if (Equals(_selectedRecord, value)) return;
                _selectedRecord = value;
                OnPropertyChanged();
                // Opening the form comes after the change notification. Setting the same tile
                // again does nothing, so tapping it twice without a reset opens no form; a reset
                // to null opens nothing.
                if (value != null)
                    RecordSelected(value);
            }
        }

        private void UpdateTileCellViewModels()
        {
            // With the filter "Sites", only tiles whose ListViewName is "Sites" are kept, and
            // distances 2.5, 0.4 and 1.1 km are ordered 0.4, 1.1, 2.5. ToArray takes a snapshot,
            // so later changes to the full set do not leak into the shown list.
            var viewModels = _allTileCellViewModels;

            if (SelectedFilterValue != AppResources.All)
            {
                viewModels = viewModels.Where(s => s.ListViewName == SelectedFilterValue);
            }

            TileCellViewModels = viewModels.OrderBy(x => x.DistanceInKm).ToArray();
            // The map stays disabled when the filter leaves no tiles.
            CanShowMap = TileCellViewModels.Any();
        }

        private void OnFilterPickerTap(TaskCompletionSource<bool> tcs)
        {
            FilterPickerIsShowing = true;
            // Each command handler completes the TaskCompletionSource it is given once its work
            // has finished.
            tcs.SetResult(true);
        }

        private async void OnRefresh(TaskCompletionSource<bool> tcs)
        {
            IsRefreshing = true;
            // If a load is already running, Initialise returns at once, so this only toggles the
            // refresh indicator.
            await Initialise();
            IsRefreshing = false;
            tcs.SetResult(true);
        }

        private async void OnShowMap(TaskCompletionSource<bool> tcs)
        {
            await _navigationService.PushAsync<MapPage.LocationAwareMapPageModel>(model =>
            {
                // The map gets the filtered, sorted tiles, not the full set.
                model.Initialise(TileCellViewModels);
            }, LocalNavigation, true);

            tcs.SetResult(true);
        }


        private async Task Initialise()
        {
            if (ShowLoading)
                return;

            try
            {
                ShowLoading = true;
                // Connectivity is checked before location. Tiles load only when both succeed.
                // Otherwise the earlier tiles are not cleared; ShowTiles just hides them.
                IsOnline = await App.ConnectivityOn();
                _currentLocation = await TryGetCurrentLocation();
                IsUnlocatable = _currentLocation == null;

                if (IsOnline && !IsUnlocatable)
                {
                    await LoadLocationAwareTiles();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only logged. The finally block still clears ShowLoading, so later
                // loads are not blocked.
                Log.Error(ex, ex.Message);
            }
            finally
            {
                ShowLoading = false;
            }
        }

        /// <summary>
        /// The last known position is tried first. A fresh fix with a 10 second timeout is
        /// requested only when none is known. Any exception gives null, which Initialise treats as
        /// unlocatable.
        /// </summary>
        public static async Task<Location> TryGetCurrentLocation()
        {
            try
            {
                var lastKnownLocation = await Geolocation.GetLastKnownLocationAsync();

                if (lastKnownLocation != null)
                    return lastKnownLocation;

                return await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Default,
                    Timeout = System.TimeSpan.FromSeconds(10)
                });
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null;
            }
        }

        private async Task LoadLocationAwareTiles()
        {
            await ExceptionHandler.Run(async () =>
            {
                // The request carries the profile language and the coordinates found in
                // Initialise.
                var results = await _roamService.GetLocationAwareRecords(_languageId, _currentLocation.Latitude, _currentLocation.Longitude);

                // A null result leaves the previous tiles and filter values as they were.
                if (results == null)
                    return;

                _allTileCellViewModels = results
                    .SelectMany(recordSet =>
                    {
                        // Record sets with no items, or whose form is not found in the local
                        // repository, contribute no tiles.
                        if (!recordSet.Records.Items.Any())
                            return Enumerable.Empty<TileCellViewModel>();

                        var form = _repository.GetForm(recordSet.FormId, true);
                        if (form == null) return Enumerable.Empty<TileCellViewModel>();

                        var fields = _repository.GetFields(form.UniqueId);
                        // The form's fields, name and id, along with the set's list view and
                        // latitude/longitude attributes, go into each tile so it can show values
                        // and compute its distance from the current location.
                        return TileCellViewModel.FromLocationAware(recordSet.Records.ItemsWithValues, recordSet.ListViewAttributes, fields, form.Name, form.UniqueId, recordSet.ListViewName, _currentLocation, recordSet.LatitudeAttribute, recordSet.LongitudeAttribute);
                    })
                    .Where(x => x != null)
                    .ToArray();

                // Distinct keeps the first-seen order, so the picker lists "All" followed by list
                // view names in the order the results return them.
                var filterValues = _allTileCellViewModels.Select(x => x.ListViewName).Distinct();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // FilterValues is assigned on the main thread through
                    // Device.BeginInvokeOnMainThread, while the visible list is rebuilt directly
                    // below.
                    FilterValues = new[] { AppResources.All }.Concat(filterValues).ToArray();
                });

                // The selected filter survives reloads. If its name no longer appears in the
                // results, the list comes out empty and the map is disabled.
                UpdateTileCellViewModels();
            }, async (ex) =>
            {
                // The exception is not used. A generic loading-error alert is shown instead.
                await _dialogService.DisplayAlert(AppResources.Info, AppResources.ErrorLoadingLocationAwareRecords, AppResources.OK);
            });
        }

        private void RecordSelected(TileCellViewModel selectedViewModel)
        {
            // The record is looked up by the tile's form and record ids and shown in a modal form
            // page whose push is not awaited.
            var record = _transientRecordService.GetRecord(selectedViewModel.FormId, selectedViewModel.RecordId);
            _navigationService.PushModalAsync<FormPage>(new FormPage(record.Form, record, false, null), false);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            // Every appearance reloads location and tiles.
            await Initialise();
        }

        public override void OnTabSelected()
        {
            ScrollToTop = true;
            // This resets the filter to "All". The setter rebuilds the list only if another filter
            // was selected.
            SelectedFilterValue = AppResources.All;
        }
    }
}
