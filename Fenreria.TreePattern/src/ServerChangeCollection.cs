using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Threading;

namespace Fenreria.Shared
{
    /// <summary>
    /// The listeners of one change interface of a service. The service stores them from its
    /// ISupportServerChange.AddCallback and RemoveCallback, and tells them of a change through
    /// CallAll.
    /// </summary>
    public class ServerChangeCollection<T> where T : class
    {
        private readonly List<T> _callbacks = new List<T>();
        private readonly object _lock = new object();
        // Names the owner (its source file) for a reader in the debugger.
        private readonly string _debugName;
        private Action<Action> _synchronizer;

        public ServerChangeCollection() : this(null)
        {
        }

        public ServerChangeCollection(string debugName)
        {
            _debugName = debugName;
        }

        /// <summary>
        /// Raised when the first callback has been added.
        /// </summary>
        public event EventHandler NotEmpty;

        /// <summary>
        /// Raised when the last callback has been removed, by RemoveCallback or Clear.
        /// </summary>
        public event EventHandler Empty;

        public int Count
        {
            get { lock (_lock) { return _callbacks.Count; } }
        }

        /// <summary>
        /// Adds a listener once: one already held stays held once and gives true, as an owner may
        /// register its router again for each of its own listeners (011's TranslatedResult). Null
        /// (a listener of another change interface, after the owner's as-cast) gives false.
        /// </summary>
        public bool AddCallback(T callback)
        {
            if (callback == null)
            {
                return false;
            }
            lock (_lock)
            {
                if (IndexOf(callback) >= 0)
                {
                    return true;
                }
                _callbacks.Add(callback);
                if (_callbacks.Count > 1)
                {
                    return true;
                }
            }
            NotEmpty?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Removes a listener; false when it is null or not held.
        /// </summary>
        public bool RemoveCallback(T callback)
        {
            if (callback == null)
            {
                return false;
            }
            lock (_lock)
            {
                int index = IndexOf(callback);
                if (index < 0)
                {
                    return false;
                }
                _callbacks.RemoveAt(index);
                if (_callbacks.Count > 0)
                {
                    return true;
                }
            }
            Empty?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Clear()
        {
            lock (_lock)
            {
                if (_callbacks.Count == 0)
                {
                    return;
                }
                _callbacks.Clear();
            }
            Empty?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A copy of the listeners, so the owner may add and remove while it walks them.
        /// </summary>
        public IList<T> GetCallbacks()
        {
            lock (_lock)
            {
                return new List<T>(_callbacks);
            }
        }

        /// <summary>
        /// From now on CallAll tells the listeners inside the synchronizer (the result engine's
        /// calculation lock).
        /// </summary>
        public void SynchronizeWith(Action<Action> synchronizer)
        {
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Calls the action on each listener, in the order they were added. A listener in another
        /// process that has gone away (RemotingException or SocketException through its proxy) is
        /// dropped and the rest are still called; any other exception stops the call and reaches
        /// the caller, so that it may try again.
        /// </summary>
        public void CallAll(Action<T> action)
        {
            Action<Action> synchronizer = _synchronizer;
            if (synchronizer == null)
            {
                Call(action);
            }
            else
            {
                synchronizer(() => Call(action));
            }
        }

        /// <summary>
        /// Calls the action on those listeners that also implement TCallback.
        /// </summary>
        public void CallAll<TCallback>(Action<TCallback> action) where TCallback : class
        {
            CallAll(cb =>
            {
                if (cb is TCallback callback)
                {
                    action(callback);
                }
            });
        }

        /// <summary>
        /// As CallAll, on the UI thread where this process has a WPF Application; else here.
        /// </summary>
        public void CallAllOnUI(Action<T> action)
        {
            Dispatcher dispatcher = UIDispatcher();
            if (dispatcher == null)
            {
                CallAll(action);
                return;
            }
            dispatcher.Invoke(new ThreadStart(() => CallAll(action)));
        }

        private void Call(Action<T> action)
        {
            foreach (T callback in GetCallbacks())
            {
                // One that an earlier listener of this pass removed is not called any more.
                lock (_lock)
                {
                    if (IndexOf(callback) < 0)
                    {
                        continue;
                    }
                }
                try
                {
                    action(callback);
                }
                catch (Exception e) when ((e is RemotingException || e is SocketException) && RemotingServices.IsTransparentProxy(callback))
                {
                    RemoveCallback(callback);
                }
            }
        }

        // Listeners are told apart by reference: a remote listener has one proxy in this process,
        // and Equals on a proxy would go to the other process.
        private int IndexOf(T callback)
        {
            for (int i = 0; i < _callbacks.Count; i++)
            {
                if (ReferenceEquals(_callbacks[i], callback))
                {
                    return i;
                }
            }
            return -1;
        }

        // WPF is looked for among the loaded assemblies, so this assembly needs none: a process
        // without a WPF Application (a console program, the tests under Mono) has no UI thread.
        private static Dispatcher UIDispatcher()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == "PresentationFramework")
                {
                    object application = assembly.GetType("System.Windows.Application")?.GetProperty("Current")?.GetValue(null);
                    return (application as DispatcherObject)?.Dispatcher;
                }
            }
            return null;
        }
    }
}
