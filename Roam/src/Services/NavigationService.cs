/*
 * Wraps Xamarin.Forms navigation on the application's current MainPage and resolves pages and view
 * models from the Autofac scope. A view model is linked to its page through the PageAttribute on
 * the model type, and the resolved model becomes the page's BindingContext. Replacing the root
 * pops every modal and then sets a new MainPage, which is wrapped in a CustomNavigationPage unless
 * it is a non-UWP FlyoutPage or skipWrapper is set. The progress screen is a LoadingPage pushed as
 * a modal, and it is shown or dismissed only when it is on top of the modal stack.
 */
using Autofac;
using Roam.Infrastructure;
using Roam.Services.Authentication;
using Roam.Utils;
using Roam.View.Navigation;
using Roam.View.Pages;
using Serilog;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Roam.Services
{
    public class NavigationService : INavigationService
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly IDeviceUtils _deviceUtils;
        private readonly IAuthenticationService _authenticationService;


        /// <summary>
        /// Read on every access, so after ReplaceRoot all later calls act on the new root page's
        /// navigation.
        /// </summary>
        private Page MainPage => Application.Current.MainPage;

        private INavigation Navigation => MainPage.Navigation;

        private bool IsUWP => Device.RuntimePlatform.Equals("UWP");

        public NavigationService(ILifetimeScope lifetimeScope, IDeviceUtils deviceUtils, IAuthenticationService authenticationService)
        {
            _lifetimeScope = lifetimeScope;
            _deviceUtils = deviceUtils;
            _authenticationService = authenticationService;
        }

        public async Task PushPageAsync<TPage>(Action<TPage> initPage = null, bool animated = true) where TPage : Page
        {
            var page = _lifetimeScope.Resolve<TPage>();
            // The page is initialised before it is pushed, so its setup is in place when it first
            // appears.
            initPage?.Invoke(page);
            await Navigation.PushAsync(page, animated);
        }

        public async Task PushModalPageAsync<TPage>(Action<TPage> initPage = null, bool animated = true) where TPage : Page
        {
            var page = _lifetimeScope.Resolve<TPage>();
            initPage?.Invoke(page);
            await Navigation.PushModalAsync(page, animated);
        }

        public Task PushAsync<TModel>(Action<TModel> initModel, INavigation navigation = null, bool animated = true) where TModel : BaseModel
        {
            return PushAsync(initModel, navigation, animated, false);
        }

        public Task PushModalAsync<TModel>(Action<TModel> initModel, INavigation navigation = null,
            bool animated = true) where TModel : BaseModel
        {
            return PushAsync(initModel, navigation, animated, true);
        }

        private async Task PushAsync<TModel>(Action<TModel> initModel, INavigation navigation, bool animated, bool modal) where TModel : BaseModel
        {
            var modelType = typeof(TModel);
            var pageAttribute = modelType.GetCustomAttribute<PageAttribute>();
            // A model type without PageAttribute makes the call do nothing and raise no error.
            if (pageAttribute == null)
                return;
            if (_lifetimeScope.Resolve(pageAttribute.PageType) is Page page)
            {
                // The model is initialised before it becomes the BindingContext, so bindings see
                // the initial values.
                var model = _lifetimeScope.Resolve(modelType) as TModel;
                initModel?.Invoke(model);
                page.BindingContext = model;

                // A caller-supplied navigation is used when given; otherwise the current main
                // page's navigation is used.
                var currentNavigation = navigation ?? Navigation;
                if (modal)
                {
                    await currentNavigation.PushModalAsync(page, animated);
                }
                else
                {
                    await currentNavigation.PushAsync(page, animated);
                }
            }
        }

        public async Task PushModalAsync<TPage>(TPage page, bool animated = true) where TPage : Page
        {
            try
            {
                // A page that already has a parent is skipped without any message.
                if (page.Parent == null)
                {
                    await Navigation.PushModalAsync(page, animated);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error navigating to Page {pageTitle} - {message}", page.Title, e.Message);
                // The error is logged with the page title and then rethrown to the caller.
                throw;
            }
        }


        public async Task PopModalAsync(bool animated = true)
        {
            // Popping from an empty modal stack only logs a warning.
            if (Navigation.ModalStack.IsNullOrEmpty())
            {
                Log.Warning("Attempted to pop a modal from an empty stack!");
                return;
            }
            await Navigation.PopModalAsync(animated);
        }

        public TPage GetPage<TPage>() where TPage : Page
        {
            return _lifetimeScope.Resolve<TPage>();
        }

        public async Task ReplaceRoot<TPage>(bool skipWrapper = false) where TPage : Page
        {
            await ReplaceRoot(typeof(TPage), skipWrapper);
        }

        public async Task ReplaceRoot(Page page, bool skipWrapper = false)
        {
            if (Navigation.ModalStack.Any())
            {
                var modalCount = 0;
                // The count is captured before the loop because each pop shrinks ModalStack.
                // Exactly that many modals are then popped, without animation.
                var modalStackCount = Navigation.ModalStack.Count;
                while (modalCount < modalStackCount)
                {
                    modalCount++;
                    await Navigation.PopModalAsync(false);
                }
            }

            // On UWP even a FlyoutPage is wrapped in a navigation page, and GetMainPage unwraps it
            // again.
            if ((!IsUWP && page is FlyoutPage) || skipWrapper)
            {
                Application.Current.MainPage = page;
            }
            else
            {
                Application.Current.MainPage = new CustomNavigationPage(page);
            }
        }

        public async Task ReplaceRoot(Type pageType, bool skipWrapper = false)
        {
            var page = _lifetimeScope.Resolve(pageType) as Page;
            await ReplaceRoot(page, skipWrapper);
        }

        /// <summary>
        /// Makes the last type the root, then inserts the earlier types in front of the bottom page
        /// one by one. For [A, B, C], C becomes the root, B is inserted before C, and then A before
        /// B, giving A, B, C with C on top.
        /// </summary>
        public async Task ReplaceStack(params Type[] pageTypes)
        {
            if (pageTypes.Length >= 1)
            {
                await ReplaceRoot(pageTypes.Last());
            }
            for (int i = pageTypes.Length - 2; i >= 0; i--)
            {
                var page = _lifetimeScope.Resolve(pageTypes[i]) as Page;
                Navigation.InsertPageBefore(page, Navigation.NavigationStack.First());
            }
        }

        public void DismissMasterPage()
        {
            if (MainPage is FlyoutPage flyoutPage)
            {
                flyoutPage.IsPresented = false;
            }
        }

        public void RemovePage(Page page)
        {
            Navigation.RemovePage(page);
        }

        public async Task ShowProgressScreen(string title, string info, Func<Task> func)
        {
            try
            {
                _deviceUtils.PreventScreenLock(true);
                await ShowProgressScreen(title, info);
                // PreventScreenLock is turned off and the progress screen is dismissed in finally,
                // so both happen even if func throws.
                await func.Invoke();
            }
            finally
            {
                _deviceUtils.PreventScreenLock(false);
                await DismissProgressScreen();
            }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return MainPage.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public void GoToMyTasksTab()
        {
            if(GetMainPage() is Roam.View.Pages.MainPage mainPage)
            {
                mainPage.GoToMyTasksTab();
            }
        }

        public bool IsModalStackEmpty()
        {
            return !Navigation.ModalStack.Any();
        }

        public async Task ShowProgressScreen(string title, string info)
        {
            // A second call while a LoadingPage is on top pushes nothing, so only one loading
            // screen shows.
            if (!isLoadingPageDisplayed())
            {
                var loadingPage = new LoadingPage(title, info);
                await Navigation.PushModalAsync(loadingPage);
            }
        }

        private bool isLoadingPageDisplayed()
        {
            // Only the top modal is checked; a LoadingPage lower in the stack is not seen.
            var pageCurrentlyDisplayed = Navigation.ModalStack.LastOrDefault();
            return pageCurrentlyDisplayed is LoadingPage;
        }

        private async Task DismissProgressScreen()
        {
            // If another modal was pushed above the LoadingPage, nothing is popped and the loading
            // page stays.
            if (isLoadingPageDisplayed())
                await Navigation.PopModalAsync();
        }

        public async Task ForceLogout()
        {
            // A busy page is shown as root while logout runs, and then the welcome page replaces
            // it.
            await this.ReplaceRoot<AppBusyPage>();
            await _authenticationService.Logout();
            await this.ReplaceRoot<WelcomePage>();
        }

        public void OpenMainPageTab<TabPage>() where TabPage : Page
        {
            var mainPage = GetMainPage();
            // Does nothing when the main page is not the app's MainPage type.
            mainPage?.SetCurrentTab<TabPage>();
        }

        private MainPage GetMainPage()
        {
            // On UWP the MainPage set by ReplaceRoot may be a CustomNavigationPage, so its
            // RootPage is unwrapped.
            if (IsUWP)
            {
                if (MainPage is CustomNavigationPage navPage)
                    return navPage.RootPage as MainPage;
            }

            return MainPage as MainPage;
        }
    }
}
