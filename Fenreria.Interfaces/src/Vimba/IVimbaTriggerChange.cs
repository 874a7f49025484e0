/*
 * Adds to the trigger change callbacks a OneWay TriggerChanged call that returns without waiting
 * for the listener.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Interfaces.Vimba
{
    public interface IVimbaTriggerChange: ITriggerChange, IServerChange, IUniqueKey
    {
        [OneWay]
        void TriggerChanged(object sender);
    }
}
