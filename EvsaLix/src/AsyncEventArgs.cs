using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvsaLix
{
    public delegate void AsyncEventHandler(object sender, AsyncEventArgs e);

    public delegate void AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e) where TEventArgs : AsyncEventArgs;

    /// <summary>
    /// Arguments of an event whose handlers work asynchronously: each handler runs its work through
    /// HandleAsync, and the code that raised the event awaits WaitForHandlers, which ends when all
    /// that work has and throws what it threw.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        private readonly List<Task> _handlers = new List<Task>();

        /// <summary>
        /// Registers the work before its first wait, so it is counted while the event is raised.
        /// The returned task does not fault: the work's fault goes to WaitForHandlers.
        /// </summary>
        public async Task HandleAsync(Func<Task> work)
        {
            Task task;
            try
            {
                task = work();
            }
            catch (Exception exception)
            {
                task = Task.FromException(exception);
            }

            lock (_handlers)
            {
                _handlers.Add(task);
            }

            try
            {
                await task.ConfigureAwait(false);
            }
            catch
            {
                // Carried to the code that raised the event by WaitForHandlers.
            }
        }

        public Task WaitForHandlers()
        {
            lock (_handlers)
            {
                return Task.WhenAll(_handlers.ToArray());
            }
        }
    }
}
