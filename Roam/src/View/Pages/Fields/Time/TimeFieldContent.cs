/*
 * Builds the editable view of a time field: a label and a NullableTimePicker bound two-way to
 * TimeValue, plus a clear button beside the picker on UWP. Everything is wrapped in a
 * FieldContainer and passed to SetContent. Edits reach the rest of the form through
 * UnfocusedCommand, which runs when the picker loses focus, when ClearCommand runs, and on UWP
 * also on every change of the picker's time. TappedCommand focuses the picker.
 */
using Roam.Font;
using Roam.Utils;
using Roam.View.Controls;
using System.Windows.Input;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.Time
{
    public class TimeFieldContent : BaseFieldContent
    {
        public static BindableProperty TimeValueProperty = BindableProperty.Create("TimeValue",typeof(System.TimeSpan?),
                                                                typeof(TimeFieldContent), null, BindingMode.OneWay);

        public static BindableProperty ClearCommandProperty = BindableProperty.Create("ClearCommand", typeof(ICommand),
                                                                typeof(Date.DateFieldContent), null, BindingMode.OneWay);

        /// <summary>
        /// Kept in a field because TappedCommand, ClearCommand and the property-changed handler all
        /// reach the picker after construction.
        /// </summary>
        private readonly NullableTimePicker timePicker;
        private FieldContainer fieldContainer;

        public ICommand ClearCommand
        {
            get { return (ICommand)GetValue(ClearCommandProperty); }
            set
            {
                if (object.Equals(ClearCommand, value))
                {
                    return;
                }

                SetValue(ClearCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public System.TimeSpan? TimeValue
        {
            get { return (System.TimeSpan?)GetValue(TimeValueProperty); }
            set
            {
                if (System.Nullable.Equals(TimeValue, value))
                {
                    return;
                }

                SetValue(TimeValueProperty, value);
                OnPropertyChanged();
            }
        }

        public TimeFieldContent(bool isElementEditable, bool hasRequiredIndicator = true)
        {
            var floatingLabel = new Label
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14
            }.Bind<Label>(Label.TextProperty, "LabelText");

            // Format "t" shows the time in the current culture's short time pattern, and the
            // two-way binding carries a time the user picks back into TimeValue.
            timePicker = new NullableTimePicker
            {
                BindingContext = this,
                Format = "t",
                BackgroundColor = Color.Transparent,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                PlaceholderColor = Color.Gray
            }.Bind<NullableTimePicker>(NullableTimePicker.NullableTimeProperty, "TimeValue", BindingMode.TwoWay)
             .Bind<NullableTimePicker>(NullableTimePicker.PlaceholderProperty, "LabelText")
             .Apply(e =>
             {
                 e.Unfocused += (sender, args) =>
                 {
                     UnfocusedCommand?.Execute();
                 };
             });

            TappedCommand = new MainThreadCommand(() =>
            {
                timePicker.Focus();
            });

            // Clearing writes null to the picker, which the two-way binding carries to TimeValue.
            // It then runs UnfocusedCommand just as losing focus would.
            ClearCommand = new Command(() =>
            {
                timePicker.NullableTime = null;
                UnfocusedCommand?.Execute();
            });

            // Only UWP gets the clear button; the 9:1 star columns give the picker nine tenths of
            // the width and the button the last tenth, aligned to its end.
            if (Device.RuntimePlatform == "UWP")
            {
                var nullableTimePicker = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                    }
                };

                var clearButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Command = ClearCommand,
                    FontSize = 16,
                    FontFamily = "Segoe MDL2 Assets",
                    Text = "\uE711",
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true)
                };

                nullableTimePicker.Children.Add(timePicker, 0, 0);
                nullableTimePicker.Children.Add(clearButton, 1, 0);

                fieldContainer = new FieldContainer(floatingLabel, nullableTimePicker,
                                                        isElementEditable, hasRequiredIndicator)
                {
                    BindingContext = this
                };
            }
            else
            {
                // On other platforms the picker sits alone in a horizontal StackLayout, and
                // ClearCommand has no button in this view.
                var timePickerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = {timePicker}
                };

                fieldContainer = new FieldContainer(floatingLabel, timePickerLayout,
                                                        isElementEditable, hasRequiredIndicator)
                {
                    BindingContext = this
                };
            }

            timePicker.PropertyChanged += TimePickerPropertyChanged;

            SetContent(fieldContainer);
        }

        private void TimePickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // On UWP every change of NullableTime, including the one ClearCommand makes, runs
            // UnfocusedCommand. Clearing a time that was set therefore runs it twice, once here
            // and once in ClearCommand.
            if (e.PropertyName == nameof(NullableTimePicker.NullableTime)
                && Device.RuntimePlatform == "UWP")
            {
                UnfocusedCommand?.Execute();
            }
        }
    }
}
