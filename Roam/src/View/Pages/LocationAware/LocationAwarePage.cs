/*
 * Builds a location-based task page from a two-row grid: a filter picker sits above a recycling
 * list of tiles, and offline, unlocatable and loading tiles span both rows. Every view's content
 * and visibility is bound to LocationAwarePageModel, so the page keeps no state of its own and
 * simply shows whatever the model exposes. The map button is added twice: UWP gets a
 * FontAwesomeToolbarItem in ToolbarItems, and the base class's custom toolbar list gets a
 * CustomToolbarItem. Both buttons trigger ShowMapCommand. Each time the page appears, the model's
 * RefreshCommand runs.
 */
using System.Collections.Generic;
using Roam.Infrastructure;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Navigation;
using Roam.View.Pages.Tiles;
using Roam.View.Toolbar;
using Roam.ValueConverters;
using Xamarin.Forms;

namespace Roam.View.Pages.LocationAware
{
	public class LocationAwarePage : BasePageWithHeader<LocationAwarePageModel>
	{
		/// <summary>
		/// A new toolbar item is built on every read of this property.
		/// </summary>
		private CustomToolbarItem LocationMapToolbarItem => new CustomToolbarItem
		{
			Icon = "\U0000f5a0"
		}.Bind(CustomToolbarItem.OnTapCommandProperty, "ShowMapCommand");

		/// <summary>
		/// The Auto row is sized by the filter picker, and the star row gives the list all
		/// remaining height.
		/// </summary>
		protected override Xamarin.Forms.View GetContentView()
		{
			var grid = new Grid
			{
				Padding = new Thickness(20, 0, 20, 20),
				RowSpacing = 20,
				RowDefinitions =
				{
					new RowDefinition {Height = GridLength.Auto},
					new RowDefinition {Height = GridLength.Star},
				}
			};

			// The filter and the list share the ShowTiles binding, so they are shown and hidden
			// together.
			grid.Children.Add(GetFilterView()
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.ShowTiles))
				.SetGridRow(0));

			grid.Children.Add(GetTileListView()
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.ShowTiles))
				.SetGridRow(1));

			// The offline, unlocatable and loading tiles span both rows and are added after the
			// list. That puts them above the filter and the list when they overlap.
			grid.Children.Add(GetOfflineView()
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.IsOnline), converter: new InverseBoolConverter())
				.SetGridRowSpan(2));

			// The unlocatable tile sits in the same cell span as the offline tile, so if both
			// flags are set, the one added later covers the other.
			grid.Children.Add(GetUnlocatableView()
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.IsUnlocatable))
				.SetGridRowSpan(2));

			// Added last, so the loading view is drawn above every other tile.
			grid.Children.Add(GetLoadingView()
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.ShowLoading))
				.SetGridRowSpan(2));

			return grid;
		}

		protected override void InitialiseAdditionalUwpToolbarItems()
		{
			// This button binds MenuItem.CommandProperty rather than OnTapCommandProperty, but it
			// invokes the same ShowMapCommand as the custom item.
			ToolbarItems.Add(new FontAwesomeToolbarItem("\U0000f5a0")
				.Bind(Xamarin.Forms.MenuItem.CommandProperty, nameof(LocationAwarePageModel.ShowMapCommand)));
		}

		protected override List<CustomToolbarItem> GetAdditionalToolbarItems()
		{
			// Extends the base toolbar items instead of replacing them, so the shared buttons
			// stay.
			var toolbarItems = base.GetAdditionalToolbarItems();
			toolbarItems.Add(LocationMapToolbarItem);
			return toolbarItems;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The as cast gives null when the binding context is missing or of another type.
			var pageModel = BindingContext as LocationAwarePageModel;
			// Refreshes each time the page appears, so the task list follows the current location.
			// Nothing happens when there is no binding context.
			pageModel?.RefreshCommand.Execute(null);
		}

		private Xamarin.Forms.View GetFilterView()
		{
			// The open state and the selected value use two-way bindings, so the picker writes
			// them back to the model as well as reading them.
			return new FilterPicker(null)
				.Bind(FilterPicker.TapCommandProperty, nameof(LocationAwarePageModel.FilterPickerTapCommand))
				.Bind(FilterPicker.PickerIsShowingProperty, nameof(LocationAwarePageModel.FilterPickerIsShowing), BindingMode.TwoWay)
				.Bind(FilterPicker.PickerItemsSourceProperty, nameof(LocationAwarePageModel.FilterValues))
				.Bind(FilterPicker.PickerSelectedItemProperty, nameof(LocationAwarePageModel.SelectedFilterValue), BindingMode.TwoWay);
		}

		private StackLayout GetOfflineView()
		{
			return new IconMessageTile
			{
				IconText = "\U0000e916",
				MessageText = AppResources.LocationAwareNotAvailableOffline
			};
		}

		private StackLayout GetUnlocatableView()
		{
			return new IconMessageTile
			{
				IconText = "\U0000e920",
				MessageText = AppResources.LocationAwareUnlocatable
			};
		}

		private StackLayout GetTileListView()
		{
			// FillAndExpand lets this stack take the whole star row.
			var stackLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

			// The -20 horizontal margin cancels the grid's 20 padding, so the list spans the full
			// page width. Pull-to-refresh runs the same RefreshCommand that OnAppearing calls.
			stackLayout.Children.Add(new CustomListView(ListViewCachingStrategy.RecycleElement)
			{
				Margin = new Thickness(-20, 0, -20, 0),
                SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(typeof(TileCellView)),
				IsPullToRefreshEnabled = true
			}
			.Bind(ItemsView<Cell>.ItemsSourceProperty, nameof(LocationAwarePageModel.TileCellViewModels))
			.Bind(ListView.SelectedItemProperty, nameof(LocationAwarePageModel.SelectedRecord), BindingMode.TwoWay)
			.Bind(CustomListView.ScrollToTopProperty, nameof(LocationAwarePageModel.ScrollToTop))
			.Bind(ListView.RefreshCommandProperty, nameof(LocationAwarePageModel.RefreshCommand))
			.Bind(ListView.IsRefreshingProperty, nameof(LocationAwarePageModel.IsRefreshing))
			.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.TileCellViewModels), converter: new IsNotNullOrEmptyCollectionConverter()));

			// This label binds the same collection as the list above, but through
			// IsNullOrEmptyCollectionConverter. It shows the no-records message in the place the
			// list would otherwise fill.
			stackLayout.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 40, 0, 0),
				Text = AppResources.NoRecordsToDisplay,
				FontFamily = Font.RobotoFont.Light,
                FontSize = FieldStyle.FieldValueFontSize
			}
				.Bind(IsVisibleProperty, nameof(LocationAwarePageModel.TileCellViewModels), converter: new IsNullOrEmptyCollectionConverter()));

			return stackLayout;
		}
	}
}
