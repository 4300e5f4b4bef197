/*
 * Rebuilds its buttons whenever ItemsSource is replaced and recolours them whenever SelectedItem
 * changes; both paths end in UpdateSelection. A tap writes the item into SelectedItem, which the
 * two-way binding passes to the page and which triggers the recolouring. ItemDisplayBinding is a
 * plain property read only while building, so it must be set before ItemsSource to shape the
 * labels.
 */
using System.Collections;
using Roam.Font;
using Roam.Styles;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A row of buttons, one per item of ItemsSource, labelled through ItemDisplayBinding. Tapping
    /// a button selects its item; the selected one is drawn in the accent colour.
    /// </summary>
    public class CustomSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CustomSegmentedControl),
                propertyChanged: (bindable, oldValue, newValue) => ((CustomSegmentedControl)bindable).BuildSegments());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CustomSegmentedControl), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomSegmentedControl)bindable).UpdateSelection());

        private readonly StackLayout _segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };

        public CustomSegmentedControl()
        {
            Content = _segments;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Only the path, converter and format of a Binding are used; without one the item's
        /// ToString is shown.
        /// </summary>
        public BindingBase ItemDisplayBinding { get; set; }

        private void BuildSegments()
        {
            // Old buttons go first, so a new source never mixes with the old; a null source leaves
            // an empty row. Only replacing the collection reaches here, not changes inside it.
            _segments.Children.Clear();
            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource)
            {
                var button = new Button
                {
                    BindingContext = item,
                    Text = item?.ToString(),
                    FontFamily = RobotoFont.Regular,
                    FontSize = 14,
                    CornerRadius = 5,
                    BorderWidth = 1,
                    BorderColor = Palette.Common.Accent500,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Only a Binding is copied, into a one-way binding with no source, so it reads the
                // button's item; any other BindingBase is ignored and ToString stays.
                if (ItemDisplayBinding is Binding binding)
                {
                    button.SetBinding(Button.TextProperty, new Binding(binding.Path, BindingMode.OneWay, binding.Converter,
                        binding.ConverterParameter, binding.StringFormat));
                }
                // Each iteration captures its own item, so every button selects the item it was
                // built for.
                button.Clicked += (sender, args) => SelectedItem = item;
                _segments.Children.Add(button);
            }

            // Colours the new buttons against a SelectedItem that may have been set before the
            // items.
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            foreach (var segment in _segments.Children)
            {
                var button = (Button)segment;
                // object.Equals, so an item type that overrides Equals matches by value.
                var isSelected = Equals(button.BindingContext, SelectedItem);
                button.BackgroundColor = isSelected ? Palette.Common.Accent500 : Color.White;
                button.TextColor = isSelected ? Color.White : Palette.Common.Accent500;
            }
        }
    }
}
