// Minimal readers of the data files of the older products (LBA and M2 beam propagation): this
// commit lacks them and does not give their formats. Persister hands them
// the files whose header names such a version; they read nothing from them and write nothing,
// answering LEGACY_ERROR, so such a file fails to load the way a file that cannot be read fails.
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;

namespace Fenreria.Shared
{
    public abstract class LegacyFilePersister : IPersistSettings
    {
        public PersisterStatus ReadSetup(IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public PersisterStatus ReadFrame(ulong key, IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public PersisterStatus ReadData(IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public PersisterStatus WriteSetup(IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public PersisterStatus WriteFrame(IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public PersisterStatus WriteData(IPersistentStateDictionary state) => PersisterStatus.LEGACY_ERROR;

        public void Set(string fileName)
        {
        }

        public void Set(IDSInfo dsInfo)
        {
        }

        public void ClearIso()
        {
        }

        public ulong NumFramesPersisted => 0;

        public int PersistedFrameBufferSize => 0;
    }

    /// <summary>
    /// Data files of the LBA products (header versions f, s, u or v 4.00).
    /// </summary>
    public class LBAPersister : LegacyFilePersister
    {
        public LBAPersister(IApplicationInfo applicationInfo)
        {
        }
    }

    /// <summary>
    /// Data files of the M2 beam propagation products (header versions mf4.50 and m4.00).
    /// </summary>
    public class M2Persister : LegacyFilePersister
    {
        public M2Persister(IApplicationInfo applicationInfo)
        {
        }
    }
}
