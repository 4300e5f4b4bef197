/*
 * Builds the editing view for a nullable date field: a floating label and a date picker wrapped in
 * a FieldContainer, with a clear button added only on UWP. The picker is bound two-way to
 * DateValue, so picker edits and outside assignments stay in step through the bindable property.
 * Leaving the picker, clearing it, or on UWP any change of its date, runs the inherited
 * UnfocusedCommand so the owner can react to the new value. The constructor must finish wiring the
 * picker before handing the container to SetContent.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Roam.Styles;
using Roam.View.Controls;
using Roam.Font;
using Xamarin.Forms.Internals;
using Roam.Effects;
using Roam.Utils;

namespace Roam.View.Pages.Fields.Date
{
    public class DateFieldContent : BaseFieldContent
    {
        /// <summary>
        /// Holds the selected date, or null when no date is set; the date picker reads and writes
        /// it through a two-way binding.
        /// </summary>
        public static BindableProperty DateValueProperty = BindableProperty.Create(propertyName: "DateValue",
            returnType: typeof(DateTime?),
            declaringType: typeof(DateFieldContent),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        /// <summary>
        /// Holds the command that empties the date; the constructor always assigns it, and the UWP
        /// clear button is bound to it.
        /// </summary>
        public static BindableProperty ClearCommandProperty = BindableProperty.Create(propertyName: "ClearCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(DateFieldContent),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        public DateTime? DateValue
        {
            get => (DateTime?)GetValue(DateValueProperty);
            set
            {
                // Returns early when the value is unchanged, so an equal date raises no change
                // notification.
                if(Equals(DateValue, value))
                    return;
                
                SetValue(DateValueProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand ClearCommand
        {
            get => (ICommand)GetValue(ClearCommandProperty);
            set
            {
                // Same early return as DateValue: assigning the same command instance does
                // nothing.
                if(Equals(ClearCommand, value))
                    return;
                
                SetValue(ClearCommandProperty, value);
                OnPropertyChanged();
            }
        }


        private NullableDatePicker datePicker;
        private FieldContainer fieldContainer;

        public DateFieldContent(
            bool isElementEditable, 
            bool hasRequiredIndicator = true,
            Thickness labelMargin = default(Thickness))

        {
            // The label text follows LabelText, and the picker also shows LabelText as its
            // placeholder while no date is chosen.
            var floatingLabel = new Label()
            {
                BindingContext = this,
                FontFamily = RobotoFont.Regular,
                FontSize = 14,
                Margin = labelMargin
            }.Bind(Label.TextProperty, nameof(LabelText));

            // Format "d" shows the culture's short date, matching the text that
            // DateFieldModel.GetDisplayValue produces.
            this.datePicker = new NullableDatePicker()
            {
                PlaceholderColor = Color.Gray,
                Format = "d",
                BindingContext = this,
                BackgroundColor = Color.Transparent,
                FontSize = 17,
                FontFamily = RobotoFont.Light,
                Effects = { new EntryEffect() }
            }.Bind(NullableDatePicker.NullableDateProperty, nameof(DateValue), BindingMode.TwoWay)
                .Bind(NullableDatePicker.PlaceholderProperty, nameof(LabelText))
                .Apply(e => e.Unfocused += (sender, args) => UnfocusedCommand?.Execute(null));

            // Tapping the field moves focus to the picker on the main thread, so the picker can
            // open its date selection.
            TappedCommand = new MainThreadCommand(() => this.datePicker.Focus());

            // Setting NullableDate to null flows back into DateValue through the binding;
            // UnfocusedCommand then runs so the cleared value is picked up without a focus change.
            ClearCommand = new Command(() =>
            {
                this.datePicker.NullableDate = null;
                UnfocusedCommand?.Execute(null);
            });

            if (Device.RuntimePlatform == "UWP")
            {
                // Star widths of 9 and 1 give the picker 90% of the row and the clear button the
                // remaining 10%.
                var layout = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(9, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    }
                };

                var clearButton = new Button()
                {
                    BackgroundColor = Color.Transparent,
                    Command = this.ClearCommand,
                    FontSize = 16,
                    FontFamily = "Segoe MDL2 Assets",
                    Text = "\xE711",
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.End, true),
                };

                layout.Children.Add(this.datePicker, 0, 0);
                layout.Children.Add(clearButton, 1, 0);

                this.fieldContainer = new FieldContainer(floatingLabel, layout, isElementEditable, hasRequiredIndicator)
                {
                    BindingContext = this,
                };
            }
            else
            {
                // No clear button is added on other platforms; ClearCommand is still created and
                // can be bound by other code.
                var layout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { this.datePicker },
                };

                this.fieldContainer = new FieldContainer(floatingLabel, layout, isElementEditable, hasRequiredIndicator)
                {
                    BindingContext = this,
                };
            }
            // Subscribed after the layout is built; the handler needs the picker only for its
            // NullableDate changes.
            this.datePicker.PropertyChanged += DatePicker_PropertyChanged;
            SetContent(this.fieldContainer);
        }


        private void DatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignores every property change except NullableDate, so changes to font, focus and so
            // on do not fire the command.
            if (e.PropertyName != nameof(this.datePicker.NullableDate))
                return;

            // For some reason UnfocusedCommand is not being fired on UWP when the date is changed, even 
            // when done via the built-in date picker keyboard.
            if (Device.RuntimePlatform == "UWP")
            {
                UnfocusedCommand?.Execute(null);
            }
        }
    }
}
