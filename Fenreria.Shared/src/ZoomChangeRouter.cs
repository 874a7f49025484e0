using System;
using System.Windows;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Hands a zoom's scale changes on to the WPF UI thread, as PanChangeRouter does a pan's
    /// translation: the beam display's and positional stability's screens (077, 084) zoom by it.
    /// </summary>
    public class ZoomChangeRouter : SingletonRefObject, IZoomChange, IServerChange, IUniqueKey
    {
        public void ScaleChanged(object sender)
        {
            // When there is no WPF application the notification is dropped, not queued.
            if (ScaleChange != null && Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, ScaleChange, sender);
            }
        }

        public event Void_Object ScaleChange;

        public string UniqueKey => _uniqueKey;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
    }
}
