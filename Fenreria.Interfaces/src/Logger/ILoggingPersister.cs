/*
 * Writes log data to a file through calls that each return a PersisterStatus: set a name,
 * initialize with a header and access mode, write frames, then close.
 */
using System.Collections.Generic;
using Fenreria.Interfaces.Setup;

namespace Fenreria.Interfaces.Logger
{
    public interface ILoggingPersister
    {
        void ResetCount();
        PersisterStatus SetFileName(string fileName);
        PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode);
        PersisterStatus WriteFrame(object data);
        PersisterStatus CloseFile();
        PersisterStatus Status { get; }

        int LastFrameCount { get; set; }
    }
}
