/*
 * Builds a modal list of upload history tiles, topped by a navigation bar whose button closes the
 * page. The items are read from the repository once, in the constructor, and turned into tile view
 * models, so uploads made later do not appear until the page is built again.
 */
using System.Linq;
using Roam.Data;
using Roam.Services;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Tiles;
using Xamarin.Forms;

namespace Roam.View.Pages.MyHistory
{
    /// <summary>
    /// Modal page listing the latest uploads as tiles, newest first.
    /// </summary>
    public class UploadHistoryPage : BaseContentPage
    {
        public UploadHistoryPage(INavigationService navigationService, IRepository repository)
        {
            Title = AppResources.MyHistory;
            BackgroundColor = NavigationBar.ContentBackgroundColor;

            // RecycleElement reuses cells as rows scroll, and uneven rows let each tile take its
            // own height.
            var listView = new CustomListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(TileCellView)),
                ItemsSource = repository.GetAllUploadHistoryItems().Select(TileCellViewModel.FromUploadHistoryItem).ToArray()
            };
            // Tapping a tile does nothing, so the selection is cleared at once.
            listView.ItemTapped += (sender, e) => listView.SelectedItem = null;

            // The completion source is set only after the pop has been awaited.
            var closeCommand = new DebouncedCommand(async tcs => { await navigationService.PopModalAsync(); tcs.SetResult(true); });
            Content = new StackLayout
            {
                Children =
                {
                    new NavBar(Title, "\uE912", closeCommand, NavigationBar.ContentBackgroundColor, 20),
                    listView
                }
            };
        }
    }
}
