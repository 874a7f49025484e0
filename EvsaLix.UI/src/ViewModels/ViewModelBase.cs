using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;
using ReactiveUI;
using Serilog;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notices (ReactiveUI), the user input provider that the shell hands
    /// each view model it builds, a logger for the derived type, and what was tied to it with DisposeWith, disposed in
    /// the reverse order of tying when it is disposed.
    /// </summary>
    public abstract class ViewModelBase : ReactiveObject, IDisposable, IAsyncDisposable, IDisposableOwner
    {
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        private bool _disposed;
        private ILogger _logger;

        /// <summary>
        /// Prompts, message boxes and lightboxes of the window that shows this view model.
        /// </summary>
        public IUserInputProvider UserInputProvider { get; set; }

        protected ILightboxLauncher LightboxLauncher => UserInputProvider?.MainDialogHost.LightboxLauncher;

        protected ILogger Logger => _logger ?? (_logger = Log.ForContext(GetType()));

        public bool IsDisposed => _disposed;

        /// <summary>
        /// Sets the field and raises the change notice when the value differs.
        /// </summary>
        protected bool UpdateProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            this.RaiseAndSetIfChanged(ref field, value, propertyName);
            return true;
        }

        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null) =>
            this.RaisePropertyChanged(propertyName);

        protected void NotifyOfPropertyChange<T>(Expression<Func<T>> property) =>
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        /// <summary>
        /// Ties the item to this view model; an item tied after disposal is disposed at once.
        /// </summary>
        public void AddDisposable(IDisposable disposable)
        {
            lock (_owned)
            {
                if (!_disposed)
                {
                    _owned.Add(disposable);
                    return;
                }
            }

            disposable.Dispose();
        }

        public void Dispose()
        {
            IDisposable[] owned;
            lock (_owned)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                owned = _owned.ToArray();
                _owned.Clear();
            }

            for (var i = owned.Length - 1; i >= 0; i--)
            {
                owned[i].Dispose();
            }

            Dispose(true);
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class ViewModelDisposableExtensions
    {
        /// <summary>
        /// Ties the item to the view model, which disposes it when it is disposed itself.
        /// </summary>
        /// <summary>
        /// Disposed with the owner when the owner is a view model; otherwise left as it is.
        /// </summary>
        public static T TryDisposeWith<T>(this T item, object owner) where T : IDisposable
        {
            (owner as ViewModelBase)?.AddDisposable(item);
            return item;
        }

        public static T DisposeWith<T>(this T item, ViewModelBase owner) where T : IDisposable
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            owner.AddDisposable(item);
            return item;
        }
    }
}
