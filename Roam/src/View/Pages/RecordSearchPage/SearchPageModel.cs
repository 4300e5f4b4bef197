/*
 * View model behind the record search page. On appearing it checks connectivity, then loads
 * searchable forms from the repository, skipping the reload when the reference data timestamp has
 * not changed. Choosing a module rebuilds the search field models from that form's default list
 * attributes. The search command gathers criteria with values and navigates to the results page.
 * The loading and connectivity flags combine into ShowLoading, so each of those setters also
 * raises a change for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services;
using Roam.Services.Search;
using Roam.Utils;
using Roam.View.Pages.RecordSearchPage.SearchFields;
using Roam.View.Pages.RecordSearchPage.SearchFields.Lookup;
using Serilog;

namespace Roam.View.Pages.RecordSearchPage
{
    public class SearchPageModel : BaseToolbarModel
    {
        private readonly IRepository _repository;
        private readonly INavigationService _navigationService;

        private IEnumerable<AlvovexForm> _modules;
        private IEnumerable<ISearchFieldModel> _searchFields;
        private ICommand _modulePickerTapCommand;
        private ICommand _searchCommand;
        private bool _modulePickerIsShowing;
        private bool _checkingConnectivity;
        private bool _isOnline;
        private bool _isLoading;

        private AlvovexForm _selectedModule;
        /// <summary>
        /// Reference data timestamp seen by the last LoadModules run that set Modules; later runs
        /// compare against it to skip reloading.
        /// </summary>
        private DateTimeOffset? _lastDataUpdate;

        public IEnumerable<AlvovexForm> Modules
        {
            get => _modules;
            set
            {
                // Equals on sequences compares references here, so assigning a new sequence with
                // the same items still raises the change.
                if (Equals(Modules, value)) return;
                _modules = value;
                OnPropertyChanged(nameof(Modules));
            }
        }

        public IEnumerable<ISearchFieldModel> SearchFields
        {
            get => _searchFields;
            set
            {
                if (Equals(SearchFields, value)) return;
                _searchFields = value;
                OnPropertyChanged(nameof(SearchFields));
            }
        }

        public ICommand ModulePickerTapCommand
        {
            get => _modulePickerTapCommand;
            set
            {
                if (Equals(_modulePickerTapCommand, value)) return;
                _modulePickerTapCommand = value;
                OnPropertyChanged(nameof(ModulePickerTapCommand));
            }
        }

        public ICommand SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (Equals(_searchCommand, value)) return;
                _searchCommand = value;
                OnPropertyChanged(nameof(SearchCommand));
            }
        }

        public bool ModulePickerIsShowing
        {
            get => _modulePickerIsShowing;
            set
            {
                if (_modulePickerIsShowing == value) return;
                _modulePickerIsShowing = value;
                OnPropertyChanged(nameof(ModulePickerIsShowing));
            }
        }

        public bool IsCheckingConnectivity
        {
            get => _checkingConnectivity;
            private set
            {
                if (_checkingConnectivity == value) return;
                _checkingConnectivity = value;
                // ShowLoading is derived from this flag, so its change is raised as well; IsOnline
                // and IsLoading do the same.
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(IsCheckingConnectivity));
            }
        }

        public bool IsOnline
        {
            get => _isOnline;
            private set
            {
                if (_isOnline == value) return;
                _isOnline = value;
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// The connectivity check shows the loader only while IsOnline is true; for example,
        /// offline with IsLoading false gives false even while a check is running.
        /// </summary>
        public bool ShowLoading => IsLoading || (IsOnline && IsCheckingConnectivity);

        public AlvovexForm SelectedModule
        {
            get => _selectedModule;
            set
            {
                if (Equals(_selectedModule, value)) return;
                _selectedModule = value;
                OnPropertyChanged(nameof(SelectedModule));
                // Runs after the change notification and rebuilds SearchFields; because of the
                // equality check above, picking the same module again does not rebuild.
                ModuleSelected();
            }
        }

        public SearchPageModel(IRepository repository, INavigationService navigationService, ILinkCountService linkCountService) : base(linkCountService)
        {
            _repository = repository;
            _navigationService = navigationService;

            // Starts as online, so the search views are visible before the first check completes
            // and that check shows the loader.
            IsOnline = true;
            Title = AppResources.Search;
            ModulePickerTapCommand = new DebouncedCommand(tcs =>
            {
                ModulePickerIsShowing = true;
                tcs.SetResult(true);
            });
            // The completion source is set only after DoSearch has pushed the results page.
            SearchCommand = new DebouncedCommand(async tcs =>
            {
                await DoSearch();
                tcs.SetResult(true);
            });
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing is async void, so repeated appearances could overlap; this guard skips a
            // new check while one is running or modules are loading.
            if (IsCheckingConnectivity || IsLoading)
                return;

            IsCheckingConnectivity = true;
            IsOnline = await App.ConnectivityOn();
            IsCheckingConnectivity = false;

            // Modules load even when offline; IsOnline only affects which views are visible.
            await LoadModules();
        }

        private void ModuleSelected()
        {
            // Clearing the module empties the field list instead of leaving the previous form's
            // fields showing.
            if (_selectedModule == null)
            {
                SearchFields = Enumerable.Empty<ISearchFieldModel>();
                return;
            }
            Log.Debug("Selected module: {name}", _selectedModule.Name);

            var searchableFormFields = _repository.GetSearchableFields(_selectedModule.UniqueId);
            // Fields follow the form's default list attribute order, and ids with no searchable
            // field are dropped; for example, attributes [7, 3, 9] with searchable fields 3 and 7
            // give field 7, then field 3.
            var selectedAlvovexFormFields = _selectedModule.DefaultComponentListAttributesAsArray
                .Select(attributeId =>
                    searchableFormFields.FirstOrDefault(f => f.ComponentFieldId == attributeId))
                .Where(field => field != null).ToArray();

            // Null results from ForField are filtered out, and ToArray fixes the list as a
            // snapshot for the repeater.
            SearchFields =
                selectedAlvovexFormFields
                    .Select(SearchFieldModel.ForField)
                    .Where(sfm => sfm != null)
                    .ToArray();
        }

        private async Task LoadModules()
        {
            if (IsLoading) return;

            try
            {
                IsLoading = true;
                // Yields so the IsLoading change can reach the UI before the repository calls run.
                await Task.Yield();
                var currentLastUpdate = _repository.GetLastReferenceDataUpdateLocalTime();
                // An unchanged timestamp means Modules is already current; the finally block still
                // clears IsLoading on this early return.
                if (currentLastUpdate == _lastDataUpdate)
                    return;
                _lastDataUpdate = currentLastUpdate;
                Modules = _repository.GetSearchableForms();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task DoSearch()
        {
            // Keeps fields with at least one non-empty value, then emits every criterion of those
            // fields, empty ones included; for example, a field with values "a" and "" yields two
            // criteria.
            var criteria = SearchFields
                .Where(sf => sf.CriteriaList != null && sf.CriteriaList.Count > 0
                    && sf.CriteriaList.Any(c => !string.IsNullOrEmpty(c.QueryValue)))
                .SelectMany(sf => sf.CriteriaList
                    .Select(c => new SearchCriteria(sf.ComponentFieldId, c.QueryOperator, c.QueryValue))).ToArray();

            // The results page model receives the selected module and the criteria array through
            // Initialise.
            await _navigationService.PushAsync<SearchResultsPageModel>(model => model.Initialise(SelectedModule, criteria), LocalNavigation, true);
        }
    }
}
