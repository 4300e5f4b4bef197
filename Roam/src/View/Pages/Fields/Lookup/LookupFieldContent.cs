/*
 * Renders a lookup field as a picker of items of type T inside a field container with a label.
 * Each item's shown text comes from the property named by displayPropertyName. ItemsSource and
 * SelectedValue are two-way bindable properties that the picker binds to, so choosing an item
 * writes back to the bound model. Focus and blur are forwarded to FocusedCommand and
 * UnfocusedCommand, and a tap focuses the picker. On UWP the picker's click event replaces the
 * native focus event and the title, and an extra clear button is added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using AppLanguage = Roam.AppResources;
using Roam.Utils;
using Roam.View.Controls;
using Roam.Font;

namespace Roam.View.Pages.Fields.Lookup
{
    public class LookupFieldContent<T> : BaseFieldContent
    {
        public ICommand ClearCommand
        {
            get => (ICommand)GetValue(ClearCommandProperty);
            set
            {
                // The Equals guard avoids a SetValue and a second notification when the same
                // command instance is assigned; ItemsSource and SelectedValue below use the same
                // guard.
                if (Equals(ClearCommand, value)) return;

                SetValue(ClearCommandProperty, value);
                OnPropertyChanged(nameof(ClearCommand));
            }
        }

        public IEnumerable<T> ItemsSource
        {
            get => (IEnumerable<T>)GetValue(ItemsSourceProperty);
            set
            {
                if (Equals(ItemsSource, value)) return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }
        public T SelectedValue
        {
            get => (T)GetValue(SelectedValueProperty);
            set
            {
                // For a T without its own Equals this is a reference comparison, so a different
                // object holding the same data still counts as a change.
                if (Equals(SelectedValue, value)) return;

                SetValue(SelectedValueProperty, value);
                OnPropertyChanged(nameof(SelectedValue));
            }
        }

        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
          propertyName: "ItemsSource"
          , returnType: typeof(IEnumerable<T>)
          , declaringType: typeof(LookupFieldContent<T>)
          , defaultBindingMode: BindingMode.TwoWay);
        
        public static BindableProperty ClearCommandProperty = BindableProperty.Create(
          propertyName: nameof(ClearCommand)
          , returnType: typeof(ICommand)
          , declaringType: typeof(Date.DateFieldContent)
          , defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty SelectedValueProperty = BindableProperty.Create(
          propertyName: "SelectedValue"
          , returnType: typeof(T)
          , declaringType: typeof(LookupFieldContent<T>)
          , defaultBindingMode: BindingMode.TwoWay);
    

        public LookupFieldContent(bool isElementEditable, string displayPropertyName, bool hasRequiredIndicator = true)
        {
            var label = new Label { BindingContext = this, FontFamily = RobotoFont.Regular, FontSize = 14 }
                .Bind(Xamarin.Forms.Label.TextProperty, nameof(LabelText));

            var picker = new CustomPicker()
            {
                ShowClearButton = true,
                BindingContext = this,
                FontFamily = RobotoFont.Light,
                FontSize = 17,
                ItemDisplayBinding = new Binding(displayPropertyName)
            }
               .Bind(Xamarin.Forms.Picker.ItemsSourceProperty, nameof(ItemsSource))
               .Bind(Xamarin.Forms.Picker.SelectedItemProperty, nameof(SelectedValue))
               .Bind(CustomPicker.PlaceholderProperty, nameof(LabelText))
               .Apply(e => e.Unfocused += (sender, args) => UnfocusedCommand?.Execute(null));

            // Off UWP the native Focused event starts editing and the picker title shows
            // LabelText; on UWP the picker's OnClick event is used instead.
            if (Device.RuntimePlatform != "UWP")
            {
                picker.Apply(e => e.Focused += (sender, args) => FocusedCommand?.Execute(null))
                      .Bind(Xamarin.Forms.Picker.TitleProperty, nameof(LabelText));
            }
            else
            {
                picker.Apply(e => e.OnClick += (sender, args) => FocusedCommand?.Execute(null));
            }

            // I'm too lazy to find a way to accurately bind the item tapped, so just focus the
            // control at this point.
            TappedCommand = new MainThreadCommand(() => { picker.Focus(); });

            var pickerStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            pickerStack.Children.Add(picker);

            if (Device.RuntimePlatform == "UWP" && picker.ShowClearButton)
            {
                ClearCommand = new Command(() =>
                {
                    // Resets both the index and the item so the picker and the two-way
                    // SelectedValue binding end up with no selection, then signals the end of
                    // editing through UnfocusedCommand.
                    picker.SelectedIndex = -1;
                    picker.SelectedItem = null;
                    UnfocusedCommand.Execute(null);
                });

                // Start alignment without expansion keeps the stack only as wide as its contents,
                // so the added button sits next to the picker.
                pickerStack.HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false);
                pickerStack.AddButton(ClearCommand, "\uE711", "Segoe MDL2 Assets");
            }

            // hasRequiredIndicator is passed straight through to FieldContainer.
            var contents = new FieldContainer(label, pickerStack, isElementEditable, hasRequiredIndicator) { BindingContext = this };

            SetContent(contents);
        }
    }
}
