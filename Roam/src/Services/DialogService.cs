/*
 * Each alert and action sheet goes to the page that is Application.Current.MainPage at the moment
 * of the call, so dialogs follow page changes.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Roam.Services
{
    /// <summary>
    /// Shows alerts and action sheets over the current main page.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Read on every call rather than stored, which requires the application to have a main
        /// page set.
        /// </summary>
        private static Page MainPage => Application.Current.MainPage;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return MainPage.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// The result is true when accept is tapped.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }
    }
}
