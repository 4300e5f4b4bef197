/*
 * An observable collection that also relays PropertyChanged from its items as one
 * ChildPropertyChanged event. Items are subscribed when passed to the constructor and whenever a
 * collection change lists them in NewItems. They are unsubscribed when a change lists them in
 * OldItems or when the collection is cleared. Each relayed event carries the sending item and the
 * property name. It also carries the bubble flag and the original source when the item raised a
 * BubbledPropertyChangedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Roam.Infrastructure
{
    public class ExtendedObservableCollection<T> : ObservableCollection<T> where T : class
    {
        public event EventHandler<ChildPropertyChangedEventArgs<T>> ChildPropertyChanged;
        public ExtendedObservableCollection()
        {
            
        }
        /// <summary>
        /// base(collection) fills Items without raising CollectionChanged, so the initial items are
        /// subscribed here.
        /// </summary>
        public ExtendedObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            foreach (var item in Items)
            {
                if (item is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += HandleChildPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The base notification runs first, then subscriptions follow the change. Add lists
        /// NewItems and Remove lists OldItems. Replace lists both, so the outgoing item is
        /// unsubscribed and the incoming one subscribed.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged += HandleChildPropertyChanged;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged -= HandleChildPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Clear raises a Reset without OldItems, so the cleared items are unsubscribed here.
        /// </summary>
        protected override void ClearItems()
        {
            // Copied before clearing, because base.ClearItems empties Items and the Reset it
            // raises lists no OldItems.
            var clearedItems = new List<T>(Items);
            base.ClearItems();
            foreach (var item in clearedItems)
            {
                if (item is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged -= HandleChildPropertyChanged;
                }
            }
        }

        private void HandleChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // sender as T yields a null Child when the sender is not a T.
            var args = new ChildPropertyChangedEventArgs<T>(sender as T, e.PropertyName);
            if (e is BubbledPropertyChangedEventArgs bubbledArgs)
            {
                args.Bubble = true;
                args.Source = bubbledArgs.Source;
            }
            // With no subscribers the change is dropped.
            ChildPropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Event data for ChildPropertyChanged. Bubble and Source stay false and null unless the item
    /// raised a bubbled change.
    /// </summary>
    public class ChildPropertyChangedEventArgs<T> : EventArgs
    {
        public bool Bubble { get; set; }
        public object Source { get; set; }
        public T Child { get; }
        public string PropertyName { get; }

        public ChildPropertyChangedEventArgs(T child, string propertyName)
        {
            Child = child;
            PropertyName = propertyName;
        }
    }
}
