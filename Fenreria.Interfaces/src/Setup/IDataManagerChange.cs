/*
 * Declares remoting callbacks that report a data manager's load and save errors, processed frames
 * and busy state; being OneWay, each returns before the listener finishes and passes no exception
 * back to the caller.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Setup
{
    public interface IDataManagerChange: IServerChange, IUniqueKey
    {
        [OneWay]
        void DataManagerLoadError(object sender);
        
        [OneWay]
        void DataManagerSaveError(object sender);

        [OneWay]
        void FrameProcessed(object sender);

        [OneWay]
        void DataManagerWorking(object sender);
    }
}
