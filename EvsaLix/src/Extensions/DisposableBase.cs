using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Base of the disposable classes: Dispose runs once, and disposes what was tied to the object
    /// with DisposeWith, in the reverse order of tying. Derived classes release their own resources
    /// in Dispose(bool), which the finalizer calls with false.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        private bool _disposed;

        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            IDisposable[] owned;
            lock (_owned)
            {
                owned = _owned.ToArray();
                _owned.Clear();
            }

            for (var i = owned.Length - 1; i >= 0; i--)
            {
                owned[i].Dispose();
            }
        }

        /// <summary>
        /// Ties the item to this object, as DisposeWith does.
        /// </summary>
        protected void AddDisposable(IDisposable disposable) => Own(disposable);

        internal void Own(IDisposable disposable)
        {
            lock (_owned)
            {
                if (!_disposed)
                {
                    _owned.Add(disposable);
                    return;
                }
            }

            // Tied to an object that is already disposed: it goes at once.
            disposable.Dispose();
        }
    }

    /// <summary>
    /// Base of the classes that are disposed asynchronously: DisposeAsync runs once; derived classes
    /// release their resources in DisposeAsync(bool) and then call the base.
    /// </summary>
    public abstract class AsyncDisposableBase : IAsyncDisposable
    {
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        private int _disposed;

        public async ValueTask DisposeAsync()
        {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes what was tied to the object with DisposeWith, in the reverse order of tying.
        /// </summary>
        protected virtual ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                IDisposable[] owned;
                lock (_owned)
                {
                    owned = _owned.ToArray();
                    _owned.Clear();
                }

                for (var i = owned.Length - 1; i >= 0; i--)
                {
                    owned[i].Dispose();
                }
            }

            return default;
        }

        internal void Own(IDisposable disposable)
        {
            lock (_owned)
            {
                if (_disposed == 0)
                {
                    _owned.Add(disposable);
                    return;
                }
            }

            disposable.Dispose();
        }
    }

    /// <summary>
    /// Something that disposes what is tied to it when it is disposed itself (a view model).
    /// </summary>
    public interface IDisposableOwner
    {
        void AddDisposable(IDisposable disposable);
    }

    public static class DisposableExtensions
    {
        /// <summary>
        /// Ties the item to the owner, which disposes it when it is disposed itself.
        /// </summary>
        public static T DisposeWith<T>(this T item, DisposableBase owner) where T : IDisposable
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            owner.Own(item);
            return item;
        }

        public static T DisposeWith<T>(this T item, AsyncDisposableBase owner) where T : IDisposable
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            owner.Own(item);
            return item;
        }

        public static T DisposeWith<T>(this T item, IDisposableOwner owner) where T : IDisposable
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            owner.AddDisposable(item);
            return item;
        }

        /// <summary>
        /// Disposes the object if it is disposable.
        /// </summary>
        public static void TryDispose(this object item)
        {
            (item as IDisposable)?.Dispose();
        }
    }
}
