using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Fenreria.Setup
{
    public class FileManager : SingletonRefObject, IFileManager
    {
        // Status State
        protected FileManagerStatus _status;
        protected List<String> _recentFiles = new List<string>();
        protected String _currentWorkingFile = String.Empty;
        protected String _failedFileName = String.Empty; // stores one failure, enough for this design
        protected String _defaultDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        // Constants
        private const int RECENT_FILELIST_SIZE = 10;

        #region IFileManager Implementation
        public virtual void Load()
        {
            InsertFile(CurrentWorkingFile);
        }
        public virtual void Save(String fileName)
        {
             if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            InsertFile(Path.GetFullPath(fileName));
       }
        public virtual String CurrentWorkingFile
        {
            get
            {
                // place holder for derived classes
                if (_currentWorkingFile != String.Empty)
                    return _currentWorkingFile;

                if (_recentFiles.Count == 0)
                    return String.Empty;

                var elem = _recentFiles[0];
                return elem == null ? null : Path.GetFullPath(elem);
            }
        }
        public string CurrentWorkingDir
        {
            get
            {
                // Grab the directory from the setup filename.
                // If the current working file was self-saved, but there
                // have been no subsequent changes requiring a Save command,
                // The directory can be tracked down from the recent file list.
                if (_recentFiles.Count == 0 || !new FileInfo(_recentFiles[0]).Exists)
                {
                    _currentWorkingFile = String.Empty;
                    if (_recentFiles.Count > 0)
                    {
                        _failedFileName = _recentFiles[0];                      // Note, you need to the name not the path to report fialled to persist
                    }

                    return _defaultDir == null ? null : Path.GetFullPath(_defaultDir);
                }
                string? recfile =  _recentFiles[0].Substring(0, _recentFiles[0].LastIndexOf('\\'));
                return Path.GetFullPath(recfile);
            }
        }
        public string FailedFileName => _failedFileName;
        public virtual List<String> RecentFileList => _recentFiles;
        public FileManagerStatus Status => _status;
        #endregion

        // Private Method to maintain the recent file list request
        private void InsertFile(String fileName)
        {
            _recentFiles.Remove(fileName);          // remove it if it exists anywhere in this list
            _failedFileName = String.Empty;

            if (!(_status == FileManagerStatus.SUCCESS || _status == FileManagerStatus.PERSISTENCE_ERROR) || fileName == String.Empty)
                return;

            if (_recentFiles.Count() >= RECENT_FILELIST_SIZE)
                _recentFiles.RemoveAt(RECENT_FILELIST_SIZE - 1);

            _recentFiles.Insert(0, fileName);           // make it the first name
        }
        protected void TranslateStatus(PersisterStatus pStatus)
        {
            switch (pStatus)
            {
                case PersisterStatus.GOOD:            // The beamgage settings file is encompassed in this result
                    if (_status != FileManagerStatus.StatesAreDifferent)
                    {
                        _status = FileManagerStatus.SUCCESS;
                    }
                    break;
                case PersisterStatus.LEGACY_ERROR:
                    _status = FileManagerStatus.LEGACY_ERROR;
                    break;
                case PersisterStatus.FAILURE:
                    _status = FileManagerStatus.PERSISTENCE_ERROR;
                    break;
                case PersisterStatus.CORRUPT_FILE:
                    _status = FileManagerStatus.FILETYPE_ERROR;
                    break;
                default:
                    _status = FileManagerStatus.UnspecifiedFailure;
                    break;
            }
        }

        public FileManager()
        {
        }

        public FrameDataType DataType { get; set; }
    }
}
