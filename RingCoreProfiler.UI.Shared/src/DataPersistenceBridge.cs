/*
 * Adapts any IDataPersister into a SingletonRefObject by forwarding LoadData and SaveData
 * unchanged to the wrapped instance.
 */
using Fenreria.TreePattern;
using RingCoreProfiler.Interfaces.UI;
using System;

namespace RingCoreProfiler.UI.Shared
{
    public class DataPersistenceBridge : SingletonRefObject, IDataPersister
    {
        private readonly IDataPersister _dataPersister;

        public DataPersistenceBridge(IDataPersister dataPersister)
        {
            // Fails at construction on null, so the forwarding calls never reach a null target.
            _dataPersister = dataPersister ?? throw new ArgumentNullException(nameof(dataPersister));
        }

        public void LoadData(string filePath)
        {
            _dataPersister.LoadData(filePath);
        }
        
        public void SaveData(string filePath)
        {
            _dataPersister.SaveData(filePath);
        }
    }
}
