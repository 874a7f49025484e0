/*
 * Relays pan translation changes to subscribers on the WPF UI dispatcher. It also stores the
 * translation limits shared by whoever uses the router.
 */
using System;
using System.Windows;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Fenreria.Shared
{
    public class PanChangeRouter : SingletonRefObject, IPan2DChange, IServerChange, IUniqueKey
    {
        public void TranslationChanged(object sender)
        {
            // If no WPF application exists, as in a non-UI host, the change is dropped rather than
            // raised on the caller's thread.
            if (TranslationChange != null && Application.Current != null)
            {
                // BeginInvoke queues the handlers at Normal priority and returns at once. Handlers
                // therefore run later on the UI thread, and their exceptions surface there, not in
                // this method.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, TranslationChange, sender);
            }
        }

        public Point MinTranslation
        {
            get => _minTranslation;
            set => _minTranslation = value;
        }

        public Point MaxTranslation
        {
            get => _maxTranslation;
            set => _maxTranslation = value;
        }

        public event Void_Object TranslationChange;

        public string UniqueKey => _uniqueKey;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Point holds doubles, so ±int.MaxValue acts as no limit until a caller sets bounds. The
        /// setters accept any values, including a minimum above the maximum.
        /// </summary>
        private Point _minTranslation = new Point(-int.MaxValue, -int.MaxValue);
        private Point _maxTranslation = new Point(int.MaxValue, int.MaxValue);

       
    }
}
