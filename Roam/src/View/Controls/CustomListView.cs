using System.Linq;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A list view that scrolls back to its first item when ScrollToTop is set to true, then sets
    /// ScrollToTop back to false so the next request is seen as a change.
    /// </summary>
    public class CustomListView : ListView
    {
        public static readonly BindableProperty ScrollToTopProperty =
            BindableProperty.Create(nameof(ScrollToTop), typeof(bool), typeof(CustomListView), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomListView)bindable).OnScrollToTopChanged());

        public CustomListView()
        {
        }

        public CustomListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }

        public bool ScrollToTop
        {
            get => (bool)GetValue(ScrollToTopProperty);
            set => SetValue(ScrollToTopProperty, value);
        }

        private void OnScrollToTopChanged()
        {
            if (!ScrollToTop)
                return;

            var firstItem = ItemsSource?.Cast<object>().FirstOrDefault();
            if (firstItem != null)
            {
                ScrollTo(firstItem, ScrollToPosition.Start, false);
            }

            // Reset once the binding that set it has finished, or the two-way binding sets it back
            // to true at once, without end.
            Device.BeginInvokeOnMainThread(() => ScrollToTop = false);
        }
    }
}
