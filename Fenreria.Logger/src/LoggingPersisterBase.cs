/*
 * Base for log-file writers. It checks and records a file name, prepares the file under the
 * requested access mode and reports the outcome as a PersisterStatus, which Status keeps until the
 * next call. SetFileName comes before InitializeFile, which works on the stored name. Writing
 * frames is left to derived classes, and closing here only returns the status.
 */
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Fenreria.Logger
{
    public class LoggingPersisterBase : ILoggingPersister
    {
        //Initial status must be status that would result if no file name had been given.
        protected PersisterStatus _status = PersisterStatus.INVALID_FILE_NAME;

        protected string _fileName = string.Empty;

        /// <summary>
        /// Read once, at construction, from the culture of the thread that builds the instance.
        /// </summary>
        protected string _listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

        protected int _frameCount = 1;

        protected int _lastFrameCount = 1;

        public virtual void ResetCount()
        {
            _frameCount = 1;
        }

        public virtual PersisterStatus SetFileName(string fileName)
        {
            _status = PersisterStatus.GOOD;
            if (File.Exists(fileName))
                _status = PersisterStatus.FILE_EXISTS;

            // Checked after the existence test so that a null or empty name always ends as
            // INVALID_FILE_NAME; File.Exists returns false for both.
            if (string.IsNullOrEmpty(fileName))
                _status = PersisterStatus.INVALID_FILE_NAME;

            // An existing file still counts as a usable name, and a rejected name leaves the
            // previous one stored.
            if (_status == PersisterStatus.GOOD || _status == PersisterStatus.FILE_EXISTS)
                _fileName = fileName;

            return _status;
        }

        public virtual PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode)
        {
            _status = PersisterStatus.GOOD;
            // Check to make sure we can create the file before proceeding
            if (File.Exists(_fileName))
            {
                // An existing file is refused only under ACCESS_ERROR; append and the other modes
                // go on.
                _status = (logFileAccessMode != LogFileAccessMode.ACCESS_ERROR)
                              ? PersisterStatus.GOOD
                              : PersisterStatus.FILE_EXISTS;
            }

            if (_status != PersisterStatus.GOOD)
                return _status;

            // Opening and closing at once only proves the file can be written. Append creates the
            // file if it is missing and keeps its content, while Create creates or truncates it.
            lock (this)
            {
                try
                {
                    FileStream fs;
                    if (logFileAccessMode == LogFileAccessMode.ACCESS_APPEND)
                        fs = new FileStream(_fileName, FileMode.Append, FileAccess.Write);
                    else
                        fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write);

                    fs.Close();
                }
                catch (Exception ex)
                {
                    _status = PersisterStatus.FAILURE;
                    // ArgumentException covers a bad path and, since ArgumentNullException derives
                    // from it, a null one. For example, calling InitializeFile before any name is
                    // accepted uses the empty name and ends as INVALID_FILE_NAME.
                    if (ex is ArgumentException)
                        _status = PersisterStatus.INVALID_FILE_NAME;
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
            // Nothing is held open here, so closing just reports the last status.
            return _status;
        }

        public virtual PersisterStatus Status
        {
            get
            {
                return _status;
            }
        }

        public virtual int LastFrameCount
        {
            get
            {
                return _lastFrameCount;
            }
            set
            {
                _lastFrameCount = value;
            }
        }
    }
}
