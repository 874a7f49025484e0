using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;
using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces.TalnezoCamera
{
    /// <summary>
    /// Provide notifications on changes of Talnezo Trigger Settings
    /// </summary>
    public interface ITalnezoTriggerChange : ITriggerChange
    {
        /// <summary>
        /// Notification about a change of Talnezo Trigger Settings
        /// </summary>
        /// <param name="sender">Notification sender</param>
        [OneWay]
        void TriggerChanged(object sender);
    }
}
