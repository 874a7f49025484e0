using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using EvsaLix.Extensions;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using EnergyMonitorSource = Fenreria.Interfaces.Frame.EnergySource;
using IPETranslator = EvsaLix.Results.Translation.IPETranslator;

namespace Fenreria.Export
{
    /// <summary>
    /// Implementation class for the IExporting interface.
    /// </summary>
    public class Exporting : IExporting, ISupportServerChange
    {
        #region Public Constants
        public const string ASCII_FILE_EXTENSION = ".ascii.csv";
        #endregion
        #region Private Fields
        private readonly ICoreLogicTrunk _beamDisplayTrunk;
        private readonly ServerChangeCollection<IExportingChange> _callbackImp;
        private readonly IBeamDisplayExport _beamDisplay2DExport;
        private readonly IBeamDisplayExport _beamDisplay3DExport;
        private string _baseFileName = string.Empty;
        private string _extension = ".jpeg";
        private Dictionary<string, bool> _extensionsUsed;
        private readonly IAperture _manualAperture;
        private readonly IAperture _autoAperture;
        private readonly IFrameBuffer _frameBuffer;
        private readonly IManageFrameComputers _mfc;
        private IFrame _currentFrame;
        private readonly IEnergyMonitor _energyMonitor;
        private double _frameMultiplier;
        private bool _frameCalibrated = false;
        private bool _saveAllFrames = false;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor for the Exporting object needs a pointer to the BeamDisplay2d
        /// object so that the object can save the current display out to the filters.
        /// </summary>
        /// <param name="beamDisplayTrunk"></param>
        public Exporting(ICoreLogicTrunk beamDisplayTrunk)
        {
            var culture = SPGlobalization.GetGlobalization().GetCulture;
            if (culture.Name == "en-US")
                culture = new System.Globalization.CultureInfo("en-US");

            this._beamDisplayTrunk = beamDisplayTrunk ?? throw new ArgumentNullException("BeamDisplay2D object is null for Exporting");
            this._beamDisplay2DExport = this._beamDisplayTrunk.GetInterfaceX("BEAM_DISPLAY_2D")
                as IBeamDisplayExport;
            if (this._beamDisplay2DExport == null)
            {
                throw new InvalidOperationException("Could not locate BeamDisplay2D in trunk for Exporting");
            }
            this._beamDisplay3DExport = this._beamDisplayTrunk.GetInterfaceX("BEAM_DISPLAY_3D")
                as IBeamDisplayExport;
            if (this._beamDisplay3DExport == null)
            {
                throw new InvalidOperationException("Could not locate BeamDisplay3D in trunk for Exporting");
            }
            ICoreLogicTrunk DSTrunk = this._beamDisplayTrunk.GetInterfaceX
                ("DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
            if (DSTrunk == null)
            {
                throw new InvalidOperationException
                    ("Could not locate DSTrunk in trunk for exporting");
            }

            this._mfc = DSTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers;
            if (this._mfc == null)
            {
                throw new InvalidOperationException
                    ("Could not locate Frame Computer Manager in trunk for exporting");
            }

            this._frameBuffer = DSTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer;
            if (this._frameBuffer == null)
            {
                throw new InvalidOperationException
                    ("Could not locate FramBuffer in trunk for exporting");
            }
            ISupportGetInterfaceX resultEngine = beamDisplayTrunk.GetInterfaceX("RESULT_ENGINE")
                as ISupportGetInterfaceX;

            if (resultEngine == null)
            {
                throw new InvalidOperationException
                    ("Exporting was unable to get the ResultEngine from the BeamDisplayTrunk");
            }

            this._manualAperture = resultEngine.GetInterfaceX("MANUAL_APERTURE") as IAperture;
            if (this._manualAperture == null)
            {
                throw new InvalidOperationException
                    ("Exporting was unable to get the ManualAperture from the ResultEngine");
            }

            // A missing auto aperture manager makes the cast null, and reading CurrentAutoAperture
            // from it throws NullReferenceException instead of the error below.
            this._autoAperture = (resultEngine.GetInterfaceX("AUTO_APERTURE_MANAGER")
                as IManageAutoApertures).CurrentAutoAperture;
            if (this._autoAperture == null)
            {
                throw new InvalidOperationException
                    ("Exporting was unable to get the AutoAperture from the ResultEngine");
            }
            this._energyMonitor = resultEngine.GetInterfaceX("ENERGY_MONITOR") as IEnergyMonitor;
            if (this._energyMonitor == null)
            {
                throw new InvalidOperationException
                    ("Exporting was unable to get the Energy Monitor from the ResultEngine");
            }

            this.InitializedExtensionsUsed();

            this._callbackImp = new ServerChangeCollection<IExportingChange>();
        }
        #endregion
        #region Public Functions (IExporting)

        /// <summary>
        /// Method that will handle the saving of the 2D Graph. Should be called every time the
        /// FrameAvailable is called.
        /// </summary>
        /// <param name="frameNum">This is the frame number. Should not be 0.</param>
        /// <param name="fbSlot">This is the frame buffer slot. Should not be Index.ZERO.</param>
        public void Save2DImage(int frameNum, int fbSlot, ImageFormat format)
        {
            // CheckNecessaryItemsBeforeSave can return null and then Status is not Ready, so the
            // check below must run before the frame is used.
            this._currentFrame = this.CheckNecessaryItemsBeforeSave(frameNum, fbSlot);

            if (this.Status != ExportingStatus.Ready)
            {
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            // Outside logging, the frame is computed here before export. With Logging set, no
            // computation is done here.
            if (!this.Logging)
                this._mfc.ComputeFrame(this._currentFrame);

            if (format == null)
            {
                this.Status = ExportingStatus.NoCamera;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            this._beamDisplay2DExport.FormatType = format;
            // The display export runs on the UI thread, and this call blocks until the image is
            // produced.
            var image = UserInterfaceTask.OnMain.Invoke(async () => await _beamDisplay2DExport.ExportImage());
            if (image == null)
            {
                this.Status = ExportingStatus.NoCamera;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            // _extension is rebuilt from the format right before each save, so it always matches
            // the format passed in.
            this.SetImageFormat(format);
            try
            {
                // File names take the form base_NNNN.ext with a four-digit frame number. Example:
                // frame 7 gives base_0007.jpeg.
                image.Save(this._baseFileName + "_" + frameNum.ToString("0000")
                    + this._extension, format);
                image.Dispose();
            }
            catch
            {
                this.Status = ExportingStatus.SaveError;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                image.Dispose();
            }
        }

        /// <summary>
        /// Method that will handle the saving of the 3D Graph. Should be called every time the
        /// FrameAvailable is called.
        /// </summary>
        /// <param name="frameNum">This is the frame number. Should not be 0.</param>
        /// <param name="fbSlot">This is the frame buffer slot. Should not be Index.ZERO.</param>
        public void Save3DImage(int frameNum, int fbSlot, ImageFormat format)
        {
            this._currentFrame = this.CheckNecessaryItemsBeforeSave(frameNum, fbSlot);

            if (this.Status != ExportingStatus.Ready)
            {
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            if (!this.Logging)
                this._mfc.ComputeFrame(this._currentFrame);

            if (format == null)
            {
                this.Status = ExportingStatus.NoCamera;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            this._beamDisplay3DExport.FormatType = format;
            var image = UserInterfaceTask.OnMain.Invoke(async () => await _beamDisplay3DExport.ExportImage());
            if (image == null)
            {
                this.Status = ExportingStatus.NoCamera;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            // To get past possible exception in testing.
            if (image.Height == 1 && image.Width == 1)
            {
                this.Status = ExportingStatus.No3DData;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            this.SetImageFormat(format);
            try
            {
                // 3D files use "3D_" directly after the base name. SameBaseFileReadOnly tells 2D
                // from 3D files by this "3D" text.
                image.Save(this._baseFileName + "3D_" + frameNum.ToString("0000")
                    + this._extension, format);
                image.Dispose();
            }
            catch
            {
                this.Status = ExportingStatus.SaveError;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                image.Dispose();
            }
        }

        /// <summary>
        /// Method that will handle the saving of the graph data in ascii format.
        /// </summary>
        /// <param name="frameNum">This is the frame number. Should not be 0.</param>
        /// <param name="fbSlot">This is the frame buffer slot. Should not be Index.ZERO.</param>
        public void SaveAscii(int frameNum, int fbSlot)
        {
            this._currentFrame = this.CheckNecessaryItemsBeforeSave(frameNum, fbSlot);

            if (this.Status != ExportingStatus.Ready)
            {
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }
            if (!this.Logging)
                this._mfc.ComputeFrame(this._currentFrame);

            int width = this._currentFrame.Width;
            int height = this._currentFrame.Height;

            // In this situation we know that the Image does not exists and
            // no cameras are attached. We will set it to a error condition so the
            // calling application will know this. We should never get here.
            if (width == 1 && height == 1) // To get past possible exception in testing.
            {
                this.Status = ExportingStatus.NoCamera;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
                return;
            }

            var pathToFile = this._baseFileName + "_" + frameNum.ToString("0000") + ASCII_FILE_EXTENSION;

            TextWriter writer;

            try
            {
                // The file is always overwritten (append is false) and written as ASCII with CRLF
                // line endings.
                writer = new StreamWriter(pathToFile, false, System.Text.Encoding.ASCII)
                {
                    NewLine = "\r\n"
                };
            }
            catch (Exception e)
            {
                Status = ExportingStatus.SaveError;
                StatusMessage = e.Message;

                // Listeners are notified through the WPF dispatcher only while an Application
                // exists, so without one this failure sets Status but raises no callback.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                        _callbackImp.CallAll(cb => cb.ExportSaveError(this))));
                }
                return;
            }

            // Frames count as calibrated for every energy monitor source except Analog. This flag
            // decides how ConvertRawToReal scales each pixel.
            this._frameCalibrated = this._energyMonitor.Source != EnergyMonitorSource.Analog;
            // Place here to save time because it is only calulated once.
            if (this._frameCalibrated)
            {
                var translator = this._beamDisplayTrunk.GetInterfaceX("RESULT_TRANSLATOR")
                    as ISupportInterfaceX;
                var fluenceTranslator = translator.GetInterfaceX("FLUENCE_TRANSLATOR")
                    as IPETranslator;

                if (fluenceTranslator != null)
                {
                    fluenceTranslator.ApplyEnergyMultiplier = true;
                    // The translation of 1.0 gives the scale per raw count. It is computed once
                    // here and not for every pixel.
                    this._frameMultiplier = fluenceTranslator.Translate(1.0);
                }
            }
            // determine which aperture to export, if none then no export.
            IAperture currentApertureForExporting = null;
            // When both apertures are enabled, the auto aperture wins because it is assigned
            // second.
            if (this._manualAperture.IsEnabled)
                currentApertureForExporting = this._manualAperture;
            if (this._autoAperture.IsEnabled)
                currentApertureForExporting = this._autoAperture;

            // The separator follows the current thread culture, so the same frame can be written
            // with commas or semicolons depending on locale settings.
            string csvSeperator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            try
            {
                StringBuilder builder = new StringBuilder();
                ILineCollection lines = null;
                // Without an enabled limiting aperture, the whole frame is exported as a default
                // collection.
                if (currentApertureForExporting == null ||
                    !(currentApertureForExporting is ILimit)) // No Current Aperture
                {
                    lines = new LineCollection(this._currentFrame, null); // Use LineCollction constructor
                // that will make default LineCollection (1 line).
                }
                else // Any other Limit aperture.
                {
                    lines = new LineCollection(this._currentFrame,
                        ((ILimit)currentApertureForExporting).LimitingFormat);
                }
                lines.Data = this._currentFrame.Data;
                lines.Direction = Orientation.Horizontal;
                // The left edge of the first horizontal line becomes the column origin, so every
                // horizontal line (a row of the file) is padded relative to it and the CSV columns
                // stay aligned with pixel X positions.
                int minX = (int)Math.Round(lines.Lines[0].Start.X);
                int[] rawData = this._currentFrame.Data;
                int dataWidth = this._currentFrame.Width;
                foreach (ILineDef line in lines.Lines)
                {
                    // Leading separators shift each row right by its start offset. Example: minX
                    // 10 and a line starting at X 13 gives three empty cells before the first
                    // value.
                    double xOffset = (line.Start.X - minX);
                    for (int pos = 0; pos < xOffset; pos++)
                        builder.Append(csvSeperator); // Pad out request in the ASCII file.
                    var start = line.Start;
                    int y = (int)start.Y;
                    // End.X is inclusive, so one is added to make the loop bound exclusive. A line
                    // from X 5 to X 8 writes four values.
                    int endX = (int)line.End.X + 1;
                    for (int x = (int)start.X; x < endX; x++)
                    {
                        // Data is row-major, so the pixel at (x, y) sits at y times the frame
                        // width plus x. Example: width 640, y 2, x 5 gives index 1285.
                        builder.Append(Convert.ToDouble(this.ConvertRawToReal(rawData[(y * dataWidth) + x]))); // Save On Frame
                                                                                                           // data to the file.
                        builder.Append(csvSeperator);
                    }
                    writer.WriteLine(builder);
                    builder = new StringBuilder();
                }
            }
            catch (Exception e)
            {
                this.Status = ExportingStatus.SaveError;
                this.StatusMessage = e.Message;
                this._callbackImp.CallAll(cb => cb.ExportSaveError(this));
            }
            // The writer is flushed and closed even after a failed row, so whatever rows were
            // written before the failure stay in the file.
            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Used to get the extentions that will be saved when set to default exporting.
        /// </summary>
        public Dictionary<string, bool> ExtensionsUsed { get => this._extensionsUsed;
            set
            {
                // An empty dictionary is ignored, so at least one key is always kept. A null value
                // throws here.
                if(value.Keys.Count != 0)
                    this._extensionsUsed = value;
            }
        }

        /// <summary>
        /// The path to the export file name.
        /// </summary>
        public string ExportFileName
        {
            get { return this._baseFileName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new InvalidOperationException("Exporting file name must be a valid name");

                try
                {
                    // The FileInfo is built only to validate the path syntax. An ArgumentException
                    // means the name is rejected without being stored.
                    FileInfo info = new FileInfo(value);
                }
                catch (ArgumentException e)
                {
                    this.StatusMessage = e.Message;
                    this.Status = ExportingStatus.SaveError;
                    this._callbackImp.CallAllOnUI(cb => cb.ExportBaseNameError(this));
                    return;
                }

                // A name that is an existing directory is rejected, because files are named by
                // appending to the base name.
                if (this.CheckPathAsDirectory(value))
                {
                    this.Status = ExportingStatus.BadFileName;
                    this._callbackImp.CallAllOnUI(cb => cb.ExportBaseNameError(this));
                    return;
                }

                bool readOnly;
                bool existingFile = this.CheckForExistingFilesAndReadOnly(value, out readOnly);
                //  new name
                if (!existingFile && !readOnly)
                {
                    this._baseFileName = value;
                    this.Status = ExportingStatus.Ready;
                    return;
                }
                //  existing file append
                if (!readOnly && this.ExistingLogFileAccessMode == LogFileAccessMode.Append)
                {
                    this._baseFileName = value;
                    this.Status = ExportingStatus.Ready;
                    return;
                }
                // read only file
                if (readOnly)
                {
                    this.Status = ExportingStatus.ExportFileIsReadOnly;
                    this._callbackImp.CallAllOnUI(cb => cb.ExportReadOnlyError(this));
                    return;
                }

                // existing file
                this.Status = ExportingStatus.ExportFileExists;
                this._callbackImp.CallAllOnUI(cb => cb.ExportFileExistsError(this));
            }
        }
        /// <summary>
        /// For Exporting Log case. Sets the file name without errors.
        /// </summary>
        public string ResetExportFileName { set => this._baseFileName = value; }
        /// <summary>
        /// Will get or set what is happending to an existing file in the logging. Used by Gage.
        /// </summary>
        public LogFileAccessMode ExistingLogFileAccessMode { get; set; }

        /// <summary>
        /// Checks if say exporting for the logger.
        /// </summary>
        public bool Logging { get; set; } = false;
        /// <summary>
        /// Will get or set the export type to export 2D image type. True will cause the
        /// exporting of 2D images.
        /// </summary>
        public bool Export2D { get; set; } = true;
        /// <summary>
        /// Will get or sert the export type to export 3D image type. True will cause the
        /// exporting of 3D images.
        /// </summary>
        public bool Export3D { get; set; } = false;
        /// <summary>
        /// Will get or set the status of any operation for the export class.
        /// </summary>
        public ExportingStatus Status { get; private set; } = ExportingStatus.Ready;

        /// <summary>
        /// Will get the message corresponding to the status of the last operation.
        /// </summary>
        public string StatusMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Setting this value will determine if all frames are saved during a save. Will not set 
        /// the extensions to anything but the default Jpeg unless single frame save. You can
        /// set the other formats manually. When default is LEFT setting got the frame is exactly 
        /// the same as you have set individually.
        /// </summary>
        public bool SaveAllExportFrames
        {
            get => this._saveAllFrames;
            set
            {
                // While logging, changes are ignored and no change callback is raised.
                if (this.Logging)
                    return;

                this._saveAllFrames = value;
                this._callbackImp.CallAll(cb => cb.ExportAllFramesChanged(this));
            }
        }
        /// <summary>
        /// Will get or set the data to be saved in an ACSII text file.
        /// </summary>
        public bool Ascii { get; set; } = false;
        /// <summary>
        /// Will get or set the data to be saved as a Bitmap file.
        /// </summary>
        public bool Bmp { get; set; } = false;
        /// <summary>
        /// Will get or set the data to be saved as a GIF file.
        /// </summary>
        public bool Gif { get; set; } = false;
        /// <summary>
        /// Will get or set the data to be saved as a Jpeg file.
        /// </summary>
        public bool Jpeg { get; set; } = false;
        /// <summary>
        /// Will get or set the data to be saved as a Png file.
        /// </summary>
        public bool Png { get; set; } = false;
        /// <summary>
        /// Will get or set the data to be saved as a Tiff file.
        /// </summary>
        public bool Tiff { get; set; } = false;
        #endregion
        #region Private functions
        /// <summary>
        /// Helper function to check all the necessary items to insure function call will
        /// be executed.
        /// </summary>
        /// <param name="frameNum">The frame number to be checked.</param>
        /// <param name="fbSlot">The frame buffer slot to be checked.</param>
        /// <returns>The IFrame to export on success. Otherwise null and Status is set accordingly.</returns>
        private IFrame CheckNecessaryItemsBeforeSave(int frameNum, int fbSlot)
        {
            // Each later check overwrites Status, so only the last failing condition is reported.
            // Example: an empty file name together with a missing frame reports NoCamera.
            this.Status = ExportingStatus.Ready;
            if (this._baseFileName == string.Empty)
                this.Status = ExportingStatus.NoFileName;
            if (fbSlot == 0)
                this.Status = ExportingStatus.FBIsZero;

            IFrame frame = null;
            try // FB will check the frame number to insure that it won't throw an exception
            {   // normally, however just in case it is very edgy.
                frame = this._frameBuffer.GetFrame(fbSlot);
            }
            catch (ArgumentOutOfRangeException) { } // Igonre this problem

            if (frame == null || !frame.HasData)
                this.Status = ExportingStatus.NoCamera;

            return frame;
        }
        /// <summary>
        /// Helper function to set the _extension field to .jpeg if no valid format.
        /// </summary>
        /// <param name="format">A format from the BeamGage app.</param>
        private void SetImageFormat(ImageFormat format)
        {
            this._extension = ".jpeg";
            if (format == ImageFormat.Bmp)
                this._extension = ".bmp";
            if (format == ImageFormat.Gif)
                this._extension = ".gif";
            if (format == ImageFormat.Png)
                this._extension = ".png";
            if (format == ImageFormat.Tiff)
                this._extension = ".tiff";
        }
        /// <summary>
        /// Helper function to convert raw values for 3D to real values;
        /// </summary>
        /// <param name="raw">Raw value to convert to a real value.</param>
        /// <returns>Converted Real value.</returns>
        private decimal ConvertRawToReal(decimal raw)
        {
            // _frameMultiplier is only assigned when a fluence translator is found, so calibrated
            // output can use a multiplier left over from an earlier export, or zero if none was
            // ever set.
            if (this._frameCalibrated)
                return raw * (decimal)this._frameMultiplier;
            // Uncalibrated values are divided by two to the power of NormalizedShift. Example: a
            // shift of 4 divides by 16, so a raw 320 becomes 20.
            return (raw) / (1 << this._currentFrame.NormalizedShift);// Do same thing a C++ Imath does migrated from c++.
        }
        private bool CheckForExistingFilesAndReadOnly(string fileName, out bool readOnly)
        {
            readOnly = false;
            var existing = false;
            DirectoryInfo directoryInfo = null;
            try
            {
                // The directory part is everything before the last backslash, and it is created if
                // missing. A name without a backslash makes Substring throw
                // ArgumentOutOfRangeException, which is reported as a path problem.
                directoryInfo = new DirectoryInfo(fileName.Substring(0, fileName.LastIndexOf('\\')));
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }
            }
            catch (Exception e)
            {
                // Other exceptions report their own message and also stop before GetFiles below.
                if (e is DirectoryNotFoundException || e is ArgumentOutOfRangeException)
                {
                    this.StatusMessage = fileName + " Cannot be created or path does not exist";
                    return false;
                }
                this.StatusMessage = e.Message;
                return false;
            }
            var pureFileName = fileName.Substring(fileName.LastIndexOf('\\'));
            pureFileName = pureFileName.TrimStart('\\');
            // The wildcard matches every file starting with the base name, including numbered
            // frame files, so any earlier export with this base counts.
            var infos = directoryInfo.GetFiles(pureFileName + "*");
            if (infos.Length != 0)// Get a list of all files in the directory that Fenreria is getting ready to save
            {
                foreach (var i in infos) // Then check the next lines for each one to see if name is the same without
                {                        // account for the extention. Change in mersion 6.0.0.0, this code makes
                    switch (i.Extension) // the file base name the .ext equal to what was being typed int.
                    {
                        case ".csv": // the export name edit field.
                            if (i.Name.Contains(".ascii") && this.Ascii) // Because all values will come with _0000
                            {                               // check only the base fileName for a match.
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            }
                            break;
                        case ".bmp":
                            if (this.Bmp)
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            break;
                        case ".gif":
                            if (this.Gif)
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            break;
                        case ".jpeg":
                        case ".jpg":
                            if (this.Jpeg)
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            break;
                        case ".png":
                            if (this.Png)
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            break;
                        case ".tiff":
                        case ".tif":
                            if (this.Tiff)
                                existing = this.SameBaseFileReadOnly(i, ref readOnly);
                            break;
                        default:
                            // Files with unrelated extensions are skipped without running the
                            // existence check below.
                            continue;
                    }
                    // The first match stops the scan, so readOnly only reflects files seen up to
                    // that point.
                    if (existing)
                        break;
                }
            }
            // On success, StatusMessage holds just the file name part of the path.
            this.StatusMessage = pureFileName;
            return existing;
        }

        private bool SameBaseFileReadOnly(FileInfo f, ref bool readOnly)
        {
            if (this.Ascii && f.Name.Contains("ascii"))
            {
                // readOnly is only ever switched on here, never reset, so one read-only match
                // stays recorded.
                readOnly = f.IsReadOnly ? f.IsReadOnly : readOnly;
                // In overwrite mode an existing file is not counted as a conflict, but its
                // read-only flag is still recorded.
                if (this.ExistingLogFileAccessMode == LogFileAccessMode.Overwrite)
                    return false;
                return true;
            }
            if (this.Export2D && !f.Name.Contains("3D"))
            {
                readOnly = f.IsReadOnly ? f.IsReadOnly : readOnly;
                if (this.ExistingLogFileAccessMode == LogFileAccessMode.Overwrite)
                    return false;
                return true;
            }
            if (this.Export3D && f.Name.Contains("3D"))
            {        
                // Unlike the 2D branch, overwrite mode returns before readOnly is recorded for 3D
                // files.
                if (this.ExistingLogFileAccessMode == LogFileAccessMode.Overwrite)
                    return false;
                readOnly = f.IsReadOnly ? f.IsReadOnly : readOnly;
                return true;
            }
            return false;  // these formats are not selected
        }
        private bool CheckPathAsDirectory(string fileName) // You should not have just a directory as basename for the file export name.
        {
            DirectoryInfo directoryInfo = null;
            try
            {
                directoryInfo = new DirectoryInfo(fileName);
            }
            catch (Exception)
            {
                // An unparsable path is not treated as a directory here, because the FileInfo
                // check in ExportFileName reports syntax errors.
                return false;
            }
            return directoryInfo.Exists;
        }

        private void InitializedExtensionsUsed()
        {
            this._extensionsUsed = new Dictionary<string, bool>
            {
                { "ASCII", this.Ascii},
                { "BMP", this.Bmp },
                { "GIF", this.Gif },
                { "JPEG", true },
                { "PNG", this.Png },
                { "TIFF", this.Tiff }
            };
        }

        #endregion
        #region Implment ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            // Both add and remove lock the collection so callbacks can be registered from several
            // threads.
            lock (this._callbackImp)
            {
                return this._callbackImp.AddCallback(callback as IExportingChange);
            }
        }
        public bool RemoveCallback(IServerChange callback)
        {
            lock (this._callbackImp)
            {
                return this._callbackImp.RemoveCallback(callback as IExportingChange);
            }
        }
        public void EventRefresh(IServerChange callback)
        {
            // Only IExportingChange callbacks receive the refresh, and any other type is ignored.
            var cb = callback as IExportingChange;
            if (cb != null)
                cb.ExportAllFramesChanged(this);
        }
        #endregion
    }
}
