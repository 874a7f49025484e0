using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix
{
    /// <summary>
    /// Subscribers in the order of their Sequence (ISequenceable; others last), and of subscribing
    /// within one place. Subscribing, unsubscribing and each access take turns, so a subscriber
    /// that is unsubscribed is called no more once the unsubscription has completed.
    /// </summary>
    public sealed class SequencedSubscriberList<T> : IAsyncDisposable
    {
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly List<T> _subscribers = new List<T>();

        public async Task<IAsyncDisposable> Subscribe(T subscriber)
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                _subscribers.Add(subscriber);
            }
            finally
            {
                _lock.Release();
            }

            return new Subscription(this, subscriber);
        }

        /// <summary>
        /// Hands the subscribers, grouped by place and in order, to the access.
        /// </summary>
        public async ValueTask AccessSubscribers(Func<IEnumerable<IGrouping<Sequence, T>>, ValueTask> access)
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                var groups = _subscribers.GroupBy(SequenceOf).OrderBy(g => g.Key).ToList();
                await access(groups).ConfigureAwait(false);
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Calls the access with each subscriber in turn, the next once the previous has finished.
        /// </summary>
        public ValueTask AccessSubscribersInSequence(Func<T, ValueTask> access)
        {
            return AccessSubscribers(async groups =>
            {
                foreach (var subscriber in groups.SelectMany(g => g))
                {
                    await access(subscriber).ConfigureAwait(false);
                }
            });
        }

        public async ValueTask DisposeAsync()
        {
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                _subscribers.Clear();
            }
            finally
            {
                _lock.Release();
            }
        }

        private static Sequence SequenceOf(T subscriber) => subscriber is ISequenceable sequenceable ? sequenceable.Sequence : Sequence.Last;

        private sealed class Subscription : IAsyncDisposable
        {
            private SequencedSubscriberList<T> _list;
            private readonly T _subscriber;

            public Subscription(SequencedSubscriberList<T> list, T subscriber)
            {
                _list = list;
                _subscriber = subscriber;
            }

            public async ValueTask DisposeAsync()
            {
                var list = Interlocked.Exchange(ref _list, null);
                if (list == null)
                {
                    return;
                }

                await list._lock.WaitAsync().ConfigureAwait(false);
                try
                {
                    list._subscribers.Remove(_subscriber);
                }
                finally
                {
                    list._lock.Release();
                }
            }
        }
    }

    public static class ValueTaskExtensions
    {
        /// <summary>
        /// Completes when all the tasks have; faults with their exceptions if any fault.
        /// </summary>
        public static ValueTask WhenAll(this IEnumerable<ValueTask> tasks)
        {
            return new ValueTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
        }
    }
}
