/*
 * Turns a parsed deep link into an action on one form. The base class resolves its services, finds
 * the searchable form whose UniqueId equals the link's form id, and keeps the query parameters;
 * each subclass implements Perform. NewAction writes each parameter into the form's currently
 * edited record according to the matching field's type, then opens that record in a modal
 * FormPage; it reports problems through alert dialogs rather than exceptions. OpenAction, when
 * connected, either opens a record by its UniqueId or searches the form's default component list
 * with criteria built from the parameters, and opens the single hit.
 */
using Autofac;
using Roam.Data;
using Roam.Data.Model;
using Roam.Services.Search;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Roam.View.Pages;

namespace Roam.Services.Routing
{
    public abstract class RoutingAction
    {
        /// <summary>
        /// Any service left null is resolved from App.IocContainer, so tests can pass substitutes
        /// while callers such as UrlParser can omit them. Repository must be assigned before Form
        /// is looked up, because the lookup uses it.
        /// </summary>
        protected RoutingAction(string formId, NameValueCollection parameters, INavigationService navigationService = null, IRepository repository = null, IDialogService dialogService = null)
        {
            NavigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            Repository = repository ?? App.IocContainer.Resolve<IRepository>();
            DialogService = dialogService ?? App.IocContainer.Resolve<IDialogService>();
            // The id comparison is exact and case-sensitive. Form is null when no searchable form
            // matches, and UrlParser treats that as an error before Perform can run.
            Form = Repository.GetSearchableForms().FirstOrDefault(form => form.UniqueId.Equals(formId));
            Parameters = parameters;
        }

        protected INavigationService NavigationService { get; }
        protected IRepository Repository { get; }
        protected IDialogService DialogService { get; }
        public AlvovexForm Form { get; }
        public NameValueCollection Parameters { get; }

        public abstract Task Perform();

        /// <summary>
        /// Handles the 'new' action: each query key is a field's component field id, and its values
        /// are what to put in that field.
        /// </summary>
        public class NewAction : RoutingAction
        {
            public NewAction(string formId, NameValueCollection parameters, INavigationService navigationService = null, IRepository repository = null, IDialogService dialogService = null) : base(formId, parameters, navigationService, repository, dialogService)
            {

            }

            public override async Task Perform()
            {
                var record = Form.GetCurrentlyEditedRecord();
                // Fields are set one after another, so alerts appear in parameter order; a key
                // that fails shows its alert and the loop moves on.
                foreach (var fieldBmsId in Parameters.AllKeys)
                {
                    // GetValues keeps repeated keys separate, so '?F=a&F=b' passes ['a','b'],
                    // which is what the multi-value field types expect.
                    await SetFieldValueOnRecord(Form, record, fieldBmsId, Parameters.GetValues(fieldBmsId));
                }

                // The form opens even when some or all parameters could not be applied, showing
                // whatever values were set.
                await NavigationService.PushModalAsync(new FormPage(Form, record));
            }

            private async Task SetFieldValueOnRecord(AlvovexForm form, AlvovexRecord record, string fieldBmsId, string[] values)
            {
                // Keys match component field ids ignoring case, and the first matching field wins.
                var matchingField = Repository.GetFields(form.UniqueId).FirstOrDefault(f => string.Equals(f.ComponentFieldId, fieldBmsId, System.StringComparison.InvariantCultureIgnoreCase));

                if (matchingField == null)
                {
                    var message = string.Format(AppResources.NoFieldFound, fieldBmsId);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return;
                }

                // Single lookups and matrix fields are checked here because Single() below would
                // throw on more than one value.
                if (values.Length > 1 && new [] {RoamFormFieldType.Lookup, RoamFormFieldType.ComponentLookup, RoamFormFieldType.Matrix}.Contains(matchingField.FieldType))
                {
                    var message = string.Format(AppResources.CannotSetMultipleValues, fieldBmsId);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return;
                }

                // Any field type not listed here only produces the FieldCannotBeSet alert and
                // leaves the record unchanged.
                switch (matchingField.FieldType)
                {
                    case RoamFormFieldType.Lookup:
                        await SetSingleLookupValue(record, matchingField, values.Single());
                        break;
                    case RoamFormFieldType.MultiLookup:
                        await SetMultiLookupValue(record, matchingField, values);
                        break;
                    case RoamFormFieldType.ComponentLookup:
                        await SetSingleComponentLookupValue(record, matchingField, values.Single());
                        break;
                    case RoamFormFieldType.MultiComponentLookup:
                        await SetMultiComponentLookupValue(record, matchingField, values);
                        break;
                    case RoamFormFieldType.Matrix:
                        // A Matrix parameter given several values is caught by the check
                        // above, so Single() sees exactly one value here.
                        await SetMatrixValue(record, matchingField, values.Single());
                        break;
                    default:
                        var message = string.Format(AppResources.FieldCannotBeSet, fieldBmsId);
                        await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                        break;
                }
            }

            /// <summary>
            /// Looks the value up among this record's lookup values for the field, ignoring case,
            /// and stores the matched item's Value. The stored text therefore takes the casing of
            /// the lookup list, not of the URL.
            /// </summary>
            private async Task SetSingleLookupValue(AlvovexRecord record, AlvovexFormField matchingField, string valueId)
            {
                var lookupValues = Repository.GetLookupValues(matchingField, record).ToList();
                var valueToSet = lookupValues.FirstOrDefault(item => string.Equals(item.Value, valueId, System.StringComparison.InvariantCultureIgnoreCase));
                if (valueToSet == null)
                {
                    var message = string.Format(AppResources.NoValueFound, valueId);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return;
                }

                var lookupValueToUpdate = record.GetValueForField(matchingField);
                lookupValueToUpdate.Value = valueToSet.Value;
                Repository.Update(lookupValueToUpdate);
            }

            /// <summary>
            /// Values missing from the lookup list are reported together in one alert but do not
            /// stop the update. The found ones are still stored, and if none match, the field is
            /// set to an empty string.
            /// </summary>
            private async Task SetMultiLookupValue(AlvovexRecord record, AlvovexFormField matchingField, string[] values)
            {
                var lookupValues = Repository.GetLookupValues(matchingField, record).ToList();
                var valuesToSet = lookupValues.Where(item => values.Any(valueId => string.Equals(item.Value, valueId, System.StringComparison.InvariantCultureIgnoreCase))).ToList();

                var valuesIdsNotFound = values.Where(valueId => !lookupValues.Any(item => string.Equals(item.Value, valueId, System.StringComparison.InvariantCultureIgnoreCase))).ToList();
                if (valuesIdsNotFound.Any())
                {
                    var message = string.Format(AppResources.NoValueFound, string.Join(",", valuesIdsNotFound));
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                }

                // Each id is wrapped in pipes and the results are joined with semicolons; for
                // example, matches 'a' and 'b' give '|a|;|b|'. Distinct drops a value that was
                // passed twice.
                var valueIds = valuesToSet.Select(valueId => "|" + valueId.Value + "|").Distinct();
                var valuesToBeStored = string.Join(";", valueIds);
                var lookupValueToUpdate = record.GetValueForField(matchingField);
                lookupValueToUpdate.Value = valuesToBeStored;
                Repository.Update(lookupValueToUpdate);
            }

            /// <summary>
            /// Looks the single value up by BMS id (the true flag) and stores the referenced
            /// record's UniqueId. A missing or ambiguous match leaves the field untouched, because
            /// the alert has already been shown.
            /// </summary>
            private async Task SetSingleComponentLookupValue(AlvovexRecord record, AlvovexFormField matchingField, string valueDescription)
            {
                var refDataRecord = await GetMatchingRefDataRecord(record, matchingField, valueDescription, true);

                if (refDataRecord == null)
                {
                    return;
                }

                var refDataValue = record.GetValueForField(matchingField);
                refDataValue.Value = refDataRecord.UniqueId;
                Repository.Update(refDataValue);
            }

            /// <summary>
            /// Unlike the single case, each value is matched without the BMS-id flag. Values with
            /// no match or with several matches are skipped after their alert, and the rest are
            /// stored.
            /// </summary>
            private async Task SetMultiComponentLookupValue(AlvovexRecord record, AlvovexFormField matchingField, string[] values)
            {
                var matchingValues = new List<AlvovexRefDataRecord>();
                foreach (var value in values)
                {
                    var currentMatchingRefDataRecord = await GetMatchingRefDataRecord(record, matchingField, value, false);
                    if (currentMatchingRefDataRecord != null)
                    {
                        matchingValues.Add(currentMatchingRefDataRecord);
                    }
                }

                // Stored as distinct UniqueIds joined with semicolons and no pipes, e.g. 'r1;r2';
                // when nothing matches, an empty string is stored.
                var distinctValueIds = matchingValues.Select(v => v.UniqueId).Distinct();
                var valuesToBeStored = string.Join(";", distinctValueIds);
                var refDataValue = record.GetValueForField(matchingField);
                refDataValue.Value = valuesToBeStored;
                Repository.Update(refDataValue);
            }

            /// <summary>
            /// The URL value is a matrix result id, but the field stores that result's Value, not
            /// the id.
            /// </summary>
            private async Task SetMatrixValue(AlvovexRecord record, AlvovexFormField matchingField, string matrixResultId)
            {
                var matrixResult = Repository.GetMatrixResult(matrixResultId);
                if (matrixResult == null)
                {
                    var message = string.Format(AppResources.NoValueFound, matrixResultId);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return;
                }

                var matrixValue = record.GetValueForField(matchingField);
                matrixValue.Value = matrixResult.Value;
                Repository.Update(matrixValue);
            }

            /// <summary>
            /// Returns the one referential data record matching the value. For no match it shows
            /// NoValueFound and returns null; for several matches it shows MoreThanOneValueFound
            /// and returns null, so callers only need a null check.
            /// </summary>
            private async Task<AlvovexRefDataRecord> GetMatchingRefDataRecord(AlvovexRecord record, AlvovexFormField matchingField, string valueDescription, bool isValueBMSId)
            {
                var matchingValues = isValueBMSId
                    ? Repository.GetReferentialDataFromBmsId(record.Id, matchingField, valueDescription)
                    : Repository.GetReferentialData(record.Id, matchingField, valueDescription);

                if (!matchingValues.Any())
                {
                    var message = string.Format(AppResources.NoValueFound, valueDescription);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return null;
                }

                if (matchingValues.Count > 1)
                {
                    var message = string.Format(AppResources.MoreThanOneValueFound, valueDescription);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                    return null;
                }

                return matchingValues.Single();
            }
        }

        /// <summary>
        /// Handles the 'open' action by opening an existing record, found either directly by
        /// UniqueId or through a server search.
        /// </summary>
        public class OpenAction : RoutingAction
        {
            private readonly ISearchService _searchService;
            private readonly ITransientRecordService _transientRecordService;

            public OpenAction(string formId, NameValueCollection parameters, INavigationService navigationService = null, IRepository repository = null, IDialogService dialogService = null, ISearchService searchService = null, ITransientRecordService transientRecordService = null) : base(formId, parameters, navigationService, repository, dialogService)
            {
                _searchService = searchService ?? App.IocContainer.Resolve<ISearchService>();
                _transientRecordService = transientRecordService ?? App.IocContainer.Resolve<ITransientRecordService>();
            }

            public override async Task Perform()
            {
                // Both the UniqueId lookup and the search run only when App.ConnectivityOn reports
                // a connection; otherwise an alert is shown and nothing opens.
                if (!await App.ConnectivityOn())
                {
                    await DialogService.DisplayAlert(AppResources.SearchUnavailableOffline, AppResources.SearchNoResults, AppResources.OK);
                    return;
                }

                // A lone parameter whose key is exactly 'UniqueId' (case-sensitive) skips the
                // search and asks the transient record service for that record directly. When
                // other keys are present, the search path handles all of them instead.
                if (Parameters.AllKeys.Length == 1 && Parameters.AllKeys.First().Equals("UniqueId"))
                {
                    var record = _transientRecordService.GetRecord(Form.UniqueId, Parameters.Get("UniqueId"));
                    await NavigationService.PushModalAsync(new FormPage(record.Form, record));
                }
                else
                {
                    var criteria = getCriteria();
                    if (criteria != null && criteria.Any())
                    {
                        // Offset 0 and page size 2 fetch at most two items. Only the first is ever
                        // read, and the choice between one match and several is made from Total.
                        var results = await _searchService.Search(Form.DefaultComponentListId, criteria, 0, 2);
                        await processSearchResultsAsync(results);
                    }
                    else
                    {
                        await DialogService.DisplayAlert(AppResources.Info, AppResources.SearchNoMatchingFields, AppResources.OK);
                    }
                }
            }

            /// <summary>
            /// Builds one criterion per parameter key that equals a field's component field id
            /// exactly, case included. Keys without such a field are silently dropped, so the
            /// result is empty when none match.
            /// </summary>
            private IEnumerable<SearchCriteria> getCriteria()
            {
                var formFields = Repository.GetFields(Form.UniqueId);

                return Parameters.AllKeys
                    .Select(fieldBMSId => formFields.FirstOrDefault(f => f.ComponentFieldId == fieldBMSId))
                    .Where(field => field != null).ToArray()
                    .Select(sf => getSearchCriteria(sf, Parameters.Get(sf.ComponentFieldId)))
                    .ToArray();
            }

            /// <summary>
            /// Picks the operator by field type: lookups use 'in' with the value in parentheses,
            /// ComponentLookup uses 'contains' on the raw value, and other types send the raw value
            /// with no operator. NameValueCollection.Get joins repeated keys with commas, so
            /// '?F=a&amp;F=b' on a lookup field gives 'in' with '(a,b)'.
            /// </summary>
            private SearchCriteria getSearchCriteria(AlvovexFormField formField, string paramValue)
            {
                string queryOp = null;
                string fieldValue = paramValue;

                switch ((RoamFormFieldType)formField.Type)
                {
                    case RoamFormFieldType.Lookup:
                    case RoamFormFieldType.MultiLookup:
                        queryOp = "in";
                        fieldValue = "(" + paramValue + ")";
                        break;
                    case RoamFormFieldType.Matrix:
                        // A matrix parameter is a result id, but the search matches on that
                        // result's Label; an unknown id yields an empty search value.
                        var matrixResult = App.DB.GetMatrixResult(paramValue);
                        queryOp = "contains";
                        fieldValue = matrixResult?.Label ?? "";
                        break;
                    case RoamFormFieldType.ComponentLookup:
                        queryOp = "contains";
                        break;
                }

                return new SearchCriteria(formField.ComponentFieldId, queryOp, fieldValue);
            }

            private async Task processSearchResultsAsync(RestApi.DataTransferObjects.RecordsSummaryDto results)
            {
                // With exactly one hit, its 'id' entry, or null when the item has none, is passed
                // to the transient record service and that record is opened.
                if (results.Total == 1)
                {
                    var firstResult = results.ItemsWithValues.First();
                    var recordId = firstResult.TryGetValue("id", out var recId) ? recId : null;
                    var record = _transientRecordService.GetRecord(Form.UniqueId, recordId);
                    await NavigationService.PushModalAsync(new FormPage(record.Form, record));
                }
                else if (results.Total > 1)
                {
                    var message = string.Format(AppResources.MoreThanOneValueFound, Form.Name);
                    await DialogService.DisplayAlert(AppResources.Info, message, AppResources.OK);
                }
                else
                {
                    await DialogService.DisplayAlert(AppResources.Info, AppResources.SearchNoResults, AppResources.OK);
                }
            }
        }
    }
}
