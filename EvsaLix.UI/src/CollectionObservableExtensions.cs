using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Linq;

namespace EvsaLix.UI
{
    /// <summary>
    /// The cast reaches CollectionChanged, which the read-only collection exposes only through its
    /// interface. Nothing is sent on subscribing, only a count after each change.
    /// </summary>
    public static class CollectionObservableExtensions
    {
        /// <summary>
        /// The number of items each time the collection changes.
        /// </summary>
        public static IObservable<int> ObserveReadOnlyCount<T>(this ReadOnlyObservableCollection<T> collection) =>
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => ((INotifyCollectionChanged)collection).CollectionChanged += h,
                    h => ((INotifyCollectionChanged)collection).CollectionChanged -= h)
                .Select(_ => collection.Count);
    }
}
