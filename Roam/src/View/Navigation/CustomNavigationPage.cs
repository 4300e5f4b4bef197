using Roam.Styles;
using Xamarin.Forms;

namespace Roam.View.Navigation
{
    /// <summary>
    /// The navigation page that wraps the app's root pages, in the accent colour.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
            BarBackgroundColor = Palette.Common.Accent500;
            BarTextColor = Color.White;
        }
    }
}
