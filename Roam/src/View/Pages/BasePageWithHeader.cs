/*
 * Builds a tab page around a model taken from the app container: the constructor makes the model
 * the binding context, binds the page title to the model's Title, then fills Content once.
 * GetContentView and, depending on platform, either InitialiseAdditionalUwpToolbarItems or
 * GetAdditionalToolbarItems are called from this base constructor, so an override runs before the
 * derived constructor body and cannot rely on fields set there. Header buttons bind their commands
 * through their CustomToolbarItem to the model, and a tab selection is forwarded to the model.
 */
using System.Collections.Generic;
using Autofac;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Roam.View.Navigation;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// A tab page whose model is resolved from the app container. Outside UWP the page shows a
    /// header with the model's title and the page's toolbar items above GetContentView; on UWP the
    /// items are standard toolbar items instead.
    /// </summary>
    public abstract class BasePageWithHeader<TModel> : BaseContentPage, ICustomToolbarPage, ITabPage
        where TModel : BaseToolbarModel
    {
        private readonly TModel _model;

        protected BasePageWithHeader()
        {
            // A new model is resolved for each page built, and it stays the page's binding context
            // for the page's lifetime.
            _model = App.IocContainer.Resolve<TModel>();
            BindingContext = _model;
            // The page title follows the model's Title, so a model that changes its title renames
            // the tab or bar as well.
            this.Bind(TitleProperty, nameof(BaseToolbarModel.Title));
            BackgroundColor = NavigationBar.ContentBackgroundColor;

            // The early return leaves UWP without the custom header grid, so header toolbar items
            // are never requested there.
            if (Device.RuntimePlatform == Device.UWP)
            {
                InitialiseAdditionalUwpToolbarItems();
                Content = GetContentView();
                return;
            }

            // Row 0 sizes to the header and row 1 takes the rest of the height; the header keeps
            // the default row 0.
            Content = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children =
                {
                    GetHeader(),
                    GetContentView().SetGridRow(1)
                }
            };
        }

        protected abstract Xamarin.Forms.View GetContentView();

        protected Xamarin.Forms.View GetLoadingView()
        {
            // Filling the height vertically lets a subclass swap this in for its content while
            // data loads without the layout collapsing.
            return new ActivityViewControl(AppResources.Loading)
            {
                BackgroundColor = NavigationBar.ContentBackgroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        protected virtual void InitialiseAdditionalUwpToolbarItems()
        {
        }

        /// <summary>
        /// Returns a new list on each call, so overrides can add their items to it.
        /// </summary>
        protected virtual List<CustomToolbarItem> GetAdditionalToolbarItems()
        {
            return new List<CustomToolbarItem>();
        }

        public IList<CustomToolbarItem> GetToolbarItems()
        {
            // Each call builds fresh items through the override, so items obtained here differ
            // from the ones already shown in the header.
            return GetAdditionalToolbarItems();
        }

        public void OnTabSelected()
        {
            _model.OnTabSelected();
        }

        /// <summary>
        /// The title on the left and one button per toolbar item on the right, over the header
        /// gradient. The items get the model as their binding context.
        /// </summary>
        private Xamarin.Forms.View GetHeader()
        {
            var toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center
            };

            // Items are read once while the page is constructed; items added to a later list never
            // get buttons.
            foreach (var toolbarItem in GetToolbarItems())
            {
                // Without this context the OnTapCommand binding below would have no model to
                // resolve against.
                toolbarItem.BindingContext = _model;
                toolbar.Children.Add(new Button
                {
                    Text = toolbarItem.Icon,
                    FontFamily = FontAwesome.Regular,
                    FontSize = 20,
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 50
                }.Bind(Button.CommandProperty, nameof(CustomToolbarItem.OnTapCommand), source: toolbarItem));
            }

            // Left padding 20 and 10 elsewhere; the gradient runs left to right because only the
            // end point moves to (1, 0).
            return new Grid
            {
                Padding = new Thickness(20, 10, 10, 10),
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(1, 0),
                    GradientStops =
                    {
                        new GradientStop(PageHeader.GradientStartColor, 0),
                        new GradientStop(PageHeader.GradientEndColor, 1)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children =
                {
                    new Label
                    {
                        // The title label inherits the model as binding context from the page, so
                        // its Text binding needs no source.
                        FontFamily = RobotoFont.Light,
                        FontSize = 28,
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.Center
                    }.Bind(Label.TextProperty, nameof(BaseToolbarModel.Title)),
                    toolbar.SetGridColumn(1)
                }
            };
        }
    }
}
