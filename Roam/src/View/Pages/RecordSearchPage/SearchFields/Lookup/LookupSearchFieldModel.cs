/*
 * Models a multi-select lookup search field whose choices are AlvovexLookupValue items carrying an
 * IsSelected flag. Tapping the field loads the values from App.DB when none are held, then pushes
 * a lazily built MultiLookupFieldPage modally, bound to this model's LookupValues, SaveCommand and
 * ClearCommand. Save and Clear both pop that modal; Clear also unselects every item. DisplayValue
 * and CriteriaList are recomputed from the selected items each time they are read.
 */
using Autofac;
using Roam.Data.Model;
using Roam.Services;
using Roam.View.Pages.Fields.MultiLookup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Pages.RecordSearchPage.SearchFields.Lookup
{
    public class LookupSearchFieldModel : BaseSearchFieldModel
    {
        public override Type ViewType => typeof(LookupSearchFieldView);

        public override string SelectedValueDescription => DisplayValue;

        protected override void ClearValue()
        {
            // LookupValues can be assigned null through its setter, so that case is guarded by
            // iterating an empty sequence instead.
            foreach (var lv in LookupValues ?? Enumerable.Empty<AlvovexLookupValue>())
                lv.IsSelected = false;
            OnPropertyChanged(nameof(DisplayValue));
            OnPropertyChanged(nameof(CriteriaList));
        }

        readonly INavigationService _navigationService;

        MultiLookupFieldPage _multiLookupFieldPage;
        /// <summary>
        /// Built on first access and then reused, so the same page and its bindings serve every
        /// later tap.
        /// </summary>
        MultiLookupFieldPage MultiLookupFieldPage => _multiLookupFieldPage ?? (_multiLookupFieldPage = CreateLookupFieldPage());

        public ICommand TappedCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }

        /// <summary>
        /// Starts as an empty sequence so Any and Where work before any values are loaded.
        /// </summary>
        IEnumerable<AlvovexLookupValue> _lookupValues = Enumerable.Empty<AlvovexLookupValue>();
        public IEnumerable<AlvovexLookupValue> LookupValues
        {
            get => _lookupValues;
            set
            {
                if (Equals(LookupValues, value)) return;
                _lookupValues = value;
                OnPropertyChanged(nameof(DisplayValue));
                OnPropertyChanged(nameof(CriteriaList));
                OnPropertyChanged(nameof(LookupValues));
            }
        }
        public string DisplayValue => GetDisplayValue();
        /// <summary>
        /// Deferred query: the filter runs again on every enumeration, so it reflects the items'
        /// current IsSelected flags.
        /// </summary>
        public IEnumerable<AlvovexLookupValue> GetSelectedItems() =>
            LookupValues.Where(lv => lv.IsSelected);

        public override IList<BaseSearchCriteriaModel> CriteriaList
        {
            get
            {
                var lookupValues = GetSelectedItems().ToList();
                if (!lookupValues.Any()) return null;
                var values = lookupValues.Select(lv => lv.Value);
                // Selected values 3 and 7 give one criterion "(3,7)" with operator in, listed in
                // LookupValues order.
                var valueString = string.Join(",", values);
                return new List<BaseSearchCriteriaModel>
                {
                    new BaseSearchCriteriaModel("(" + valueString + ")", "in")
                };
            }
        }

        string GetDisplayValue()
        {
            // Sorting by OrderNo makes the text independent of the sequence's order; labels are
            // joined with a comma and space, and no selection gives an empty string.
            var displayValueList = GetSelectedItems()
                .OrderBy(lv => lv.OrderNo)
                .Select(lv => lv.Label);

            return string.Join(", ", displayValueList);
        }

        public LookupSearchFieldModel(AlvovexFormField formField, INavigationService navigationService = null) : base(formField, "\uE915", 22)
        {
            // A caller may inject the navigation service; otherwise it is resolved from the app's
            // container.
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            TappedCommand = new DebouncedCommand(HandleTappedCommand);
            SaveCommand = new DebouncedCommand(HandleSaveCommand);
            ClearCommand = new DebouncedCommand(HandleClearCommand);

        }

        async void HandleTappedCommand(TaskCompletionSource<bool> tcs)
        {
            // Loads only while no values are held, so an empty result from the database is fetched
            // again on the next tap.
            if (!LookupValues.Any())
                LookupValues = App.DB.GetLookupValues(FormField);

            await _navigationService.PushModalAsync(MultiLookupFieldPage.ElementContentPage);
            tcs.SetResult(true);
        }

        async void HandleClearCommand(TaskCompletionSource<bool> tcs)
        {
            foreach (var lv in LookupValues)
                lv.IsSelected = false;
            OnPropertyChanged(nameof(DisplayValue));
            await _navigationService.PopModalAsync();
            tcs.SetResult(true);
        }

        async void HandleSaveCommand(TaskCompletionSource<bool> tcs)
        {
            // Save changes no data itself; it only refreshes DisplayValue from the items' current
            // IsSelected flags before closing the modal.
            OnPropertyChanged(nameof(DisplayValue));
            await _navigationService.PopModalAsync();
            tcs.SetResult(true);
        }

        MultiLookupFieldPage CreateLookupFieldPage()
        {
            return new MultiLookupFieldPage("Lookup", FormField)
            {
                BindingContext = this
            }.Bind(MultiLookupFieldPage.ItemsSourceProperty, nameof(LookupValues))
               .Bind(MultiLookupFieldPage.SaveCommandProperty, nameof(SaveCommand))
               .Bind(MultiLookupFieldPage.ClearCommandProperty, nameof(ClearCommand));
        }
    }
}
