/*
 * Tracks the full-frame positional-stability results and saves or reloads them as a text map.
 * While enabled, it subscribes to nine translated results through routers and caches the latest
 * centroid, mean, D4 sigma, orientation and sample-count values. Its own listeners are notified
 * when the sample count changes. SaveMap writes those cached values, frame geometry and a point
 * list taken from the settings manager in a fixed header-then-value layout. LoadMap parses that
 * layout on a background task, converts values back to pixel coordinates and hands them to the
 * settings manager, while charts-master sample-size and reset events are forwarded to the same
 * manager.
 */
namespace Fenreria.Charts
{
    using EvsaLix.Configuration;
    using EvsaLix.Extensions;
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.DataSourceManager;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.PositionalStability;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// Implements positional stability, callback registration for its own listeners, and
    /// persistence of the AutoPanZoom and Enabled flags. The coordinate translators, optical scale,
    /// origin, translator state and pixel pitch that LoadMap and SaveMap use are fetched only in
    /// RegisterForEvents. Both map methods therefore depend on Enabled having been set true first.
    /// </summary>
    public class PositionalStability : IPositionalStability, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// Result engine; it supplies the pixel-pitch result and, lazily, the programmable settings
        /// manager.
        /// </summary>
        private readonly ISupportGetInterfaceX _resultEngine;
        /// <summary>
        /// Result translator; every translated result and translator here is looked up from it,
        /// either by a dotted name ending in the full-frame name or by a plain key.
        /// </summary>
        private readonly ISupportInterfaceX _resultTranslator;
        /// <summary>
        /// Listeners notified through CallAll about enable, auto pan/zoom, ISO, map loading, reset
        /// and result changes.
        /// </summary>
        private readonly ServerChangeCollection<IPositionalStabilityChange> _callbackList = new ServerChangeCollection<IPositionalStabilityChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Charts\PositionalStability.cs");
        private IManageProgrammableSettings _programmableSettingsManager;
        private bool _enabled;
        /// <summary>
        /// Sample size and its enable flag start at 1000 and true and are replaced when the
        /// charts-master router raises its change events. SetSettings always sends both values
        /// together.
        /// </summary>
        private int _sampleSize = 1000;
        /// <summary>
        /// Nullable: null means no count was reported. LoadMap also sets it to the number of points
        /// it read.
        /// </summary>
        private int? _sampleCount = 0;
        private bool _autoPanZoom = true;
        /// <summary>
        /// True only while LoadMap hands its parsed settings to the settings manager.
        /// </summary>
        private bool _loadingPositionalStabilityMap;
        private bool _isISO;
        /// <summary>
        /// Frame height of the last loaded map. LoadMap uses height minus one as the Y origin, so a
        /// source Y of 0 lands on the last pixel row and larger values move toward row 0.
        /// </summary>
        private int _loadHeight;
        /// <summary>
        /// Serializes the Enabled setter so registration and unregistration cannot interleave; the
        /// getter reads without it.
        /// </summary>
        private object _enabledLock = new object();
        private bool _useSampleSize = true;
        /// <summary>
        /// Unit text reported by the centroid-X router; it is written into saved maps and into
        /// Results.
        /// </summary>
        private string _units;
        /// <summary>
        /// Translated results subscribed to while enabled; each is paired with the router of the
        /// same name on the next line.
        /// </summary>
        private ITranslatedResult _bsCentroidX, _bsCentroidY, _bsCentroidMeanX, _bsCentroidMeanY, _bsD4Sigma, _bsD4SigmaX, _bsD4SigmaY, _bsOrientation, _bsSampleCount;
        private TranslatedResultChangeRouter _bsCentroidXRouter, _bsCentroidYRouter, _bsCentroidMeanXRouter, _bsCentroidMeanYRouter, _bsD4SigmaRouter, _bsD4SigmaXRouter, _bsD4SigmaYRouter, _bsOrientationRouter, _bsSampleCountRouter;
        /// <summary>
        /// Coordinate translators used for SaveMap's point output; they are set while enabled and
        /// cleared on disable.
        /// </summary>
        private IXCoordTranslator _xCoordTranslator;
        private IYCoordTranslator _yCoordTranslator;
        private ITranslateResults _lengthTranslator;
        /// <summary>
        /// Optical scale, origin, translator state and pixel pitch are looked up in
        /// RegisterForEvents and keep their references after disable. LoadMap changes these and
        /// then restores them.
        /// </summary>
        private IOpticalScale _opticalScale;
        private IOrigin _origin;
        private IResult _pixelPitch;
        private ITranslatorState _translatorState;
        private ISourceStartStop _sss;
        /// <summary>
        /// Cached latest result values. Each ...ResultChanged handler overwrites one of them, and
        /// Results and SaveMap read them.
        /// </summary>
        private double? _centerX = 0.0;
        private double? _centerY = 0.0;
        private double? _lastX = 0.0;
        private double? _lastY = 0.0;
        private double? _azimuth = 0.0;
        private double? _posStabilityX = 0.0;
        private double? _posStabilityY = 0.0;
        private double? _posStabilityS = 0.0;
        /// <summary>
        /// Micrometres per pixel of the last loaded map, read from the file's scale section. It is
        /// kept between loads, so it still applies when a later file has no scale section.
        /// </summary>
        private double _loadScale = 1;
        /// <summary>
        /// Sets the current thread's culture and the resource culture first, so resource header
        /// strings and the list separator follow the translation culture. Each required engine
        /// interface is then looked up, throwing on the first one that is missing, and
        /// charts-master events are wired. _resultEngine must be assigned before EventRefresh,
        /// because the sample-size handlers that EventRefresh can raise call SetSettings, which
        /// reaches the settings manager through _resultEngine.
        /// </summary>
        public PositionalStability(ISupportGetInterfaceX chartsEngine)
        {
            var translationCulture = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = translationCulture;
            Properties.Resources.Culture = translationCulture;
            if (chartsEngine == null)
            {
                throw new ArgumentException("PositionalStability is expecting and ISupportGetInterfaceX here recieved a null");
            }

            this._resultEngine = chartsEngine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;
            if (this._resultEngine == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the ResultEngine from the ChartsEngineCLT");
            }

            this._resultTranslator = chartsEngine.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ISupportInterfaceX;
            if (this._resultTranslator == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the ResultTranslator from the ChartsEngineCLT");
            }

            //get DS Trunk and Start Stop
            ISupportGetInterfaceX _dataSourceTrunk = chartsEngine.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX;
            if (_dataSourceTrunk == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the DataSourceTrunk from the ChartsEngineCLT");
            }

            // LoadMap and SaveMap read this start/stop source and do nothing while it reports
            // Running.
            this._sss = _dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (this._sss == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the ISourceStartStop from the ds trunk");
            }

            ISupportServerChange _chartsMaster = chartsEngine.GetInterfaceX(Fenreria.Interfaces.Charts.ChartsInterfaces.CHARTS_MASTER.ToString()) as ISupportServerChange;
            if (_chartsMaster == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the ChartsMaster from the ChartsEngineCLT");
            }

            // The router turns charts-master callbacks into the three events subscribed below.
            ChartsMasterRouter _chartsMasterRouter = new ChartsMasterRouter();
            if (!_chartsMaster.AddCallback(_chartsMasterRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for ChartsMaster events");
            }

            _chartsMasterRouter.ResetFiredChange += new Void_Void(this.ChartsMasterResetFired);
            _chartsMasterRouter.SampleSizeChange += new Void_Int(this.ChartsMasterSampleSizeChanged);
            _chartsMasterRouter.EnableSampleSizeChange += new Void_Bool(this.ChartsMasterEnableSampleSizeChanged);

            // Asks the charts master to replay its current state through the router, so the
            // handlers above receive current values without waiting for a change.
            _chartsMaster.EventRefresh(_chartsMasterRouter);
        }

        /// <summary>
        /// Setting true subscribes to all results and fetches the translators. Setting false
        /// removes the result subscriptions and clears the coordinate and length translators.
        /// Setting the current value again returns early with no callbacks. Listeners are notified
        /// while the lock is still held.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this._enabled;
            }

            set
            {
                lock (this._enabledLock)
                {
                    if (this._enabled == value)
                    {
                        return;
                    }

                    this._enabled = value;
                    if (this._enabled)
                    {
                        this.RegisterForEvents();
                    }
                    else
                    {
                        this.UnregisterForEvents();
                    }

                    this._callbackList.CallAll(cb => cb.EnableChanged(this._enabled));
                }
            }
        }

        /// <summary>
        /// Stored flag only. The setter notifies listeners just when the value actually changes;
        /// SetState restores it and EventRefresh replays it.
        /// </summary>
        public bool AutoPanZoom
        {
            get
            {
                return this._autoPanZoom;
            }

            set
            {
                if (this._autoPanZoom == value)
                {
                    return;
                }

                this._autoPanZoom = value;
                this._callbackList.CallAll(cb => cb.AutoPanZoomChanged(this._autoPanZoom));
            }
        }

        /// <summary>
        /// Runs on a thread-pool task and returns at once, so parse errors are not thrown from this
        /// call. It reads the layout SaveMap writes, converts every position to pixels with
        /// loadTranslator and stores the results under PS_ keys. During parsing, optical scale is
        /// forced to 1 and pixel pitch is set to the file's scale. Afterwards pixel pitch gets its
        /// earlier value back, and optical scale becomes the file's scale divided by its pixel
        /// pitch.
        /// </summary>
        public void LoadMap(string fileName)
        {
            Task.Run(() =>
            {
                // Returns without loading while the data source reports Running.
                if (_sss != null && _sss.Status == DataSourceStatus.Running)
                {
                    return;
                }

                IPersistentStateDictionary settings;
                IFrame loadFrame;
                double? pixelPitch;
                double opticalScale;
                // Optical scale and beam-width units are captured so the catch block can restore
                // them; the current pixel pitch is saved inside the try and put back after the
                // settings hand-off.
                var originalScale = _opticalScale.ScaleValue;
                var originalUnits = _translatorState.BeamWidthUnits;
                // The lock covers only the parsing try/catch; the recalculation and settings
                // hand-off after it run unlocked. It uses the same instance monitor as Results.
                lock (this)
                try
                {
                    string listseparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
                    TextReader file = new StreamReader(fileName);
                    settings = new PersistentStateDictionary();
                    string line;
                    // Default unit text used when the file has no units section; CleanLine strips
                    // this text from value lines.
                    string units = @"cnts";

                    //back up our settings
                    pixelPitch = _pixelPitch.Value;
                    line = file.ReadLine();
                    // Scale section; its value becomes _loadScale in micrometres per pixel.
                    // Example: a file saved with optical scale 2 and pixel pitch 5 holds scale 10
                    // and pixel pitch 5.
                    if (line == Properties.Resources.scale)
                    {
                        _loadScale = Double.Parse(file.ReadLine());
                    }

                    // Optical scale is held at 1 while loading. The local opticalScale also starts
                    // at 1 and stays there when the file has no pixel-pitch section.
                    _opticalScale.ScaleValue = opticalScale = 1;
                    line = file.ReadLine();
                    if (line == Properties.Resources.PixelPitch)
                    {
                        // Example: a scale of 10 divided by a pixel pitch of 5 gives 2, which is
                        // the optical scale set at the end.
                        opticalScale = _loadScale / Double.Parse(file.ReadLine());
                        line = file.ReadLine();
                    }

                    if (line == Properties.Resources.units)
                    {
                        units = file.ReadLine();
                    }

                    // Beam-width units switch to the file's units and are also passed on as
                    // PS_UNITS; the catch block restores the earlier units on failure.
                    _translatorState.BeamWidthUnits = UnitHelper.GetLengthUnitFromString(units);
                    settings.Add("PS_UNITS", units);

                    // Spaces are removed before the comparison and the expected header has none,
                    // so this header matches whether or not the file puts a space after the
                    // separator.
                    line = file.ReadLine().Replace(" ", String.Empty);
                    if (line != (Properties.Resources.width + listseparator + Properties.Resources.height))
                    {
                        throw new InvalidDataException(Properties.Resources.badFileFormat);
                    }

                    line = file.ReadLine();
                    // Values are split on every character of the culture's list separator.
                    string[] data = line.Split(listseparator.ToCharArray());
                    int loadFrameWidth;
                    loadFrameWidth = int.Parse(data[0]);
                    this._loadHeight = int.Parse(data[1]);

                    // x0 is 0 and y0 is the last row, so X keeps its direction and Y is flipped.
                    var loadXYTranslator = new loadTranslator(0.0, this._loadHeight - 1, _loadScale, units);
                    loadFrame = new Shared.Frame(loadFrameWidth, this._loadHeight);
                    loadFrame.PixelScaleXum = _loadScale;
                    loadFrame.PixelScaleYum = _loadScale;

                    // SaveMap writes width, height and scale only for frames with HasData set, so
                    // this flag lets a loaded frame be saved again.
                    loadFrame.HasData = true;

                    // add the frame
                    settings.Add("PS_FRAME", loadFrame);
                    line = file.ReadLine();
                    // Unlike the width/height header, this header is compared exactly, with one
                    // space after the separator, as SaveMap writes it.
                    if (line != Properties.Resources.lastX + listseparator + " " + Properties.Resources.lastY)
                    {
                        throw new InvalidOperationException(Properties.Resources.badFileFormat);
                    }

                    line = file.ReadLine();
                    // CleanLine strips the unit text, spaces and degree signs before splitting.
                    // Example with a comma separator: '10 cnts,20 cnts' cleans to '10,20'.
                    data = CleanLine(line, units).Split(listseparator.ToCharArray());
                    settings.Add("PS_LAST_X", loadXYTranslator.TranslateSrcToBaseX(double.Parse(data[0])));
                    settings.Add("PS_LAST_Y", loadXYTranslator.TranslateSrcToBaseY(double.Parse(data[1])));

                    line = file.ReadLine();
                    if (line != Properties.Resources.centerX + listseparator + " " + Properties.Resources.centerY)
                    {
                        throw new InvalidOperationException(Properties.Resources.badFileFormat);
                    }

                    line = file.ReadLine();
                    data = CleanLine(line, units).Split(listseparator.ToCharArray());
                    settings.Add("PS_CENTER_X", loadXYTranslator.TranslateSrcToBaseX(double.Parse(data[0])));
                    settings.Add("PS_CENTER_Y", loadXYTranslator.TranslateSrcToBaseY(double.Parse(data[1])));

                    line = file.ReadLine();
                    if (line != Properties.Resources.deltaX + listseparator + " " + Properties.Resources.deltaY + listseparator + " " + Properties.Resources.deltaS)
                    {
                        throw new InvalidOperationException(Properties.Resources.badFileFormat);
                    }

                    line = file.ReadLine();
                    data = CleanLine(line, units).Split(listseparator.ToCharArray());

                    // Deltas are lengths, not positions. They go through TranslateSrcToBaseX,
                    // whose origin is 0, so each value is only multiplied; a multiplier of 0.5
                    // turns 8 into 4.
                    settings.Add("PS_DELTA_X", loadXYTranslator.TranslateSrcToBaseX(double.Parse(data[0])));
                    settings.Add("PS_DELTA_Y", loadXYTranslator.TranslateSrcToBaseX(double.Parse(data[1])));
                    settings.Add("PS_DELTA_S", loadXYTranslator.TranslateSrcToBaseX(double.Parse(data[2])));

                    line = file.ReadLine();
                    if (line != Properties.Resources.azimuth)
                    {
                        throw new InvalidOperationException(Properties.Resources.badFileFormat);
                    }

                    line = file.ReadLine();
                    // Azimuth is stored as parsed, with no unit conversion. CleanLine removes the
                    // degree sign that SaveMap appends.
                    settings.Add("PS_AZIMUTH", Double.Parse(CleanLine(line, units)));

                    // Skips the rotation/width/height/diameter lines that SaveMap writes, up to
                    // the exact 'X, Y' header. Reaching end of file, or any read error, becomes
                    // the bad-format exception.
                    try
                    {
                        do
                        {
                            line = file.ReadLine();
                            if (line == null)
                            {
                                throw new InvalidOperationException(Properties.Resources.badFileFormat);
                            }
                        } while (line != "X, Y");
                    }
                    catch
                    {
                        throw new InvalidOperationException(Properties.Resources.badFileFormat);
                    }

                    // Every remaining line is one point. A line with too few fields or an
                    // unparsable number throws, and the outer catch restores scale and units.
                    Queue<Point> pointList = new Queue<Point>();
                    while ((line = file.ReadLine()) != null)
                    {
                        data = line.Split(listseparator.ToCharArray());
                        double x = loadXYTranslator.TranslateSrcToBaseX(Double.Parse(data[0]));
                        double y = loadXYTranslator.TranslateSrcToBaseY(Double.Parse(data[1]));
                        pointList.Enqueue(new Point(x, y));
                    }

                    // The loaded point count replaces the cached sample count.
                    _sampleCount = pointList.Count;
                    file.Close();

                    settings.Add("PS_POINTS", pointList);

                    (_origin as ICalculate).ReceiveData(loadFrame, null);
                    // The origin receives the loaded frame first, then its center is set to (0,
                    // height - 1), the same point loadTranslator uses as its origin.
                    _origin.OriginCenter = new Point(0, this._loadHeight - 1);
                    // Pixel pitch is set to the file's micrometres per pixel while optical scale
                    // stays at 1. This is the last step of the try, so a failure earlier leaves
                    // pixel pitch unchanged.
                    _pixelPitch.Value = _loadScale;
                }
                catch
                {
                    // On any failure, optical scale and beam-width units return to their pre-load
                    // values and the exception is rethrown inside the task.
                    _opticalScale.ScaleValue = originalScale;
                    _translatorState.BeamWidthUnits = originalUnits;
                    throw;
                }

                //Go through a recalulate cycle
                (_origin as ICalculate).ReceiveData(loadFrame, null);
                // The loaded frame is sent through the origin again after the new center and pixel
                // pitch are in place. Listeners then learn a load is in progress before the
                // settings manager receives the parsed values under POSITIONAL_STABILITY_LOAD.
                this._loadingPositionalStabilityMap = true;
                this._callbackList.CallAll((cb) => cb.LoadingMapChanged(this._loadingPositionalStabilityMap));
                this.ProgrammableSettingsManager.AddSettings("POSITIONAL_STABILITY_LOAD", settings);
                this._loadingPositionalStabilityMap = false;

                //put our settings back
                _pixelPitch.Value = pixelPitch;
                // Optical scale takes the file's scale divided by its pixel pitch, or 1 when that
                // section is missing, after pixel pitch has got its pre-load value back.
                _opticalScale.ScaleValue = opticalScale;
            }).Forget();
        }

        /// <summary>
        /// Converts saved-map values back to pixel positions. The multiplier is 1 for pixel units;
        /// otherwise it is the unit-to-micron multiplier divided by micronsPerPixel. X adds to x0
        /// and Y subtracts from y0. Example in pixel units with x0 0 and y0 479: the point (10, 20)
        /// becomes (10, 459).
        /// </summary>
        internal class loadTranslator
        {
            LengthUnits _srcUnits;
            double _x0, _y0;
            double _srcToPixelMultiplier;
            public loadTranslator(double x0, double y0, double micronsPerPixel, string srcUnits)
            {
                this._srcUnits = UnitHelper.GetLengthUnitFromString(srcUnits);
                _srcToPixelMultiplier = this._srcUnits == LengthUnits.Pixels ? 1.0 : UnitHelper.GetLengthUnitToMicronMultiplier(this._srcUnits) * (1 / micronsPerPixel);
                this._x0 = x0;
                this._y0 = y0;
            }
            public double TranslateSrcToBaseX(double vSrc)
            {
                return this._x0 + vSrc * this._srcToPixelMultiplier;
            }

            public double TranslateSrcToBaseY(double vSrc)
            {
                return this._y0 - vSrc * this._srcToPixelMultiplier;
            }
        }

        /// <summary>
        /// Removes the unit text first, then spaces and degree signs, leaving bare numbers and
        /// separators. Example: '13 °' becomes '13'.
        /// </summary>
        private string CleanLine(string line, string units)
        {
            StringBuilder sb = new StringBuilder(line);

            sb.Replace(units, String.Empty);
            sb.Replace(" ", String.Empty);
            sb.Replace("°", String.Empty);
            return sb.ToString();
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and writes nothing while the data source is
        /// running. It takes a frame and a point list from the settings manager's save set, then
        /// writes the section headers and values LoadMap expects, in the same order. Headers use
        /// localized resources and the culture's list separator, so a file should be loaded under
        /// the same culture.
        /// </summary>
        public void SaveMap(string fileName)
        {
            if (_sss != null && _sss.Status == DataSourceStatus.Running)
            {
                return;
            }

            // Null is added under the save key before that key is read back. The result must hold
            // a PS_FRAME frame and a PS_POINTS point list, or InvalidOperationException is thrown
            // before any file is created.
            this.ProgrammableSettingsManager.AddSettings("POSITIONAL_STABILITY_SAVE", null);
            IPersistentStateDictionary settings = this.ProgrammableSettingsManager.GetSettings("POSITIONAL_STABILITY_SAVE");
            if (!settings.ContainsKey("PS_FRAME") || !settings.ContainsKey("PS_POINTS"))
            {
                throw new InvalidOperationException(Properties.Resources.invalidSaveSettings);
            }

            IFrame frame = settings["PS_FRAME"] as IFrame;
            if (frame == null)
            {
                throw new InvalidOperationException(Properties.Resources.invalidSaveSettings);
            }

            IEnumerable<Point> points = settings["PS_POINTS"] as IEnumerable<Point>;
            if (points == null)
            {
                throw new InvalidOperationException(Properties.Resources.invalidSaveSettings);
            }

            TextWriter file = new StreamWriter(fileName);
            string listseparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

            // Positions and centroids are written in translated units using the X coordinate
            // translator's default format.
            string format = _xCoordTranslator.DefaultFormat;
            // In pixel units the scale line is just the pixel pitch; otherwise it is optical scale
            // times pixel pitch. Example: optical scale 2 with a 5 µm pitch writes 10 and then 5,
            // which LoadMap turns back into optical scale 2.
            double scale = (UnitHelper.GetLengthUnitFromString(this._units) == LengthUnits.Pixels) ? 1 : _opticalScale.ScaleValue;
            file.WriteLine(Properties.Resources.scale);
            if (frame != null && frame.HasData)
            {
                file.WriteLine(scale * frame.PixelScaleXum);
            }

            file.WriteLine(Properties.Resources.PixelPitch);

            if (frame != null && frame.HasData)
            {
                file.WriteLine(frame.PixelScaleXum);
            }

            file.WriteLine(Properties.Resources.units);
            file.WriteLine(this._units);

            // Unit suffix appended to each last and center value; LoadMap strips it with
            // CleanLine.
            string units = " " + this._units;

            file.WriteLine(Properties.Resources.width + listseparator + Properties.Resources.height);

            if (frame != null && frame.HasData)
            {
                file.WriteLine(frame.Width + listseparator + frame.Height);
            }

            file.WriteLine(Properties.Resources.lastX + listseparator + " " + Properties.Resources.lastY);

            string doubleStr;
            // A null count compares false just like zero, so both write a default Point instead of
            // the cached values.
            if (this._sampleCount > 0)
            {
                doubleStr = this._lastX.Value.ToString(format) + units + listseparator + this._lastY.Value.ToString(format) + units;
                file.WriteLine(doubleStr);
            }
            else
            {
                file.WriteLine(new Point());
            }

            file.WriteLine(Properties.Resources.centerX + listseparator + " " + Properties.Resources.centerY);
            if (this._sampleCount > 0)
            {
                doubleStr = this._centerX.Value.ToString(format) + units + listseparator + this._centerY.Value.ToString(format) + units;
                file.WriteLine(doubleStr);
            }
            else
            {
                file.WriteLine(new Point());
            }

            file.WriteLine(Properties.Resources.deltaX + listseparator + " " + Properties.Resources.deltaY + listseparator + " " + Properties.Resources.deltaS);
            // Null nullable values concatenate as empty text.
            file.WriteLine(this._posStabilityX + listseparator + this._posStabilityY + listseparator + this._posStabilityS);

            file.WriteLine(Properties.Resources.azimuth);
            // The n0 format rounds to whole degrees with group separators; for example 12.6 is
            // written as '13 °'.
            file.WriteLine(this._azimuth.GetValueOrDefault().ToString("n0") + " °");

            // LoadMap does not parse this rotation/width/height/diameter block; it skips ahead to
            // the X, Y header.
            file.WriteLine(Properties.Resources.rotation + listseparator + Properties.Resources.width + listseparator + Properties.Resources.height + listseparator + Properties.Resources.diameter);
            file.WriteLine("" + this._azimuth + listseparator + this._posStabilityX + listseparator + this._posStabilityY + listseparator + this._posStabilityS);

            // Must match LoadMap's 'X, Y' search string exactly.
            file.WriteLine("X, Y");

            foreach (var point in points)
            {
                // Each pixel point goes through the X and Y coordinate translators, which are
                // cleared when Enabled goes false.
                file.WriteLine(_xCoordTranslator.Translate(point.X).ToString(format) + listseparator + _yCoordTranslator.Translate(point.Y).ToString(format));
            }

            file.Close();
        }

        /// <summary>
        /// Sends a null settings set under the reset key, then tells listeners. The charts-master
        /// reset event also reaches this method.
        /// </summary>
        public void Reset()
        {
            this.ProgrammableSettingsManager.AddSettings("POSITIONAL_STABILITY_RESET", null);
            this._callbackList.CallAll(cb => cb.Reset());
        }

        /// <summary>
        /// Returns null unless sample count, both means, all three D4 sigma values and orientation
        /// have values. The last centroid values are included even when null. It takes the same
        /// instance lock as LoadMap's parsing, so the two do not overlap.
        /// </summary>
        public Dictionary<string, object> Results
        {
            get
            {
                lock (this)
                {
                    if (!_sampleCount.HasValue || !_centerX.HasValue || !_centerY.HasValue || !_posStabilityS.HasValue || !_posStabilityX.HasValue || !_posStabilityY.HasValue || !_azimuth.HasValue)
                    {
                        return null;
                    }

                    Dictionary<string, object> d = new Dictionary<string, object>();
                    d.Add("PositionalStabilityCentroidX", _lastX);
                    d.Add("PositionalStabilityCentroidY", _lastY);
                    d.Add("PositionalStabilityCentroidMeanX", _centerX);
                    d.Add("PositionalStabilityCentroidMeanY", _centerY);
                    d.Add("PositionalStabilityD4Sigma", _posStabilityS);
                    d.Add("PositionalStabilityD4SigmaX", _posStabilityX);
                    d.Add("PositionalStabilityD4SigmaY", _posStabilityY);
                    d.Add("PositionalStabilityOrientation", _azimuth);
                    d.Add("PositionalStabilitySampleCount", _sampleCount);
                    d.Add("BEAM_WIDTH_UNITS", this._units);
                    return d;
                }
            }
        }

        /// <summary>
        /// Only IPositionalStabilityChange listeners fit this collection; the as-cast yields null
        /// for any other callback type.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return this._callbackList.AddCallback(callback as IPositionalStabilityChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return this._callbackList.RemoveCallback(callback as IPositionalStabilityChange);
        }

        /// <summary>
        /// Replays the current auto pan/zoom, ISO and enable state to one listener; other callback
        /// types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            IPositionalStabilityChange cb = callback as IPositionalStabilityChange;
            if (cb == null)
            {
                return;
            }

            cb.AutoPanZoomChanged(this._autoPanZoom);
            cb.ISOChanged(this._isISO);
            cb.EnableChanged(this._enabled);
        }

        /// <summary>
        /// Restores AutoPanZoom before Enabled. A missing key leaves that property unchanged, and a
        /// value that is not a bool is ignored. Enabled goes through its setter, so it can register
        /// for results and notify listeners; any exception from either setter, including
        /// registration failures, is swallowed.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey("AUTO_PAN_ZOOM"))
            {
                try
                {
                    this.AutoPanZoom = (bool)nodes["AUTO_PAN_ZOOM"];
                }
                catch
                {
                }
            }

            if (nodes.ContainsKey("ENABLED"))
            {
                try
                {
                    this.Enabled = (bool)nodes["ENABLED"];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes the same two keys that SetState reads.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary settings = new PersistentStateDictionary();
            settings["AUTO_PAN_ZOOM"] = this._autoPanZoom;
            settings["ENABLED"] = this._enabled;
            return settings;
        }

        public void UpdateState(IPersistentStateDictionary nodes)
        {
        }

        /// <summary>
        /// The result handlers only cache values; the sample-count handler is the only one that
        /// notifies listeners.
        /// </summary>
        private void bsCentroidXResultChanged(double? centroidX)
        {
            this._lastX = centroidX;
        }

        /// <summary>
        /// Wired only to the centroid-X router, so the units always come from that result.
        /// </summary>
        private void UnitsChanged(string units)
        {
            this._units = units;
        }

        private void bsCentroidYResultChanged(double? centroidY)
        {
            this._lastY = centroidY;
        }

        private void bsCentroidMeanXResultChanged(double? bsCentroidMeanX)
        {
            this._centerX = bsCentroidMeanX;
        }

        private void bsCentroidMeanYResultChanged(double? bsCentroidMeanY)
        {
            this._centerY = bsCentroidMeanY;
        }

        private void bsD4SigmaResultChanged(double? bsD4Sigma)
        {
            this._posStabilityS = bsD4Sigma;
        }

        private void bsD4SigmaXResultChanged(double? bsD4SigmaX)
        {
            this._posStabilityX = bsD4SigmaX;
        }

        private void bsD4SigmaYResultChanged(double? bsD4SigmaY)
        {
            this._posStabilityY = bsD4SigmaY;
        }

        private void bsOrientationResultChanged(double? bsOrientation)
        {
            this._azimuth = bsOrientation;
        }

        /// <summary>
        /// The cast truncates toward zero, so 12.7 becomes 12, and null stays null. Listeners then
        /// get ResultsChanged with this instance and can read Results.
        /// </summary>
        private void bsSampleCountResultChanged(double? bsSampleCount)
        {
            this._sampleCount = (int?)bsSampleCount;
            this._callbackList.CallAll(cb => cb.ResultsChanged(this));
        }

        /// <summary>
        /// ISO state arrives through the sample-count router and is passed to the private IsISO
        /// setter.
        /// </summary>
        private void BSSampleCountIsoChange(bool isIso, string str)
        {
            this.IsISO = isIso;
        }

        /// <summary>
        /// Handles each of nine results the same way: create a router, look the result up as
        /// RESULT.&lt;name&gt;.FULL_FRAME, register the router and attach its handler. Any missing
        /// piece throws InvalidOperationException and leaves earlier registrations in place. It
        /// then fetches the coordinate and length translators, optical scale, origin, translator
        /// state and the engine's pixel-pitch result used by LoadMap and SaveMap.
        /// </summary>
        private void RegisterForEvents()
        {
            //bsCentroidX and bsCentroidXRouter
            this._bsCentroidXRouter = new TranslatedResultChangeRouter();
            this._bsCentroidX = (this._resultTranslator.GetInterfaceX(
                                                                     ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                     PositionalStabilityResultNames.POSITIONAL_STABILITY_CENTROID_X.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsCentroidX == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityCentroidX result from the ResultEngineCLT");
            }

            if (!this._bsCentroidX.AddCallback(_bsCentroidXRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityCentroidX change events");
            }

            this._bsCentroidXRouter.ResultChange += new Void_NullableDouble(this.bsCentroidXResultChanged);
            // Unit changes reach this class only through this router.
            this._bsCentroidXRouter.UnitsChange += new Void_String(this.UnitsChanged);

            //Send an initial callback
            this._bsCentroidX.EventRefresh(this._bsCentroidXRouter);

            //bsCentroidY and bsCentroidYRouter
            this._bsCentroidYRouter = new TranslatedResultChangeRouter();
            this._bsCentroidY = (this._resultTranslator.GetInterfaceX(
                                                                     ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                     PositionalStabilityResultNames.POSITIONAL_STABILITY_CENTROID_Y.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsCentroidY == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityCentroidY result from the ResultEngineCLT");
            }

            if (!this._bsCentroidY.AddCallback(_bsCentroidYRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityCentroidY change events");
            }

            this._bsCentroidYRouter.ResultChange += new Void_NullableDouble(this.bsCentroidYResultChanged);

            //bsCentroidMeanX and bsCentroidMeanXRouter
            this._bsCentroidMeanXRouter = new TranslatedResultChangeRouter();
            this._bsCentroidMeanX = (this._resultTranslator.GetInterfaceX(
                                                                         ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                         PositionalStabilityResultNames.POSITIONAL_STABILITY_CENTROID_MEAN_X.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsCentroidMeanX == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityCentroidMeanX result from the ResultEngineCLT");
            }

            if (!this._bsCentroidMeanX.AddCallback(_bsCentroidMeanXRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityCentroidMeanX change events");
            }

            this._bsCentroidMeanXRouter.ResultChange += new Void_NullableDouble(this.bsCentroidMeanXResultChanged);

            //bsCentroidMeanY and bsCentroidMeanYRouter
            this._bsCentroidMeanYRouter = new TranslatedResultChangeRouter();
            this._bsCentroidMeanY = (this._resultTranslator.GetInterfaceX(
                                                                         ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                         PositionalStabilityResultNames.POSITIONAL_STABILITY_CENTROID_MEAN_Y.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsCentroidMeanY == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityCentroidMeanY result from the ResultEngineCLT");
            }

            if (!this._bsCentroidMeanY.AddCallback(_bsCentroidMeanYRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityCentroidMeanY change events");
            }

            this._bsCentroidMeanYRouter.ResultChange += new Void_NullableDouble(this.bsCentroidMeanYResultChanged);

            //bsD4Sigma and bsD4SigmaRouter
            this._bsD4SigmaRouter = new TranslatedResultChangeRouter();
            this._bsD4Sigma = (this._resultTranslator.GetInterfaceX(
                                                                   ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                   PositionalStabilityResultNames.POSITIONAL_STABILITY_D4_SIGMA.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsD4Sigma == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityD4Sigma result from the ResultEngineCLT");
            }

            if (!this._bsD4Sigma.AddCallback(_bsD4SigmaRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityD4Sigma change events");
            }

            this._bsD4SigmaRouter.ResultChange += new Void_NullableDouble(this.bsD4SigmaResultChanged);

            //bsD4SigmaX and bsD4SigmaXRouter
            this._bsD4SigmaXRouter = new TranslatedResultChangeRouter();
            this._bsD4SigmaX = (this._resultTranslator.GetInterfaceX(
                                                                    ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                    PositionalStabilityResultNames.POSITIONAL_STABILITY_D4_SIGMA_X.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsD4SigmaX == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityD4SigmaX result from the ResultEngineCLT");
            }

            if (!this._bsD4SigmaX.AddCallback(_bsD4SigmaXRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityD4SigmaX change events");
            }

            this._bsD4SigmaXRouter.ResultChange += new Void_NullableDouble(this.bsD4SigmaXResultChanged);

            //bsD4SigmaY and bsD4SigmaYRouter
            this._bsD4SigmaYRouter = new TranslatedResultChangeRouter();
            this._bsD4SigmaY = (this._resultTranslator.GetInterfaceX(
                                                                    ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                    PositionalStabilityResultNames.POSITIONAL_STABILITY_D4_SIGMA_Y.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsD4SigmaY == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityD4SigmaY result from the ResultEngineCLT");
            }

            if (!this._bsD4SigmaY.AddCallback(_bsD4SigmaYRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityD4SigmaY change events");
            }

            this._bsD4SigmaYRouter.ResultChange += new Void_NullableDouble(this.bsD4SigmaYResultChanged);

            //bsOrientation and bsOrientationRouter
            this._bsOrientationRouter = new TranslatedResultChangeRouter();
            this._bsOrientation = (this._resultTranslator.GetInterfaceX(
                                                                       ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                       PositionalStabilityResultNames.POSITIONAL_STABILITY_ORIENTATION.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsOrientation == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilityOrientation result from the ResultEngineCLT");
            }

            if (!this._bsOrientation.AddCallback(this._bsOrientationRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilityOrientation change events");
            }

            this._bsOrientationRouter.ResultChange += new Void_NullableDouble(this.bsOrientationResultChanged);

            //bsSampleCount and bsSampleCountRouter
            this._bsSampleCountRouter = new TranslatedResultChangeRouter();
            this._bsSampleCount = (this._resultTranslator.GetInterfaceX(
                                                                       ResultTranslatorInterfaces.RESULT.ToString() + "." +
                                                                       PositionalStabilityResultNames.POSITIONAL_STABILITY_SAMPLE_COUNT.ToString() + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult);
            if (this._bsSampleCount == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PositionalStabilitySampleCount result from the ResultEngineCLT");
            }

            if (!this._bsSampleCount.AddCallback(this._bsSampleCountRouter))
            {
                throw new InvalidOperationException("PositionalStability was unable to register for PositionalStabilitySampleCount change events");
            }

            this._bsSampleCountRouter.ResultChange += new Void_NullableDouble(this.bsSampleCountResultChanged);
            // ISO changes are taken only from the sample-count result.
            this._bsSampleCountRouter.IsoChange += new Void_BoolString(this.BSSampleCountIsoChange);

            //XCoordTranslator
            this._xCoordTranslator = this._resultTranslator.GetInterfaceX(
                                                                         ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString() + "." +
                                                                         nameof(MasterFrameName.FULL_FRAME)) as IXCoordTranslator;
            if (this._xCoordTranslator == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the XCoordTranslator from the ResultTranslator");
            }

            //YCoordTranslator
            this._yCoordTranslator = this._resultTranslator.GetInterfaceX(
                                                                         ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString() + "." +
                                                                         nameof(MasterFrameName.FULL_FRAME)) as IYCoordTranslator;
            if (this._yCoordTranslator == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the YCoordTranslator from the ResultTranslator");
            }

            //lengthTranslator
            this._lengthTranslator = this._resultTranslator.GetInterfaceX("LENGTH_TRANSLATOR") as ITranslateResults;
            if (this._lengthTranslator == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the LengthTranslator from the ResultTranslator");
            }

            //OpticalScale
            this._opticalScale = this._resultTranslator.GetInterfaceX("OPTICAL_SCALE") as IOpticalScale;
            if (this._opticalScale == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the OpticalScale from the ResultTranslator");
            }

            //origin
            this._origin = this._resultTranslator.GetInterfaceX("ORIGIN") as IOrigin;

            if (this._origin == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the Origin from the ResultTranslator");
            }

            //TranslatorState
            this._translatorState = this._resultTranslator.GetInterfaceX("STATE") as ITranslatorState;
            if (this._translatorState == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the TranslatorState from the ResultTranslator");
            }

            // Pixel pitch comes from the result engine, not the translator; LoadMap overwrites its
            // value and later restores it.
            this._pixelPitch = this._resultEngine.GetInterfaceX(ResultTranslatorInterfaces.RESULT.ToString() + ".frameInfoPixelScale") as IResult;
            if (this._pixelPitch == null)
            {
                throw new InvalidOperationException("PositionalStability was unable to get the PixelPitch from the engine");
            }
        }

        /// <summary>
        /// Undoes RegisterForEvents result by result, checking each field for null so it also works
        /// after a partial registration. It then clears the results, routers and the three
        /// translators. Optical scale, origin, translator state and pixel pitch keep their
        /// references.
        /// </summary>
        private void UnregisterForEvents()
        {
            //bsCentroidX and bsCentroidXRouter
            if (this._bsCentroidX != null)
            {
                this._bsCentroidX.RemoveCallback(this._bsCentroidXRouter);
            }

            if (this._bsCentroidXRouter != null)
            {
                this._bsCentroidXRouter.ResultChange -= new Void_NullableDouble(this.bsCentroidXResultChanged);
            }

            this._bsCentroidX = null;
            this._bsCentroidXRouter = null;

            //bsCentroidY and bsCentroidYRouter
            if (this._bsCentroidY != null)
            {
                this._bsCentroidY.RemoveCallback(this._bsCentroidYRouter);
            }

            if (this._bsCentroidYRouter != null)
            {
                this._bsCentroidYRouter.ResultChange -= new Void_NullableDouble(this.bsCentroidYResultChanged);
            }

            this._bsCentroidY = null;
            this._bsCentroidYRouter = null;

            //bsCentroidMeanX and bsCentroidMeanXRouter
            if (this._bsCentroidMeanX != null)
            {
                this._bsCentroidMeanX.RemoveCallback(this._bsCentroidMeanXRouter);
            }

            if (this._bsCentroidMeanXRouter != null)
            {
                this._bsCentroidMeanXRouter.ResultChange -= new Void_NullableDouble(this.bsCentroidMeanXResultChanged);
            }

            this._bsCentroidMeanX = null;
            this._bsCentroidMeanXRouter = null;

            //bsCentroidMeanY and bsCentroidMeanYRouter
            if (this._bsCentroidMeanY != null)
            {
                this._bsCentroidMeanY.RemoveCallback(this._bsCentroidMeanYRouter);
            }

            if (this._bsCentroidMeanYRouter != null)
            {
                this._bsCentroidMeanYRouter.ResultChange -= new Void_NullableDouble(this.bsCentroidMeanYResultChanged);
            }

            this._bsCentroidMeanY = null;
            this._bsCentroidMeanYRouter = null;

            //bsD4Sigma and bsD4SigmaRouter
            if (this._bsD4Sigma != null)
            {
                this._bsD4Sigma.RemoveCallback(this._bsD4SigmaRouter);
            }

            if (this._bsD4SigmaRouter != null)
            {
                this._bsD4SigmaRouter.ResultChange -= new Void_NullableDouble(this.bsD4SigmaResultChanged);
            }

            this._bsD4Sigma = null;
            this._bsD4SigmaRouter = null;

            //bsD4SigmaX and bsD4SigmaXRouter
            if (this._bsD4SigmaX != null)
            {
                this._bsD4SigmaX.RemoveCallback(this._bsD4SigmaXRouter);
            }

            if (this._bsD4SigmaXRouter != null)
            {
                this._bsD4SigmaXRouter.ResultChange -= new Void_NullableDouble(this.bsD4SigmaXResultChanged);
            }

            this._bsD4SigmaX = null;
            this._bsD4SigmaXRouter = null;

            //bsD4SigmaY and bsD4SigmaYRouter
            if (this._bsD4SigmaY != null)
            {
                this._bsD4SigmaY.RemoveCallback(this._bsD4SigmaYRouter);
            }

            if (this._bsD4SigmaYRouter != null)
            {
                this._bsD4SigmaYRouter.ResultChange -= new Void_NullableDouble(this.bsD4SigmaYResultChanged);
            }

            this._bsD4SigmaY = null;
            this._bsD4SigmaYRouter = null;

            //bsOrientation and bsOrientationRouter
            if (this._bsOrientation != null)
            {
                this._bsOrientation.RemoveCallback(this._bsOrientationRouter);
            }

            if (this._bsOrientationRouter != null)
            {
                this._bsOrientationRouter.ResultChange -= new Void_NullableDouble(this.bsOrientationResultChanged);
            }

            this._bsOrientation = null;
            this._bsOrientationRouter = null;

            //bsSampleCount and bsSampleCountRouter
            if (this._bsSampleCount != null)
            {
                this._bsSampleCount.RemoveCallback(this._bsSampleCountRouter);
            }

            if (this._bsSampleCountRouter != null)
            {
                this._bsSampleCountRouter.ResultChange -= new Void_NullableDouble(this.bsSampleCountResultChanged);
            }

            this._bsSampleCount = null;
            this._bsSampleCountRouter = null;

            //Translators
            this._xCoordTranslator = null;
            this._yCoordTranslator = null;
            this._lengthTranslator = null;
        }

        /// <summary>
        /// Write-only. A change notifies listeners, and EventRefresh reads the backing field.
        /// </summary>
        private bool IsISO
        {
            set
            {
                if (this._isISO == value)
                {
                    return;
                }

                this._isISO = value;
                this._callbackList.CallAll(cb => cb.ISOChanged(this._isISO));
            }
        }

        private void ChartsMasterResetFired()
        {
            this.Reset();
        }

        /// <summary>
        /// Each sample-size handler stores its value and resends both settings, so the manager
        /// always receives the pair.
        /// </summary>
        private void ChartsMasterSampleSizeChanged(int sampleSize)
        {
            this._sampleSize = sampleSize;
            this.SetSettings();
        }

        private void ChartsMasterEnableSampleSizeChanged(bool useSampleSize)
        {
            this._useSampleSize = useSampleSize;
            this.SetSettings();
        }

        /// <summary>
        /// Builds a fresh set on every call and stores it under the POSITIONAL_STABILITY key.
        /// </summary>
        private void SetSettings()
        {
            IPersistentStateDictionary settings = new PersistentStateDictionary();
            settings["SAMPLE_SIZE"] = this._sampleSize;
            settings["USE_SAMPLE_SIZE"] = this._useSampleSize;
            this.ProgrammableSettingsManager.AddSettings("POSITIONAL_STABILITY", settings);
        }

        /// <summary>
        /// Fetched lazily from the result engine on first use. If the cast fails, the field stays
        /// null and the lookup is tried again on the next access.
        /// </summary>
        private IManageProgrammableSettings ProgrammableSettingsManager
        {
            get
            {
                if (this._programmableSettingsManager == null)
                {
                    this._programmableSettingsManager = _resultEngine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings;
                }

                return this._programmableSettingsManager;
            }
        }
    }
}
