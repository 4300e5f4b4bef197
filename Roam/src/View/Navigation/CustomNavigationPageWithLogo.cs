using Roam.View.Toolbar;
using Xamarin.Forms;

namespace Roam.View.Navigation
{
    /// <summary>
    /// A navigation page whose bar shows the custom logo, when one is set, in place of the root
    /// page's title. Shown modally, it can also get a close button that pops it.
    /// </summary>
    public class CustomNavigationPageWithLogo : CustomNavigationPage
    {
        public CustomNavigationPageWithLogo(Page root, bool showCloseButton) : base(root)
        {
            if (ResourceImage.Logo != null)
            {
                SetTitleView(root, new Image
                {
                    Source = ResourceImage.Logo,
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Start
                });
            }

            if (showCloseButton)
            {
                root.ToolbarItems.Add(new DebouncedToolbarItem("close.png", () => Navigation.PopModalAsync()));
            }
        }
    }
}
