using Roam.Styles;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// A spinner and a message, shown while the app decides which page comes first, or while a
    /// first download or a logout runs.
    /// </summary>
    public class AppBusyPage : ContentPage
    {
        public AppBusyPage(string message = null)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Palette.Common.OffWhite;
            Content = new ActivityViewControl(message ?? AppResources.PleaseWait);
        }
    }
}
