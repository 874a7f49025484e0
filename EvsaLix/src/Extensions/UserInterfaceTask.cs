using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Runs work on the program's user interface thread, the thread of WPF's application; where
    /// there is no application (a console program, a test), on the calling thread.
    /// </summary>
    public static class UserInterfaceTask
    {
        public static UserInterfaceDispatcher OnMain { get; } = new UserInterfaceDispatcher();
    }

    public sealed class UserInterfaceDispatcher
    {
        /// <summary>
        /// WPF's application, looked for among the loaded assemblies: this library stands below the
        /// user interface, and runs where WPF is not (as 019's ServerChangeCollection finds it).
        /// </summary>
        private static Dispatcher ApplicationDispatcher
        {
            get
            {
                var wpf = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "PresentationFramework");
                var application = wpf?.GetType("System.Windows.Application")?.GetProperty("Current")?.GetValue(null);
                return (application as DispatcherObject)?.Dispatcher;
            }
        }

        /// <summary>
        /// Runs the asynchronous work on the user interface thread and waits for its result. Called
        /// on that thread, it keeps the thread's messages going while it waits, so the work's own
        /// continuations there can run.
        /// </summary>
        public T Invoke<T>(Func<Task<T>> work)
        {
            var dispatcher = ApplicationDispatcher;
            if (dispatcher == null)
                return work().GetAwaiter().GetResult();
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(work).GetAwaiter().GetResult();

            var task = work();
            var frame = new DispatcherFrame();
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the asynchronous work on the user interface thread and waits until it is done.
        /// </summary>
        public void Invoke(Func<Task> work) => Invoke(async () => { await work(); return true; });

        /// <summary>
        /// Runs the work on the user interface thread and waits until it is done (the Talnezo
        /// correction panel, 120, sets its controls so).
        /// </summary>
        public void Invoke(Action work) => Invoke(work, DispatcherPriority.Send);

        /// <summary>
        /// Runs the work on the user interface thread, at the priority given, and waits until it is done.
        /// </summary>
        public void Invoke(Action work, DispatcherPriority priority)
        {
            var dispatcher = ApplicationDispatcher;
            if (dispatcher == null)
                work();
            else
                dispatcher.Invoke(work, priority);
        }

        /// <summary>
        /// Queues the work on the user interface thread without waiting for it; where there is no
        /// application, it runs at once. The task ends with the work.
        /// </summary>
        public Task InvokeAsync(Action work)
        {
            var dispatcher = ApplicationDispatcher;
            if (dispatcher != null)
                return dispatcher.InvokeAsync(work).Task;
            work();
            return Task.CompletedTask;
        }

        public Task InvokeAsync(Func<Task> work)
        {
            var dispatcher = ApplicationDispatcher;
            return dispatcher != null ? dispatcher.InvokeAsync(work).Task.Unwrap() : work();
        }
    }
}
