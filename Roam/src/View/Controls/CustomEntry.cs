/*
 * Wraps an Entry in a grid and a stack and exposes its own bindable Text, IsPassword,
 * ValidationText and IconTappedCommand, which the inner views bind to with this control as the
 * source. Text runs both ways: a page binds to CustomEntry.Text and the inner entry binds two-way
 * to that, so typing reaches the page and page values fill the entry. The icon button exists only
 * if an icon is passed to the constructor, so the layout is fixed once built.
 */
using System.Windows.Input;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// An entry with an optional icon button on its right and a validation message below it. The
    /// message shows only while ValidationText has a value.
    /// </summary>
    public class CustomEntry : ContentView
    {
        /// <summary>
        /// Two-way by default, so a page binding to Text gets the user's edits back without naming
        /// a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty ValidationTextProperty =
            BindableProperty.Create(nameof(ValidationText), typeof(string), typeof(CustomEntry));

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(CustomEntry), false);

        public static readonly BindableProperty IconTappedCommandProperty =
            BindableProperty.Create(nameof(IconTappedCommand), typeof(ICommand), typeof(CustomEntry));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string ValidationText
        {
            get => (string)GetValue(ValidationTextProperty);
            set => SetValue(ValidationTextProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public ICommand IconTappedCommand
        {
            get => (ICommand)GetValue(IconTappedCommandProperty);
            set => SetValue(IconTappedCommandProperty, value);
        }

        /// <summary>
        /// A null icon means no button and iconSize is then unused; a null keyboard falls back to
        /// Keyboard.Default.
        /// </summary>
        public CustomEntry(string placeholder, string icon = null, double iconSize = 20, Keyboard keyboard = null)
        {
            Margin = new Thickness(15, 0, 0, 0);

            // These bindings use source: this, so they read the control's own properties while
            // bindings set on the control by a page still use the page's context.
            var entry = new Entry
            {
                Placeholder = placeholder,
                Keyboard = keyboard ?? Keyboard.Default,
                FontFamily = RobotoFont.Regular,
                FontSize = FieldStyle.FieldValueFontSize,
                TextColor = FieldStyle.ValueTextColor,
                PlaceholderColor = FieldStyle.PlaceholderTextColor
            }.Bind(Entry.TextProperty, nameof(Text), BindingMode.TwoWay, source: this)
             .Bind(Entry.IsPasswordProperty, nameof(IsPassword), source: this);

            // The entry fills the star column; with no icon the auto column stays empty and takes
            // no width.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { entry }
            };

            if (icon != null)
            {
                // A fixed 50 width gives the icon a steady tap area; its command follows
                // IconTappedCommand, so without one tapping does nothing.
                grid.Children.Add(new IconButton
                {
                    Text = icon,
                    FontSize = iconSize,
                    TextColor = Palette.Common.Accent500,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 50
                }.Bind(Button.CommandProperty, nameof(IconTappedCommand), source: this)
                 .SetGridColumn(1));
            }

            // The message label shows whenever ValidationText is not null; an empty string still
            // counts, as the converter checks only for null.
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    grid,
                    new Label
                    {
                        FontFamily = RobotoFont.Regular,
                        FontSize = 12,
                        TextColor = Palette.Common.DarkRed
                    }.Bind(Label.TextProperty, nameof(ValidationText), source: this)
                     .Bind(IsVisibleProperty, nameof(ValidationText), converter: new IsNotNullConverter(), source: this)
                }
            };
        }
    }
}
