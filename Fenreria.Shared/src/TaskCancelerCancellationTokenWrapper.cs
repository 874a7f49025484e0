using System;
using System.Threading;
using Fenreria.Shared.Routers;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Wraps a .NET CancellationToken instance in a TaskCanceler
    /// </summary>
    public sealed class TaskCancelerCancellationTokenWrapper : IDisposable
    {
        private readonly IDisposable _registrationDisposable;
        private readonly CancellationTokenSource _tokenSource;
        
        /// <summary>
        /// Initializes a .NET CancelaltionTokenSource and exposes its CancellationToken via an Token 
        /// property.
        /// </summary>
        /// <param name="taskCanceler">
        /// The TaskCanceler instance underwhich this instance will use to initiate a cancel via
        /// its Token property.
        /// </param>
        public TaskCancelerCancellationTokenWrapper(TaskCanceler taskCanceler)
        {
            _tokenSource = new CancellationTokenSource();
            var cancellationCallback = new CancelRouter();
            // The registration keeps the router alive; after Dispose the parent no longer cancels
            // the token.
            cancellationCallback.Canceled += WhenCanceled;
            _registrationDisposable = taskCanceler.Register(cancellationCallback);
        }

        private void WhenCanceled(object sender, EventArgs e)
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        /// Reading Token after Dispose throws, as the source is disposed.
        /// </summary>
        public CancellationToken Token { get { return _tokenSource.Token; }}

        public void Dispose()
        {
            _registrationDisposable?.Dispose();
            // The registration is removed first so WhenCanceled cannot call Cancel on a disposed
            // source.
            _tokenSource?.Dispose();
        }
    }
}
