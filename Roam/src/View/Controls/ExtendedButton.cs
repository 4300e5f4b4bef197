/*
 * Lets a button switch between two styles as it is enabled or disabled. Each style is held in a
 * bindable property. Assigning one through its CLR setter builds a trigger on IsEnabled whose
 * setter applies that style. The new trigger is added to Triggers in place of the one built for
 * the previous value, and two fields remember which trigger to take out on the next change.
 */
using System;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    public class ExtendedButton : Button
    {
        public ExtendedButton() { }

        /// <summary>
        /// The last trigger added for each style; null until the matching setter first runs.
        /// </summary>
        private Trigger _currentEnabledStyleTrigger;
        private Trigger _currentDisabledStyleTrigger;

        public static readonly BindableProperty EnabledStyleProperty =
            BindableProperty.Create(
                nameof(EnabledStyle),
                typeof(Style),
                typeof(ExtendedButton),
                null,
                BindingMode.TwoWay,
                propertyChanged: OnEnabledStyleChanged);

        public Style EnabledStyle
        {
            get => (Style)GetValue(EnabledStyleProperty);
            set
            {
                // This guard also ends re-entry. SetValue below fires OnEnabledStyleChanged, which
                // assigns the same value back to this setter; the stored value now equals it, so
                // that call returns here.
                if (object.Equals(EnabledStyle, value))
                    return;

                SetValue(EnabledStyleProperty, value);
                // The trigger is built after SetValue because GetEnabledStyleTrigger reads
                // EnabledStyle for its setter; building it earlier would capture the old style.
                var enabledStyleTrigger = GetEnabledStyleTrigger();
                // The old trigger comes out before the new one goes in, so only the latest enabled
                // style is applied.
                Triggers.Remove(_currentEnabledStyleTrigger);
                Triggers.Add(enabledStyleTrigger);
                _currentEnabledStyleTrigger = enabledStyleTrigger;
                OnPropertyChanged(nameof(EnabledStyle));
            }
        }

        public static readonly BindableProperty DisabledStyleProperty =
            BindableProperty.Create(
                nameof(DisabledStyle),
                typeof(Style),
                typeof(ExtendedButton),
                null,
                BindingMode.TwoWay,
                propertyChanged: OnDisabledStyleChanged);

        public Style DisabledStyle
        {
            get => (Style)GetValue(DisabledStyleProperty);
            set
            {
                // Same guard as in EnabledStyle: it stops the re-entry from OnDisabledStyleChanged
                // after SetValue.
                if (object.Equals(DisabledStyle, value))
                    return;

                SetValue(DisabledStyleProperty, value);
                var disabledStyleTrigger = GetDisabledStyleTrigger();
                Triggers.Remove(_currentDisabledStyleTrigger);
                Triggers.Add(disabledStyleTrigger);
                _currentDisabledStyleTrigger = disabledStyleTrigger;
                OnPropertyChanged(nameof(DisabledStyle));
            }
        }

        static void OnEnabledStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The callback passes the value already stored by SetValue on to the CLR setter.
            var source = (ExtendedButton)bindable;
            source.EnabledStyle = (Style)newValue;
        }

        static void OnDisabledStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var source = (ExtendedButton)bindable;
            source.DisabledStyle = (Style)newValue;
        }

        Trigger GetDisabledStyleTrigger()
        {
            // Fires while IsEnabled is false. The setter's value is fixed when the trigger is
            // made, so each new style needs a fresh trigger.
            var trigger = new Trigger(typeof(Button))
            {
                Property = VisualElement.IsEnabledProperty,
                Value = false,
            };

            var setter = new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = DisabledStyle
            };

            trigger.Setters.Add(setter);

            return trigger;
        }

        Trigger GetEnabledStyleTrigger()
        {
            // Mirror of GetDisabledStyleTrigger, firing while IsEnabled is true.
            var trigger = new Trigger(typeof(Button))
            {
                Property = VisualElement.IsEnabledProperty,
                Value = true,
            };

            var setter = new Setter
            {
                Property = VisualElement.StyleProperty,
                Value = EnabledStyle
            };

            trigger.Setters.Add(setter);

            return trigger;
        }
    }
}
