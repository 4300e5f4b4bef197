/*
 * Builds the notification details layout: a title row sized to its text above a scrolling body
 * that fills the remaining height, both bound by property name to the page model's Title and Body,
 * with a please-wait indicator shown while the model's IsBusy is true.
 */
using Roam.Font;
using Roam.Infrastructure;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Notifications
{
	public class NotificationDetailsPage : BaseNavigationPage
    {
        /// <summary>
        /// Row 0 is Auto and row 1 is Star, so a long body scrolls inside its row instead of
        /// pushing the page taller. The activity control spans both rows and is added last, so it
        /// is drawn over the title and body while it is visible.
        /// </summary>
        protected override Xamarin.Forms.View PageView() =>
            new Grid
            {
                Padding = new Thickness(20, 10, 20, 20),
                RowSpacing = 20,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children =
                {
                    new Label
                    {
                        FontFamily = RobotoFont.Regular,
                        FontSize = 20
                    }.Bind(Label.TextProperty, nameof(NotificationDetailsPageModel.Title)),
                    new ScrollView
                    {
                        Content =
                            new Label
                            {
                                FontFamily = RobotoFont.Light,
                                FontSize = 17
                            }.Bind(Label.TextProperty, nameof(NotificationDetailsPageModel.Body))
                    }.SetGridRow(1),
                    new ActivityViewControl(AppResources.PleaseWait)
                        .SetGridRowSpan(2)
                        .Bind(IsVisibleProperty, nameof(NotificationDetailsPageModel.IsBusy))
                }
            };
    }
}
