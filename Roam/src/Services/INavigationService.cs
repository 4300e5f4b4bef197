/*
 * Wraps Xamarin.Forms navigation. Callers push pages either by page type, with an optional
 * initializer for the page, or by model type, with an initializer for the model. It also replaces
 * the root or the whole stack, shows alerts and progress screens, and switches main-page tabs.
 */
using System;
using System.Threading.Tasks;
using Roam.View.Pages;
using Xamarin.Forms;
using INavigation = Xamarin.Forms.INavigation;

namespace Roam.Services
{
    public interface INavigationService
    {
        Task PushPageAsync<TPage>(
            Action<TPage> initPage = null,
            bool animated = true
        ) where TPage : Page;

        Task PushModalPageAsync<TPage>(
            Action<TPage> initPage = null,
            bool animated = true
        ) where TPage : Page;

        /// <summary>
        /// navigation defaults to null, which leaves the choice of navigation stack to the
        /// implementation.
        /// </summary>
        Task PushAsync<TModel>(
            Action<TModel> initModel,
            Xamarin.Forms.INavigation navigation = null,
            bool animated = true
        ) where TModel : BaseModel;
        
        Task PushModalAsync<TModel>(
            Action<TModel> initModel,
            Xamarin.Forms.INavigation navigation = null,
            bool animated = true
        ) where TModel : BaseModel;
        
        /// <summary>
        /// Unlike the other push methods, this one takes a page instance that has already been
        /// built.
        /// </summary>
        Task PushModalAsync<TPage>(
            TPage page,
            bool animated = true
        ) where TPage : Page;

        Task PopModalAsync(
            bool animated = true
        );

        Task ReplaceRoot<TPage>(bool skipWrapper = false) where TPage : Page;
        Task ReplaceRoot(Page page, bool skipWrapper = false);
        /// <summary>
        /// Takes page types rather than instances, as a params array.
        /// </summary>
        Task ReplaceStack(params Type[] pageTypes);

        TPage GetPage<TPage>() where TPage : Page;
        void DismissMasterPage();
        void RemovePage(Page page);
        Task ShowProgressScreen(string title, string info, Func<Task> func);
        Task ShowProgressScreen(string title, string info);

        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        
        void GoToMyTasksTab();
        
        bool IsModalStackEmpty();
        
        Task ForceLogout();

        void OpenMainPageTab<TabPage>() where TabPage : Page;
    }
}
