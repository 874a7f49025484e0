/*
 * Writes logged frames as ASCII through the exporting service taken from the trunk, reading frame
 * numbers from the data source's frame buffer. The constructor resolves both services and
 * registers an ExportRouter whose error events change _status, but only while the exporter reports
 * Logging as true. InitializeFile must run before WriteFrame: it stores the access mode and checks
 * the file name by briefly forcing ASCII-only export and translating the exporter's status.
 * WriteFrame sets Logging to true around each save and returns the resulting status.
 */
using System;
using System.Collections.Generic;

namespace Fenreria.Logger
{
    using System.IO;

    using Fenreria.Interfaces.Exporting;
    using Fenreria.Interfaces.Logger;
    using Fenreria.Interfaces.Setup;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using Fenreria.Interfaces.Events;


    using DataSrcI = Fenreria.Interfaces.DataSource.DataSourceInterfaces;
    using ExpI = Fenreria.Interfaces.Exporting.ExportingInterfaces;
    using LogTI = Fenreria.Interfaces.Logger.LoggerInterfaces;
    using FrameI = Fenreria.Interfaces.DataSource.IFrameBuffer;

    /// <summary>
    /// Summary description for AsciiPersister.
    /// </summary>
    public class AsciiPersister : LoggingPersisterBase, IAsciiPersister
    {
        private readonly IExporting _exporting;
        private readonly FrameI _frameBuffer;
        /// <summary>
        /// Receives the exporter's error events; its handlers are the only code here that
        /// downgrades _status after a write starts.
        /// </summary>
        private readonly ExportRouter _erouter;
        /// <summary>
        /// Set by InitializeFile and read by WriteFrame; until then WriteFrame switches on the
        /// field's default value.
        /// </summary>
        private LogFileAccessMode _fileAccessMode;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="beamGage"></param>
        public AsciiPersister(ICoreLogicTrunk beamGage)
        {
            if (beamGage == null)
            {
                throw new ArgumentException("AsciiPersister recieved a null parameter for ICoreLogicTrunk");
            }

            // A direct cast is used here, so a result of another type throws InvalidCastException
            // instead of reaching the null check.
            ISupportGetInterfaceX clt = (ICoreLogicTrunk)beamGage.GetInterfaceX(DataSrcI.DATA_SOURCE_TRUNK.ToString());
            if (clt == null)
            {
                throw new InvalidOperationException("Unable to find DataSourceTrunk in trunk for AsciiPersister");
            }

            _frameBuffer = clt.GetInterfaceX(DataSrcI.FRAMEBUFFER.ToString()) as FrameI;
            if (_frameBuffer == null)
            {
                throw new InvalidOperationException("Unable to find FrameBuffer in trunk for AsciiPerisister");
            }

            _exporting = beamGage.GetInterfaceX(ExpI.EXPORTING.ToString()) as IExporting;
            if (_exporting == null)
            {
                throw new InvalidOperationException("Unable to get Exporting from trunk for AsciiLogging");
            }

            // Starts the last-frame count at the base class's current frame count.
            this._lastFrameCount = this._frameCount;

            _erouter = new ExportRouter();
            // Both handlers are attached before AddCallback, and a failed registration throws, so
            // a constructed instance always has its error handlers registered.
            _erouter.ErrorExportSave += _erouter_ErrorExportSave;
            _erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;
            if (!_exporting.AddCallback(_erouter))
            {
                throw new InvalidOperationException("Ascii Persister was unable to register for Exporting Callbacks");
            }
        }

        /// <summary>
        /// Sets READ_ONLY only if the sender still reports Logging, which WriteFrame sets to true
        /// for the length of a write.
        /// </summary>
        void _erouter_ErrorExportReadOnly(object sender)
        {
            IExporting ei = sender as IExporting;
            if (ei == null)
            {
                throw new InvalidOperationException("Expected and IExporting here");
            }

            if (ei.Logging)
            {
                _status = PersisterStatus.READ_ONLY;
            }


        }

        /// <summary>
        /// Only a save error reported while logging with a NoError status changes anything; it
        /// becomes DOESNT_EXIST, and any other status leaves _status as it is.
        /// </summary>
        void _erouter_ErrorExportSave(object sender)
        {
            IExporting ei = sender as IExporting;
            if (ei == null)
            {
                throw new InvalidOperationException("Expected an IExporting here");
            }

            if (ei.Logging)
            {
                if (ei.Status == ExportingStatus.NoError)
                {
                    _status = PersisterStatus.DOESNT_EXIST;
                }
            }

        }

        /// <summary>
        /// record the next frame in a sequence of frames in a specific format
        /// </summary>
        /// <param name="data">Complient binary beamImage data</param>
        public override PersisterStatus WriteFrame(object data)
        {
            // Resetting to GOOD here means the returned status reflects only errors raised during
            // this write.
            _exporting.Logging = true; // initially, say that we are logging
            _status = PersisterStatus.GOOD;

            LogFileAccessMode tempFileMode;
            // For SaveEach and RecordFile, the exporter's mode is switched only while
            // ExportFileName is assigned and is then restored, so the name is applied under this
            // persister's mode and the exporter keeps its own setting. Other modes do not set the
            // file name here.
            switch (this._fileAccessMode)
            {
                case LogFileAccessMode.SaveEach: //file taken care of for us somewhere else
                    tempFileMode = _exporting.ExistingLogFileAccessMode;
                    _exporting.ExistingLogFileAccessMode = LogFileAccessMode.SaveEach;
                    _exporting.ExportFileName = this._fileName;
                    _exporting.ExistingLogFileAccessMode = tempFileMode;
                    break;
                case LogFileAccessMode.RecordFile:
                    tempFileMode = _exporting.ExistingLogFileAccessMode;
                    _exporting.ExistingLogFileAccessMode = LogFileAccessMode.RecordFile;
                    _exporting.ExportFileName = _fileName;
                    _exporting.ExistingLogFileAccessMode = tempFileMode;
                    break;
            }

            lock (this)   // lock to ensure all writes stick 
            {
                // The post-increment passes the current count and then advances it: with a count
                // of 5, SaveAscii gets 5, and the count and LastFrameCount both become 6.
                _exporting.SaveAscii(_frameCount++, _frameBuffer.CurrentFrameNum);
            }

            this.LastFrameCount = this._frameCount;
            _exporting.Logging = false; // we are done logging.

            return this._status;
        }

        /// <summary>
        /// Sets the current file name 
        /// this method is used to set the name of the file that will be saved 
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <returns>PersipterStatus</returns>
        public override PersisterStatus SetFileName(string fileName)
        {
            // Only stores the name; InitializeFile checks it through the exporter.
            this._fileName = fileName;
            this._status = PersisterStatus.GOOD;
            return _status;
        }

        /// <summary>
        /// Prepare for writing frames and remember the logging mode.
        /// </summary>
        /// <param name="header">Object of type IDictionary<string, object></param>
        /// <returns> PersisterStatus</returns>
        public override PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode)
        {
            // The three flags are saved and export is forced to ASCII only, so that setting
            // ExportFileName is judged for ASCII export. On INVALID_FILE_NAME the method returns
            // before the saved flags are put back.
            bool export2d = _exporting.Export2D;
            bool export3d = _exporting.Export3D;
            bool ascii = _exporting.Ascii;

            _fileAccessMode = logFileAccessMode;

            _exporting.Export2D = false;
            _exporting.Export3D = false;
            _exporting.Ascii = true;
            _exporting.ExportFileName = this._fileName;

            _status = this.TraslateStatus(); //see if we good

            if (_status == PersisterStatus.INVALID_FILE_NAME)
            {
                return _status;
            }

            _exporting.Export2D = export2d;
            _exporting.Export3D = export3d;
            _exporting.Ascii = ascii;

            // RecordFile returns GOOD unless the translated status is READ_ONLY, and SaveEach
            // always returns GOOD. Any other mode returns the translated status, for example
            // FILE_EXISTS when the exporter reports FileNotExtes.
            switch (logFileAccessMode)
            {
                case LogFileAccessMode.RecordFile:
                    if (_status == PersisterStatus.READ_ONLY)
                    {
                        break; // just leave this function
                    }
                    else
                    {
                        return PersisterStatus.GOOD; //overwrite (append) anything 
                    }

                case LogFileAccessMode.SaveEach:
                    return PersisterStatus.GOOD; //doesn't matter 
            }


            return this._status;
        }

        /// <summary>
        /// Gets Status. 
        /// </summary>
        public override PersisterStatus Status { get { return _status; } }

        #region Ascii (enable disable)


        /// <summary>
        /// Gets or Sets the Ascii persister enable/disable
        /// </summary>
        /// <value>True if Ascii Writing is enabled</value>
        public bool Ascii
        {
            set
            {
                // Reads and writes the shared exporter's flag directly; this class keeps no copy.
                _exporting.Ascii = value;
            }
            get
            {
                return _exporting.Ascii;
            }
        }
        #endregion

        #region Translators

        /// <summary>
        /// Logging, RecordPointsNeeded and Done are all treated as READ_ONLY, and any status not
        /// listed maps to GOOD.
        /// </summary>
        private PersisterStatus TraslateStatus()
        {
            switch (_exporting.Status)
            {
                case ExportingStatus.NoError: return PersisterStatus.GOOD;
                case ExportingStatus.FileInexDir: return PersisterStatus.INVALID_FILE_NAME;
                case ExportingStatus.FileNotExtes: return PersisterStatus.FILE_EXISTS;
                case ExportingStatus.FileExistReadOnly: return PersisterStatus.READ_ONLY;
                case ExportingStatus.Logging:
                case ExportingStatus.RecordPointsNeeded: return PersisterStatus.READ_ONLY;
                case ExportingStatus.Done: return PersisterStatus.READ_ONLY;
                default: return PersisterStatus.GOOD;
            }
        }
        #endregion
    }
}
