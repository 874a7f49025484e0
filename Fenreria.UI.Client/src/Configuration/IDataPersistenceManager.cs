/*
 * Contract for loading and saving data files with progress reporting, including a configuration
 * that can be set ahead of the next load, plus buffer size, frame count and per-file details.
 */
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Configuration;


namespace Fenreria.UI.Client.Configuration
{
    public interface IDataPersistenceManager : IFileProxy
    {
        #region Constants

        int DataFrameBufferSize { get; }
        #endregion
        int DataFrameCount { get; }
        void ConfigureNextLoad(DataPersistenceConfiguration configuration);
        DataFileDetails GetDataFileDetails(string file);
        void Load(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater);
        void Save(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater);
    }
}
