// Stands in for Xamarin.Forms.Extended.InfiniteScrolling: a collection that loads its next page on demand, and a
// list view behaviour that asks for it when the last item appears.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    /// <summary>
    /// The behaviour loads only when the ListView's ItemsSource implements this internal interface,
    /// so only InfiniteScrollCollection triggers a load. It does so once the last item appears and
    /// no load is running. An exception from OnLoadMore still clears IsLoadingMore but skips
    /// OnAfterLoadMore.
    /// </summary>
    internal interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }

        bool IsLoadingMore { get; }

        Task LoadMoreAsync();
    }

    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        private bool _isLoadingMore;

        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        public Func<bool> OnCanLoadMore { get; set; }

        public Action OnAfterLoadMore { get; set; }

        public bool CanLoadMore => OnCanLoadMore?.Invoke() ?? true;

        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            private set
            {
                _isLoadingMore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
            }
        }

        /// <summary>
        /// Adds the next page that OnLoadMore gives; it does not ask OnCanLoadMore first.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            try
            {
                IsLoadingMore = true;
                var items = await OnLoadMore();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        Add(item);
                    }
                }
            }
            finally
            {
                IsLoadingMore = false;
            }

            OnAfterLoadMore?.Invoke();
        }
    }

    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemAppearing -= OnItemAppearing;
            base.OnDetachingFrom(bindable);
        }

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (((ListView)sender).ItemsSource is IList items && items is IInfiniteScrollLoader loader
                && items.Count > 0 && Equals(e.Item, items[items.Count - 1])
                && !loader.IsLoadingMore && loader.CanLoadMore)
            {
                await loader.LoadMoreAsync();
            }
        }
    }
}
