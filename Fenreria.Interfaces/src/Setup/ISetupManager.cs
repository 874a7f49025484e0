/*
 * Extends the file manager contract for setups with a load that takes a behavior flag, adding the
 * setup to a list, a state comparison, read-only flags, a difference text, the failed data source
 * and the persisted application type.
 */
using Fenreria.Interfaces.DataSource;
using EvsaLix.Application;

namespace Fenreria.Interfaces.Setup
{
    public interface ISetupManager: IFileManager
    {
        void Load(string fileName, bool behavior);
 
        void AddSetupToList();

        bool StatesDiffer();

        bool LoadedDefault
        {
            get;
        }

        bool LoadingSetup
        {
            get;
        }

        string DifferenceString
        {
            get;
        }

        IDSInfo FailedDataSource
        {
            get;
        }

        ApplicationTypes PersistedAppType
        {
            get;
        }
    }
}
