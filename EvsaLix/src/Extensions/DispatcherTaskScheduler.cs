using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Runs tasks on threads of its own, each a single-threaded apartment as WPF's objects need: an
    /// image or mesh that is made and frozen there can be read on any thread, and the user
    /// interface's thread is not held up while it is made. Run uses a default scheduler of one
    /// thread, which the program disposes as it ends.
    /// </summary>
    public sealed class DispatcherTaskScheduler : TaskScheduler, IDisposable
    {
        private static readonly object DefaultLock = new object();
        private static DispatcherTaskScheduler _default;

        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly Thread[] _threads;

        public DispatcherTaskScheduler(int threadCount)
        {
            _threads = Enumerable.Range(0, Math.Max(1, threadCount)).Select(_ =>
            {
                var thread = new Thread(() =>
                {
                    foreach (var task in _tasks.GetConsumingEnumerable()) TryExecuteTask(task);
                }) { IsBackground = true, Name = nameof(DispatcherTaskScheduler) };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                return thread;
            }).ToArray();
        }

        private static DispatcherTaskScheduler Default
        {
            get
            {
                lock (DefaultLock) return _default ?? (_default = new DispatcherTaskScheduler(1));
            }
        }

        public override int MaximumConcurrencyLevel => _threads.Length;

        public static Task<T> Run<T>(Func<T> work) =>
            Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.None, Default);

        public static Task Run(Action work) =>
            Task.Factory.StartNew(work, CancellationToken.None, TaskCreationOptions.None, Default);

        public static void DisposeDefaultScheduler()
        {
            lock (DefaultLock)
            {
                _default?.Dispose();
                _default = null;
            }
        }

        protected override void QueueTask(Task task) => _tasks.Add(task);

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
            _threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

        public void Dispose() => _tasks.CompleteAdding();
    }
}
