/*
 * Writes acquired frames and derived data to up to seven kinds of log file: binary, non-binary,
 * per-partition results, cursor, sums, 2D image and 3D image. Each kind has its own persister,
 * on/off flag and file name. Turning any kind on registers the logger as a frame computer and with
 * the source start/stop monitor, and SourceStatusChanged then initializes every enabled file when
 * a run starts. ReceiveFrame keeps the latest frame, blocking while a logging error is pending or
 * files are still being prepared, and ProcessingFinished writes that frame to each enabled file.
 * Status, Type and ErrorFileName report the outcome to LoggerChange callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces;
using System.IO;
using Fenreria.Interfaces.ResultEngine;
using System.Collections.Immutable;
using EvsaLix.Application;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern;
using EvsaLix.Configuration;

namespace Fenreria.Logger
{
    /// <summary>
    /// Implements ILogger for clients, ISupportServerChange so LoggerChange callbacks can
    /// subscribe, IFrameComputer so the frame computer manager can hand it frames, and IUniqueKey
    /// through a GUID created for each instance.
    /// </summary>
    public class Logger : ILogger, ISupportServerChange, IFrameComputer, IUniqueKey
    {
        #region constants

        /// <summary>
        /// Binary, sums and cursor file names are stored without these extensions, which are
        /// appended whenever the name goes to a persister. Results names first have a trailing
        /// ".csv" and ".results" stripped, then get RESULTS_FILE_EXTENSION back. Non-binary and
        /// image names are used exactly as given.
        /// </summary>
        public const string DATA_FILE_EXTENSION = ".binary.bgData";
        public const string SUM_FILE_EXTENSION = ".sums.csv";
        public const string RESULTS_FILE_EXTENSION = ".results.csv";
        public const string CURSOR_FILE_EXTENSION = ".cursor.csv";

        #endregion

        #region data members

        /// <summary>
        /// Each log kind has three fields: a persister created lazily by SetPersister the first
        /// time its name is set, an on/off flag, and the name the user chose.
        /// </summary>
        private ILoggingPersister _binaryPersister;
        private bool _loggingBinary;
        private string _binaryFileName;

        private ILoggingPersister _nonBinaryPersister;
        private bool _loggingNonBinary;
        private string _nonBinaryFileName;

        /// <summary>
        /// Keyed by partition ID, or by "FULL_FRAME" when a single partition is logged implicitly.
        /// It is rebuilt from _loggingIDs whenever the set of logged partitions changes, and stays
        /// null until a results name has been applied.
        /// </summary>
        private Dictionary<string, ILoggingPersister> _resultsPersisters;
        private bool _loggingResults;
        private string _resultsFileName;

        private ILoggingPersister _cursorPersister;
        private bool _loggingCursor;
        private string _cursorFileName;
        private ILoggingPersister _summingPersister;
        private bool _loggingSums;
        private string _sumsFileName;

        private ILoggingPersister _image2DPersister;
        private bool _loggingImage2D;
        private string _image2DFileName;

        private ILoggingPersister _image3DPersister;
        private bool _loggingImage3D;
        private string _image3DFileName;

        private readonly IManageFrameComputers _frameComputerManager;
        private readonly ISourceStartStop _sourceStartStop;


        /// <summary>
        /// True when at least one of the seven log flags is on. Recomputed only by
        /// ManageFrameComputing, which every flag setter calls.
        /// </summary>
        private bool _logging;
        /// <summary>
        /// Reset when a logging error is fired, so ReceiveFrame blocks on it. It is set again by
        /// AllowReceive, IssueStop, a source stop, or a change to any access mode other than
        /// AlwaysCreateNew.
        /// </summary>
        private readonly ManualResetEvent _allowReceive;
        /// <summary>
        /// Reset when a run starts and set once every enabled file has been initialized, so
        /// ReceiveFrame cannot pass a frame on before its files are ready. Both events start
        /// signalled so nothing blocks before the first run.
        /// </summary>
        private readonly ManualResetEvent _filesInitialized;
        private readonly ServerChangeCollection<ILoggerChange> _callbackImp;
        private readonly ILoggingPersisterFactory _loggingPersisterFactory;
        /// <summary>
        /// Limits the LoggingError callback to once per run. Cleared again when the source starts
        /// running.
        /// </summary>
        private bool _loggingErrorFired;

        /// <summary>
        /// The last frame accepted by ReceiveFrame. ProcessingFinished writes it later, once the
        /// result engine reports that processing is done.
        /// </summary>
        private IFrame _currentFrame;
        private readonly IPersistentUpdate _beamGage;
        /// <summary>
        /// Mirrors whether the start/stop monitor last reported Running. IssueStop also clears it.
        /// </summary>
        private bool _running;
        private bool _registeredAsFrameComputer;
        private readonly SourceStartStopMonitorChangeRouter _sourceStartStopRouter;

        /// <summary>
        /// Most-recent-first list of at most ten names. It is replaced as a whole under
        /// _recentFilesLock, so LogFileList can return it without locking.
        /// </summary>
        private ImmutableList<string> _recentLogFiles;
        private readonly object _recentFilesLock;
        private readonly ISettingsHelper _settingsHelper;
        private readonly ILoggerSubscription _lSubscription;
        /// <summary>
        /// True from the start of a run until the source stops, or until all logging is turned off.
        /// While true, the file name setters do not apply new names.
        /// </summary>
        private bool _dsRan;
        private List<string> _loggingIDs;
        private readonly IPartitionManager _partitionManager;
        private readonly IPartitionLogger _partitionLogger;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISourceStartStopMonitor _sourceStartStopMonitor;
        private readonly ISourceSelectConnect _sourceSelectConnect;
        /// <summary>
        /// Source info captured when a run stops normally. At the next start it decides whether
        /// existing files may be continued or all logging must be turned off.
        /// </summary>
        private IDSInfo _dsInfoBeforeOffline;
        private LogFileAccessMode _existingLogFileAccessMode;
        public string UniqueKey { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Finds the services of a run through the logger trunk: the application (its state heads
        /// the binary file), the data source's frames and start/stop, the result engine's
        /// partitions, start/stop monitor and end of processing, and the logger's own factory,
        /// subscription and partition logger. Frames are written when the result engine has
        /// finished with them.
        /// </summary>
        public Logger(ICoreLogicTrunk trunk)
        {
            // A new GUID for each instance, so two loggers never share a key.
            UniqueKey = Guid.NewGuid().ToString();
            _allowReceive = new ManualResetEvent(true);
            _filesInitialized = new ManualResetEvent(true);
            _callbackImp = new ServerChangeCollection<ILoggerChange>();
            _recentFilesLock = new object();
            _loggingIDs = new List<string>();

            // The application, data source trunk and result engine are required, and a missing one
            // throws here, before any callback is registered.
            var application = trunk.GetInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString()) as ISupportGetInterfaceX
                ?? throw new InvalidOperationException("Logger is unable to get the application");
            _beamGage = application as IPersistentUpdate;
            _applicationInfo = trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
            var dsTrunk = application.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ISupportGetInterfaceX
                ?? throw new InvalidOperationException("Logger is unable to get the data source");
            _frameComputerManager = dsTrunk.GetInterface<IManageFrameComputers>(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
            _sourceStartStop = dsTrunk.GetInterface<ISourceStartStop>(DataSourceInterfaces.START_STOP_SOURCE.ToString());
            _sourceSelectConnect = dsTrunk.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString());
            var resultEngine = application.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX
                ?? throw new InvalidOperationException("Logger is unable to get the result engine");
            _partitionManager = resultEngine.GetInterface<IPartitionManager>(ResultEngineInterfaces.PARTITION_MANAGER.ToString());
            _sourceStartStopMonitor = resultEngine.GetInterface<ISourceStartStopMonitor>(ResultEngineInterfaces.SOURCE_START_STOP_MONITOR.ToString());
            // The four services needed for frames, start/stop and partitions are checked together,
            // so construction fails early instead of at the first logging request.
            if (_frameComputerManager == null || _sourceStartStop == null || _partitionManager == null || _sourceStartStopMonitor == null)
            {
                throw new InvalidOperationException("Logger is unable to find the frame computers, start/stop, partitions or start/stop monitor");
            }

            // The settings helper is optional. Without it, the recent-file list starts empty and
            // is never saved.
            _settingsHelper = trunk.GetInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString()) as ISettingsHelper;
            var recentFiles = new List<string>();
            _settingsHelper?.ReadStringList("Recent_LogFileList", recentFiles);
            _recentLogFiles = ImmutableList.CreateRange(recentFiles);

            _loggingPersisterFactory = trunk.GetInterface<ILoggingPersisterFactory>(LoggerInterfaces.LOGGING_PERSISTER_FACTORY.ToString());
            _lSubscription = trunk.GetInterface<ILoggerSubscription>(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());
            _partitionLogger = trunk.GetInterface<IPartitionLogger>(LoggerInterfaces.PARTITION_LOGGER.ToString());

            // The start/stop router is only created here. It is registered with the monitor later,
            // by ManageFrameComputing, once some logging is turned on.
            _sourceStartStopRouter = new SourceStartStopMonitorChangeRouter();
            _sourceStartStopRouter.StatusChange += SourceStatusChanged;

            var partitionRouter = new PartitionLoggingChangeRouter();
            partitionRouter.PartitionLoggingChange += PartitionLoggingChange;
            // Registration with the partition logger must succeed. EventRefresh then asks it to
            // report its current partitions, which fills _loggingIDs through
            // PartitionLoggingChange.
            if (!((ISupportServerChange)_partitionLogger).AddCallback(partitionRouter))
            {
                throw new InvalidOperationException("Logger unable to register for partition logging events");
            }
            ((ISupportServerChange)_partitionLogger).EventRefresh(partitionRouter);

            // The logger writes a frame only when the result engine's processor monitor reports
            // the end of processing. Failing to subscribe is fatal.
            var processingRouter = new ResultProcessingChangeRouter();
            processingRouter.ProcessingFinish += ProcessingFinished;
            var processorMonitor = resultEngine.GetInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString()) as ISupportServerChange;
            if (processorMonitor == null || !processorMonitor.AddCallback(processingRouter))
            {
                throw new InvalidOperationException("Logger unable to register for the end of result processing");
            }

            // Registers this instance with the logger subscription, whose LogIfEnabled later wraps
            // every frame write.
            _lSubscription.RegisteredLogger = this;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the list of partition IDs to log whenever the partition logger reports a
        /// change. Then it discards the results persisters and re-applies the current results name,
        /// so ResultsFileName creates one persister per new ID. If no name has been set yet, the
        /// setter returns at once and the persisters stay null.
        /// </summary>
        private void PartitionLoggingChange(object sender)
        {
            var partitionLogger = sender as IPartitionLogger;
            if (partitionLogger == null)
            {
                throw new InvalidOperationException("Expecting a IPartitionLogger here");
            }
            _loggingIDs = new List<string>();
            foreach (var p in partitionLogger.LoggingPartitions)
            {
                _loggingIDs.Add(p);
            }
            // When no partition is explicitly logged and only one partition exists, the whole
            // frame is logged under the "FULL_FRAME" key. With several partitions and none
            // selected, the list stays empty and no results files are written.
            if (_loggingIDs.Count == 0 && _partitionManager.NumPartitions == 1)
            {
                _loggingIDs.Add("FULL_FRAME");
            }
            _resultsPersisters = null;
            ResultsFileName = _resultsFileName; //calls SetPersister later
        }

        /// <summary>
        /// Runs when the result engine finishes a frame. The seven flags are copied first, so the
        /// write closure uses one consistent set even if a setter changes a flag while it runs.
        /// </summary>
        private void ProcessingFinished(object sender)
        {
            if (!_running || _currentFrame == null)
            {
                return;
            }
            var binaryLoggingOn = _loggingBinary;
            var nonBinaryLoggingOn = _loggingNonBinary;
            var resultsLoggingOn = _loggingResults;
            var cursorLoggingOn = _loggingCursor;
            var summingLoggingOn = _loggingSums;
            var image2DLoggingOn = _loggingImage2D;
            var image3DLoggingOn = _loggingImage3D;
            // Any pending error, for example an unset file name found by CheckStatus, suppresses
            // the write for this frame.
            if (Status != LogStatus.OK)
            {
                return;
            }
            if (!binaryLoggingOn && !nonBinaryLoggingOn && !resultsLoggingOn && !cursorLoggingOn && !summingLoggingOn && !image2DLoggingOn && !image3DLoggingOn)
            {
                return;
            }

            // Writes go in this order: binary, sums, results, cursor, 2D, 3D, non-binary. Only the
            // binary and sums persisters receive the frame itself; the others are passed null.
            _lSubscription.LogIfEnabled(() =>
            {
                if (binaryLoggingOn)
                {
                    SetStatus(_binaryPersister.WriteFrame(_currentFrame),
                              _binaryFileName + DATA_FILE_EXTENSION);
                }
                if (summingLoggingOn)
                {
                    SetStatus(_summingPersister.WriteFrame(_currentFrame),
                              _sumsFileName + SUM_FILE_EXTENSION);
                }
                if (resultsLoggingOn)
                {
                    foreach (var key in _resultsPersisters.Keys)
                    {
                        // A failure on an earlier write makes the closure return here. That skips
                        // the remaining results partitions and also the cursor, image and
                        // non-binary writes for this frame.
                        if (Status != LogStatus.OK)
                        {
                            return;
                        }
                        // Same derivation as at initialization, so each write reports the name its
                        // file was created under. Example: "run.results.csv" loses ".csv" and then
                        // ".results", leaving "run". A partition named "A" then gives
                        // "run_A.results.csv", while "FULL_FRAME" gives "run.results.csv".
                        var filename = ResultsFileName;
                        if (filename.EndsWith(".csv"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".csv"));
                        }
                        if (filename.EndsWith(".results"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".results"));
                        }

                        if (key != "FULL_FRAME")
                        {
                            filename = filename + "_" + _partitionManager.NameOf(_partitionManager.GetPartition(key));
                        }


                        SetStatus(_resultsPersisters[key].WriteFrame(null), filename + RESULTS_FILE_EXTENSION);
                    }
                }
                if (cursorLoggingOn)
                {
                    SetStatus(_cursorPersister.WriteFrame(null),
                          _cursorFileName + CURSOR_FILE_EXTENSION);
                }
                if (image2DLoggingOn)
                {
                    SetStatus(_image2DPersister.WriteFrame(null),
                          _image2DFileName);
                }
                if (image3DLoggingOn)
                {
                    SetStatus(_image3DPersister.WriteFrame(null),
                          _image3DFileName);
                }
                if (nonBinaryLoggingOn)
                {
                    SetStatus(_nonBinaryPersister.WriteFrame(null),
                              _nonBinaryFileName);
                }
            });
        }

        /// <summary>
        /// Status is reset once before the files of a run are set up, so the first failing file
        /// decides Status and ErrorFileName and later files are skipped. A null persister counts
        /// as success.
        /// </summary>
        private void InitFile(ILoggingPersister persister, IDictionary<string, object> header, string fileName)
        {
            // Once one file has failed during this run's setup, the remaining files are not
            // initialized. This keeps Status and ErrorFileName pointing at the first failure.
            if (Status != LogStatus.OK)
            {
                return;
            }
            if (persister == null)
            {
                return;
            }
            // The current access mode tells the persister whether to create a new file, overwrite,
            // or match existing data.
            SetStatus(persister.InitializeFile(header, ExistingLogFileAccessMode), fileName);
        }

        /// <summary>
        /// Keeps registration in step with the flags. The logger is a frame computer and a
        /// start/stop subscriber only while at least one kind of logging is on.
        /// </summary>
        private void ManageFrameComputing()
        {
            _logging = _loggingResults || _loggingCursor || _loggingImage2D || _loggingImage3D || _loggingBinary || _loggingNonBinary || _loggingSums;
            if (_logging)
            {
                if (!_registeredAsFrameComputer)
                {
                    _frameComputerManager.AddFrameComputer(this);
                    // No frames are accepted until the monitor reports Running. EventRefresh below
                    // asks it for its current status straight after subscribing.
                    _running = false;
                    if (!_sourceStartStopMonitor.AddCallback(_sourceStartStopRouter))
                    {
                        throw new InvalidOperationException("Logger unable to register for source Start/Stop events");
                    }
                    _registeredAsFrameComputer = true;
                    _sourceStartStopMonitor.EventRefresh(_sourceStartStopRouter);
                }
            }
            else
            {
                if (_registeredAsFrameComputer)
                {
                    _frameComputerManager.RemoveFrameComputer(this);
                    if (!_sourceStartStopMonitor.RemoveCallback(_sourceStartStopRouter))
                    {
                        throw new InvalidOperationException("Logger unable to unregister from source Start/Stop events");
                    }
                }
                // Leaving logging entirely off ends any run the logger was tracking. It also drops
                // a matching-data mode, so the next session creates new files.
                _registeredAsFrameComputer = false;
                _dsRan = false;
                if (ExistingLogFileAccessMode == LogFileAccessMode.MatchingDataOnlyWhenAcquiring)
                {
                    ExistingLogFileAccessMode = LogFileAccessMode.AlwaysCreateNew;
                }
            }
        }

        /// <summary>
        /// Runs for each received frame while Status is OK. It walks every LogType and stops at the
        /// first enabled kind whose name is null or empty, leaving Status NoFileName and Type set
        /// to that kind. Example: results on with no results name gives NoFileName and RESULTS. If
        /// nothing fails, Status returns to OK and Type is left at the last LogType enumerated.
        /// </summary>
        private void CheckStatus()
        {
            if (Status != LogStatus.OK)
            {
                return;
            }
            Status = LogStatus.NoFileName;
            foreach (LogType logType in Enum.GetValues(typeof(LogType)))
            {
                Type = logType;
                if (!InvalidName(logType))
                {
                    continue;
                }
                switch (logType)
                {
                    case LogType.BINARY:
                        if (_loggingBinary)
                        {
                            return;
                        }
                        break;
                    case LogType.NONBINARY:
                        if (_loggingNonBinary)
                        {
                            return;
                        }
                        break;
                    case LogType.RESULTS:
                        if (_loggingResults)
                        {
                            return;
                        }
                        break;
                    case LogType.CURSOR:
                        if (_loggingCursor)
                        {
                            return;
                        }
                        break;
                    case LogType.SUMMING:
                        if (_loggingSums)
                        {
                            return;
                        }
                        break;
                    case LogType.IMAGE2D:
                        if (_loggingImage2D)
                        {
                            return;
                        }
                        break;
                    case LogType.IMAGE3D:
                        if (_loggingImage3D)
                        {
                            return;
                        }
                        break;
                }
            }
            Status = LogStatus.OK;
        }

        /// <summary>
        /// Raises LoggingError at most once per run and resets _allowReceive, so the frame thread
        /// stops in ReceiveFrame until someone releases it.
        /// </summary>
        private void FireLoggingError()
        {
            lock (this)
            {
                if (_loggingErrorFired)
                {
                    return;
                }
            }
            _loggingErrorFired = true;
            _allowReceive.Reset();
            _callbackImp.CallAll(cb => cb.LoggingError(this));
        }

        /// <summary>
        /// True when the stored name for the kind is null or empty. Types not listed count as
        /// valid.
        /// </summary>
        private bool InvalidName(LogType logType)
        {
            switch (logType)
            {
                case LogType.BINARY:
                    return string.IsNullOrEmpty(_binaryFileName);
                case LogType.NONBINARY:
                    return string.IsNullOrEmpty(_nonBinaryFileName);
                case LogType.RESULTS:
                    return string.IsNullOrEmpty(_resultsFileName);
                case LogType.CURSOR:
                    return string.IsNullOrEmpty(_cursorFileName);
                case LogType.SUMMING:
                    return string.IsNullOrEmpty(_sumsFileName);
                case LogType.IMAGE2D:
                    return string.IsNullOrEmpty(_image2DFileName);
                case LogType.IMAGE3D:
                    return string.IsNullOrEmpty(_image3DFileName);
            }
            return false;
        }

        /// <summary>
        /// Goes through the public setters, so each kind closes its file where its setter does and
        /// registration is updated. Turning results off also stops every partition from being
        /// logged.
        /// </summary>
        private void TurnOffAllLoggingPersisters()
        {
            BinaryLoggingOn = false;
            ResultsLoggingOn = false;
            SummingLoggingOn = false;
            CursorLoggingOn = false;
            Image2DLoggingOn = false;
            Image3DLoggingOn = false;
            NonBinaryLoggingOn = false;
        }

        /// <summary>
        /// Stop branch: the source stopped, or reported some status other than Running. Blocked
        /// frame threads are released, and a run that produced data is closed out.
        /// </summary>
        private void SourceStatusChanged(object sender)
        {
            var dataSourceMonitor = sender as ISourceStartStopMonitor;
            if (dataSourceMonitor == null)
            {
                throw new InvalidOperationException("Expected an ISourceStartStopMonitor here");
            }
            _running = dataSourceMonitor.Status == DataSourceStatus.Running;
            if (!_running)
            {
                // A matching-data mode chosen automatically for one run is reverted once that run
                // stops.
                if (ResetExistingLogFileAccessMode)
                {
                    ExistingLogFileAccessMode = LogFileAccessMode.AlwaysCreateNew;
                    ResetExistingLogFileAccessMode = false;
                }
                _allowReceive.Set();
                _filesInitialized.Set();
                // The state below is only updated when a run actually started since the last stop.
                if (!_dsRan) return; // Stop before any data
                
                _dsRan = false;
                // Losing the source mid-run turns all logging off. A normal stop records the
                // source info, so the next start can tell whether the same source resumed.
                if (dataSourceMonitor.Status == DataSourceStatus.Unavailable)
                {
                    // Really bad error, disconnected while acquiring data. Turn all logging persisters off
                    TurnOffAllLoggingPersisters();
                }
                else
                {
                    // Compared at the next start, using reference equality because both values are
                    // typed as interfaces.
                    _dsInfoBeforeOffline = _sourceSelectConnect.DataSourceInfo;
                }
                return;
            }
            // Start branch: marks the run, holds frames until the files are ready, and allows one
            // new error notification.
            _dsRan = true;
            _filesInitialized.Reset();
            _loggingErrorFired = false;
            if (_dsInfoBeforeOffline != null)
            {
                // The same source info object resuming allows continuing into the existing files
                // under MatchingDataOnlyWhenAcquiring, reverted at the next stop. A different
                // source turns all logging off instead.
                if (_sourceSelectConnect.DataSourceInfo == _dsInfoBeforeOffline)
                {
                    ExistingLogFileAccessMode = LogFileAccessMode.MatchingDataOnlyWhenAcquiring;
                    ResetExistingLogFileAccessMode = true;
                }
                else
                {
                    TurnOffAllLoggingPersisters();
                }
                _dsInfoBeforeOffline = null;
            }
            // Status is reset once here, so InitFile stops at the first file that fails. Type is
            // set before each file, so a failure names the kind that caused it.
            Status = LogStatus.OK;
            SetPersisterFileCount(_binaryPersister);
            if (_loggingBinary)
            {
                Type = LogType.BINARY;
                // The application's persisted state is passed as the header of the binary file.
                // The other kinds initialize without a header.
                InitFile(_binaryPersister,
                         (IDictionary<string, object>)_beamGage.GetState(),
                         BinaryFileName + DATA_FILE_EXTENSION);


            }
            if (_loggingSums)
            {
                Type = LogType.SUMMING;
                InitFile(_summingPersister,
                         null,
                         SummingFileName + SUM_FILE_EXTENSION);

            }
            // Results files get the same per-partition names as in ResultsFileName and
            // ProcessingFinished. Example: "run.results.csv" with partition "A" gives
            // "run_A.results.csv". Nothing is initialized while the persister dictionary is still
            // null.
            if (_loggingResults)
            {
                Type = LogType.RESULTS;
                if (_resultsPersisters != null)
                {
                    foreach (var key in _resultsPersisters.Keys)
                    {
                        var filename = ResultsFileName;
                        if (filename.EndsWith(".csv"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".csv"));
                        }
                        if (filename.EndsWith(".results"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".results"));
                        }
                        if (key != "FULL_FRAME")
                        {
                            filename = filename + "_" + _partitionManager.NameOf(_partitionManager.GetPartition(key));
                        }
                        InitFile(_resultsPersisters[key], null, filename + RESULTS_FILE_EXTENSION);
                    }
                }

            }
            if (_loggingCursor)
            {
                Type = LogType.CURSOR;
                InitFile(_cursorPersister,
                         null,
                         _cursorFileName + CURSOR_FILE_EXTENSION);

            }
            // Only the binary, 2D, 3D and non-binary persisters have their counts reset at run
            // start. Sums, results and cursor counts are reset when their names are applied.
            SetPersisterFileCount(_image2DPersister);
            if (_loggingImage2D)
            {
                Type = LogType.IMAGE2D;
                InitFile(_image2DPersister,
                         null,
                         _image2DFileName);

            }
            SetPersisterFileCount(_image3DPersister);
            if (_loggingImage3D)
            {
                Type = LogType.IMAGE3D;
                InitFile(_image3DPersister,
                         null,
                         _image3DFileName);

            }
            SetPersisterFileCount(_nonBinaryPersister);
            if (_loggingNonBinary)
            {
                Type = LogType.NONBINARY;
                InitFile(_nonBinaryPersister,
                         null,
                         _nonBinaryFileName);
            }
            // Releases ReceiveFrame even when a file failed, so the failure shows up through
            // CheckStatus or the Status check in ProcessingFinished.
            _filesInitialized.Set();
        }

        /// <summary>
        /// Under MatchingDataOnlyWhenAcquiring the persister keeps its count across runs. Otherwise
        /// the count restarts for the new run.
        /// </summary>
        private void SetPersisterFileCount(ILoggingPersister persister)
        {
            if (ExistingLogFileAccessMode == LogFileAccessMode.MatchingDataOnlyWhenAcquiring || persister == null)
            {
                return;
            }
            persister.ResetCount();
        }

        /// <summary>
        /// Maps a persister result onto Status and records the failing file in ErrorFileName.
        /// PersisterStatus.GOOD leaves Status unchanged, so an earlier error is not cleared here. An
        /// unknown value throws.
        /// </summary>
        private void SetStatus(PersisterStatus persisterStatus, string fileName)
        {
            // ErrorFileName is cleared at each call and refilled only if Status ends up other than
            // OK.
            ErrorFileName = string.Empty;
            switch (persisterStatus)
            {
                case PersisterStatus.DOESNT_EXIST:
                case PersisterStatus.CORRUPT_FILE:
                case PersisterStatus.BAD_DICTIONARY:
                case PersisterStatus.FAILURE:
                case PersisterStatus.ATTRIBUTE_ERROR:
                case PersisterStatus.NOT_VALID_ISO_STORE:
                case PersisterStatus.READ_ONLY:
                    Status = LogStatus.CanNotCreateFile;
                    break;
                case PersisterStatus.FILE_OPEN:
                    Status = LogStatus.FileOpen;
                    break;
                case PersisterStatus.FileWasOpen:
                    // A file that was open is tolerated when overwriting is chosen. Under any
                    // other mode it is reported as FileClosed.
                    if (ExistingLogFileAccessMode == LogFileAccessMode.OverWriteExistingFile)
                    {
                        break;
                    }
                    Status = LogStatus.FileClosed;
                    break;
                case PersisterStatus.INVALID_FILE_NAME:
                    Status = LogStatus.NoFileName;
                    break;
                case PersisterStatus.FILE_EXISTS:
                    Status = LogStatus.MatchingFileNameFound;
                    break;
                case PersisterStatus.NonMatchingData:
                    Status = LogStatus.NonMatchingData;
                    break;
                case PersisterStatus.GOOD:
                    break;
                default:
                    throw new InvalidOperationException("Un-handled PersisterStatus: " + persisterStatus);
            }
            if (Status != LogStatus.OK)
            {
                ErrorFileName = fileName;
            }
        }

        /// <summary>
        /// Asks the factory for the persister of one kind. For results it builds a new dictionary
        /// with one persister per ID in _loggingIDs and gives each its partition ID. The cast to
        /// IResultsPersister throws if the factory returns some other type.
        /// </summary>
        private void SetPersister(LogType t)
        {
            switch (t)
            {
                case LogType.BINARY:
                    _binaryPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
                case LogType.NONBINARY:
                    _nonBinaryPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
                case LogType.RESULTS:
                    _resultsPersisters = new Dictionary<string, ILoggingPersister>();
                    foreach (var p in _loggingIDs)
                    {
                        _resultsPersisters[p] = _loggingPersisterFactory.GetPersister(t, p);
                        ((IResultsPersister)_resultsPersisters[p]).PartitionID = p;
                    }

                    break;
                case LogType.CURSOR:
                    _cursorPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
                case LogType.SUMMING:
                    _summingPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
                case LogType.IMAGE2D:
                    _image2DPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
                case LogType.IMAGE3D:
                    _image3DPersister = _loggingPersisterFactory.GetPersister(t);
                    break;
            }
        }

        #endregion

        #region Public Properties

        public bool BinaryLoggingOn
        {
            get { return _loggingBinary; }
            set
            {
                // Only the change from on to off closes the file. Setting the same value again
                // still re-runs registration and notifies listeners.
                if (_loggingBinary && !value)
                {
                    if (_binaryPersister != null)
                    {
                        _binaryPersister.CloseFile();
                    }
                }
                _loggingBinary = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// Accepts a path only when its directory exists and its last segment is not empty.
        /// Example: a path ending in a separator has an empty name and fails. Anything FileInfo
        /// rejects, such as null, an empty string or illegal characters, throws and is caught as
        /// false.
        /// </summary>
        public bool FileNameIsValid(string fileName)
        {
            try
            {
                var f = new FileInfo(fileName);
                return Directory.Exists(f.DirectoryName) && (f.Name.Length > 0);
            }
            catch
            {
                return false;
            }
        }

        public string BinaryFileName
        {
            get { return _binaryFileName; }
            set
            {
                // An unchanged, null or empty name is ignored without touching Status or
                // notifying.
                if (_binaryFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                // Status is reset so only this name's outcome is reported. An invalid name leaves
                // InvalidName, and the stored name is not replaced.
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_binaryPersister == null)
                {
                    SetPersister(LogType.BINARY);
                }
                // The name is taken only when it is valid and no run is in progress. In every case
                // listeners are told the name may have changed, so they can read Status.
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _binaryFileName = value;
                    // The persister is given the name with DATA_FILE_EXTENSION appended. Its
                    // result decides whether the name enters the recent list.
                    SetStatus(_binaryPersister.SetFileName(_binaryFileName + DATA_FILE_EXTENSION), _binaryFileName + DATA_FILE_EXTENSION);
                    ManageRecentFileList(_binaryFileName);
                    _binaryPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        public bool NonBinaryLoggingOn
        {
            get { return _loggingNonBinary; }
            set
            {
                // Unlike BinaryLoggingOn, turning this off does not close the non-binary file.
                _loggingNonBinary = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string NonBinaryFileName
        {
            get { return _nonBinaryFileName; }
            set
            {
                if (_nonBinaryFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_nonBinaryPersister == null)
                {
                    SetPersister(LogType.NONBINARY);
                }
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _nonBinaryFileName = value;
                    SetStatus(_nonBinaryPersister.SetFileName(_nonBinaryFileName), _nonBinaryFileName);
                    ManageRecentFileList(_nonBinaryFileName);
                    _nonBinaryPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        public bool ResultsLoggingOn
        {
            get { return _loggingResults; }
            set
            {
                if (_loggingResults && !value)
                {
                    if (_resultsPersisters != null && _resultsPersisters.Count > 0)
                    {
                        foreach (var persister in _resultsPersisters.Values)
                        {
                            persister.CloseFile();
                        }
                        // Turning results off also unselects every logged partition. The loop runs
                        // over a copy of LoggingPartitions.
                        var parts = new List<string>(_partitionLogger.LoggingPartitions);
                        foreach (var p in parts)
                        {
                            _partitionLogger.LogPartition(p, false);
                        }
                    }
                }
                _loggingResults = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string ResultsFileName
        {
            get { return _resultsFileName; }
            set
            {
                // Unlike the other name setters, an unchanged value is applied again.
                // PartitionLoggingChange relies on this to rebuild the per-partition persisters
                // under the current name.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_resultsPersisters == null)
                {
                    SetPersister(LogType.RESULTS);
                }
                // Captured before the assignment, so listeners are notified only when the name
                // actually changes.
                var changed = _resultsFileName != value;
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _resultsFileName = value;

                    // Applies the derived per-partition name to each persister and resets its
                    // count. The loop stops at the first partition that fails, and later
                    // partitions keep their previous names.
                    foreach (var key in _resultsPersisters.Keys)
                    {
                        var filename = _resultsFileName;
                        if (filename.EndsWith(".csv"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".csv"));
                        }
                        if (filename.EndsWith(".results"))
                        {
                            filename = filename.Substring(0, filename.LastIndexOf(".results"));
                        }
                        if (key != "FULL_FRAME")
                        {
                            filename = filename + "_" + _partitionManager.NameOf(_partitionManager.GetPartition(key));
                        }

                        SetStatus(_resultsPersisters[key].SetFileName(filename + RESULTS_FILE_EXTENSION), filename + RESULTS_FILE_EXTENSION);
                        _resultsPersisters[key].ResetCount();
                        if (Status != LogStatus.OK)
                        {
                            break;
                        }
                    }
                    ManageRecentFileList(_resultsFileName);
                }
                if (changed)
                {
                    _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
                }
            }
        }

        public bool CursorLoggingOn
        {
            get { return _loggingCursor; }
            set
            {
                if (_loggingCursor && !value)
                {
                    if (_cursorPersister != null)
                    {
                        _cursorPersister.CloseFile();
                    }
                }
                _loggingCursor = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string CursorFileName
        {

            get { return _cursorFileName; }
            set
            {
                if (_cursorFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                // For a DemoCamera application the cursor name is ignored entirely: Status is
                // unchanged and no notification is sent.
                var appType = _applicationInfo.ApplicationType;
                if (appType == ApplicationTypes.DemoCamera)
                {
                    return; // Can't write out DemoCamera data
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_cursorPersister == null)
                {
                    SetPersister(LogType.CURSOR);
                }
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _cursorFileName = value;
                    // CURSOR_FILE_EXTENSION is appended only for the persister, so CursorFileName
                    // still returns the bare name.
                    SetStatus(_cursorPersister.SetFileName(_cursorFileName + CURSOR_FILE_EXTENSION), _cursorFileName + CURSOR_FILE_EXTENSION);
                    ManageRecentFileList(_cursorFileName);
                    _cursorPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        public bool SummingLoggingOn
        {
            get { return _loggingSums; }
            set
            {
                if (_loggingSums && !value)
                {
                    if (_summingPersister != null)
                    {
                        _summingPersister.CloseFile();
                    }
                }
                _loggingSums = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string SummingFileName
        {

            get { return _sumsFileName; }
            set
            {
                if (_sumsFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_summingPersister == null)
                {
                    SetPersister(LogType.SUMMING);
                }
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _sumsFileName = value;
                    // SUM_FILE_EXTENSION is appended only for the persister, so SummingFileName
                    // still returns the bare name.
                    SetStatus(_summingPersister.SetFileName(_sumsFileName + SUM_FILE_EXTENSION), _sumsFileName + SUM_FILE_EXTENSION);
                    ManageRecentFileList(_sumsFileName);
                    _summingPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        public bool Image2DLoggingOn
        {
            get { return _loggingImage2D; }
            set
            {
                // Turning 2D logging off does not close its file.
                _loggingImage2D = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string Image2DFileName
        {
            get { return _image2DFileName; }
            set
            {
                if (_image2DFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_image2DPersister == null)
                {
                    SetPersister(LogType.IMAGE2D);
                }
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _image2DFileName = value;
                    // Image names go to the persister exactly as given, with no extension added.
                    SetStatus(_image2DPersister.SetFileName(_image2DFileName), _image2DFileName);
                    ManageRecentFileList(_image2DFileName);
                    _image2DPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        public bool Image3DLoggingOn
        {
            get { return _loggingImage3D; }
            set
            {
                // Turning 3D logging off does not close its file.
                _loggingImage3D = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string Image3DFileName
        {
            get { return _image3DFileName; }
            set
            {
                if (_image3DFileName == value || value == null || value == string.Empty)
                {
                    return;
                }
                Status = LogStatus.OK;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.InvalidName;
                }
                if (_image3DPersister == null)
                {
                    SetPersister(LogType.IMAGE3D);
                }
                if (Status == LogStatus.OK && !_dsRan)
                {
                    _image3DFileName = value;
                    SetStatus(_image3DPersister.SetFileName(_image3DFileName), _image3DFileName);
                    ManageRecentFileList(_image3DFileName);
                    _image3DPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Set by SetStatus to the file involved in the latest failure, or empty after a successful
        /// call.
        /// </summary>
        public string ErrorFileName { get; private set; }

        public LogStatus Status { get; private set; }

        /// <summary>
        /// The log kind Status refers to, set during file initialization and by CheckStatus.
        /// </summary>
        public LogType Type { get; private set; }

        public LogFileAccessMode ExistingLogFileAccessMode
        {
            get { return _existingLogFileAccessMode; }
            set
            {
                if (value == _existingLogFileAccessMode)
                {
                    return;
                }
                _existingLogFileAccessMode = value;
                // Any mode other than AlwaysCreateNew releases a frame thread blocked after an
                // error. It also asks the start/stop monitor to report its status again, so the
                // running state is re-evaluated under the new mode.
                if (_existingLogFileAccessMode != LogFileAccessMode.AlwaysCreateNew)
                {
                    _allowReceive.Set();
                    _sourceStartStopMonitor.EventRefresh(_sourceStartStopRouter);
                }
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// Set when a matching-data mode was chosen automatically at run start. The stop paths then
        /// return the mode to AlwaysCreateNew.
        /// </summary>
        public bool ResetExistingLogFileAccessMode { get; set; }

        /// <summary>
        /// Stops accepting frames and releases any blocked ReceiveFrame. The data source itself is
        /// stopped only when a run was in progress and the value is true.
        /// </summary>
        public bool IssueStop
        {
            set
            {
                var restartNecessary = _running;
                _running = false;

                _allowReceive.Set();

                if (ResetExistingLogFileAccessMode)
                {
                    ExistingLogFileAccessMode = LogFileAccessMode.AlwaysCreateNew;
                }
                if (restartNecessary && value)
                {
                    _sourceStartStop.Stop();
                }
            }
        }

        /// <summary>
        /// Releases a frame thread waiting in ReceiveFrame after a logging error.
        /// </summary>
        public void AllowReceive()
        {
            _allowReceive.Set();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The list is immutable, so callers can read it without locking while ManageRecentFileList
        /// replaces it.
        /// </summary>
        public IReadOnlyList<string> LogFileList
        {
            get { return _recentLogFiles; }
        }

        #endregion

        #region IFrameComputer methods

        public FrameComputingPriority ComputingPriority
        {
            get { return FrameComputingPriority.FRAME; }
        }

        /// <summary>
        /// Entered on the data source's frame thread. Nothing happens unless logging is on and a
        /// run is in progress.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            if (!_logging || !_running)
            {
                return;
            }
            lock (this)
            {
                // When an enabled kind has no name, the error is raised once and this thread
                // waits, while holding the lock, until _allowReceive is set again.
                CheckStatus();
                if (Status != LogStatus.OK)
                {
                    FireLoggingError();
                    _allowReceive.WaitOne();
                }
            }
            // Stored for ProcessingFinished. The wait holds the frame thread until
            // SourceStatusChanged has finished initializing this run's files.
            _currentFrame = frame;
            _filesInitialized.WaitOne();
        }

        /// <summary>
        /// Intentionally empty, because writing happens in ProcessingFinished rather than here.
        /// </summary>
        public void ComputeFrame()
        {
        }

        #endregion

        #region ISupportServerChange Members

        /// <summary>
        /// Adds a name to the recent list after an OK, FileClosed or InvalidName status. Any
        /// existing copy is moved to the front, and the oldest entry is dropped past ten. Example:
        /// [a,b,c] plus b gives [b,a,c]. The list is saved under the same key the constructor
        /// reads.
        /// </summary>
        private void ManageRecentFileList(string name)
        {
            if (Status != LogStatus.OK && Status != LogStatus.FileClosed && Status != LogStatus.InvalidName)
            {
                return;
            }
            lock (_recentFilesLock)
            {
                _recentLogFiles = _recentLogFiles.Remove(name);
                _recentLogFiles = _recentLogFiles.Insert(0, name);
                while (_recentLogFiles.Count > 10)
                {
                    _recentLogFiles = _recentLogFiles.RemoveAt(_recentLogFiles.Count - 1);
                }
                if (_settingsHelper != null)
                {
                    _settingsHelper.WriteStringList("Recent_LogFileList", _recentLogFiles.ToList());
                }
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as ILoggerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ILoggerChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Throws for any callback that is not an ILoggerChange. Otherwise it sends the current
            // state at once through LoggingChanged.
            if (!(callback is ILoggerChange cb))
            {
                throw new InvalidOperationException("Expected an ILoggerChange here");
            }
            cb.LoggingChanged(this);
        }




        #endregion
    }
}
