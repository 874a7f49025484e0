using System;
using Fenreria.Shared.Routers;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// The tasking system in .NET 4.0 does not account for hierarchical task cancellation.
    /// 
    /// Instead of deriving from CancellationToken, this class leverages some of that functionality as an internal
    /// strcucture, and then bridges it with our less API-bound TaskCanceler object.
    /// </summary>
    public sealed class TaskCancelerBridge : IDisposable
    {
        private TaskCancelerSource _source;
        private CancelRouter _router;
        private IDisposable _routerDisposable;

        public TaskCancelerBridge(TaskCanceler canceler)
        {
            _source = new TaskCancelerSource();
            _router = new CancelRouter();
            // The null check lets a late cancel from the parent after Dispose do nothing.
            _router.Canceled += (sender, args) => { _source?.Cancel(); };
            // Cancelling the parent canceler cancels this bridge's source, while cancelling the
            // bridge does not reach the parent.
            _routerDisposable = canceler.Register(_router);
        }

        public TaskCanceler Canceler
        {
            get { return _source.Canceler; }
        }

        public bool IsCancellationRequested
        {
            get { return _source.IsCancellationRequested; }
        }

        public void Dispose()
        {
            // Unregistering first stops the parent from calling into the router while the source
            // is torn down.
            _routerDisposable?.Dispose();
            
            // Disposing also cancels, so anything holding Canceler sees cancellation; Cancel after
            // Dispose throws because the source is null.
            _source?.Cancel();
            _source = null;
            _router = null;
            _routerDisposable = null;
        }

        public void Cancel()
        {
            _source.Cancel();
        }
    }
}
