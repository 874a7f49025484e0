/*
 * Relays 3D pan translation changes to subscribers. The event is posted onto the WPF application's
 * dispatcher, so handlers run later on its thread instead of the caller's.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces.Events;

namespace Fenreria.BeamDisplay.UI.Routers
{
    public class PanChange3DRouter : SingletonRefObject, IPan3DChange
    {
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }
        private string _uniqueKey = Guid.NewGuid().ToString();

        public event Void_Object TranslationChange;

        public void TranslationChanged( object sender )
        {
            // With no subscribers, or no running WPF Application, the change is discarded rather
            // than queued.
            if ( TranslationChange != null && Application.Current != null )
            {
                // BeginInvoke returns at once. Handlers later receive sender, and the subscriber
                // list captured here is the one that runs.
                Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Render, TranslationChange, sender );
            }
        }
    }
}
