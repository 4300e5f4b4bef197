using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// Base of the app's pages. Each time the page appears its model gets the page's navigation
    /// and its OnAppearing call.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is BaseModel model)
            {
                model.LocalNavigation = Navigation;
                model.OnAppearing();
            }
        }
    }
}
