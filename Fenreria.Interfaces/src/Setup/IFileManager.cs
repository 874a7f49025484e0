/*
 * Declares what the setup and data managers share: loading, saving under a name, read-only views
 * of the working file and directory, the last failed file, recent files and status, and a settable
 * frame data type.
 */
using System.Collections.Generic;

namespace Fenreria.Interfaces.Setup
{
    public interface IFileManager
    {

        void Load();

        void Save(string fileName);

        string CurrentWorkingFile
        {
            get;
        }

        string CurrentWorkingDir
        {
            get;
        }

        string FailedFileName
        {
            get;
        }

        List<string> RecentFileList
        {
            get;
        }

        FileManagerStatus Status
        {
            get;
        }

        FrameDataType DataType
        {
            get;  set;
        }
    }
}
