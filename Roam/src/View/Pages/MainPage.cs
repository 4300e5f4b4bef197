using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Roam.Features;
using Roam.Services;
using Roam.View.Navigation;
using Roam.View.Pages.LocationAware;
using Roam.View.Pages.MyTasks;
using Roam.View.Pages.NewTask;
using Roam.View.Pages.Notifications;
using Roam.View.Pages.RecordSearchPage;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// The page of a logged-in user: the side menu as the flyout and the tabs as the detail. Each
    /// tab has its own navigation stack, and its title carries the badge count of its records.
    /// </summary>
    public class MainPage : FlyoutPage
    {
        private readonly INotificationNavigationService _notificationNavigationService;
        private readonly TabbedPage _tabbedPage = new TabbedPage();

        public MainPage(MenuPage menuPage, INotificationNavigationService notificationNavigationService)
        {
            _notificationNavigationService = notificationNavigationService;
            Flyout = menuPage;

            AddTab(new MyTasksPage());
            AddTab(new NewTaskPage());
            AddTab(new SearchPage());
            if (Feature.IsEnabled<LocationAwareFeature>())
                AddTab(new LocationAwarePage());
            if (Feature.IsEnabled<NotificationsPageFeature>())
                AddTab(new NotificationsPage());

            _tabbedPage.CurrentPageChanged += (sender, args) => (GetTabPage(_tabbedPage.CurrentPage) as ITabPage)?.OnTabSelected();
            Detail = _tabbedPage;
        }

        /// <summary>
        /// Opens what the notification tapped before or while the app was away points at, once.
        /// </summary>
        public async Task CheckPendingNotification()
        {
            var notificationData = App.PendingNotificationData;
            App.PendingNotificationData = null;
            await _notificationNavigationService.HandleNotificationTap(notificationData);
        }

        public void GoToMyTasksTab()
        {
            SetCurrentTab<MyTasksPage>();
        }

        public void SetCurrentTab<TTabPage>() where TTabPage : Page
        {
            var tab = FindTab<TTabPage>();
            if (tab != null)
                _tabbedPage.CurrentPage = tab;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await CheckPendingNotification();
        }

        private void AddTab(Page page)
        {
            var tab = new CustomNavigationPageWithLogo(page, false) { Title = page.Title };
            if (page.BindingContext is BaseToolbarModel model)
                model.PropertyChanged += OnToolbarModelPropertyChanged;
            _tabbedPage.Children.Add(tab);
        }

        /// <summary>
        /// Every tab model reads all the counts when its page appears, so the latest count from
        /// any of them goes to the tab it belongs to.
        /// </summary>
        private void OnToolbarModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (BaseToolbarModel)sender;
            if (e.PropertyName == nameof(BaseToolbarModel.MyTasksCount))
                SetBadge<MyTasksPage>(model.MyTasksCount);
            else if (e.PropertyName == nameof(BaseToolbarModel.LocationAwareCount))
                SetBadge<LocationAwarePage>(model.LocationAwareCount);
            else if (e.PropertyName == nameof(BaseToolbarModel.UnreadNotificationCount))
                SetBadge<NotificationsPage>(model.UnreadNotificationCount);
        }

        private void SetBadge<TTabPage>(int count) where TTabPage : Page
        {
            var tab = FindTab<TTabPage>();
            if (tab != null)
            {
                var title = GetTabPage(tab).Title;
                Device.BeginInvokeOnMainThread(() => tab.Title = count > 0 ? $"{title} ({count})" : title);
            }
        }

        private Page FindTab<TTabPage>() where TTabPage : Page
        {
            return _tabbedPage.Children.FirstOrDefault(t => GetTabPage(t) is TTabPage);
        }

        private static Page GetTabPage(Page tab)
        {
            return (tab as NavigationPage)?.RootPage;
        }
    }
}
