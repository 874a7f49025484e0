using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// One running copy of a program: the first to Lock holds a named mutex (machine-wide when global, else for the
    /// user's session) until it is disposed.
    /// </summary>
    public sealed class SingleInstanceApplication : IDisposable
    {
        private readonly Mutex _mutex;
        private bool _locked;

        public SingleInstanceApplication(string name, bool global)
        {
            _mutex = new Mutex(false, (global ? @"Global\" : @"Local\") + name);
        }

        public bool Lock()
        {
            try
            {
                _locked = _mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                _locked = true;
            }

            return _locked;
        }

        public void Dispose()
        {
            if (_locked)
            {
                _mutex.ReleaseMutex();
                _locked = false;
            }

            _mutex.Dispose();
        }
    }

    public static class ProcessExtensions
    {
        /// <summary>
        /// Brings the process's main window to the front (on Windows).
        /// </summary>
        public static void BringToFront(this Process process)
        {
            var window = process.MainWindowHandle;
            if (window != IntPtr.Zero && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ShowWindow(window, 9);
                SetForegroundWindow(window);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);
    }

    /// <summary>
    /// Runs tasks on its own single-threaded apartment threads (as work on images and WPF objects needs); the default
    /// scheduler has one and lives until the program disposes it.
    /// </summary>
    public sealed class DispatcherTaskScheduler : TaskScheduler, IDisposable
    {
        private static readonly Lazy<DispatcherTaskScheduler> DefaultScheduler = new Lazy<DispatcherTaskScheduler>(() => new DispatcherTaskScheduler(1));
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly Thread[] _threads;

        public DispatcherTaskScheduler(int threadCount)
        {
            _threads = new Thread[Math.Max(1, threadCount)];
            for (var i = 0; i < _threads.Length; i++)
            {
                _threads[i] = new Thread(() =>
                {
                    foreach (var task in _tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                }) { IsBackground = true, Name = nameof(DispatcherTaskScheduler) };
                _threads[i].SetApartmentState(ApartmentState.STA);
                _threads[i].Start();
            }
        }

        public static Task Run(Action action) =>
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, DefaultScheduler.Value);

        public static Task<T> Run<T>(Func<T> function) =>
            Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, DefaultScheduler.Value);

        public static void DisposeDefaultScheduler()
        {
            if (DefaultScheduler.IsValueCreated)
            {
                DefaultScheduler.Value.Dispose();
            }
        }

        public override int MaximumConcurrencyLevel => _threads.Length;

        public void Dispose() => _tasks.CompleteAdding();

        protected override void QueueTask(Task task) => _tasks.Add(task);

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
            Array.IndexOf(_threads, Thread.CurrentThread) >= 0 && TryExecuteTask(task);

        protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();
    }
}
