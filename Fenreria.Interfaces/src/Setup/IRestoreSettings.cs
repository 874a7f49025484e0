/*
 * Declares the reading side of persistence: setup, single frames by ulong key and data are each
 * read into a given state dictionary and report a PersisterStatus.
 */
using EvsaLix.Configuration;


namespace Fenreria.Interfaces.Setup
{
    public interface IRestoreSettings
    {
        PersisterStatus ReadSetup(IPersistentStateDictionary state);

        PersisterStatus ReadFrame(ulong key, IPersistentStateDictionary state);

        PersisterStatus ReadData(IPersistentStateDictionary state);

        void Set(string fileName);

        ulong NumFramesPersisted
        {
            get;
        }
    }
}
