/*
 * Shows either the notifications list or an offline message tile, chosen by the model's
 * ShowOffline flag; the list binds ShowOffline through an inverse converter, so only one of the
 * two is visible at a time. The list supports pull-to-refresh, an infinite scroll behavior and
 * two-way binding of the selected item, and its footer shows either a loading indicator or a
 * no-notifications message. Each row is a card bound to a NotificationDto. The card's details
 * button reaches the page model's command through a captured binding context, and a small accent
 * dot marks unread notifications.
 */
using Roam.Font;
using Roam.Infrastructure;
using Roam.RestApi.DataTransferObjects;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

namespace Roam.View.Pages.Notifications
{
    public class NotificationsPage : BasePageWithHeader<NotificationsPageModel>
	{
		/// <summary>
		/// Both views share the grid's single cell; their IsVisible bindings are opposite, so they
		/// never show together.
		/// </summary>
		protected override Xamarin.Forms.View GetContentView() =>
            new Grid
            {
                Children =
                {
                    NotificationsView()
                        .Bind(IsVisibleProperty, nameof(NotificationsPageModel.ShowOffline), converter: new InverseBoolConverter()),
                    OfflineView()
                        .Bind(IsVisibleProperty, nameof(NotificationsPageModel.ShowOffline))
                }
            };

        /// <summary>
        /// RetainElement makes the list create a cell for each item instead of recycling cells. The
        /// ItemTemplate lambda reads the page's BindingContext each time it builds a cell and
        /// passes it in, because each cell's own binding context is its NotificationDto, which has
        /// no commands.
        /// </summary>
        private CustomListView NotificationsView() =>
            new CustomListView(ListViewCachingStrategy.RetainElement)
                {
                    SeparatorVisibility = SeparatorVisibility.None,
                    Behaviors = {new InfiniteScrollBehavior()},
                    ItemTemplate = new DataTemplate(() => GetNotificationTemplate(BindingContext)),
                    IsPullToRefreshEnabled = true,
                    Footer = GetFooter()
                }
                .Bind(ListView.RefreshCommandProperty, nameof(
                    NotificationsPageModel.RefreshCommand))
                .Bind(ListView.IsRefreshingProperty, nameof(NotificationsPageModel.IsRefreshing))
                .Bind(ListView.ItemsSourceProperty, nameof(NotificationsPageModel.Notifications))
                .Bind(ListView.SelectedItemProperty, nameof(NotificationsPageModel.SelectedNotification), BindingMode.TwoWay);

        /// <summary>
        /// The loading indicator and the empty message sit in the same grid cell. Each has its own
        /// visibility flag on the model (ShowLoading and DisplayNoNotificationsMessage), so which
        /// one appears is decided by the model.
        /// </summary>
        private Xamarin.Forms.View GetFooter() =>
            new Grid
            {
                Children =
                {
                    new ActivityViewControl(AppResources.Loading)
                    {
                        // Uses the navigation bar's content background colour so the indicator
                        // blends with the area around the list.
                        BackgroundColor = NavigationBar.ContentBackgroundColor,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }.Bind(IsVisibleProperty, nameof(NotificationsPageModel.ShowLoading)),
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 40, 0, 0),
                        Text = AppResources.NoNotifications,
                        FontFamily = RobotoFont.Light,
                        FontSize = FieldStyle.FieldValueFontSize
                    }.Bind(IsVisibleProperty, nameof(NotificationsPageModel.DisplayNoNotificationsMessage))
                }
            };

        /// <summary>
        /// Static because it binds to nothing on the model; it is shown when the model reports that
        /// notifications are unavailable offline.
        /// </summary>
        private static StackLayout OfflineView() =>
            new IconMessageTile
            {
                IconText = "\uE916",
                MessageText = AppResources.NotificationsUnavailableOffline
            };

        /// <summary>
        /// Each card binds FormName, Date, Title and Body from the item. The body label is limited
        /// to three lines and tail-truncated, so long text ends in an ellipsis. The details button
        /// binds its Command to ShowNotificationDetailsCommand using parentBindingContext as the
        /// binding source. Its CommandParameter binds to "." so the command receives the
        /// NotificationDto itself. A 20 by 20 frame with a corner radius of 10 draws a round accent
        /// dot at the card's top-right corner, shown only while IsRead is false. The dot is
        /// InputTransparent, so taps pass through it to the card beneath.
        /// </summary>
        private ViewCell GetNotificationTemplate(object parentBindingContext) =>
            new CustomViewCell
            {
                View = new Grid
                {
                    Margin = new Thickness(20, 0, 20, 20),
                    Children =
                    {
                        new Frame
                        {
                            // The bottom padding is zero because the 40-unit details button row
                            // closes the card; its ContentView has a -10 right margin that pulls
                            // the icon toward the card's edge.
                            Padding = new Thickness(20, 20, 20, 0),
                            HasShadow = false,
                            CornerRadius = 5,
                            BorderColor = CellStyles.BorderColor,
                            BackgroundColor = CellStyles.BackgroundColor,
                            Content = new StackLayout
                            {
                                Children =
                                {
                                    new Grid
                                    {
                                        // The star column gives the form name all leftover width,
                                        // while the auto column keeps the date at its natural
                                        // width so it is not squeezed.
                                        ColumnDefinitions =
                                        {
                                            new ColumnDefinition {Width = GridLength.Star},
                                            new ColumnDefinition {Width = GridLength.Auto},
                                        },
                                        Children =
                                        {
                                            new Label
                                            {
                                                FontFamily = RobotoFont.Bold,
                                                FontSize = CellStyles.FieldLabelFontSize,
                                                TextColor = Color.Default,
                                                VerticalOptions = LayoutOptions.Center
                                            }.Bind(Label.TextProperty, nameof(NotificationDto.FormName)),

                                            new Label
                                            {
                                                FontFamily = RobotoFont.Light,
                                                FontSize = CellStyles.FieldValueFontSize,
                                                TextColor = Color.Default
                                            }
                                                .Bind(Label.TextProperty, nameof(NotificationDto.Date))
                                                .SetGridColumn(1)
                                        }
                                    },
                                    new Label
                                    {
                                        FontFamily = RobotoFont.Regular,
                                        FontSize = FieldStyle.FieldValueFontSize,
                                        TextColor = Color.Default
                                    }.Bind(Label.TextProperty, nameof(NotificationDto.Title)),
                                    new CustomLabel
                                    {
                                        FontFamily = RobotoFont.Light,
                                        FontSize = FieldStyle.FieldValueFontSize,
                                        TextColor = Color.Default,
                                        MaxLines = 3,
                                        LineBreakMode = LineBreakMode.TailTruncation
                                    }.Bind(Label.TextProperty, nameof(NotificationDto.Body)),
                                    new ContentView
                                    {
                                        Margin = new Thickness(0, 0, -10, 0),
                                        HorizontalOptions = LayoutOptions.End,
                                        Content = new IconButton
                                        {
                                            Text = "\uE926",
                                            WidthRequest = 40,
                                            HeightRequest = 40,
                                            BackgroundColor = Color.Transparent,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            TextColor = Color.DarkGray,
                                            FontSize = 26
                                        }
                                        .Bind(Button.CommandProperty,
                                            nameof(NotificationsPageModel
                                                .ShowNotificationDetailsCommand),
                                            source: parentBindingContext)
                                        .Bind(Button.CommandParameterProperty, ".")
                                    }
                                }
                            }
                        },
                        new Frame
                        {
                            InputTransparent = true,
                            HeightRequest = 20,
                            WidthRequest = 20,
                            CornerRadius = 10,
                            BackgroundColor = Palette.Common.Accent500,
                            Padding = 0,
                            HasShadow = false,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.End
                        }.Bind(IsVisibleProperty, nameof(NotificationDto.IsRead), converter: new InverseBoolConverter())
                    }
                }
            };
    }
}
