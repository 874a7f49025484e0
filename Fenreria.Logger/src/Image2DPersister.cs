using System;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace Fenreria.Logger
{
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Exporting;
    using Fenreria.Interfaces.Logger;
    using Fenreria.Interfaces.Setup;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using Fenreria.Interfaces.Events;

    using DataSrcI = Fenreria.Interfaces.DataSource.DataSourceInterfaces;
    using ExpI = Fenreria.Interfaces.Exporting.ExportingInterfaces;
    using LogTI = Fenreria.Interfaces.Logger.LoggerInterfaces;

    /// <summary>
    /// Summary description for Image2DPersister.
    /// </summary>
    public class Image2DPersister : LoggingPersisterBase, IImagePersister
    {
        /// <summary>
        /// Image flags and the file name live on the exporting service. The router feeds its error
        /// callbacks into _status.
        /// </summary>
        private IExporting _exporting;
        private IFrameBuffer _frameBuffer;
        private ExportRouter _erouter;
        private LogFileAccessMode _fileAccessMode;
        /// <summary> pass in a data source </summary>
        /// <param name="beamGage"> a source of frames and the exporting spott</param>
        public Image2DPersister(ICoreLogicTrunk beamGage)
        {
            #region Checks
            if (beamGage == null)
            {
                throw new ArgumentException("Image2DPersister recieved a null parameter for ICoreLogicTrunk");
            }
            #endregion

            // A lookup of the wrong type throws on this cast, so the null check only catches a
            // missing entry.
            ISupportGetInterfaceX cltB = (ICoreLogicTrunk)beamGage.GetInterfaceX(DataSrcI.DATA_SOURCE_TRUNK.ToString());
            if (cltB == null)
            {
                throw new InvalidOperationException("Unable to find DataSourceTrunk in trunk for Image2DPersister");
            }
            // The direct cast throws for a wrong type rather than giving null.
            _frameBuffer = (IFrameBuffer)cltB.GetInterfaceX(DataSrcI.FRAMEBUFFER.ToString());
            if (_frameBuffer == null)
            {
                throw new InvalidOperationException("Unable to find Frame Buffer in dsTrunk for Image2DPersister");
            }

            _exporting = (IExporting)beamGage.GetInterfaceX(ExpI.EXPORTING.ToString());
            if (_exporting == null)
            {
                throw new InvalidOperationException("Unable to get Exporting from trunk for Image2DLogging");
            }

            // Registration has to succeed. Without it, save and read-only errors during
            // Save2DImage would never change _status.
            _erouter = new ExportRouter();
            _erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;
            _erouter.ErrorExportSave += _erouter_ErrorExportSave;
            if (!_exporting.AddCallback(_erouter))
            {
                throw new InvalidOperationException("2D Image Persister was unable to register for Exporting Callbacks");
            }

        }

        /// <summary>
        /// This acts only while Logging is true, which WriteFrame sets around its saves.
        /// </summary>
        void _erouter_ErrorExportReadOnly(object sender)
        {
            IExporting ei = sender as IExporting;
            if (ei == null)
            {
                throw new InvalidOperationException("Expected an IExporting here");
            }

            if (ei.Logging)
            {
                _status = PersisterStatus.READ_ONLY;
            }
        }

        /// <summary>
        /// NoError becomes NoFile. RecordPointsNeeded becomes OK and steps the count back, never
        /// below 1. Any other status becomes Logging.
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
                switch (ei.Status)
                {
                    case ExportingStatus.NoError: //for some reason not logging
                        _status = PersisterStatus.DOESNT_EXIST;
                        break;
                    case ExportingStatus.RecordPointsNeeded: //Hdr5 catches this
                        this._status = PersisterStatus.GOOD;
                        // When this runs during a WriteFrame save, the increment that follows
                        // cancels the step back, so the next frame reuses the same number.
                        if (this._frameCount > 1)
                        {
                            this._frameCount--;
                        }
                        break;
                    default:
                        this._status = PersisterStatus.GOOD;
                        break;
                }
            }
        }
        #region Methods

        /// <summary>
        /// record the next frame in a sequence of frames in a specific format
        /// </summary>
        /// <param name="data">Iframe or sensorRelated</param>
        public override PersisterStatus WriteFrame(object data)
        {
            // Logging goes on before the saves so the router handlers react. _status restarts at
            // OK, and any handler value set during a save is returned.
            this._exporting.Logging = true; // initially, say that we are logging 
            this._status = PersisterStatus.GOOD;

            LogFileAccessMode tempFileMode;
            // The file name is assigned with the exporter's access mode briefly switched to this
            // persister's mode, then the previous mode is restored. Other modes leave the name
            // unassigned here.
            switch (this._fileAccessMode)
            {
                case LogFileAccessMode.SaveEach:
                    tempFileMode = this._exporting.ExistingLogFileAccessMode;
                    this._exporting.ExistingLogFileAccessMode = LogFileAccessMode.SaveEach;
                    this._exporting.ExportFileName = this._fileName;
                    this._exporting.ExistingLogFileAccessMode = tempFileMode;
                    break;
                case LogFileAccessMode.RecordFile:
                    tempFileMode = this._exporting.ExistingLogFileAccessMode;
                    this._exporting.ExistingLogFileAccessMode = LogFileAccessMode.RecordFile;
                    this._exporting.ExportFileName = this._fileName;
                    this._exporting.ExistingLogFileAccessMode = tempFileMode;
                    break;
            }

            // The source frame number is read once, so every format saved for this frame carries
            // the same number.
            int sn = this._frameBuffer.CurrentFrameNum;
            lock (this) //lock to ensure all writes stick
            {
                // Each enabled format is saved separately with the same frame count. For example,
                // Png and Tiff enabled on frame 3 are both saved as 3. With no format enabled
                // nothing is saved, but the count still advances.
                if (this._exporting.Bmp)
                {
                    this._exporting.Save2DImage(this._frameCount, sn, ImageFormat.Bmp);
                }

                if (this._exporting.Gif)
                {
                    this._exporting.Save2DImage(this._frameCount, sn, ImageFormat.Gif);
                }

                if (this._exporting.Jpeg)
                {
                    this._exporting.Save2DImage(this._frameCount, sn, ImageFormat.Jpeg);
                }

                if (this._exporting.Png)
                {
                    this._exporting.Save2DImage(this._frameCount, sn, ImageFormat.Png);
                }

                if (this._exporting.Tiff)
                {
                    this._exporting.Save2DImage(this._frameCount, sn, ImageFormat.Tiff);
                }
            }
            // The count advances only after all formats are saved, so they share one number.
            _frameCount++;
            LastFrameCount = _frameCount;
            this._exporting.Logging = false; // we are done logging.
            return this._status;
        }

        /// <summary>
        /// Sets the current file name 
        /// </summary>
        /// <param name="fileName"> File name</param>
        /// <returns>Enum Status</returns>
        public override PersisterStatus SetFileName(string fileName)
        {
            this._fileName = fileName;
            this._status = PersisterStatus.GOOD;
            return _status;
        }

        /// <summary>
        /// Initializes the file 
        /// </summary>
        /// <param name="header"></param>
        /// <param name="logFileAccessMode"></param>
        /// <returns></returns>
        public override PersisterStatus InitializeFile(IDictionary<string, object> header, LogFileAccessMode logFileAccessMode)
        {
            // The three export flags are saved and then forced to 2D only.
            // That way setting ExportFileName is judged for image export.
            bool ascii = _exporting.Ascii;
            bool export3d = _exporting.Export3D;
            bool export2d = _exporting.Export2D;

            _fileAccessMode = logFileAccessMode;

            _exporting.Ascii = false;
            _exporting.Export3D = false;
            _exporting.Export2D = true;
            _exporting.ExportFileName = this._fileName;

            // This reads the exporter's status after the name has been assigned.
            _status = this.TranslateStatus(); //see if we good

            if (_status == PersisterStatus.INVALID_FILE_NAME)
            {
                return _status;
            }

            _exporting.Ascii = ascii;
            _exporting.Export3D = export3d;
            _exporting.Export2D = export2d;
            // RecordFile reports OK unless the status is ReadOnly. SaveEach always reports OK.
            // Other modes return the translated status.
            switch (this._fileAccessMode)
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

            return _status;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets Status. 
        /// </summary>
        public override PersisterStatus Status	{get {return _status;}}

        #region File formats (enable disable)


        /// <summary> Gets or Sets the save out .bmp flag  </summary>
        public bool Bmp
        {
            // These flags are read from and written to the exporting service each time. The
            // persister keeps no copy of its own.
            get { return _exporting.Bmp; }
            set { _exporting.Bmp = value; }
        }

        /// <summary>  Gets or Sets the Gif file format save flag  </summary>
        /// <value>True if should save to gif file out.</value>
        public bool Gif
        {
            set
            {
                _exporting.Gif = value;
            }
            get
            {
                return _exporting.Gif;
            }
        }

        /// <summary>  Gets or Sets the save out jpeg flag  </summary>
        /// <value>True if should save to jpg file out.</value>
        public bool Jpeg
        {
            set
            {
                _exporting.Jpeg = value;
            }
            get
            {
                return _exporting.Jpeg;
            }
        }
        
        /// <summary>
        /// Gets or Sets the save out .png flag. 
        /// </summary>
        /// <value>True if should save file out.</value>
        public bool Png
        {
            set
            {
                _exporting.Png = value;
            }
            get
            {
                return _exporting.Png;
            }
        }

        /// <summary>
        /// Gets or Sets the save out .tiff flag. 
        /// </summary>
        /// <value>True if should save to file out.</value>
        public bool Tiff
        {
            set
            {
                _exporting.Tiff = value;
            }
            get
            {
                return _exporting.Tiff;
            }
        }
        #endregion

        #endregion

        #region Translators
        /// <summary>
        /// Exporter statuses not listed here map to OK.
        /// </summary>
        private PersisterStatus TranslateStatus()
        {
            switch (this._exporting.Status)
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
