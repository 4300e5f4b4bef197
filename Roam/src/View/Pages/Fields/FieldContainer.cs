/*
 * Lays out one form field in a three-row grid: the caption in row 0, the framed control beside a
 * narrow required bar in row 1, and the validation text in row 2. The constructor builds every
 * child once and gives each the container itself as binding context, so callers steer the whole
 * field only by setting the bindable properties declared here. Whether the field is editable is
 * fixed at construction: it chooses the control that is shown, the inner frame colour and, through
 * the stored flag, which command a tap on the frame runs. Taps on the icon run IconTappedCommand
 * through a recognizer of their own.
 */
using System.Windows.Input;
using Roam.Font;
using Roam.Styles;
using Roam.Utils;
using Roam.ValueConverters;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields
{
    /// <summary>
    /// Frame of a form field: the label on top, then the required indicator, the framed control
    /// (or its read-only value) and the field icon, and the validation message below.
    /// </summary>
    public class FieldContainer : Grid
    {
        /// <summary>
        /// Every property below is read by bindings that the constructor sets up with this
        /// container as their source, so a change made after construction shows at once in the
        /// matching child view.
        /// </summary>
        public static BindableProperty ShowRequiredIndicatorProperty = BindableProperty.Create(nameof(ShowRequiredIndicator), typeof(bool), typeof(FieldContainer), default(bool));
        public static BindableProperty ShowValidationErrorProperty = BindableProperty.Create(nameof(ShowValidationError), typeof(bool), typeof(FieldContainer), default(bool));
        public static BindableProperty ValidationErrorMessageProperty = BindableProperty.Create(nameof(ValidationErrorMessage), typeof(string), typeof(FieldContainer));
        public static BindableProperty ReadOnlyValueProperty = BindableProperty.Create(nameof(ReadOnlyValue), typeof(string), typeof(FieldContainer));
        public static BindableProperty IconTappedCommandProperty = BindableProperty.Create(nameof(IconTappedCommand), typeof(ICommand), typeof(FieldContainer));
        public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(FieldContainer));
        /// <summary>
        /// Defaults to 22 and is bound to the icon label's font size.
        /// </summary>
        public static BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(int), typeof(FieldContainer), 22);
        public static BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FieldContainer));
        public static BindableProperty ReadOnlyTappedCommandProperty = BindableProperty.Create(nameof(ReadOnlyTappedCommand), typeof(ICommand), typeof(FieldContainer));
        public static BindableProperty IsActiveInReadOnlyModeProperty = BindableProperty.Create(nameof(IsActiveInReadOnlyMode), typeof(bool), typeof(FieldContainer), default(bool));

        /// <summary>
        /// Kept only for OnTapped, which needs it after construction to pick the command for a tap
        /// on the frame.
        /// </summary>
        private readonly bool _isElementEditable;

        public bool ShowRequiredIndicator
        {
            get { return (bool)GetValue(ShowRequiredIndicatorProperty); }
            set { SetValue(ShowRequiredIndicatorProperty, value); }
        }

        public bool ShowValidationError
        {
            get { return (bool)GetValue(ShowValidationErrorProperty); }
            set { SetValue(ShowValidationErrorProperty, value); }
        }

        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set { SetValue(ValidationErrorMessageProperty, value); }
        }

        public string ReadOnlyValue
        {
            get { return (string)GetValue(ReadOnlyValueProperty); }
            set { SetValue(ReadOnlyValueProperty, value); }
        }

        public ICommand IconTappedCommand
        {
            get { return (ICommand)GetValue(IconTappedCommandProperty); }
            set { SetValue(IconTappedCommandProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public int IconSize
        {
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public ICommand ReadOnlyTappedCommand
        {
            get { return (ICommand)GetValue(ReadOnlyTappedCommandProperty); }
            set { SetValue(ReadOnlyTappedCommandProperty, value); }
        }

        public bool IsActiveInReadOnlyMode
        {
            get { return (bool)GetValue(IsActiveInReadOnlyModeProperty); }
            set { SetValue(IsActiveInReadOnlyModeProperty, value); }
        }

        /// <summary>
        /// The control that takes the input: the given content on editable fields, the read-only
        /// value label otherwise.
        /// </summary>
        public Xamarin.Forms.View Element { get; }

        /// <summary>
        /// When isElementEditable is false the given content is never placed and a label bound to
        /// ReadOnlyValue takes its place; hasRequiredIndicator only matters for editable fields.
        /// </summary>
        public FieldContainer(Xamarin.Forms.View label, Xamarin.Forms.View content, bool isElementEditable, bool hasRequiredIndicator)
        {
            _isElementEditable = isElementEditable;

            // Read-only fields show their value as text; a tap only acts when the field is active
            // in read-only mode.
            Element = isElementEditable
                ? content
                : new Label { BindingContext = this, FontFamily = RobotoFont.Light, FontSize = 17, TextColor = Palette.Common.TextColor }
                    .Bind(Label.TextProperty, nameof(ReadOnlyValue));

            // A bar 5 units wide to the left of the frame, hidden unless the field is editable and
            // asks for an indicator; it starts transparent because read-only fields get no colour
            // binding.
            var requiredIndicator = new BoxView
            {
                BindingContext = this,
                WidthRequest = 5,
                Margin = new Thickness(0, 0, 15, 0),
                IsVisible = isElementEditable && hasRequiredIndicator,
                Color = Color.Transparent
            };
            // Only editable fields get this binding, so there the bar colour follows
            // ShowRequiredIndicator through ValidationColorConverter, and elsewhere it stays
            // transparent.
            if (isElementEditable)
            {
                requiredIndicator.Bind(BoxView.ColorProperty, nameof(ShowRequiredIndicator), converter: new ValidationColorConverter());
            }

            // The icon's visibility follows Icon through IsNotNullConverter, and its glyph size
            // follows IconSize.
            var icon = new IconLabel { BindingContext = this, TextColor = Palette.Common.Accent500, VerticalOptions = LayoutOptions.Center }
                .Bind(Label.TextProperty, nameof(Icon))
                .Bind(Label.FontSizeProperty, nameof(IconSize))
                .Bind(IsVisibleProperty, nameof(Icon), converter: new IsNotNullConverter());
            // The binding names this container as its source, so the recognizer reads
            // IconTappedCommand from here whatever binding context it has.
            icon.GestureRecognizers.Add(new TapGestureRecognizer().Bind(TapGestureRecognizer.CommandProperty, nameof(IconTappedCommand), source: this));

            // The control sits in the star column and gets all the width the icon leaves in the
            // auto column, with 5 units between the two.
            var controlGrid = new Grid
            {
                ColumnSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Children = { Element, icon.SetGridColumn(1) }
            };

            // The outer frame's 1-unit padding shows as a border around the inner frame. The
            // border colour follows ShowValidationError through ValidationColorConverter, which is
            // given LightGray. The inner frame is white on editable fields and OffWhite on
            // read-only ones.
            var frame = new Frame
            {
                BindingContext = this,
                Padding = 1,
                HasShadow = false,
                CornerRadius = 5,
                Content = new Frame
                {
                    Padding = 9,
                    HasShadow = false,
                    CornerRadius = 5,
                    BackgroundColor = isElementEditable ? Color.White : Palette.Common.OffWhite,
                    Content = controlGrid
                }
            }.Bind(VisualElement.BackgroundColorProperty, nameof(ShowValidationError), converter: new ValidationColorConverter(Color.LightGray));

            var validationLabel = new Label
            {
                BindingContext = this,
                TextColor = Palette.Common.DarkRed,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind(IsVisibleProperty, nameof(ShowValidationError))
             .Bind(Label.TextProperty, nameof(ValidationErrorMessage));

            // The frame's recognizer carries a fixed command that calls OnTapped, so the command
            // that actually runs is chosen from the current property values at the moment of each
            // tap.
            var tap = new TapGestureRecognizer { Command = new Command(OnTapped) };
            frame.GestureRecognizers.Add(tap);

            ColumnSpacing = 0;
            RowSpacing = 0;
            Padding = new Thickness(0, 5, 0, 5);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // Column 0 fits the required bar and column 1 takes the rest of the width; all three
            // rows fit their content, and the 5-unit top and bottom padding spaces out stacked
            // fields.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            };
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };

            // The caption and the validation text share column 1 with the frame, so they line up
            // with the frame's edge and not with the bar.
            Children.Add(label, 1, 0);
            Children.Add(requiredIndicator, 0, 1);
            Children.Add(frame, 1, 1);
            Children.Add(validationLabel, 1, 2);
        }

        /// <summary>
        /// Editable fields run TappedCommand; read-only fields run ReadOnlyTappedCommand only while
        /// IsActiveInReadOnlyMode is true. A null command, or one whose CanExecute(null) returns
        /// false, is skipped. For example, a read-only field with IsActiveInReadOnlyMode false
        /// ignores every tap on its frame.
        /// </summary>
        private void OnTapped()
        {
            var command = _isElementEditable ? TappedCommand : IsActiveInReadOnlyMode ? ReadOnlyTappedCommand : null;
            if (command?.CanExecute(null) ?? false)
            {
                command.Execute(null);
            }
        }
    }
}
