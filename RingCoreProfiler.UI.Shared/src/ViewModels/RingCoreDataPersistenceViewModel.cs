/*
 * Gives the data persistence view model a synchronous IDataPersister surface by blocking on its
 * asynchronous open and save-as calls.
 */
using EvsaLix;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.ViewModels;
using RingCoreProfiler.Interfaces.UI;

namespace RingCoreProfiler.UI.Shared.ViewModels
{
    public class RingCoreDataPersistenceViewModel : DataPersistenceViewModel, IDataPersister
    {
        public RingCoreDataPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory, stateBroadcaster)
        {
        }

        public void LoadData(string filePath)
        {
            // Wait blocks the caller until Open finishes, and a fault surfaces as an
            // AggregateException.
            Open(new FileLoadRequest((FilePath)filePath, false)).Wait();
        }

        public void SaveData(string filePath)
        {
            SaveAs(new FileRequest((FilePath)filePath)).Wait();
        }
    }
}
