/*
 * Passes each collection of result values to subscribed handlers, running handlers of the same
 * sequence concurrently and waiting for a whole sequence group to finish before the next group
 * starts. Subscription and disposal are handed straight to the sequenced subscriber list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvsaLix.Results
{
    public sealed class ParallelResultsFlow : IResultsFlow
    {
        private readonly SequencedSubscriberList<IResultValuesHandler> _subscriberList;

        public ParallelResultsFlow()
        {
            _subscriberList = new SequencedSubscriberList<IResultValuesHandler>();
        }

        public ValueTask DisposeAsync()
        {
            return _subscriberList.DisposeAsync();
        }

        public Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler)
        {
            return _subscriberList.Subscribe(handler);
        }

        public ValueTask HandleValues(IResultValueCollection resultValues)
        {
            // Receives the subscribers already grouped by sequence and walks the groups in the
            // order given; every handler gets the same collection instance.
            async ValueTask ProcessResultValues(IEnumerable<IGrouping<Sequence, IResultValuesHandler>> sequencedSubscribers)
            {
                foreach (var handlersGroup in sequencedSubscribers)
                {
                    //Handlers within the same groups are processed in parallel
                    await handlersGroup
                        .Select(h => h.HandleValues(resultValues))
                        .ToList()
                        .WhenAll()
                        .ConfigureAwait(false);
                    //The next sequence of handlers is process after this loop and only if this group has succeeded
                }
            }

            return _subscriberList.AccessSubscribers(ProcessResultValues);
        }

    }
}
