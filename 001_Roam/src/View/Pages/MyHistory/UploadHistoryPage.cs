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
    /// Modal page listing the latest uploads as tiles, newest first, reloaded each time it appears.
    /// </summary>
    public class UploadHistoryPage : BaseContentPage
    {
        private readonly IRepository _repository;
        private readonly ListView _listView;

        public UploadHistoryPage(INavigationService navigationService, IRepository repository)
        {
            _repository = repository;
            Title = AppResources.MyHistory;
            BackgroundColor = NavigationBar.ContentBackgroundColor;

            var closeCommand = new DebouncedCommand(async tcs =>
            {
                await navigationService.PopModalAsync();
                tcs.SetResult(true);
            });

            _listView = new CustomListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(TileCellView))
            };
            // Tapping a tile does nothing, so the selection is cleared at once.
            _listView.ItemTapped += (sender, e) => _listView.SelectedItem = null;

            Content = new StackLayout
            {
                Children =
                {
                    new NavBar(Title, "\uE912", closeCommand, NavigationBar.ContentBackgroundColor, 20),
                    _listView
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _listView.ItemsSource = _repository.GetAllUploadHistoryItems()
                .Select(TileCellViewModel.FromUploadHistoryItem)
                .ToArray();
        }
    }
}
