/*
 * Builds the record search screen from four parts: a module picker, a scrolling list of search
 * fields with a Search button, an offline notice and a loading view, all bound to SearchPageModel
 * properties. IsOnline switches the picker and field list against the offline notice. A QR scan
 * action is added on both toolbar paths, the UWP toolbar items and the custom toolbar items. It
 * opens a scan page modally and hands the scanned text to the routing service once the modal is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Roam.Services;
using Roam.Services.Routing;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Roam.View.Navigation;
using Roam.View.Toolbar;
using Xamarin.Forms;
using ButtonStyles = Roam.Styles.ButtonStyles;

namespace Roam.View.Pages.RecordSearchPage
{
    public class SearchPage : BasePageWithHeader<SearchPageModel>
    {
        private readonly INavigationService _navigationService;
        private readonly IRoutingService _routingService;

        /// <summary>
        /// Services passed in take precedence; otherwise each is resolved from the app container,
        /// so the page can also be built with no arguments.
        /// </summary>
        public SearchPage(INavigationService navigationService = null, IRoutingService routingService = null)
        {
            _navigationService = navigationService ?? App.IocContainer.Resolve<INavigationService>();
            _routingService = routingService ?? App.IocContainer.Resolve<IRoutingService>();
        }

        protected override Xamarin.Forms.View GetContentView()
        {

            // The filter and search views show while IsOnline is true and the offline tile uses
            // the inverse converter, so exactly one of those states is visible, while the loading
            // view follows ShowLoading on its own.
            return new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 20),
                Spacing = 20,
                Children =
                {
                    GetFilterView().Bind(IsVisibleProperty, nameof(SearchPageModel.IsOnline)),
                    SearchView().Bind(IsVisibleProperty, nameof(SearchPageModel.IsOnline)),
                    OfflineView().Bind(IsVisibleProperty, nameof(SearchPageModel.IsOnline), BindingMode.Default,
                        new InverseBoolConverter()),
                    GetLoadingView().Bind(IsVisibleProperty, nameof(SearchPageModel.ShowLoading)),
                }
            };
        }

        protected override void InitialiseAdditionalUwpToolbarItems()
        {
            ToolbarItems.Add(new FontAwesomeToolbarItem("\uF029", async () => { await ScanQRAsync(_navigationService, _routingService); }));
        }

        protected override List<CustomToolbarItem> GetAdditionalToolbarItems()
        {
            // Extends the base toolbar items rather than replacing them.
            var toolbarItems = base.GetAdditionalToolbarItems();
            toolbarItems.Add(QRCodeToolbarItem);
            return toolbarItems;
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new toolbar item with its own debounced
        /// command.
        /// </summary>
        private CustomToolbarItem QRCodeToolbarItem =>
            new CustomToolbarItem()
            {
                Icon = "\uF029",
                OnTapCommand = new DebouncedCommand(ScanQRAysncCommand)
            };

        /// <summary>
        /// Completes the debounced command's completion source after ScanQRAsync returns, which
        /// happens once the scan page has been pushed, not when a code is read.
        /// </summary>
        private async void ScanQRAysncCommand(object item, TaskCompletionSource<bool> tcs)
        {
            await ScanQRAsync(_navigationService, _routingService);
            tcs.SetResult(true);
        }

        public static async Task ScanQRAsync(INavigationService navigationService,
            IRoutingService routingService)
        {
            // Callback handed to ScanPage: it pops the modal first, then routes the scanned text;
            // a null result or empty text only closes the scanner.
            Action<ZXing.Result> scanLocation = async zxResult =>
            {
                // Dismiss the modal
                await navigationService.PopModalAsync(true);
                if (!string.IsNullOrEmpty(zxResult?.Text))
                {
                    await routingService.Route(zxResult.Text);
                }
            };
            await navigationService.PushModalAsync(new ScanPage(scanLocation), true);
        }

        private Xamarin.Forms.View GetFilterView()
        {
            // Two-way bindings let the picker write its open state and the chosen module back to
            // the model; the picker is given a binding on Name for its items.
            return new FilterPicker(new Binding("Name"))
                .Bind(FilterPicker.TapCommandProperty, nameof(SearchPageModel.ModulePickerTapCommand))
                .Bind(FilterPicker.PickerIsShowingProperty, nameof(SearchPageModel.ModulePickerIsShowing),
                    BindingMode.TwoWay)
                .Bind(FilterPicker.PickerItemsSourceProperty, nameof(SearchPageModel.Modules))
                .Bind(FilterPicker.PickerSelectedItemProperty, nameof(SearchPageModel.SelectedModule),
                    BindingMode.TwoWay);
        }

        private static ScrollView SearchView()
        {
            // The negative horizontal margin, undone by the inner stack's margin, lets the scroll
            // area reach past the page's 20-unit side margins while the content stays aligned with
            // the rest of the page.
            return new ScrollView
            {
                Margin = new Thickness(-20, 0, -20, 0),
                Content = new StackLayout
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Children =
                    {
                        new RepeaterView
                        {
                            // Each field model is drawn by the view registered for its exact type;
                            // the Search button below is hidden until a module is selected,
                            // through the not-null converter on SelectedModule.
                            ItemTemplate = new SearchFieldDataTemplateSelector()
                        }.Bind(RepeaterView.ItemsSourceProperty, nameof(SearchPageModel.SearchFields)),
                        new ContentView
                        {
                            Padding = new Thickness(0, 20, 0, 0),
                            Content = new Button
                            {
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                CornerRadius = 5,
                                Style = ButtonStyles.DefaultEnabledStyle,
                                FontFamily = Font.RobotoFont.Bold,
                                FontSize = 16,
                                Text = AppResources.Search
                            }
                            .Bind(Button.CommandProperty, nameof(SearchPageModel.SearchCommand))
                            .Bind(IsVisibleProperty, nameof(SearchPageModel.SelectedModule), BindingMode.Default,
                                new IsNotNullConverter())
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The tile is returned as a StackLayout and shows an icon with the offline search message.
        /// </summary>
        private StackLayout OfflineView()
        {
            return new IconMessageTile
            {
                IconText = "\uE916",
                MessageText = AppResources.SearchUnavailableOffline,
            };
        }
    }
}
