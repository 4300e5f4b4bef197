/*
 * Builds a filter field: a rounded Frame holding a CustomPicker and a drop-down arrow, with an
 * uppercase caption Label laid over the frame's top edge. The four bindable properties are the
 * control's public surface. The inner controls set their BindingContext to this control and bind
 * to those properties by name. The picker's showing state and selected item flow back out two-way,
 * while the items list flows in one way. A tap on the frame runs TapCommand, and the optional
 * constructor argument decides how each picker item is displayed.
 */
namespace Roam.View.Controls
{
    using System.Windows.Input;
    using Font;
    using Styles;
    using Utils;
    using Xamarin.Forms;

    public class FilterPicker : Grid
    {
        /// <summary>
        /// Bound to the frame's tap recognizer, so it runs when the field container is tapped.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(
                nameof(TapCommand),
                typeof(ICommand),
                typeof(FilterPicker));

        /// <summary>
        /// Bound two-way to the CustomPicker's IsShowingProperty, so callers can set it and the
        /// picker can also update it.
        /// </summary>
        public static readonly BindableProperty PickerIsShowingProperty =
            BindableProperty.Create(
                nameof(PickerIsShowing),
                typeof(bool),
                typeof(FilterPicker));

        public static readonly BindableProperty PickerItemsSourceProperty =
            BindableProperty.Create(
                nameof(PickerItemsSource),
                typeof(System.Collections.IList),
                typeof(FilterPicker));

        public static readonly BindableProperty PickerSelectedItemProperty =
            BindableProperty.Create(
                nameof(PickerSelectedItem),
                typeof(object),
                typeof(FilterPicker));

        /// <summary>
        /// Handed unchanged to the picker's ItemDisplayBinding; when null, the picker shows each
        /// item's ToString.
        /// </summary>
        private readonly BindingBase _pickerItemDisplayBinding;

        /// <summary>
        /// Compares the runtime platform string; used only to decide whether the arrow icon is
        /// visible.
        /// </summary>
        private bool IsUWP => Xamarin.Forms.Device.RuntimePlatform == "UWP";

        /// <summary>
        /// The display binding must be stored before FieldContainer is read, because reading it
        /// builds the picker that uses the binding. Both children go into the single Auto row with
        /// no row or column set, so they share cell 0,0, and the label, added second, draws above
        /// the frame.
        /// </summary>
        public FilterPicker(BindingBase pickerItemDisplayBinding = null)
        {
            this._pickerItemDisplayBinding = pickerItemDisplayBinding;

            this.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            };

            this.Children.Add(this.FieldContainer);
            this.Children.Add(this.FieldLabel);
        }

        public ICommand TapCommand
        {
            get { return (ICommand)this.GetValue(TapCommandProperty); }
            // The equality check skips SetValue and the notification when nothing changes.
            // OnPropertyChanged takes the property name from the caller. Bindings that write
            // through the bindable property call SetValue directly and bypass this setter.
            set
            {
                if (Equals(this.TapCommand, value))
                {
                    return;
                }

                this.SetValue(TapCommandProperty, value);
                this.OnPropertyChanged();
            }
        }

        public bool PickerIsShowing
        {
            get { return (bool)this.GetValue(PickerIsShowingProperty); }
            // Changes coming from the picker through the two-way binding arrive via SetValue and
            // never pass through this setter.
            set
            {
                if (this.PickerIsShowing == value)
                {
                    return;
                }

                this.SetValue(PickerIsShowingProperty, value);
                this.OnPropertyChanged();
            }
        }

        public System.Collections.IList PickerItemsSource
        {
            get { return (System.Collections.IList)this.GetValue(PickerItemsSourceProperty); }
            set
            {
                if (Equals(this.PickerItemsSource, value))
                {
                    return;
                }

                this.SetValue(PickerItemsSourceProperty, value);
                this.OnPropertyChanged();
            }
        }

        public object PickerSelectedItem
        {
            get { return this.GetValue(PickerSelectedItemProperty); }
            // Compared with Equals, so an item equal to the current one is not written even if it
            // is a different instance.
            set
            {
                if (Equals(this.PickerSelectedItem, value))
                {
                    return;
                }

                this.SetValue(PickerSelectedItemProperty, value);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Expression-bodied, so each read creates a new Frame with a new picker inside. It is read
        /// once, in the constructor. Corner radius 10 and no shadow give the rounded field outline.
        /// </summary>
        private Frame FieldContainer => new Frame
            {
                BindingContext = this,
                HasShadow = false,
                CornerRadius = 10,
                Content = this.FieldPicker,
                BorderColor = FieldStyle.BorderColor,
                BackgroundColor = FieldStyle.BackgroundColor,
                GestureRecognizers =
                    {
                        new TapGestureRecognizer().Bind(TapGestureRecognizer.CommandProperty, nameof(this.TapCommand))
                    }
            };

        /// <summary>
        /// Column 0 takes the remaining width for the picker, and column 1 sizes to the arrow icon.
        /// Each read builds a new grid.
        /// </summary>
        private Grid FieldPicker
        {
            get
            {
                return new Grid
                    {
                        ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                            },
                        Children =
                        {
                            new CustomPicker
                                {
                                    // Setting BindingContext to this makes the binding paths below
                                    // resolve against this FilterPicker and not against the page's
                                    // binding context.
                                    BindingContext = this,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    PlaceholderColor = FieldStyle.PlaceholderTextColor,
                                    MinimumHeightRequest = 10,
                                    FontFamily = RobotoFont.Regular,
                                    FontSize = FieldStyle.FieldValueFontSize,
                                    BackgroundColor = Color.Transparent,
                                    Title = AppResources.Module,
                                    Placeholder = AppResources.Module,
                                    ItemDisplayBinding = this._pickerItemDisplayBinding
                                }
                                .Bind(CustomPicker.IsShowingProperty, nameof(this.PickerIsShowing), BindingMode.TwoWay)
                                .Bind(Picker.ItemsSourceProperty, nameof(this.PickerItemsSource))
                                .Bind(Picker.SelectedItemProperty, nameof(this.PickerSelectedItem), BindingMode.TwoWay),
                            new IconLabel
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(10, -10, 0, -10),
                                    FontFamily = FontAwesome.Regular,
                                    FontSize = 20,
                                    BackgroundColor = Color.Transparent,
                                    TextColor = FieldStyle.DropDownIconColor,
                                    Text = "\uF107",
                                    IsVisible = !this.IsUWP // Hide arrow icon on UWP.
                                }
                                .SetGridColumn(1)
                        }
                    };
            }
        }

        /// <summary>
        /// The -12 top margin lifts the caption across the frame's border. Its background matches
        /// the frame's, so the border is masked behind the text. Like the other builders, each read
        /// returns a new Label.
        /// </summary>
        private Label FieldLabel => new Label
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(15, -12, 15, 0),
            Padding = 5,
            FontFamily = RobotoFont.Regular,
            FontSize = FieldStyle.FieldLabelFontSize,
            TextTransform = TextTransform.Uppercase,
            TextColor = FieldStyle.LabelTextColor,
            BackgroundColor = FieldStyle.BackgroundColor,
            Text = AppResources.Filter
        };
    }
}
