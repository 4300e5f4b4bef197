/*
 * Builds a page header with a back button at the top left, a row of action buttons at the top
 * right, and an optional large title underneath. The short constructor fills in defaults. The full
 * constructor builds the grid and supplies an icon and a back command when those are null. The
 * action row is kept in a field so AddActionButton can append buttons after construction.
 */
using System;
using System.Windows.Input;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    using Font;
    using Styles;
    using Utils;
    using Xamarin.Forms;

    public class NavBar : ContentView
    {
        /// <summary>
        /// A horizontal stack in the top-right column that AddActionButton appends to.
        /// </summary>
        private readonly StackLayout _actionsLayout;

        /// <summary>
        /// Passes no icon and no command, so the full constructor supplies both. Also sets an
        /// OffWhite background and a bottom padding of 40.
        /// </summary>
        public NavBar(string title)
            : this(title, null, null, Palette.Common.OffWhite, 40)
        {
        }

        public NavBar(
            string title,
            string icon,
            ICommand navBackCommand,
            Color backgroundColor,
            double bottomPadding)
        {
            // The -10 right margin pulls the actions into the grid's 20-unit right padding.
            this._actionsLayout = new StackLayout
                                      {
                                          Orientation = StackOrientation.Horizontal,
                                          Spacing = 5,
                                          Margin = new Thickness(0, 0, -10, 0)
                                      };

            icon = icon ?? (Xamarin.Forms.Device.RuntimePlatform == "UWP" ? null : "\ue900");
            // When no command is given, the back button pops the current page from this view's
            // Navigation stack.
            navBackCommand = navBackCommand
                             ?? new Command(
                                    async () =>
                                        {
                                            await this.Navigation.PopAsync();
                                        });
            // Row 0 holds the button bar and row 1 holds the title, whose visibility follows
            // title.HasValue(). Both rows size to their content. bottomPadding sets only the
            // bottom inset; the sides are fixed at 20 and the top at 10.
            var grid = new Grid
                           {
                               BackgroundColor = backgroundColor,
                               Padding = new Thickness(20, 10, 20, bottomPadding),
                               RowDefinitions = new RowDefinitionCollection
                                                               {
                                                                   new RowDefinition
                                                                       {
                                                                           Height = GridLength.Auto
                                                                       },
                                                                   new RowDefinition
                                                                       {
                                                                           Height = GridLength.Auto
                                                                       }
                                                               },
                               Children =
                               {
                                   new Grid
                                       {
                                           // Column 0 takes the free width for the back button,
                                           // and column 1 sizes to the action buttons, which keeps
                                           // them at the right.
                                           ColumnSpacing = 0,
                                           ColumnDefinitions = new ColumnDefinitionCollection
                                                                               {
                                                                                   new ColumnDefinition { Width = GridLength.Star },
                                                                                   new ColumnDefinition { Width = GridLength.Auto }
                                                                               },
                                           Children =
                                               {
                                                   new IconButton
                                                       {
                                                           // The -15 left margin shifts the 50-wide button into
                                                           // the grid's 20-unit left padding, moving its glyph
                                                           // closer to the edge.
                                                           BackgroundColor = Color.Transparent,
                                                           Text = icon,
                                                           TextColor = Palette.Common.Accent500,
                                                           VerticalOptions = LayoutOptions.Start,
                                                           HorizontalOptions = LayoutOptions.Start,
                                                           FontSize = 20,
                                                           Command = navBackCommand,
                                                           WidthRequest = 50,
                                                           Margin = new Thickness(-15, 0, 0, 0)
                                                       },
                                                   this._actionsLayout.SetGridColumn(1)
                                               }
                                       },
                                   new Label
                                       {
                                           IsVisible = title.HasValue(),
                                           Text = title,
                                           FontFamily = RobotoFont.Light,
                                           FontSize = 28,
                                           TextColor = Palette.Common.TitleColor
                                       }
                                       .SetGridRow(1)
                               }
                           };

            this.Content = grid;
        }

        /// <summary>
        /// Buttons appear left to right in call order, each 50 units wide with 5 units between
        /// them. For example, two calls request 50 + 5 + 50 = 105 units in the auto column.
        /// iconSize sets the glyph font size, 20 by default. The styling matches the back button:
        /// transparent background and accent text color.
        /// </summary>
        public void AddActionButton(string icon, ICommand command, double iconSize = 20)
        {
            var button = new IconButton
                             {
                                 BackgroundColor = Color.Transparent,
                                 Text = icon,
                                 TextColor = Palette.Common.Accent500,
                                 HorizontalOptions = LayoutOptions.Start,
                                 FontSize = iconSize,
                                 Command = command,
                                 WidthRequest = 50
                             };
            // Buttons are added to the layout the bar already displays, so calls made after
            // construction still show up.
            this._actionsLayout.Children.Add(button);
        }
    }
}
