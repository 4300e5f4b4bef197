using Roam.Font;
using Roam.Styles;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// The modal progress screen: a title over a spinner and a message. It cannot be closed with
    /// the back button; NavigationService pops it when the work is done.
    /// </summary>
    public class LoadingPage : ContentPage
    {
        public LoadingPage(string title, string info)
        {
            Title = title;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = title,
                        FontSize = 28,
                        FontFamily = RobotoFont.Light,
                        TextColor = Palette.Common.TitleColor,
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new ActivityViewControl(info)
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
