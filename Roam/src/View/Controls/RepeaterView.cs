/*
 * Shows each item of a sequence as a child view, created from ItemTemplate with the item as its
 * binding context. A new ItemsSource, or any change reported by an observable source, clears every
 * child and builds them all again. ItemCreated is raised for each view built.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Roam.View.Controls
{
    /// <summary>
    /// A stack of one view per item of ItemsSource, rebuilt when the items change. ItemTemplate may
    /// be a DataTemplateSelector; an item with no template gets no view.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
                propertyChanged: (bindable, oldValue, newValue) => ((RepeaterView)bindable).OnItemsSourceChanged(oldValue, newValue));

        public event RepeaterViewItemAddedEventHandler ItemCreated;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            // Detaching from the old collection keeps its later changes from rebuilding this view.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;

            Populate();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        private void Populate()
        {
            Children.Clear();
            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource)
            {
                // A selector picks a template per item; a plain template serves every item, and a
                // null one yields no child.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template?.CreateContent();
                // A template may give a View directly or a ViewCell, whose View is used; anything
                // else is skipped.
                var view = content as Xamarin.Forms.View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;

                view.BindingContext = item;
                Children.Add(view);
                // Raised after the view is added, so handlers already see it in Children.
                ItemCreated?.Invoke(this, new RepeaterViewItemAddedEventArgs(view, item));
            }
        }
    }
}
