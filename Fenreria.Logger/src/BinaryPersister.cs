using System;
using System.IO;
using System.Collections.Generic;

namespace Fenreria.Logger
{
    using EvsaLix.Configuration;

    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Logger;
    using Fenreria.Interfaces.Setup;

    /// <summary>
    /// Summary description for BinaryPersister.
    /// </summary>
    public class BinaryPersister : ILoggingPersister
    {

        /// <summary>
        /// _status starts as ExportFailed, so WriteFrame writes nothing until SetFileName finds a
        /// usable name. Frame numbering starts at 1.
        /// </summary>
        private IPersistSettings _hardPersister; // the current Hdf5 Persister
        private string _fileName;
        private PersisterStatus _status = PersisterStatus.INVALID_FILE_NAME;
        private int _frameCount = 1;
        private int _lastFrameCount = 1;

        /// <summary>
        /// catch for hdf5 pathway
        /// </summary>
        /// <param name="persister"></param>
        public BinaryPersister(IPersistSettings persister)
        {
            if (persister == null)
            {
                throw new ArgumentNullException("Persister");
            }

            _hardPersister = persister;
        }

        /// <summary>
        /// Restart the frame numbering at one
        /// </summary>
        public void ResetCount()
        {
            this._frameCount = 1;
        }

        /// <summary>
        /// Set the file name, also set up the persister with the correct prefix
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public PersisterStatus SetFileName(string fileName)
        {
            /* this must be set so that the numbers can be appended
             *   on the write frames
             */
            this._hardPersister.Set(fileName);
            _fileName = fileName;
            // A missing file gives OK and an existing file gives FileExists, or ReadOnly if it is
            // read-only. File.Exists is false for null, so the name check below decides null and
            // empty names.
            if (System.IO.File.Exists(fileName))
            {
                _status = PersisterStatus.FILE_EXISTS;
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.IsReadOnly)
                {
                    _status = PersisterStatus.READ_ONLY;
                }
            }
            else
            {
                _status = PersisterStatus.GOOD;
            }

            if (fileName == null || fileName == String.Empty)
            {
                _status = PersisterStatus.INVALID_FILE_NAME;
            }

            return _status;
        }

        /// <summary>
        /// Persist a frame
        /// </summary>
        /// <param name="data">Iframe</param>
        /// <returns>PersisterStatus</returns>
        public PersisterStatus WriteFrame(object data)
        {
            // Any status other than OK is returned without writing. After one failed store write,
            // every later frame is refused until the status becomes OK again.
            if (this._status != PersisterStatus.GOOD)
            {
                return this._status;
            }

            IPersistentStateDictionary pdic = new PersistentStateDictionary();

            IFrame pable = data as IFrame;
            if (pable == null) //tell them is not an iFrame
            {
                throw new ArgumentException("BinaryPersister is expecting an IFrame for data");
            }

            // The key is the frame number as text, "1", "2" and so on. The count advances even
            // when the store write fails.
            pdic[(this._frameCount++).ToString()] = pable.GetState();

            lock (this)
            {
                _status = this._hardPersister.WriteFrame(pdic);
            }

            LastFrameCount = _frameCount;
            return this._status;
        }

        /// <summary>
        /// Create a new header
        /// </summary>
        /// <param name="header"></param>
        /// <param name="logFileAccessMode"></param>
        /// <returns></returns>
        public PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode)
        {
            // For an existing file that is not read-only, a new file only gives FileExists, while
            // overwriting or appending gives OK. A file that does not exist keeps the status from
            // SetFileName.
            if (System.IO.File.Exists(this._fileName))
            {
                if (_status != PersisterStatus.READ_ONLY)
                {
                    _status = logFileAccessMode != LogFileAccessMode.AlwaysCreateNew ? PersisterStatus.GOOD : PersisterStatus.FILE_EXISTS; // overwrite
                }
            }

            if (_status != PersisterStatus.GOOD)
            {
                return _status;
            }

            //unless saving each frame, we need to write a new setup
            if (logFileAccessMode != LogFileAccessMode.SaveEach)
            {
                // The header is copied key by key, so it must not be null once this point is
                // reached.
                PersistentStateDictionary pdic = new PersistentStateDictionary();
                foreach (string s in header.Keys)
                {
                    pdic[s] = header[s];
                }

                lock (this)
                {
                    _status = this._hardPersister.WriteSetup(pdic);
                }
            }
            return this._status;
        }

        /// <summary>
        /// Close the log file
        /// </summary>
        /// <returns></returns>
        public PersisterStatus CloseFile()
        {
            // Nothing is opened or held here, so closing only reports the current status.
            return this._status;
        }

        /// <summary>
        /// Current Status
        /// </summary>
        public PersisterStatus Status
        {
            get { return this._status; }
        }

        /// <summary>
        /// Last frame count
        /// </summary>
        public int LastFrameCount
        {
            get
            {
                return this._lastFrameCount;
            }
            set
            {
                this._lastFrameCount = value;
            }
        }

    }
}
