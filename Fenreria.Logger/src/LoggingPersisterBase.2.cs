/*
 * Base persister that holds the target file name and a status code, and creates or truncates the
 * target file. SetFileName checks and stores the name, and InitializeFile then creates the file,
 * refusing an existing file unless overwrite is set. Writing frames is left to derived classes;
 * CloseFile here only reports the status.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.EvsaLix.HDF5Persister;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Localizer;
using Fenreria.Interfaces.Setup;
using Fenreria.Logger.Properties;
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Fenreria.Logger
{
    /// <summary>
    /// defines the mechanism use to format and store captured frames
    /// </summary>
    public class LoggingPersisterBase : ILoggingPersister
    {
        protected PersisterStatus _status = PersisterStatus.FileNameNotSet;
        protected string _fileName = string.Empty;
        /// <summary>
        /// List separator of the constructing thread's culture, read once when the object is
        /// created.
        /// </summary>
        protected string _listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

        public virtual void ResetCount()
        {
        }

        /// <summary>
        /// check to see if the specified fileName is pointing to an existing file
        /// </summary>
        public virtual PersisterStatus SetFileName(string fileName)
        {
            _status = PersisterStatus.GOOD;
            if (File.Exists(fileName)) _status = PersisterStatus.FILE_EXISTS;
            // The empty check comes last, so a null or empty name always gives FileNameNotSet,
            // even where File.Exists returned a result first.
            if (string.IsNullOrEmpty(fileName)) _status = PersisterStatus.FileNameNotSet;

            if ((_status == PersisterStatus.GOOD) || (_status == PersisterStatus.FILE_EXISTS))
                _fileName = fileName;
            return _status;
        }

        public virtual PersisterStatus InitializeFile(IDictionary<string, object> header, bool overwrite)
        {
            _status = PersisterStatus.GOOD;
            if (File.Exists(_fileName))
            {
                if (overwrite) _status = PersisterStatus.GOOD;
                else _status = PersisterStatus.FILE_EXISTS;
            }
            // An existing file without overwrite returns FILE_EXISTS and leaves the file
            // untouched.
            if (_status != PersisterStatus.GOOD) return _status;

            // Locks as something with the HDF5 file prevents this from running correctly
            lock (this)
            {
                try
                {
                    // FileMode.Create makes an empty file or truncates an existing one, and
                    // closing it at once leaves the actual writing to derived classes.
                    FileStream fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write);
                    fs.Close();
                }
                catch (Exception e)
                {
                    _status = PersisterStatus.FileException;
                    // An ArgumentException, such as from an empty path, is reported as
                    // FileNameNotSet; any other failure becomes FileException.
                    if (e is ArgumentException) _status = PersisterStatus.FileNameNotSet;
                }
            }
            return _status;
        }

        public virtual PersisterStatus WriteFrame(object data)
        {
            throw new NotImplementedException("WriteFrame must be implemented by a derived class");
        }

        public virtual PersisterStatus CloseFile()
        {
            return _status;
        }

        public virtual PersisterStatus Status
        {
            get { return _status; }
        }

    }
}
