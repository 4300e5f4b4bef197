/*
 * Runs a paged record search for one module and holds the results, counts and busy flags that
 * SearchResultsPage binds to. Initialise must run first: it stores the criteria, loads the
 * module's fields and creates the Results collection. That collection's load-more callback calls
 * GetSearchResults with the current count as offset, and its can-load check stops once the count
 * reaches the server total. Each fetch sets IsSearching around the search service call, stores the
 * total and maps rows to tiles, passing ExceptionHandler.Run an alert for failures. Selecting a
 * row opens that record in a modal form page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data;
using Roam.Data.Model;
using Roam.Infrastructure;
using Roam.RestApi.DataTransferObjects;
using Roam.Services;
using Roam.Services.Search;
using Roam.Utils;
using Roam.View.Pages.Tiles;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace Roam.View.Pages.RecordSearchPage
{
    [Page(typeof(SearchResultsPage))]
    public class SearchResultsPageModel : BaseModel
    {
        public SearchResultsPageModel(IDialogService dialogService,
            ISearchService searchService,
            ITransientRecordService transientRecordService,
            INavigationService navigationService,
            IRepository repository)
        {
            _dialogService = dialogService;
            _searchService = searchService;
            _transientRecordService = transientRecordService;
            _navigationService = navigationService;
            _repository = repository;

            // Pops the whole stack to the root without awaiting it, then signals completion
            // through tcs.
            BackCommand = new DebouncedCommand(tcs =>
            {
                LocalNavigation.PopToRootAsync(true);
                tcs.SetResult(true);
            });

            // Nulling TotalResults hides the count and the no-results label while the list is
            // cleared and its first page reloaded; this uses Results, so Initialise must have run.
            RefreshCommand = new DebouncedCommand(async tcs =>
            {
                IsRefreshing = true;
                TotalResults = null;
                Results.Clear();
                await Results.LoadMoreAsync();
                IsRefreshing = false;
                tcs.SetResult(true);
            });
        }

        #region Observable Properties

        private int? _totalResults;
        private readonly IDialogService _dialogService;
        private readonly ISearchService _searchService;
        private readonly ITransientRecordService _transientRecordService;
        private readonly INavigationService _navigationService;
        private readonly IRepository _repository;
        /// <summary>
        /// Both are set only in Initialise and reused for every page request.
        /// </summary>
        private IEnumerable<AlvovexFormField> _formFields;
        private IEnumerable<SearchCriteria> _searchCriteria;
        private TileCellViewModel _selectedResult;

        /// <summary>
        /// The number of results. This is nulled when no search is active.
        /// </summary>
        public int? TotalResults
        {
            get => _totalResults;
            private set
            {
                if (Equals(TotalResults, value))
                    return;

                _totalResults = value;
                // Both derived properties read TotalResults, so they are notified with it.
                OnPropertyChanged(nameof(NoResultsFound));
                OnPropertyChanged(nameof(TotalResultsInParens));
                OnPropertyChanged(nameof(TotalResults));
            }
        }

        /// <summary>
        /// A null total (no search returned yet) and any positive count both give false.
        /// </summary>
        public bool NoResultsFound => TotalResults == 0;

        /// <summary>
        /// E.g. 7 gives "(7)"; null gives an empty string.
        /// </summary>
        public string TotalResultsInParens =>
            TotalResults.HasValue ? $"({TotalResults.Value})" : "";

        private AlvovexForm _selectedModule;

        public AlvovexForm SelectedModule
        {
            get => _selectedModule;
            private set
            {
                if (Equals(_selectedModule, value))
                    return;

                _selectedModule = value;

                OnPropertyChanged(nameof(SelectedModuleName));
                OnPropertyChanged(nameof(SelectedModule));
            }
        }

        /// <summary>
        /// Reads Name without a null check, so SelectedModule must be set by Initialise before this
        /// is read.
        /// </summary>
        public string SelectedModuleName => SelectedModule.Name;

        private bool _isSearching;

        public bool IsSearching
        {
            get => _isSearching;
            private set
            {
                if (_isSearching == value)
                    return;

                _isSearching = value;
                OnPropertyChanged(nameof(IsSearching));
            }
        }

        private ICommand _backCommand;

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                    return;

                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand RefreshCommand { get; }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                    return;

                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private InfiniteScrollCollection<TileCellViewModel> _results;

        public InfiniteScrollCollection<TileCellViewModel> Results
        {
            get => _results;
            private set
            {
                if (Equals(Results, value))
                    return;

                _results = value;
                OnPropertyChanged(nameof(Results));
            }
        }

        public TileCellViewModel SelectedResult
        {
            get => _selectedResult;
            set
            {
                if (Equals(_selectedResult, value))
                    return;

                // The row's record opens first, then null is stored, so no row stays highlighted
                // and tapping the same row again still passes the equality check.
                ResultSelected(value);
                _selectedResult = null;
                OnPropertyChanged(nameof(SelectedResult));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Callers cannot await this async void; only ArgumentOutOfRangeException from the first
        /// load is caught here and logged at debug level.
        /// </summary>
        public async void Initialise(AlvovexForm selectedModule, IEnumerable<SearchCriteria> criteria)
        {
            _searchCriteria = criteria;
            SelectedModule = selectedModule;
            // Fields are loaded once by the module's UniqueId and reused for every tile.
            _formFields = _repository.GetFields(selectedModule.UniqueId);

            // Offsets are the tiles already loaded, so pages are asked for at 0, 20, 40; for 45
            // results, loading ends after the third page, when Count reaches 45 and is no longer
            // below the total.
            Results = new InfiniteScrollCollection<TileCellViewModel>()
            {
                OnLoadMore = async () => await GetSearchResults(Results.Count),
                OnCanLoadMore = () => Results.Count < TotalResults
            };

            try
            {
                await Results.LoadMoreAsync();
            }
            catch (ArgumentOutOfRangeException e)
            {
                Serilog.Log.Debug(e, e.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks up the record by module id and the tile's RecordId, then pushes a form page for it
        /// modally without animation; the push is not awaited.
        /// </summary>
        private void ResultSelected(TileCellViewModel resultModel)
        {
            var record =
                _transientRecordService.GetRecord(
                    SelectedModule.UniqueId,
                    resultModel.RecordId);

            _navigationService.PushModalAsync(new FormPage(record.Form, record), false);
        }

        /// <summary>
        /// Rows asked for per search call.
        /// </summary>
        private const int PageSize = 20;

        private async Task<IEnumerable<TileCellViewModel>> GetSearchResults(int offset)
        {
            var searchResults = Enumerable.Empty<TileCellViewModel>();

            await
                ExceptionHandler.Run(
                    async () =>
                    {
                        // Shows the footer's activity indicator; the last callback given to Run
                        // sets it back to false.
                        IsSearching = true;

                        var results = await _searchService.Search(
                            SelectedModule.DefaultComponentListId,
                            _searchCriteria,
                            offset,
                            PageSize);

                        // Storing the total here also feeds OnCanLoadMore and the no-results
                        // label.
                        TotalResults = results.Total;

                        // Tiles are built from the module's default list attributes, the fields
                        // loaded in Initialise, and the module name and id.
                        searchResults = TileCellViewModel.FromSearchResults(
                            results.ItemsWithValues,
                            SelectedModule.DefaultComponentListAttributesAsArray,
                            _formFields,
                            SelectedModuleName,
                            SelectedModule.UniqueId);
                    },
                    async ex =>
                        await _dialogService.DisplayAlert(AppResources.Info, AppResources.RecordSearchError,
                            AppResources.OK),
                    async () => IsSearching = false);

            // If the search threw before mapping and Run returned, this is still the empty
            // sequence it started as, so the list gains no rows.
            return searchResults;
        }

        #endregion
    }
}
