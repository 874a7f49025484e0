/*
 * Forwards 3D tilt changes to subscribers. The event is queued on the WPF application's
 * dispatcher, so handlers run asynchronously on its thread.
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
    public class Tilt3DChangeRouter : SingletonRefObject, ITilt3DChange
    {
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }
        private string _uniqueKey = Guid.NewGuid().ToString();

        public event Void_Object TiltChange;

        public void TiltChanged( object sender )
        {
            // Nothing is queued when the event has no handlers or there is no WPF Application.
            if ( TiltChange != null && Application.Current != null )
            {
                // Returns immediately. Handlers get sender as their one argument, using the
                // handler list at this moment.
                Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Render, TiltChange, sender );
            }
        }
    }
}
