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
using Xamarin.Forms;

namespace Roam.View.Pages.MyTasks
{
    /// <summary>
    /// Screen model of the My tasks tab: the records on this device that are in progress or wait to
    /// upload, then the server's task lists. Offline only the records on this device are shown.
    /// Properties notify through PropertyChanged.Fody.
    /// </summary>
    public class MyTasksPageModel : BaseToolbarModel
    {
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        private readonly IRoamApiService _roamService;
        private readonly ITransientRecordService _transientRecordService;
        private readonly IDialogService _dialogService;
        private readonly string _languageId;
        private IEnumerable<TileCellViewModel> _allTileCellViewModels = Enumerable.Empty<TileCellViewModel>();

        public MyTasksPageModel(INavigationService navigationService,
                                IRepository repository,
                                IRoamApiService roamService,
                                ITransientRecordService transientRecordService,
                                IDialogService dialogService,
                                ILinkCountService linkCountService) : base(linkCountService)
        {
            _navigationService = navigationService;
            _repository = repository;
            _roamService = roamService;
            _transientRecordService = transientRecordService;
            _dialogService = dialogService;
            _languageId = _repository.GetProfileValue("languageUid");

            Title = AppResources.MyTasks;

            FilterPickerTapCommand = new DebouncedCommand(tcs =>
            {
                FilterPickerIsShowing = true;
                tcs.SetResult(true);
            });
            RefreshCommand = new DebouncedCommand(async tcs =>
            {
                IsRefreshing = true;
                await Initialise();
                IsRefreshing = false;
                tcs.SetResult(true);
            });
        }

        public bool IsOnline { get; private set; } = true;
        public bool ShowLoading { get; private set; }
        public bool FilterPickerIsShowing { get; set; }
        public bool ScrollToTop { get; set; }
        public bool IsRefreshing { get; set; }
        public ICommand FilterPickerTapCommand { get; }
        public ICommand RefreshCommand { get; }
        public IEnumerable<TileCellViewModel> TileCellViewModels { get; private set; }
        public IEnumerable<string> FilterValues { get; private set; }

        /// <summary>
        /// The filter is shown once there is a task list besides "All".
        /// </summary>
        public bool ShowFilter => FilterValues != null && FilterValues.Count() > 1;
        public bool IsListVisible => TileCellViewModels != null && TileCellViewModels.Any();
        public bool IsNoTaskVisible => !ShowLoading && !IsListVisible;

        /// <summary>
        /// A null from the picker puts "All" back, so the selection never goes empty.
        /// </summary>
        public string SelectedFilterValue { get; set; } = AppResources.All;

        /// <summary>
        /// A one-shot: setting a tile opens its record and the selection goes back to null, so the
        /// same tile can be opened again.
        /// </summary>
        public TileCellViewModel SelectedRecord
        {
            get => null;
            set
            {
                if (value == null) return;
                RecordSelected(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selecting the tab shows all tiles again, from the top.
        /// </summary>
        public override void OnTabSelected()
        {
            ScrollToTop = true;
            SelectedFilterValue = AppResources.All;
        }

        private void OnSelectedFilterValueChanged()
        {
            if (SelectedFilterValue == null)
            {
                SelectedFilterValue = AppResources.All;
                return;
            }
            ScrollToTop = true;
            UpdateTileCellViewModels();
        }

        private void UpdateTileCellViewModels()
        {
            TileCellViewModels = SelectedFilterValue == AppResources.All
                ? _allTileCellViewModels.ToArray()
                : _allTileCellViewModels.Where(x => x.ListViewName == SelectedFilterValue).ToArray();
        }

        /// <summary>
        /// ShowLoading doubles as a re-entry guard, as on the location-aware tab.
        /// </summary>
        private async Task Initialise()
        {
            if (ShowLoading)
                return;

            try
            {
                ShowLoading = true;
                IsOnline = await App.ConnectivityOn();
                var tiles = GetLocalTiles().ToList();
                if (IsOnline)
                {
                    tiles.AddRange(await GetOnlineTiles());
                }

                _allTileCellViewModels = tiles;
                var filterValues = tiles.Select(x => x.ListViewName).Where(x => x != null).Distinct();
                Device.BeginInvokeOnMainThread(() =>
                {
                    FilterValues = new[] { AppResources.All }.Concat(filterValues).ToArray();
                });
                UpdateTileCellViewModels();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            finally
            {
                ShowLoading = false;
            }
        }

        /// <summary>
        /// Records in progress carry the validation badge when the server rejected them; records
        /// waiting to upload show their upload status. The tiles show the form's first fields.
        /// </summary>
        private IEnumerable<TileCellViewModel> GetLocalTiles()
        {
            var inProgress = _repository.GetInProgressRecords()
                .Where(r => !r.ParentId.HasValue())
                .Select(r => GetLocalTile(r, _repository.GetRecordValidationErrors(r).Any(), false));
            var awaitingUpload = _repository.GetRecordsAwaitingUploadOrCurrentlyUploading()
                .Select(r => GetLocalTile(r, false, true));
            return inProgress.Concat(awaitingUpload);
        }

        private TileCellViewModel GetLocalTile(AlvovexRecord record, bool hasValidationErrors, bool setUploadStatus)
        {
            var fields = _repository.GetFields(record.FormId).ToArray();
            var attributes = fields.Select(f => f.ComponentFieldId).Where(id => id.HasValue()).Take(4);
            return TileCellViewModel.FromAlvovexRecord(record, attributes, fields, true, hasValidationErrors, setUploadStatus);
        }

        private async Task<IEnumerable<TileCellViewModel>> GetOnlineTiles()
        {
            IEnumerable<TileCellViewModel> tiles = Enumerable.Empty<TileCellViewModel>();
            await ExceptionHandler.Run(async () =>
            {
                var tasks = await _roamService.GetMyTasks(_languageId) ?? Enumerable.Empty<MyTaskDto>();
                tiles = tasks.SelectMany(task =>
                {
                    // Task lists of forms that are not on this device give no tiles.
                    var form = task.Records?.Items == null ? null : _repository.GetForm(task.FormId, true);
                    if (form == null) return Enumerable.Empty<TileCellViewModel>();

                    var fields = _repository.GetFields(form.UniqueId);
                    return TileCellViewModel.FromSearchResults(task.Records.ItemsWithValues, task.ListViewAttributes, fields, form.Name, form.UniqueId, task.ListViewName);
                }).ToArray();
            }, async ex =>
            {
                await _dialogService.DisplayAlert(AppResources.Info, AppResources.ErrorLoadingOnlineTasks, AppResources.OK);
            });
            return tiles;
        }

        /// <summary>
        /// A record on this device opens as it is; a server record is fetched by form and record id.
        /// </summary>
        private void RecordSelected(TileCellViewModel selectedViewModel)
        {
            var record = selectedViewModel.Record
                         ?? _transientRecordService.GetRecord(selectedViewModel.FormId, selectedViewModel.RecordId);
            _navigationService.PushModalAsync<FormPage>(new FormPage(record.Form, record, false, null), false);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            await Initialise();
        }
    }
}
