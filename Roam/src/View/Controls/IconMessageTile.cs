/*
 * Shows a large centered icon glyph with a message beneath it, stacked vertically with 15 units of
 * spacing. The two inner labels set their BindingContext to the tile and bind their Text to
 * IconText and MessageText, so setting either property updates what is shown.
 */
using System;
using Roam.Styles;
using Roam.Utils;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    using Styles;
    using Font;
    using Utils;
    using Xamarin.Forms;

    public class IconMessageTile : StackLayout
    {
        public static readonly BindableProperty IconTextProperty =
            BindableProperty.Create(
                nameof(IconText),
                typeof(string),
                typeof(IconMessageTile));

        public static readonly BindableProperty MessageTextProperty =
            BindableProperty.Create(
                nameof(MessageText),
                typeof(string),
                typeof(IconMessageTile));

        public IconMessageTile()
        {
            // Centering on both axes places the tile in the middle of the space its parent gives
            // it.
            this.VerticalOptions = LayoutOptions.Center;
            this.HorizontalOptions = LayoutOptions.Center;
            this.Spacing = 15;
            // Icon and Message build new labels on every read, so they are read only here. The
            // order puts the icon above the message.
            this.Children.Add(this.Icon);
            this.Children.Add(this.Message);
        }

        /// <summary>
        /// IconText is drawn in the IconLabel font at size 130, centered horizontally.
        /// </summary>
        private IconLabel Icon =>
            new IconLabel
                {
                    BindingContext = this,
                    FontSize = 130,
                    TextColor = FieldStyle.LabelTextColor,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                }.Bind(
                    Label.TextProperty,
                    nameof(this.IconText));

        private Label Message =>
            new Label
                {
                    BindingContext = this,
                    FontSize = CellStyles.MessageFontSize,
                    FontFamily = RobotoFont.Regular,
                    TextColor = FieldStyle.LabelTextColor,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                }.Bind(
                    Label.TextProperty,
                    nameof(this.MessageText));

        public string IconText
        {
            get { return (string)this.GetValue(IconTextProperty); }
            set
            {
                // The comparison is ordinal, so strings that differ only in case count as
                // different and are written. Two nulls compare equal, so clearing a value that is
                // already null is skipped.
                if (string.Equals(this.IconText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetValue(IconTextProperty, value);
                this.OnPropertyChanged();
            }
        }

        public string MessageText
        {
            get { return (string)this.GetValue(MessageTextProperty); }
            set
            {
                if (string.Equals(this.MessageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetValue(MessageTextProperty, value);
                this.OnPropertyChanged();
            }
        }
    }
}
