/*
 * Builds the My Tasks page from bindings to MyTasksPageModel properties; the page itself holds no
 * state. A vertical stack shows an offline notice, a filter picker and the task list. A loading
 * view is placed in the same grid cell over the stack. Which part shows depends on the model's
 * IsOnline, ShowFilter, IsListVisible, IsNoTaskVisible and ShowLoading.
 */
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Pages.Tiles;
using Roam.ValueConverters;
using Xamarin.Forms;

namespace Roam.View.Pages.MyTasks
{
    public class MyTasksPage : BasePageWithHeader<MyTasksPageModel>
    {
        protected override Xamarin.Forms.View GetContentView()
        {
            // The 20-unit side margin applies to every child; the list view below cancels it with
            // a negative margin.
            var mainGrid = new Grid {Margin = new Thickness(20, 0, 20, 0)};
            var mainGridChildren = mainGrid.Children;

            // The stack and the loading view both sit in the grid's single default cell, so they
            // overlap.
            mainGridChildren.Add(new StackLayout
            {
                Spacing = 20,
                Children =
                {
                    GetOfflineView().Bind(IsVisibleProperty, nameof(MyTasksPageModel.IsOnline),
                        converter: new InverseBoolConverter()),
                    GetFilterView().Bind(IsVisibleProperty, nameof(MyTasksPageModel.ShowFilter)),
                    GetMyTaskView()
                }
            });

            // Added after the stack, so it is drawn on top of the list while ShowLoading is true.
            mainGridChildren.Add(GetLoadingView()
                    .Bind(IsVisibleProperty, nameof(MyTasksPageModel.ShowLoading))
            );

            return mainGrid;
        }

        private Xamarin.Forms.View GetFilterView()
        {
            // These paths are string literals rather than nameof, so renaming the model properties
            // will not flag them; picker visibility and selection are two-way, so the model sees
            // what the user picks.
            return new FilterPicker(null)
                .Bind(FilterPicker.TapCommandProperty, "FilterPickerTapCommand")
                .Bind(FilterPicker.PickerIsShowingProperty, "FilterPickerIsShowing", BindingMode.TwoWay)
                .Bind(FilterPicker.PickerItemsSourceProperty, "FilterValues")
                .Bind(FilterPicker.PickerSelectedItemProperty, "SelectedFilterValue",BindingMode.TwoWay);
        }

        private StackLayout GetOfflineView()
        {
            return new IconMessageTile
            {
                IconText = "\uE916",
                MessageText = AppResources.MyTasksOfflineHeader + ". " + AppResources.MyTasksOfflineMessage
            };
        }

        /// <summary>
        /// Holds two children: the task list, and a label shown when the model reports no tasks.
        /// </summary>
        private StackLayout GetMyTaskView()
        {
            var myTaskView = new StackLayout {VerticalOptions = LayoutOptions.FillAndExpand};

            // RecycleElement reuses cells as they scroll, so TileCellView must refresh itself from
            // each new binding context.
            myTaskView.Children.Add(new CustomListView(ListViewCachingStrategy.RecycleElement)
                {
                    BackgroundColor = NavigationBar.ContentBackgroundColor,
                    Margin = new Thickness(-20, 0, -20, 0),
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = new DataTemplate(typeof(TileCellView)),
                    IsPullToRefreshEnabled = true,
                }.Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(MyTasksPageModel.TileCellViewModels))
                    .Bind(ListView.SelectedItemProperty, nameof(MyTasksPageModel.SelectedRecord),
                        BindingMode.TwoWay)
                    .Bind(CustomListView.ScrollToTopProperty, nameof(MyTasksPageModel.ScrollToTop))
                    .Bind(IsVisibleProperty, nameof(MyTasksPageModel.IsListVisible))
                    .Bind(ListView.RefreshCommandProperty, nameof(MyTasksPageModel.RefreshCommand))
                    .Bind(ListView.IsRefreshingProperty, nameof(MyTasksPageModel.IsRefreshing))
            );
            myTaskView.Children.Add(
                new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 20, 0, 0),
                    Text = AppResources.NoTasksAvailable,
                    FontFamily = RobotoFont.Light,
                    FontSize = FieldStyle.FieldValueFontSize,
                    TextColor = FieldStyle.ValueTextColor,
                }.Bind(IsVisibleProperty, nameof(MyTasksPageModel.IsNoTaskVisible))
            );
            return myTaskView;
        }
    }
}
