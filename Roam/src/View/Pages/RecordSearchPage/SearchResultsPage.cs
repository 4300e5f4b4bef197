/*
 * Builds the search results screen in code as one list view whose header, rows and footer bind to
 * SearchResultsPageModel. The header holds the title, an added back button on UWP, and the module
 * name with the result count. Rows are tile cells, and the footer shows a searching indicator or a
 * no-results message. Further pages load through an infinite scroll behavior and pull to refresh
 * runs the page model's RefreshCommand, both acting on its Results collection.
 */
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Tiles;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace Roam.View.Pages.RecordSearchPage
{
    public class SearchResultsPage : BaseContentPage
    {
        public SearchResultsPage()
        {
            // the custom list view
            var listView = new CustomListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                Behaviors = { new InfiniteScrollBehavior() },
                IsPullToRefreshEnabled = true
            };

            // The title sits in its own layout so the UWP back button can be inserted before the
            // label.
            var titleStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label
                    {
                        Text = AppResources.SearchResults,
                        FontFamily = RobotoFont.Light,
                        FontSize = 28,
                        Margin = new Thickness(0,0,0,5)
                    }
                }
            };

            // header stuff such as back button, no results found, etc
            var headerStackLayout = new StackLayout
            {
                Children =
                {
                    titleStackLayout
                },
                Margin = new Thickness(20,0,20,0)
            };

            // The button goes in at index 0, left of the title, and runs the page model's
            // BackCommand, which pops to the root page.
            if (Device.RuntimePlatform == Device.UWP)
            {
                // UWP has no android/ios bar back button, so we must add one ourselves
                // there doesn't seem to be another way to do this...
                titleStackLayout.AddIconButton(
                        "\uE900",
                        index: 0,
                        size: null,
                        color: null)
                    .Bind(Button.CommandProperty, nameof(SearchResultsPageModel.BackCommand));
            }

            // Module name and count sit side by side; the count label is empty until a search
            // reports a total, then reads like "(42)".
            headerStackLayout.Children.Add(
                new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Label
                        {
                            FontFamily = RobotoFont.Light,
                            FontSize = 18
                        }.Bind(Label.TextProperty, nameof(SearchResultsPageModel.SelectedModuleName)),
                        new Label
                        {
                            FontFamily = RobotoFont.Light,
                            FontSize = 18
                        }.Bind(Label.TextProperty,nameof(SearchResultsPageModel.TotalResultsInParens))
                    }
                }
            );
            
            // Placing the header inside the list makes it scroll with the results.
            listView.Header = headerStackLayout;
            // With RecycleElement caching, tile cells are reused across rows and rebound to each
            // TileCellViewModel as the user scrolls.
            listView.ItemTemplate = new DataTemplate(() => new TileCellView());
            
            // when listView footer to display if no results 
            listView.Footer = new Grid
            {
                Children =
                {
                    new ActivityViewControl(AppResources.Searching)
                    {
                        // Both footer children share one grid cell; IsSearching and NoResultsFound
                        // decide what shows, and NoResultsFound is true only for a total of
                        // exactly zero.
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }.Bind(IsVisibleProperty, nameof(SearchResultsPageModel.IsSearching)),
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 40, 0, 0),
                        Text = AppResources.SearchNoResults,
                        FontFamily = RobotoFont.Light,
                        FontSize = 16
                    }.Bind(IsVisibleProperty, nameof(SearchResultsPageModel.NoResultsFound))
                }
            };

            // SelectedItem is two-way so a tap reaches the page model, which opens the record and
            // resets the selection; RefreshCommand and IsRefreshing drive the pull-to-refresh
            // spinner.
            Content = listView
                .Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(SearchResultsPageModel.Results))
                .Bind(ListView.SelectedItemProperty, nameof(SearchResultsPageModel.SelectedResult), BindingMode.TwoWay)
                .Bind(ListView.RefreshCommandProperty, nameof(SearchResultsPageModel.RefreshCommand))
                .Bind(ListView.IsRefreshingProperty, nameof(SearchResultsPageModel.IsRefreshing));
        }
    }
}
