/*
 * Builds a date-range input from two DateFieldContent children stacked inside one rounded Frame.
 * Each child uses this control as its BindingContext and binds by name to its properties. The from
 * and to dates are bound TwoWay, so a date picked in a child is written back into FromDateValue or
 * ToDateValue. The label texts and the single Icon flow one way down, and Icon is shared by both
 * children.
 */
using System;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Pages.Fields.Date;
using Xamarin.Forms;

namespace Roam.View.Pages.Fields.DateRange
{
    public class DateRangeFieldContent : ContentView
    {
        /// <summary>
        /// Nullable with a null default, so the range starts with neither end set; the to end
        /// follows the same shape.
        /// </summary>
        public static BindableProperty FromDateValueProperty = BindableProperty.Create(
            nameof(FromDateValue),
            typeof(DateTime?),
            typeof(DateRangeFieldContent),
            null,
            BindingMode.OneWay);

        public DateTime? FromDateValue
        {
            get => (DateTime?) GetValue(FromDateValueProperty);
            set
            {
                // Skips a redundant SetValue and PropertyChanged when the value is unchanged.
                // Bindings write through SetValue directly, so this check only runs when code
                // assigns the CLR property.
                if (FromDateValue == value)
                    return;

                SetValue(FromDateValueProperty, value);
                OnPropertyChanged();
            }
        }
        
        public static BindableProperty ToDateValueProperty = BindableProperty.Create(
            nameof(ToDateValue),
            typeof(DateTime?),
            typeof(DateRangeFieldContent),
            null,
            BindingMode.OneWay);

        public DateTime? ToDateValue
        {
            get => (DateTime?) GetValue(ToDateValueProperty);
            set
            {
                if (ToDateValue == value)
                    return;

                SetValue(ToDateValueProperty, value);
                OnPropertyChanged();
            }
        }
        
        public static BindableProperty FromDateLabelTextProperty = BindableProperty.Create(
            nameof(FromDateLabelText),
            typeof(string),
            typeof(DateRangeFieldContent),
            null,
            BindingMode.OneWay);

        public string FromDateLabelText
        {
            get => (string) GetValue(FromDateLabelTextProperty);
            set
            {
                if (FromDateLabelText == value)
                    return;

                SetValue(FromDateLabelTextProperty, value);
                OnPropertyChanged();
            }
        }
        
        public static BindableProperty ToDateLabelTextProperty = BindableProperty.Create(
            nameof(ToDateLabelText),
            typeof(string),
            typeof(DateRangeFieldContent),
            null,
            BindingMode.OneWay);

        public string ToDateLabelText
        {
            get => (string) GetValue(ToDateLabelTextProperty);
            set
            {
                if (ToDateLabelText == value)
                    return;

                SetValue(ToDateLabelTextProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Built from FieldContainer.IconProperty through the Copy helper, parameterized with this
        /// class, instead of a fresh BindableProperty.Create call.
        /// </summary>
        public static BindableProperty IconProperty = FieldContainer.IconProperty.Copy<DateRangeFieldContent>();
        public string Icon
        {
            get => (string) GetValue(IconProperty);
            set
            {
                if (Icon == value)
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Static and shared, so both child labels get the same 10-unit left inset.
        /// </summary>
        private static readonly Thickness LabelMargin = new Thickness(10, 0, 0, 0);

        public DateRangeFieldContent()
        {
            // BindingContext must be this control so the nameof paths resolve against its own
            // properties. Under TwoWay mode a change in the child's DateValue reaches
            // FromDateValue through the binding, not through the setter above.
            var fromDateField = new DateFieldContent(true, false, LabelMargin)
            {
                BindingContext = this
            }.Bind(
                BaseFieldContent.LabelTextProperty,
                nameof(FromDateLabelText)
            ).Bind(
                DateFieldContent.DateValueProperty,
                nameof(FromDateValue),
                BindingMode.TwoWay
            ).Bind(
                BaseFieldContent.IconProperty, nameof(Icon)
            );
            
            // Mirrors the from field, except that its label and date are bound to the To
            // properties.
            var toDateField = new DateFieldContent(true, false, LabelMargin)
            {
                BindingContext = this
            }.Bind(
                BaseFieldContent.LabelTextProperty,
                nameof(ToDateLabelText)
            ).Bind(
                DateFieldContent.DateValueProperty,
                nameof(ToDateValue),
                BindingMode.TwoWay
            ).Bind(
                BaseFieldContent.IconProperty, nameof(Icon)
            );
            
            // Padding 0 lets the children fill the frame. The 5-unit top and bottom margin spaces
            // this field from the views above and below it.
            var frame = new Frame
            {
                Margin = new Thickness(0, 5, 0, 5),
                BackgroundColor = Palette.Common.OffWhite,
                Padding = 0,
                HasShadow = false,
                CornerRadius = 5,
                Content = new StackLayout
                {
                    Children =
                    {
                        fromDateField,
                        toDateField
                    }
                }
            };

            // The Frame becomes the only content, so the two fields lay out in the StackLayout's
            // order, from above to.
            Content = frame;
        }
    }
}
