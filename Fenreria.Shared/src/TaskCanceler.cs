using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// A cancellation that can be handed to another process: the callbacks registered on it are
    /// called once, when its source cancels; one registered after that is called at once.
    /// </summary>
    public class TaskCanceler : MarshalByRefObject
    {
        private readonly object _gate = new object();
        private readonly List<ICancelCallback> _callbacks = new List<ICancelCallback>();

        internal TaskCanceler()
        {
        }

        internal bool IsCanceled { get; private set; }

        /// <summary>
        /// Disposing the registration takes the callback off again.
        /// </summary>
        public IDisposable Register(ICancelCallback callback)
        {
            lock (_gate)
            {
                if (!IsCanceled)
                {
                    _callbacks.Add(callback);
                    return Disposable.Create(() => { lock (_gate) { _callbacks.Remove(callback); } });
                }
            }
            callback.Cancel();
            return Disposable.Empty;
        }

        internal void Cancel()
        {
            ICancelCallback[] callbacks;
            lock (_gate)
            {
                if (IsCanceled)
                {
                    return;
                }
                IsCanceled = true;
                callbacks = _callbacks.ToArray();
                _callbacks.Clear();
            }
            foreach (var callback in callbacks)
            {
                callback.Cancel();
            }
        }
    }

    /// <summary>
    /// Cancels its canceler; cancelling twice does nothing more.
    /// </summary>
    public sealed class TaskCancelerSource
    {
        public TaskCanceler Canceler { get; } = new TaskCanceler();

        public bool IsCancellationRequested => Canceler.IsCanceled;

        public void Cancel() => Canceler.Cancel();
    }
}
