/*
 * Wraps a given view in a rounded, padded, shadowless frame with an optional icon beside it. The
 * constructor stores the view and then builds a one-row grid: the view sits in a stretching left
 * column and an icon label sits in an auto-sized right column. The label binds to this wrapper for
 * its text, font size and visibility, so setting Icon or IconSize updates it. A tap anywhere on
 * the frame moves focus to the wrapped view.
 */
using static Roam.Styles.Palette;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using System;
using Xamarin.Forms;

namespace Roam.View.Pages.Questions
{
    public class QuestionFieldWrapper : Frame
    {
        /// <summary>
        /// Bound two-way with a null default; the icon label's visibility is bound to this value
        /// through IsNotNullConverter.
        /// </summary>
        public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(QuestionFieldWrapper), null, BindingMode.TwoWay);
        public static BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(int), typeof(QuestionFieldWrapper), 22, BindingMode.TwoWay);
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // Uses an ordinal comparison, so an identical string leaves the stored value alone
                // and raises no notification.
                if (string.Equals(Icon, value, StringComparison.Ordinal))
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }

        public int IconSize
        {
            get => (int)GetValue(IconSizeProperty);
            set
            {
                if (IconSize == value)
                    return;

                SetValue(IconSizeProperty, value);
                OnPropertyChanged(nameof(IconSize));
            }
        }

        private readonly Xamarin.Forms.View _content;

        public QuestionFieldWrapper(Xamarin.Forms.View content)
        {
            // Must be assigned before CreateFieldContent runs, because the grid places this view
            // as its first child.
            _content = content;

            Padding = 15;
            HasShadow = false;
            CornerRadius = 5;
            BackgroundColor = Common.OffWhite;
            Content = CreateFieldContent();
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Focus is only requested while the wrapped view is enabled, so taps on a
                    // disabled field do nothing.
                    if (_content.IsEnabled)
                        _content?.Focus();
                })
            });
        }

        private Xamarin.Forms.View CreateFieldContent()
        {
            // The icon's -15 top and bottom margins match the frame's padding of 15, so a large
            // icon can reach into that padding instead of growing the auto-height row.
            return new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    _content,
                    new IconLabel
                    {
                        BindingContext = this,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.Black,
                        Margin = new Thickness(0, -15, 0, -15)
                    }.Bind(
                        Label.TextProperty,
                        nameof(Icon))
                        .Bind(
                            Label.FontSizeProperty,
                            nameof(IconSize))
                            .Bind(
                                IconLabel.IsVisibleProperty,
                                nameof(Icon),
                                BindingMode.Default,
                                new IsNotNullConverter())
                            .SetGridColumn(1)
                }
            };
        }
    }
}
