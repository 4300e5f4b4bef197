/*
 * Lays out one form field as a grid: a label on top, a framed content view under it with a narrow
 * required-field marker to its left, and a validation message below. The three bindable properties
 * are the state the children read. The frame, the marker and the message label each take this grid
 * as BindingContext and bind to those properties by name. Setting ShowValidationError or
 * ValidationErrorMessage therefore restyles the border and shows the message with no further
 * calls. The constructor builds the whole layout once, and only the bound properties change
 * afterwards.
 */
using System;
using Xamarin.Forms;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.Styles;
using Roam.Font;

namespace Roam.View.Pages.Fields
{
    public class MultiControlFieldContainer : Grid
    {
        public static BindableProperty ShowRequiredIndicatorProperty = BindableProperty.Create("ShowRequiredIndicator", typeof(bool),
                        typeof(MultiControlFieldContainer), default(bool), BindingMode.OneWay);

        public static BindableProperty ShowValidationErrorProperty = BindableProperty.Create("ShowValidationError", typeof(bool),
                        typeof(MultiControlFieldContainer), default(bool), BindingMode.OneWay);

        public static BindableProperty ValidationErrorMessageProperty = BindableProperty.Create("ValidationErrorMessage", typeof(string),
                typeof(MultiControlFieldContainer), null, BindingMode.OneWay);

        public bool ShowRequiredIndicator
        {
            get { return (bool)GetValue(ShowRequiredIndicatorProperty); }
            set
            {
                // The equality check guards only assignments made through this CLR property;
                // bindings and direct SetValue calls write the bindable property and skip it.
                if (ShowRequiredIndicator == value)
                {
                    return;
                }

                SetValue(ShowRequiredIndicatorProperty, value);
                // OnPropertyChanged with no argument takes the caller's name, here
                // ShowRequiredIndicator.
                OnPropertyChanged();
            }
        }

        public bool ShowValidationError
        {
            get { return (bool)GetValue(ShowValidationErrorProperty); }
            set
            {
                if (ShowValidationError == value)
                {
                    return;
                }

                SetValue(ShowValidationErrorProperty, value);
                OnPropertyChanged();
            }
        }

        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set
            {
                if (string.Equals(ValidationErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ValidationErrorMessageProperty, value);
                OnPropertyChanged();
            }
        }

        public MultiControlFieldContainer(Xamarin.Forms.View labelView, Xamarin.Forms.View contentView, bool isElementEditable
            , bool hasRequiredIndicator = true)
        {
            BoxView requiredIndicator = GetRequiredIndicator(isElementEditable, hasRequiredIndicator);

            // The outer frame's 1-unit padding leaves a thin ring of its background showing around
            // the white inner frame, so this bound colour acts as the field border.
            // ValidationColorConverter chooses the colour from ShowValidationError and is given
            // light gray.
            var editorFrameBackground = new Frame
            {
                BindingContext = this,
                Padding = 1,
                HasShadow = false,
                CornerRadius = 5
            }.Bind<Frame>(VisualElement.BackgroundColorProperty,
                                    "ShowValidationError",
                                     converter: new ValidationColorConverter(Color.LightGray));

            var fieldFrame = new Frame
            {
                Padding = 9,
                HasShadow = false,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                Content = contentView
            };

            editorFrameBackground.Content = fieldFrame;

            // The label is visible only while ShowValidationError is true, and its text is
            // whatever ValidationErrorMessage holds, so both must be set for a message to appear.
            var validationLabel = new Label
            {
                BindingContext = this,
                TextColor = Palette.Common.DarkRed,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind<Label>(VisualElement.IsVisibleProperty, "ShowValidationError")
             .Bind<Label>(Label.TextProperty, "ValidationErrorMessage");

            ColumnSpacing = 0;
            RowSpacing = 0;
            // Column 0 is sized to the required marker and column 1 takes the rest; the label and
            // the message sit in column 1 so they line up with the framed content, not with the
            // marker.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
            };
            
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            Padding = new Thickness(0, 5, 0, 5);

            Children.Add(labelView, 1, 0);
            Children.Add(requiredIndicator, 0, 1);
            Children.Add(editorFrameBackground, 1, 1);
            Children.Add(validationLabel, 1, 2);
        }

        private BoxView GetRequiredIndicator(bool isElementEditable, bool hasRequiredIndicator)
        {
            // Editable fields get a marker whose colour follows ShowRequiredIndicator and which is
            // hidden when hasRequiredIndicator is false. Read-only fields get a visible
            // transparent box with the same 5-unit width and 15-unit right margin, which keeps
            // column 0 at 20 units so their content lines up with editable fields.
            if (isElementEditable)
            {
                return new BoxView
                {
                    BindingContext = this,
                    WidthRequest = 5,
                    Margin = new Thickness(0, 0, 15, 0),
                    IsVisible = hasRequiredIndicator
                }.Bind<BoxView>(BoxView.ColorProperty, nameof(ShowRequiredIndicator), converter: new ValidationColorConverter());
            }

            return new BoxView
            {
                WidthRequest = 5,
                Margin = new Thickness(0, 0, 15, 0),
                Color = Color.Transparent
            };
        }
    }
}
