/*
 * Runs a delegate on a dispatcher's thread. It calls the delegate directly when the caller is
 * already on that thread, and otherwise uses a blocking Dispatcher.Invoke with the given priority
 * and token, returning the function's result in the generic form.
 */
using System.Threading;

namespace System.Windows.Threading
{
    public static class DispatcherExtensions
    {
        public static void CallOrInvoke(this Dispatcher dispatcher, Action action, DispatcherPriority priority = DispatcherPriority.Normal, CancellationToken? cancellationToken = null)
        {
            if (dispatcher.CheckAccess() == false)
            {
                // A null token becomes CancellationToken.None, so the call cannot be cancelled.
                dispatcher.Invoke(action, priority, cancellationToken ?? CancellationToken.None);
                return;
            }

            // On the owning thread the delegate runs at once, so priority and the token have no
            // effect.
            action();
        }

        public static T CallOrInvoke<T>(this Dispatcher dispatcher, Func<T> function, DispatcherPriority priority = DispatcherPriority.Normal, CancellationToken? cancellationToken = null)
        {
            if (dispatcher.CheckAccess() == false)
            {
                return dispatcher.Invoke(function, priority, cancellationToken ?? CancellationToken.None);
            }

            return function();
        }
    }
}
