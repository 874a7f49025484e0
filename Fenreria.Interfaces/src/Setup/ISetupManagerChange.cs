/*
 * Declares OneWay remoting callbacks for a setup manager's load error, save error and busy state,
 * each getting only the sender and returning without waiting for the listener.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Setup
{
    public interface ISetupManagerChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SetupManagerLoadError(object sender);

        [OneWay]
        void SetupManagerSaveError(object sender);

        [OneWay]
        void SetupManagerWorking(object sender);
    }
}
