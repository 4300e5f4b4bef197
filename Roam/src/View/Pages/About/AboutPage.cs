/*
 * Builds a modal screen with a close button in its header and three label-over-value rows: the app
 * version, the server address and the server's version. All three values are read once, when the
 * page is built.
 */
using Roam.Font;
using Roam.Services;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.About
{
    /// <summary>
    /// Modal page with the app's version and the server it talks to.
    /// </summary>
    public class AboutPage : BaseContentPage
    {
        public AboutPage(INavigationService navigationService, ISettingsService settingsService)
        {
            Title = AppResources.AboutPageTitle;
            BackgroundColor = Color.White;

            // The command's completion source is set only after the modal pop finishes.
            var closeCommand = new DebouncedCommand(async tcs => { await navigationService.PopModalAsync(); tcs.SetResult(true); });

            // The app version comes from the assembly that holds App; the two server values come
            // from the settings service.
            Content = new StackLayout
            {
                Children =
                {
                    new NavBar(Title, "\uE912", closeCommand, Color.White, 20),
                    new StackLayout
                    {
                        Padding = new Thickness(20, 0),
                        Children =
                        {
                            Row(AppResources.AppVersion, typeof(App).Assembly.GetName().Version.ToString()),
                            Row(AppResources.Server, settingsService.GetServerAddress()),
                            Row(AppResources.ServerVersion, settingsService.GetWebAppVersion().ToString())
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Each row stacks a small label over its value, with no gap between them and 15 units
        /// below the row.
        /// </summary>
        private static Xamarin.Forms.View Row(string label, string value)
        {
            return new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 15),
                Children =
                {
                    new Label
                    {
                        // Label and value take their sizes and colours from FieldStyle, with the
                        // regular Roboto font.
                        Text = label,
                        FontFamily = RobotoFont.Regular,
                        FontSize = FieldStyle.FieldLabelFontSize,
                        TextColor = FieldStyle.LabelTextColor
                    },
                    new Label
                    {
                        Text = value,
                        FontFamily = RobotoFont.Regular,
                        FontSize = FieldStyle.FieldValueFontSize,
                        TextColor = FieldStyle.ValueTextColor
                    }
                }
            };
        }
    }
}
