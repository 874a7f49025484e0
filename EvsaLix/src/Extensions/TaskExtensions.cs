using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without waiting for it; a fault it ends with is observed and traced
        /// instead of surfacing later as an unobserved task exception.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Trace.TraceError(t.Exception?.ToString()),
                              CancellationToken.None,
                              TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                              TaskScheduler.Default);
        }

        /// <summary>
        /// Waits for the semaphore; disposing the result releases it, once.
        /// </summary>
        public static async Task<IDisposable> WaitAsyncAsDisposable(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            return new Release(semaphore);
        }

        /// <summary>
        /// Waits for the semaphore on this thread; disposing the result releases it, once.
        /// </summary>
        public static IDisposable WaitAsDisposable(this SemaphoreSlim semaphore)
        {
            semaphore.Wait();
            return new Release(semaphore);
        }

        /// <summary>
        /// Waits for the handle without holding a thread: true once it is set, false when the
        /// time runs out first.
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
        {
            var done = new TaskCompletionSource<bool>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) => done.TrySetResult(!timedOut), null, timeout, true);
            done.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
            return done.Task;
        }

        private sealed class Release : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public Release(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }

    /// <summary>
    /// Runs asynchronous work to its end from synchronous code. The work runs on the thread pool,
    /// so a caller on a thread with a synchronization context (the UI) does not deadlock.
    /// </summary>
    public static class AsyncHelper
    {
        public static void RunSync(Func<Task> work)
        {
            Task.Run(work).GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> work)
        {
            return Task.Run(work).GetAwaiter().GetResult();
        }
    }
}
