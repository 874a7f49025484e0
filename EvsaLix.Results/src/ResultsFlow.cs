/*
 * Base for result flows. Subclasses decide how Subscribe works and register handlers through
 * SubscribeHandler. PushResultsAsync passes one result collection to every subscribed handler
 * through the list's sequenced access and completes when that access does.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.Results
{
	public abstract class ResultsFlow : AsyncDisposableBase, IResultsFlow
	{
		private readonly SequencedSubscriberList<IResultValuesHandler> _handlers;

		protected ResultsFlow()
		{
			_handlers = new SequencedSubscriberList<IResultValuesHandler>();
		}

		public abstract Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler);

		protected Task<IAsyncDisposable> SubscribeHandler(IResultValuesHandler handler) => _handlers.Subscribe(handler);

		protected ValueTask PushResultsAsync(IResultValueCollection resultValueCollection)
	    {
			return _handlers.AccessSubscribersInSequence(handler => handler.HandleValues(resultValueCollection));
	    }
	}
}
