/*
 * Searches the site form by a name text and a region chosen in a lookup, and then opens the only
 * hit. Each step waits for state the page loads on its own, such as the modules, the modal lookup,
 * the chosen value and the result count, before acting on it.
 */
using System.Linq;
using Roam.View.Pages;
using Roam.View.Pages.RecordSearchPage;
using Roam.View.Pages.RecordSearchPage.SearchFields.Lookup;
using Roam.View.Pages.RecordSearchPage.SearchFields.Text;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The search tab: criteria on two fields, the server's results and opening one of them.
    /// </summary>
    public class SearchTests : AppTest
    {
        [Fact]
        public void SearchByTwoCriteriaFindsAndOpensTheRecord() => InOwnProcess(async () =>
        {
            await NotificationsTests.LogIn();
            var page = await QrRoutingTests.ShowSearchTab();
            var model = (SearchPageModel)page.BindingContext;
            // Modules stays null or empty until loaded; comparing with true covers both cases.
            await WaitFor(() => OnMain(() => model.Modules?.Any()) == true, "the searchable forms");
            OnMain(() => model.SelectedModule = model.Modules.Single(m => m.UniqueId == "F_SITE"));

            var name = OnMain(() => model.SearchFields.OfType<TextSearchFieldModel>().Single(f => f.ComponentFieldId == "SITE_NAME"));
            var region = OnMain(() => model.SearchFields.OfType<LookupSearchFieldModel>().Single(f => f.ComponentFieldId == "SITE_REGION"));
            OnMain(() => name.TextValue = "e");
            OnMain(() => { region.TappedCommand.Execute(null); return 0; });
            // Tapping the region field opens its values as a modal page; a modal stack count of 1
            // means it is shown.
            await WaitFor(() => OnMain(() => Application.Current.MainPage.Navigation.ModalStack.Count) == 1, "the lookup values");
            OnMain(() => region.LookupValues.Single(v => v.Value == "REGIONS_1").IsSelected = true);
            OnMain(() => { region.SaveCommand.Execute(null); return 0; });
            // The display value "North" confirms the lookup saved REGIONS_1.
            await WaitFor(() => OnMain(() => region.DisplayValue) == "North", "the chosen region");

            OnMain(() => { model.SearchCommand.Execute(null); return 0; });
            var resultsPage = await WaitForPage<SearchResultsPage>();
            var results = (SearchResultsPageModel)resultsPage.BindingContext;
            // Results arrive after the page opens, so the total is polled until it reaches 1.
            await WaitFor(() => OnMain(() => results.TotalResults) == 1, "one result");
            Assert.Equal("F_SITE_0001", OnMain(() => results.Results.Single().RecordId));

            // Setting SelectedResult opens the record itself.
            OnMain(() => results.SelectedResult = results.Results[0]);
            var form = await WaitForPage<FormPage>();
            Assert.Equal("F_SITE_0001", OnMain(() => form.Model.RecordData.ServerId));
        });
    }
}
