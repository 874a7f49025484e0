/*
 * Logs each processed frame to up to seven kinds of output: binary data, non-binary, per-partition
 * results, cursor, sums, 2D images and 3D images. Each kind has its own ILoggingPersister, built
 * by the factory the first time its file name is set. Turning any kind on registers the logger as
 * a frame computer and subscribes it to source start/stop events, and turning all of them off
 * undoes both. When the source starts, every enabled file is initialized and _filesInitialized is
 * set; ReceiveFrame then keeps the latest frame, and ProcessingFinished writes it through every
 * enabled persister. All kinds share one Status and ErrorFileName, and after an error ReceiveFrame
 * raises LoggingError and blocks on _allowReceive until a stop, an overwrite or AllowReceive
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Application;
using Fenreria.Interfaces.ApplicationManager;
using Fenreria.Interfaces.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;
using EvsaLix.Configuration;

namespace Fenreria.Logger
{
    public class Logger : ILogger, ISupportServerChange, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey
    {
        /// <summary>
        /// These extensions are appended to the base names of the binary, sums, results and cursor
        /// files; image and non-binary file names are passed to their persisters exactly as given.
        /// </summary>
        public const string DATA_FILE_EXTENSION = ".binary.bgData";
        public const string SUM_FILE_EXTENSION = ".sums.csv";
        public const string RESULTS_FILE_EXTENSION = ".results.csv";
        public const string CURSOR_FILE_EXTENSION = ".cursor.csv";

        // Binary Files
        private ILoggingPersister _binaryPersister;
        /// <summary>
        /// Each _loggingX flag says whether that output kind is on; changing it through its
        /// property also recomputes _logging and the frame-computer registration.
        /// </summary>
        private bool _loggingBinary;
        /// <summary>
        /// Base name without extension; DATA_FILE_EXTENSION is appended whenever it is handed to
        /// the persister or used as an error file name.
        /// </summary>
        private string _binaryFileName;

        // NonBinary
        private ILoggingPersister _nonBinaryPersister;
        private bool _loggingNonBinary;
        private string _nonBinaryFileName;

        // Results
        private Dictionary<string, ILoggingPersister> _resultsPersisters;
        private bool _loggingResults;
        private string _resultsFileName;

        // Cursor
        private ILoggingPersister _cursorPersister;
        private bool _loggingCursor;
        private string _cursorFileName;

        // Sums
        private ILoggingPersister _summingPersister;
        private bool _loggingSums;
        private string _sumsFileName;

        // Image2D
        private ILoggingPersister _image2DPersister;
        private bool _loggingImage2D;
        private string _image2DFileName;

        // Image3D
        private ILoggingPersister _image3DPersister;
        private bool _loggingImage3D;
        private string _image3DFileName;

        private readonly IManageFrameComputers _frameComputerManager;
        private readonly ISourceStartStop _sourceStartStop;
        /// <summary>
        /// True when at least one output kind is on; ReceiveFrame ignores frames while it is false.
        /// </summary>
        private bool _logging;
        /// <summary>
        /// Gate that ReceiveFrame waits on after a logging error; FireLoggingError resets it, while
        /// AllowReceive, IssueStop, turning Overwrite on and a source stop set it.
        /// </summary>
        private readonly ManualResetEvent _allowReceive;
        /// <summary>
        /// Reset when the source starts and set once every enabled file has been initialized, or
        /// when the source stops, so frames are not handed on before files are open.
        /// </summary>
        private readonly ManualResetEvent _filesInitialized;
        private readonly ServerChangeCollection<ILoggerChange> _callbackImp;
        private readonly ILoggingPersisterFactory _loggingPersisterFactory;
        /// <summary>
        /// Limits LoggingError to one notification per run; it is cleared when the source starts
        /// running.
        /// </summary>
        private bool _loggingErrorFired;
        private bool _overwrite;
        /// <summary>
        /// Latest frame stored by ReceiveFrame and written out by ProcessingFinished; only the most
        /// recent frame is kept.
        /// </summary>
        private IFrame _currentFrame;
        private readonly IPersistentUpdate _beamGage;
        /// <summary>
        /// Mirrors whether the data source is running; frames are accepted and written only while
        /// it is true.
        /// </summary>
        private bool _running;
        private bool _registeredAsFrameComputer;
        private readonly SourceStartStopMonitorChangeRouter _sourceStartStopRouter;
        /// <summary>
        /// Immutable list that is replaced under _recentFilesLock, so readers of LogFileList always
        /// get a complete snapshot.
        /// </summary>
        private ImmutableList<string> _recentLogFiles;
        private readonly object _recentFilesLock;
        private readonly ISettingsHelper _settingsHelper;
        private readonly ILoggerSubscription _lSubscription;
        /// <summary>
        /// Set when the source starts running. While it is true the file name setters keep the
        /// current names, so names cannot change in the middle of a run.
        /// </summary>
        private bool _dsRan;

        /// <summary>
        /// Partition ids that get a results persister each; SetPersister reads it when it builds
        /// the results dictionary.
        /// </summary>
        private List<string> _loggingIDs;
        private readonly IPartitionManager _partitionManager;
        private readonly IPartitionLogger _partitionLogger;
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISourceStartStopMonitor _sourceStartStopMonitor;

        public string UniqueKey { get; }

        /// <summary>
        /// Rebuilds the partition id list from the partition logger and discards the results
        /// persisters. Reassigning ResultsFileName to its own value works because that setter has
        /// no equality check, so it rebuilds and renames one persister per id; if no results name
        /// is set yet, they are rebuilt later when one is.
        /// </summary>
        private void PartitionLoggingChange(object sender)
        {
            var partLogger = sender as IPartitionLogger;
            if (partLogger == null)
            {
                throw new InvalidOperationException("Expecting a IPartitionLogger here");
            }
            _loggingIDs = new List<string>();
            foreach (var id in partLogger.LoggingPartitions)
            {
                _loggingIDs.Add(id);
            }
            // Example: with no partition selected and one partition in total, the list becomes
            // just the master id, so results still go to a single file.
            if (_loggingIDs.Count == 0 && _partitionManager.NumPartitions == 1)
            {
                // for now assume we have just master partition...
                _loggingIDs.Add(MasterFrameName.master.ToString());
            }
            // Need to blow away existing results persisters so that new ones get
            // build on next run
            _resultsPersisters = null;
            // recalc res results file name
            ResultsFileName = _resultsFileName;
        }

        // called when all frame computers have run...
        private void ProcessingFinished(object sender)
        {
            // Nothing is written unless the source is running and ReceiveFrame has stored a frame.
            if (!_running || _currentFrame == null)
            {
                return;
            }
            // Handle proper running on throttled source
            var binary = _loggingBinary;
            var nonBinary = _loggingNonBinary;
            var results = _loggingResults;
            var cursor = _loggingCursor;
            var summing = _loggingSums;
            var image2D = _loggingImage2D;
            var image3D = _loggingImage3D;
            // Once a persister has reported an error, the status stays bad for the rest of the run
            // and no more frames are written.
            if (Status != LogStatus.Ok)
            {
                return;
            }
            // No output kind is on, so there is nothing to hand to the subscription.
            if (!(binary || nonBinary || results || cursor || summing || image2D || image3D))
            {
                return;
            }

            // The lambda captures the local copies, so it uses the flag values read above even if
            // a property changes them before LogIfEnabled runs it. Outputs are written in a fixed
            // order: binary, sums, results, cursor, 2D image, 3D image, non-binary.
            _lSubscription.LogIfEnabled(() =>
                                        {
                                            if (binary)
                                            {
                                                // Only the binary and sums persisters are given the
                                                // frame itself; the others get null or a frame
                                                // count.
                                                var status =
                                                    _binaryPersister.WriteFrame(_currentFrame);
                                                SetStatus(status, _binaryFileName + DATA_FILE_EXTENSION);
                                            }
                                            if (summing)
                                            {
                                                SetStatus(_summingPersister
                                                          .WriteFrame(_currentFrame),
                                                          _sumsFileName + SUM_FILE_EXTENSION);
                                            }
                                            if (results)
                                            {
                                                // The status check runs before each partition. Its
                                                // return leaves the whole lambda, so after a results
                                                // error the cursor, image and non-binary outputs are
                                                // also skipped for this frame.
                                                foreach (var key in _resultsPersisters.Keys)
                                                {
                                                    if (Status != LogStatus.Ok)
                                                    {
                                                        return;
                                                    }
                                                    // The name is only used for error reporting.
                                                    // Example: "run.results.csv" loses ".csv" and then
                                                    // ".results", giving "run"; a non-master partition
                                                    // named "P2" gives "run_P2", and the extension makes
                                                    // it "run_P2.results.csv".
                                                    var name = ResultsFileName;
                                                    if (name.EndsWith(".csv"))
                                                    {
                                                        name = name.Substring(0, name.LastIndexOf(".csv"));
                                                    }
                                                    if (name.EndsWith(".results"))
                                                    {
                                                        name = name.Substring(0, name.LastIndexOf(".results"));
                                                    }
                                                    // if for other partitions, get the partition name

                                                    if (key != MasterFrameName.master.ToString())
                                                    {
                                                        // Partition ids are looked up only for non-master
                                                        // keys; the master file keeps the plain base name.
                                                        var partition = _partitionManager.GetPartition(key);
                                                        var partitionName = _partitionManager.NameOf(partition);
                                                        name += "_" + partitionName;
                                                    }
                                                    SetStatus(_resultsPersisters[key]
                                                              .WriteFrame(null),
                                                              name + RESULTS_FILE_EXTENSION);
                                                }
                                            }
                                            if (cursor)
                                            {
                                                SetStatus(_cursorPersister.WriteFrame(null),
                                                          _cursorFileName + CURSOR_FILE_EXTENSION);
                                            }
                                            if (image2D)
                                            {
                                                // In frame-count-limited mode the image persisters
                                                // receive the subscription's frame count instead of
                                                // null.
                                                if (_lSubscription.LogMode == LogSubscriptionModes.FrameCountLimited)
                                                {
                                                    SetStatus(_image2DPersister.WriteFrame(_lSubscription.NumFrames),
                                                              _image2DFileName);
                                                }
                                                else
                                                {
                                                    SetStatus(_image2DPersister.WriteFrame(null), _image2DFileName);
                                                }
                                            }
                                            if (image3D)
                                            {
                                                if (_lSubscription.LogMode == LogSubscriptionModes.FrameCountLimited)
                                                {
                                                    SetStatus(_image3DPersister.WriteFrame(_lSubscription.NumFrames),
                                                              _image3DFileName);
                                                }
                                                else
                                                {
                                                    SetStatus(_image3DPersister.WriteFrame(null),
                                                              _image3DFileName);
                                                }
                                            }
                                            if (nonBinary)
                                            {
                                                SetStatus(_nonBinaryPersister.WriteFrame(null),
                                                    _nonBinaryFileName);
                                            }
                                        });
        }

        /// <summary>
        /// Turning binary logging off closes its file first, then updates the registration and
        /// tells every callback.
        /// </summary>
        public bool BinaryLoggingOn
        {
            get => _loggingBinary;

            set
            {
                // The file is closed only on a true-to-false change; the persister may still be
                // null if no name was ever set.
                if (_loggingBinary && !value)
                {
                    _binaryPersister?.CloseFile();
                }
                _loggingBinary = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        private void InitFile(ILoggingPersister persister, IDictionary<string, object> header, string fileName)
        {
            // Once an earlier file has left an error status, later files are not initialized, so
            // that error and its file name are kept.
            if (Status != LogStatus.Ok || persister == null)
            {
                return;
            }

            // Only the binary file gets a header, the persistent state read at source start;
            // _overwrite is passed on so the persister can replace an existing file.
            SetStatus(persister.InitializeFile(header, _overwrite), fileName);
        }

        /// <summary>
        /// A name is accepted only if its directory already exists and the file part is non-empty.
        /// </summary>
        public bool FileNameIsValid(string fileName)
        {
            try
            {
                // FileInfo throws on malformed paths, and the catch turns that into false rather
                // than letting it reach a property setter.
                var fi = new System.IO.FileInfo(fileName);

                // Example: "out\run" is valid only if the folder "out" exists; a path ending in a
                // separator has an empty Name and is rejected.
                return (System.IO.Directory.Exists(fi.DirectoryName) && fi.Name.Length > 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Setting a name resets Status, validates the name, makes sure a persister exists and
        /// passes it the name with DATA_FILE_EXTENSION appended; the name is stored only when it is
        /// valid and no run is in progress.
        /// </summary>
        public string BinaryFileName
        {
            get => _binaryFileName;

            set
            {
                // A repeated, null or empty name is ignored without notifying callbacks.
                if (_binaryFileName == value || value == null || value == string.Empty)
                {
                    return;
                }

                // Status starts fresh here, so a new name clears an error left by any output kind.
                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                // The persister is created even for a bad name, so later accesses in this setter
                // never hit null.
                if (_binaryPersister == null)
                {
                    SetPersister(LogType.BINARY);
                }
                // A bad name or an active run leaves the old name in place, but callbacks are
                // still notified below.
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _binaryFileName = value;
                    SetStatus(_binaryPersister.SetFileName(_binaryFileName + DATA_FILE_EXTENSION),
                              _binaryFileName + DATA_FILE_EXTENSION);
                    ManageRecentFileList(_binaryFileName);
                    _binaryPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Unlike the binary flag, turning non-binary logging off does not close a file.
        /// </summary>
        public bool NonBinaryLoggingOn
        {
            get => _loggingNonBinary;

            set
            {
                _loggingNonBinary = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string NonBinaryFileName
        {
            get => _nonBinaryFileName;

            set
            {
                if (_nonBinaryFileName == value || value == null || value == string.Empty)
                {
                    return;
                }

                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                if (_nonBinaryPersister == null)
                {
                    SetPersister(LogType.NONBINARY);
                }
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _nonBinaryFileName = value;
                    // The non-binary name is given to the persister unchanged, without an added
                    // extension.
                    SetStatus(_nonBinaryPersister.SetFileName(_nonBinaryFileName),
                        _nonBinaryFileName);
                    ManageRecentFileList(_nonBinaryFileName);
                    _nonBinaryPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Turning results logging off closes every partition's results file and also turns off
        /// logging for every partition in the partition logger.
        /// </summary>
        public bool ResultsLoggingOn
        {
            get => _loggingResults;

            set
            {
                if (_loggingResults && !value && _resultsPersisters != null && _resultsPersisters.Count > 0)
                {
                    foreach(var persister in _resultsPersisters.Values) { persister.CloseFile(); }
                    // Also reset partitionlogger...
                    var loggedPartitions = new List<string>(_partitionLogger.LoggingPartitions);
                    // The ids are copied first so the loop does not enumerate LoggingPartitions
                    // while LogPartition calls run.
                    foreach (var id in loggedPartitions)
                    {
                        _partitionLogger.LogPartition(id, false);
                    }

                }
                _loggingResults = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// Unlike the other name setters, this one has no equality check, so assigning the current
        /// name rebuilds the file names of all results persisters; callbacks are notified only when
        /// the name actually changes.
        /// </summary>
        public string ResultsFileName
        {
            get => _resultsFileName;

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                // Null after a partition change; the rebuild creates one persister per id in
                // _loggingIDs, and an empty id list leaves no results files at all.
                if (_resultsPersisters == null)
                {
                    SetPersister(LogType.ResultsLogPath);
                }

                // Compared before the assignment below, because afterwards the old and new names
                // would always match.
                var fireEvent = _resultsFileName != value;
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _resultsFileName = value;
                    // Each partition gets the base name with any ".csv" and ".results" stripped,
                    // plus "_" and the partition name for non-master keys, then
                    // RESULTS_FILE_EXTENSION.
                    foreach (var key in _resultsPersisters.Keys)
                    {
                        var name = _resultsFileName;
                        if (name.EndsWith(".csv"))
                        {
                            name = name.Substring(0, name.LastIndexOf(".csv"));
                        }
                        if (name.EndsWith(".results"))
                        {
                            name = name.Substring(0, name.LastIndexOf(".results"));
                        }

                        if (key != MasterFrameName.master.ToString())
                        {
                            var partition = _partitionManager.GetPartition(key);
                            var partitionName = _partitionManager.NameOf(partition);
                            name += "_" + partitionName;
                        }
                        SetStatus(_resultsPersisters[key].SetFileName(name + RESULTS_FILE_EXTENSION),
                            name + RESULTS_FILE_EXTENSION);
                        _resultsPersisters[key].ResetCount();
                        // The first persister that rejects its name stops the loop, so Status and
                        // ErrorFileName describe that file.
                        if (Status != LogStatus.Ok)
                        {
                            break;
                        }
                    }
                    // The list records the name as the user gave it, not the per-partition names.
                    ManageRecentFileList(_resultsFileName);
                }
                if (fireEvent)
                {
                    _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
                }
            }
        }

        /// <summary>
        /// Turning cursor logging off closes its file if a persister exists, then updates the
        /// registration and tells every callback.
        /// </summary>
        public bool CursorLoggingOn
        {
            get => _loggingCursor;

            set
            {
                if (_loggingCursor && !value)
                {
                    _cursorPersister?.CloseFile();
                }
                _loggingCursor = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// Cursor names are appended with CURSOR_FILE_EXTENSION and are otherwise handled like the
        /// binary name.
        /// </summary>
        public string CursorFileName
        {
            get => _cursorFileName;

            set
            {
                if (_cursorFileName == value || value == null || value == string.Empty)
                {
                    return;
                }

                // For these application types the name is ignored entirely: Status is not touched
                // and no callback is notified.
                var appType = _applicationInfo.ApplicationType;
                if (appType == ApplicationTypes.XY_Profiler ||
                    appType == ApplicationTypes.BigBeam ||
                    appType == ApplicationTypes.MPD)
                {
                    return;
                }

                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                if (_cursorPersister == null)
                {
                    SetPersister(LogType.CursorLogPath);
                }
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _cursorFileName = value;
                    SetStatus(_cursorPersister.SetFileName(_cursorFileName + CURSOR_FILE_EXTENSION),
                        _cursorFileName + CURSOR_FILE_EXTENSION);
                    ManageRecentFileList(_cursorFileName);
                    _cursorPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Turning sums logging off closes its file if a persister exists.
        /// </summary>
        public bool SummingLoggingOn
        {
            get => _loggingSums;

            set
            {
                if (_loggingSums && !value)
                {
                    _summingPersister?.CloseFile();
                }
                _loggingSums = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        public string SummingFileName
        {
            get => _sumsFileName;

            set
            {
                if (_sumsFileName == value || value == null || value == string.Empty)
                {
                    return;
                }

                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                if (_summingPersister == null)
                {
                    SetPersister(LogType.SUMMING);
                }
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _sumsFileName = value;
                    SetStatus(_summingPersister.SetFileName(_sumsFileName + SUM_FILE_EXTENSION),
                        _sumsFileName + SUM_FILE_EXTENSION);
                    ManageRecentFileList(_sumsFileName);
                    _summingPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Turning 2D image logging off does not close a file; it only updates the registration and
        /// notifies callbacks.
        /// </summary>
        public bool Image2DLoggingOn
        {
            get => _loggingImage2D;

            set
            {
                _loggingImage2D = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// The 2D image name is given to the persister unchanged, without an added extension.
        /// </summary>
        public string Image2DFileName
        {
            get => _image2DFileName;

            set
            {
                if (_image2DFileName == value || value == null || value == string.Empty)
                {
                    return;
                }


                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                if (_image2DPersister == null)
                {
                    SetPersister(LogType.Image2DLogPath);
                }
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _image2DFileName = value;
                    SetStatus(_image2DPersister.SetFileName(_image2DFileName),
                              _image2DFileName);
                    ManageRecentFileList(_image2DFileName);
                    _image2DPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Turning 3D image logging off does not close a file; it only updates the registration and
        /// notifies callbacks.
        /// </summary>
        public bool Image3DLoggingOn
        {
            get => _loggingImage3D;

            set
            {
                _loggingImage3D = value;
                ManageFrameComputing();
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// The 3D image name is given to the persister unchanged, without an added extension.
        /// </summary>
        public string Image3DFileName
        {
            get => _image3DFileName;

            set
            {
                if (_image3DFileName == value || value == null || value == string.Empty)
                {
                    return;
                }

                Status = LogStatus.Ok;
                if (!FileNameIsValid(value))
                {
                    Status = LogStatus.BadFileName;
                }
                if (_image3DPersister == null)
                {
                    SetPersister(LogType.Image3DLogPath);
                }
                if (Status == LogStatus.Ok && !_dsRan)
                {
                    _image3DFileName = value;
                    SetStatus(_image3DPersister.SetFileName(_image3DFileName),
                              _image3DFileName);
                    ManageRecentFileList(_image3DFileName);
                    _image3DPersister.ResetCount();
                }
                _callbackImp.CallAll(cb => cb.LoggingNameChanged(this));
            }
        }

        /// <summary>
        /// Name of the file, with extension, whose persister last set an error status; SetStatus
        /// writes it.
        /// </summary>
        public string ErrorFileName { get; private set; }

        /// <summary>
        /// Single status shared by all output kinds; a bad name or any persister error sets it.
        /// </summary>
        public LogStatus Status { get; private set; }

        /// <summary>
        /// Output kind being checked or initialized; CheckStatus leaves it on the kind that failed,
        /// and SourceStatusChanged sets it before each initialization.
        /// </summary>
        public LogType Type { get; private set; }

        /// <summary>
        /// Also decides whether FileExistsError counts as success in SetStatus.
        /// </summary>
        public bool Overwrite
        {
            get => _overwrite;

            set
            {
                if (_overwrite == value)
                {
                    return;
                }
                _overwrite = value;
                // Only turning overwrite on releases a blocked ReceiveFrame and requests a refresh
                // of the source state through the router; turning it off just stores the value.
                if (_overwrite)
                {
                    _allowReceive.Set();
                    _sourceStartStopMonitor.EventRefresh(_sourceStartStopRouter);
                }
                _callbackImp.CallAll(cb => cb.LoggingChanged(this));
            }
        }

        /// <summary>
        /// When true, a stop, either from IssueStop or from the source stopping, turns Overwrite
        /// off; the source-stop path also clears this flag.
        /// </summary>
        public bool ClearOverwrite { get; set; }
        /// <summary>
        /// Write-only: every assignment marks the logger as not running and releases a blocked
        /// ReceiveFrame, while the source itself is stopped only when the value is true and the
        /// logger was running.
        /// </summary>
        public bool IssueStop
        {
            set
            {
                var wasRunning = _running;
                _running = false;
                _allowReceive.Set();
                if (ClearOverwrite)
                {
                    Overwrite = false;
                }
                if (wasRunning && value)
                {
                    _sourceStartStop.Stop();
                }
            }
        }

        /// <summary>
        /// Releases a ReceiveFrame call that is waiting after a logging error.
        /// </summary>
        public void AllowReceive()
        {
            _allowReceive.Set();
        }

        /// <summary>
        /// Most recent first, at most ten entries.
        /// </summary>
        public IReadOnlyList<string> LogFileList => _recentLogFiles;

        /// <summary>
        /// Declares the RESULT computing priority to the frame computer manager.
        /// </summary>
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;

        /// <summary>
        /// Stores the frame for ProcessingFinished. It returns at once unless logging is on and the
        /// source is running. On a bad status it notifies callbacks once and blocks until released,
        /// then waits for file initialization to finish.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            if (!_logging || !_running)
            {
                return;
            }
            lock (this)
            {
                // Checks that every enabled output kind has a name; a missing name turns Status
                // into InvalidName here.
                CheckStatus();
                if (Status != LogStatus.Ok)
                {
                    FireLoggingError();
                    // FireLoggingError has just reset the gate, so this blocks until a stop,
                    // AllowReceive or turning Overwrite on sets it again.
                    _allowReceive.WaitOne();
                }
            }

            // The frame is stored even after an error release; ProcessingFinished checks Status
            // before it writes anything.
            _currentFrame = frame;

            _filesInitialized.WaitOne(); // make sure files are ready to go
        }

        /// <summary>
        /// Intentionally empty: frames are stored in ReceiveFrame and written in
        /// ProcessingFinished.
        /// </summary>
        public void ComputeFrame()
        {
        }

        /// <summary>
        /// Keeps the frame-computer registration and the start/stop subscription in line with
        /// whether any output kind is on; failing to add or remove the subscription throws.
        /// </summary>
        private void ManageFrameComputing()
        {
            _logging = _loggingResults || _loggingCursor || _loggingImage2D || _loggingImage3D || _loggingBinary ||
                       _loggingNonBinary || _loggingSums;

            if (!_logging)
            {
                // Unregistering only happens if an earlier call registered, so repeated
                // off-switches are harmless.
                if (_registeredAsFrameComputer)
                {
                    _frameComputerManager.RemoveFrameComputer(this);
                    if (!_sourceStartStopMonitor.RemoveCallback(_sourceStartStopRouter))
                    {
                        throw new InvalidOperationException("Logger unable to unregister from source Start/Stop events");
                    }
                }
                _registeredAsFrameComputer = false;
                // With every output off, a later start is treated as a fresh run and file names
                // can change again.
                _dsRan = false;
            }
            else if (!_registeredAsFrameComputer)
            {
                _frameComputerManager.AddFrameComputer(this);
                // The logger is not treated as running until a source status change reports
                // Running.
                _running = false;
                if (!_sourceStartStopMonitor.AddCallback(_sourceStartStopRouter))
                {
                    throw new InvalidOperationException("Logger unable to register for source Start/Stop events");
                }
                _registeredAsFrameComputer = true;
                // Requests the current source state through the router right after subscribing, so
                // the running state does not have to wait for the next start or stop.
                _sourceStartStopMonitor.EventRefresh(_sourceStartStopRouter);
            }
        }

        // Check the validity of all needed data upon entrance to Receive
        // This routine also marks which LogType (data type) is in error.
        private void CheckStatus()
        {
            if (Status != LogStatus.Ok)
            {
                return;
            }
            // Assumes failure until the loop finishes. Example: with results on and no results
            // name, the loop stops on ResultsLogPath, leaving Status InvalidName and Type
            // ResultsLogPath.
            Status = LogStatus.InvalidName;
            // Empty names are only an error for kinds that are switched on; Type is left on the
            // last value visited when all pass.
            foreach (LogType val in Enum.GetValues(typeof(LogType)))
            {
                Type = val;
                if (InvalidName(val))
                {
                    switch (val)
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
                        case LogType.ResultsLogPath:
                            if (_loggingResults)
                            {
                                return;
                            }
                            break;
                        case LogType.CursorLogPath:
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
                        case LogType.Image2DLogPath:
                            if (_loggingImage2D)
                            {
                                return;
                            }
                            break;
                        case LogType.Image3DLogPath:
                            if (_loggingImage3D)
                            {
                                return;
                            }
                            break;
                    }
                }
            }
            // Reached only when no enabled kind lacks a name.
            Status = LogStatus.Ok;
        }

        /// <summary>
        /// Sends LoggingError at most once until the next source start, and closes the receive gate
        /// so ReceiveFrame blocks.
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
            // The gate is reset only on the first error of a run; later calls return early and
            // leave the gate as it is.
            _loggingErrorFired = true;
            _allowReceive.Reset();
            _callbackImp.CallAll(cb => cb.LoggingError(this));
        }

        /// <summary>
        /// True when the file name for the given kind is null or empty; values outside the seven
        /// kinds count as valid.
        /// </summary>
        private bool InvalidName(LogType logType)
        {
            switch (logType)
            {
                case LogType.BINARY:
                    return string.IsNullOrEmpty(_binaryFileName);

                case LogType.NONBINARY:
                    return string.IsNullOrEmpty(_nonBinaryFileName);

                case LogType.ResultsLogPath:
                    return string.IsNullOrEmpty(_resultsFileName);

                case LogType.CursorLogPath:
                    return string.IsNullOrEmpty(_cursorFileName);

                case LogType.SUMMING:
                    return string.IsNullOrEmpty(_sumsFileName);

                case LogType.Image2DLogPath:
                    return string.IsNullOrEmpty(_image2DFileName);

                case LogType.Image3DLogPath:
                    return string.IsNullOrEmpty(_image3DFileName);

            }
            return false;
        }

        /// <summary>
        /// Handles a source start or stop; the sender must be the start/stop monitor, otherwise it
        /// throws.
        /// </summary>
        private void SourceStatusChanged(Object sender)
        {
            var m = sender as ISourceStartStopMonitor;
            if (m == null)
            {
                throw new InvalidOperationException("Expected an ISourceStartStopMonitor here");
            }
            _running = (m.Status == DataSourceStatus.Running);

            if (!_running)
            {
                // A one-time overwrite request ends with the run, and the request flag is cleared
                // as well.
                if (ClearOverwrite)
                {
                    Overwrite = false;
                    ClearOverwrite = false;
                }
                // In case we were in error blocking stop GUI from issuing a run.
                // Ignore it because the source is now stopped
                _allowReceive.Set();
                // Set so that no ReceiveFrame call stays blocked waiting for initialization after
                // the source has stopped.
                _filesInitialized.Set();

                // If no run happened since logging was turned on, the enabled outputs are kept for
                // the next start.
                if (!_dsRan)
                {
                    return;
                }

                // After a completed run every output kind is switched off; each setter closes
                // files where it does so, and the last one unregisters the logger through
                // ManageFrameComputing.
                _dsRan = false;
                BinaryLoggingOn = false;
                ResultsLoggingOn = false;
                SummingLoggingOn = false;
                CursorLoggingOn = false;
                Image2DLoggingOn = false;
                Image3DLoggingOn = false;
                NonBinaryLoggingOn = false;
            }
            else
            {
                // Marks the start of a run, which freezes the file names, blocks ReceiveFrame
                // until the files are ready, and clears the last run's error state.
                _dsRan = true;
                _filesInitialized.Reset();
                _loggingErrorFired = false;
                Status = LogStatus.Ok;
                // The binary, 2D image, 3D image and non-binary persisters have their counts reset
                // at each start, whether or not their kind is on.
                _binaryPersister?.ResetCount();
                if (_loggingBinary)
                {
                    Type = LogType.BINARY;
                    // The binary file is initialized with the current persistent state as its
                    // header; every other file gets a null header.
                    InitFile(_binaryPersister, _beamGage.GetState(), BinaryFileName + DATA_FILE_EXTENSION);
                }
                if (_loggingSums)
                {
                    Type = LogType.SUMMING;
                    InitFile(_summingPersister, null, SummingFileName + SUM_FILE_EXTENSION);
                }
                // Each partition's results file gets the same derived name as in the
                // ResultsFileName setter, for example "run_P2.results.csv" for a partition named
                // "P2".
                if (_loggingResults)
                {
                    Type = LogType.ResultsLogPath;
                    if (_resultsPersisters != null)
                    {
                        foreach (var key in _resultsPersisters.Keys)
                        {
                            var name = ResultsFileName;
                            if (name.EndsWith(".csv"))
                            {
                                name = name.Substring(0, name.LastIndexOf(".csv"));
                            }
                            if (name.EndsWith(".results"))
                            {
                                name = name.Substring(0, name.LastIndexOf(".results"));
                            }
                            // if for other partitions, get the partition name

                            if (key != MasterFrameName.master.ToString())
                            {
                                var partition = _partitionManager.GetPartition(key);
                                var partitionName = _partitionManager.NameOf(partition);
                                name += "_" + partitionName;
                            }

                            InitFile(_resultsPersisters[key], null, name + RESULTS_FILE_EXTENSION);
                        }
                    }
                }

                if (_loggingCursor)
                {
                    Type = LogType.CursorLogPath;
                    InitFile(_cursorPersister, null, _cursorFileName + CURSOR_FILE_EXTENSION);
                }

                _image2DPersister?.ResetCount();
                if (_loggingImage2D)
                {
                    Type = LogType.Image2DLogPath;
                    InitFile(_image2DPersister, null, _image2DFileName);
                }

                _image3DPersister?.ResetCount();
                if (_loggingImage3D)
                {
                    Type = LogType.Image3DLogPath;
                    InitFile(_image3DPersister, null, _image3DFileName);
                }

                _nonBinaryPersister?.ResetCount();
                if (_loggingNonBinary)
                {
                    Type = LogType.NONBINARY;
                    InitFile(_nonBinaryPersister, null, _nonBinaryFileName);
                }

                // Set even after an initialization error; ReceiveFrame then finds the bad status
                // and blocks on the error gate instead.
                _filesInitialized.Set();
            }
        }

        /// <summary>
        /// Turns a persister status into Status and records which file caused it. Every error case
        /// falls through to GOOD, which sets ErrorFileName whenever Status is not Ok. GOOD itself
        /// never resets Status, so an earlier error stays in force and is reported under this
        /// call's file name.
        /// </summary>
        private void SetStatus(PersisterStatus persisterStatus, string fileName)
        {
            // Cleared on every call, so it only names a file while the current Status is an error.
            ErrorFileName = string.Empty;
            switch (persisterStatus)
            {
                case PersisterStatus.AttributeError:
                case PersisterStatus.DimensionError:
                case PersisterStatus.FileCreationError:
                case PersisterStatus.MinimumError:
                case PersisterStatus.OpenError:
                case PersisterStatus.Unknown:
                case PersisterStatus.WriteError:
                    Status = LogStatus.Error;
                    // These seven persister errors all map to the general LogStatus.Error.
                    goto case PersisterStatus.GOOD;

                case PersisterStatus.FileMissing:
                    Status = LogStatus.FileDoesNotExist;
                    goto case PersisterStatus.GOOD;

                // An existing file is an error only while overwrite is off; with overwrite on it
                // counts as success.
                case PersisterStatus.FileExistsError:
                    if (_overwrite)
                    {
                        goto case PersisterStatus.GOOD;
                    }
                    Status = LogStatus.FileAlreadyExists;
                    goto case PersisterStatus.GOOD;

                case PersisterStatus.NotInitialized:
                    Status = LogStatus.InvalidName;
                    goto case PersisterStatus.GOOD;

                case PersisterStatus.ObjectNotSupported:
                    Status = LogStatus.NotSupported;
                    goto case PersisterStatus.GOOD;

                case PersisterStatus.READ_ONLY:
                    Status = LogStatus.ReadOnly;
                    goto case PersisterStatus.GOOD;

                case PersisterStatus.GOOD:
                    if (Status != LogStatus.Ok)
                    {
                        ErrorFileName = fileName;
                    }
                    break;

                default:
                    // A persister status with no mapping throws instead of being treated as
                    // success.
                    throw new InvalidOperationException("Un-handled PersisterStatus: " + persisterStatus);
            }
        }

        /// <summary>
        /// Asks the factory for the persister of the given kind. Only results persisters are
        /// created per partition, keyed and tagged with the partition id; the others are created
        /// with a null id.
        /// </summary>
        private void SetPersister(LogType t)
        {

            switch (t)
            {
                case LogType.BINARY:
                    _binaryPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
                case LogType.NONBINARY:
                    _nonBinaryPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
                case LogType.ResultsLogPath:
                    // A new dictionary replaces any old one, so persisters for partitions that are
                    // no longer listed are dropped.
                    _resultsPersisters = new Dictionary<string, ILoggingPersister>();
                    foreach (var id in _loggingIDs)
                    {
                        _resultsPersisters[id] = _loggingPersisterFactory.GetPersister(t, id);
                        // partially redundant...
                        ((IResultsPersister)_resultsPersisters[id]).PartitionID = id;
                    }
                    break;
                case LogType.CursorLogPath:
                    _cursorPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
                case LogType.SUMMING:
                    _summingPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
                case LogType.Image2DLogPath:
                    _image2DPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
                case LogType.Image3DLogPath:
                    _image3DPersister = _loggingPersisterFactory.GetPersister(t, null);
                    break;
            }
        }

        /// <summary>
        /// Moves the name to the front of the recent list, drops the oldest entries beyond ten and
        /// saves the list through the settings helper if there is one.
        /// </summary>
        private void ManageRecentFileList(string name)
        {
            // The list is updated only for Ok, FileAlreadyExists or BadFileName; any other error
            // leaves it unchanged.
            if (Status != LogStatus.Ok
                && Status != LogStatus.FileAlreadyExists
                && Status != LogStatus.BadFileName)
            {
                return;
            }
            lock (_recentFilesLock)
            {
                // Removing first keeps each name at most once. Example: re-adding the third entry
                // moves it to the front and the count stays the same.
                _recentLogFiles = _recentLogFiles.Remove(name);
                _recentLogFiles = _recentLogFiles.Insert(0, name);
                while (_recentLogFiles.Count > 10)
                {
                    _recentLogFiles = _recentLogFiles.RemoveAt(_recentLogFiles.Count - 1);
                }
                // The whole list is written under the "Recent_LogFileList" key after every change.
                _settingsHelper?.WriteStringList("Recent_LogFileList", _recentLogFiles.ToList());
            }
        }

        /// <summary>
        /// Callbacks that are not ILoggerChange are passed on as null, because the as cast yields
        /// null for them.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbackImp.AddCallback(callback as ILoggerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ILoggerChange);
        }

        /// <summary>
        /// Sends the current logging state to one callback only; any callback that is not an
        /// ILoggerChange throws.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as ILoggerChange;
            if (cb == null)
            {
                throw new InvalidOperationException("Expected an ILoggerChange here");
            }
            cb.LoggingChanged(this);
        }
    }
}
