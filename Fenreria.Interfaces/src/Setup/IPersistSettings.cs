/*
 * Adds writing to the reading contract of IRestoreSettings, so setup, frame and data each have a
 * Write and a Read method that return a PersisterStatus.
 */
using Fenreria.Interfaces.DataSource;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.Setup
{
    public interface IPersistSettings: IRestoreSettings
    {
        PersisterStatus WriteSetup(IPersistentStateDictionary state);

        /// <summary>
        /// Takes no frame key, unlike ReadFrame, which reads one frame by a ulong key.
        /// </summary>
        PersisterStatus WriteFrame(IPersistentStateDictionary state);

        PersisterStatus WriteData(IPersistentStateDictionary state);

        void Set(IDSInfo dsInfo);

        void ClearIso();

        int PersistedFrameBufferSize
        {
            get;
        }
    }
}
