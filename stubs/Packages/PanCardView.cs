// Stands in for CardsView (PanCardView): a carousel that shows the selected item's view, made from its
// ItemTemplate, with a row of indicators; no panning.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowSelectedItem());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowSelectedItem());

        private DataTemplate _itemTemplate;
        private Xamarin.Forms.View _currentView;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// ItemTemplate is a plain property here, not a bindable one as in PanCardView's CardsView,
        /// so only a direct set redraws the view and a template given through a binding is never
        /// applied.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set
            {
                _itemTemplate = value;
                ShowSelectedItem();
            }
        }

        public int ItemsCount => ItemsSource?.Cast<object>().Count() ?? 0;

        private void ShowSelectedItem()
        {
            if (_currentView != null)
            {
                Children.Remove(_currentView);
                _currentView = null;
            }

            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
            if (item == null || ItemTemplate == null)
            {
                return;
            }

            _currentView = (Xamarin.Forms.View)ItemTemplate.CreateContent();
            _currentView.BindingContext = item;
            SetLayoutBounds(_currentView, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(_currentView, AbsoluteLayoutFlags.All);
            Children.Insert(0, _currentView);
        }
    }
}

namespace PanCardView.Controls
{
    /// <summary>
    /// One frame per item of the carousel it is added to, styled as selected or unselected.
    /// </summary>
    public class IndicatorsControl : StackLayout
    {
        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 1, -1, -1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        /// <summary>
        /// Both styles are plain properties here, not bindable ones as in PanCardView, and they are
        /// read only when the frames are rebuilt, so a change has no effect until the parent,
        /// ItemsSource or SelectedIndex changes.
        /// </summary>
        public Style SelectedIndicatorStyle { get; set; }

        public Style UnselectedIndicatorStyle { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is CarouselView carousel)
            {
                carousel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(CarouselView.ItemsSource) || e.PropertyName == nameof(CarouselView.SelectedIndex))
                    {
                        ShowIndicators(carousel);
                    }
                };
                ShowIndicators(carousel);
            }
        }

        private void ShowIndicators(CarouselView carousel)
        {
            Children.Clear();
            for (var i = 0; i < carousel.ItemsCount; i++)
            {
                Children.Add(new Frame
                {
                    Style = i == carousel.SelectedIndex ? SelectedIndicatorStyle : UnselectedIndicatorStyle,
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    Padding = 0,
                    HasShadow = false
                });
            }
        }
    }
}
