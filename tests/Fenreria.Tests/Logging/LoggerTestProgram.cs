using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Tests.Logging
{
    /// <summary>
    /// The main program's trunk as the logger manager (035) is handed it: the application with its
    /// description, state and application log, a data source and a result engine (played by
    /// <see cref="TestSource"/> and <see cref="TestPartitions"/>), and the
    /// translator trunk with a power/energy translator that counts as it is.
    /// </summary>
    internal sealed class TestProgram : CoreLogicTrunk, IPersistentUpdate
    {
        public TestSource Source { get; } = new TestSource();

        public TestPartitions Partitions { get; } = new TestPartitions();

        public CoreLogicTrunk Translator { get; } = new CoreLogicTrunk();

        /// <summary>
        /// Builds the trunk the logger manager walks: data source, result engine and translator
        /// parts, plus application info, logger and serializer.
        /// </summary>
        public TestProgram(IAppLoggerFactory loggerFactory)
        {
            var dataSource = new CoreLogicTrunk();
            // One source serves all three data source interfaces, so starting it reaches a
            // listener whichever interface it subscribed through.
            dataSource.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), Source);
            dataSource.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), Source);
            dataSource.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), Source);
            var resultEngine = new CoreLogicTrunk();
            resultEngine.AddInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString(), Partitions);
            // The same source also stands for the result engine's start/stop and processor
            // monitors.
            resultEngine.AddInterfaceX(ResultEngineInterfaces.SOURCE_START_STOP_MONITOR.ToString(), Source);
            resultEngine.AddInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString(), Source);
            // The translator trunk holds the same result engine object that the top trunk holds.
            Translator.AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), resultEngine);
            // The power/energy translator passes values through unchanged, so logged numbers equal
            // computed ones.
            Translator.AddInterfaceX(ResultTranslatorInterfaces.PE_TRANSLATOR.ToString(), new TestTranslator());

            AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), EvsaLixApplication.FindApplicationInfo());
            AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), dataSource);
            AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), resultEngine);
            // As the program's core does: its parts' loggers come from the factory it was given.
            AddInterfaceX(LoggerInterfaces.APP_LOGGER.ToString(), loggerFactory.CreateLogger("BeamGageTrunk"));
            // Registered under a plain string name rather than an enum name.
            AddInterfaceX("IHDF5Serializer", Serializer);
        }

        /// <summary>
        /// The serializer that the logger's persister factory takes from the trunk: on the binder
        /// that the data files' common binder extends, as that one names WPF's 3D points, which
        /// Mono lacks.
        /// </summary>
        public static IHDF5Serializer Serializer { get; } = new HDF5Serializer(EmptyAppLogger.Default, new HDF5SerializationBinder());

        /// <summary>
        /// Always the same two entries; SetState and UpdateState ignore what they are given, so a
        /// restored state never changes this.
        /// </summary>
        public IPersistentStateDictionary GetState() =>
            new PersistentStateDictionary { ["Application"] = "BeamGage", ["Exposure"] = 2.5 };

        public void SetState(IPersistentStateDictionary nodes) { }

        public void UpdateState(IPersistentStateDictionary nodes) { }
    }

    /// <summary>
    /// A source that starts and stops and hands each frame to the frame computers, then tells
    /// that the result engine has finished with it.
    /// </summary>
    internal sealed class TestSource : ISourceStartStop, ISourceStartStopMonitor, IManageFrameComputers, ISourceSelectConnect
    {
        private readonly List<IServerChange> _callbacks = new List<IServerChange>();
        private readonly List<IFrameComputer> _computers = new List<IFrameComputer>();

        /// <summary>
        /// A new source is Paused until started.
        /// </summary>
        public DataSourceStatus Status { get; private set; } = DataSourceStatus.Paused;

        public void Start() => SetStatus(DataSourceStatus.Running);

        public void Stop() => SetStatus(DataSourceStatus.Paused);

        public void SetStatus(DataSourceStatus status)
        {
            Status = status;
            // Notifying a copy lets a callback add or remove callbacks while it is being told.
            new List<IServerChange>(_callbacks).ForEach(EventRefresh);
        }

        public void ComputeFrame(IFrame f)
        {
            // Every frame computer gets the frame before any listener hears that processing has
            // finished.
            new List<IFrameComputer>(_computers).ForEach(c => c.ReceiveFrame(f));
            // Only callbacks that implement IResultProcessingChange are told; others are skipped.
            new List<IServerChange>(_callbacks).ForEach(c => (c as IResultProcessingChange)?.ProcessingFinished(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            _callbacks.Add(callback);
            // Adding always succeeds; the same callback added twice is told twice.
            return true;
        }

        public bool RemoveCallback(IServerChange callback) => _callbacks.Remove(callback);

        /// <summary>
        /// A callback that implements both change interfaces hears both.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as ISourceStartStopChange)?.SourceStatusChanged(this);
            (callback as ISourceStartStopMonitorChange)?.DataSourceStatusChange(this);
        }

        public void AddFrameComputer(IFrameComputer frameComputer) => _computers.Add(frameComputer);

        public void RemoveFrameComputer(IFrameComputer frameComputer) => _computers.Remove(frameComputer);

        public int FrameComputers => _computers.Count;

        public Exception Exception => null;

        public bool SuspendFrames { get; set; }

        public void StopFrames() { }

        public bool FramePriority { get; set; }

        public IList<IDSInfo> CompatibleDataSources => new List<IDSInfo>();

        public void SelectDataSource(IDSInfo info) { }

        public ICoreLogicTrunk RawDataSourceTrunk => null;

        public IDSInfo DataSourceInfo => null;

        public bool ProviderConnected => true;

        public bool Online => true;

        public void Dispose() { }
    }

    /// <summary>
    /// The result engine's partitions, as their ids; it tells its listeners when they change.
    /// </summary>
    internal sealed class TestPartitions : IPartitionManager
    {
        private readonly List<IServerChange> _callbacks = new List<IServerChange>();

        /// <summary>
        /// A new manager has the single partition "FULL_FRAME".
        /// </summary>
        public IList<string> PartitionIDs { get; private set; } = new List<string> { "FULL_FRAME" };

        public void SetPartitions(params string[] ids)
        {
            // The ids are copied, so later changes to the caller's array do not reach the manager.
            PartitionIDs = new List<string>(ids);
            _callbacks.ForEach(EventRefresh);
        }

        public int NumPartitions => PartitionIDs.Count;

        public bool AddCallback(IServerChange callback)
        {
            _callbacks.Add(callback);
            return true;
        }

        public bool RemoveCallback(IServerChange callback) => _callbacks.Remove(callback);

        public void EventRefresh(IServerChange callback) => (callback as IPartitionsChange)?.NumPartitionsChanged(this);

        /// <summary>
        /// Creating, renaming or removing partitions throws, so any such call from the code under
        /// test fails the test.
        /// </summary>
        public IPartition GetOrCreatePartition(string name, int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY) => throw new NotSupportedException();

        public IPartition GetOrCreatePartition(string name) => throw new NotSupportedException();

        /// <summary>
        /// No partition object is ever found.
        /// </summary>
        public IPartition GetPartition(string nameOrId) => null;

        public IPartition NewPartition(string name = null) => throw new NotSupportedException();

        public IPartition NewPartition(int frameWidth, int frameHeight, double width, double height, double offsetX, double offsetY) => throw new NotSupportedException();

        public IList<string> GetPartitionNames() => PartitionIDs;

        public string NameOf(IPartition p) => throw new NotSupportedException();

        public string IDOf(IPartition p) => throw new NotSupportedException();

        /// <summary>
        /// Names and ids are the same here.
        /// </summary>
        public string NameToID(string name) => name;

        public void RenamePartition(IPartition p, string newName) => throw new NotSupportedException();

        public void RenamePartition(string oldNameOrID, string newName) => throw new NotSupportedException();

        public void RemovePartition(string nameOrId) => throw new NotSupportedException();

        public void RemovePartition(IPartition p) => throw new NotSupportedException();

        public string ActivePartition { get; set; }

        public string ActiveID => ActivePartition;
    }

    /// <summary>
    /// A translator that keeps values as they are, in counts, and never calls its listeners.
    /// </summary>
    internal sealed class TestTranslator : ITranslateResults
    {
        public string DefaultFormat => "n2";

        public string Units => "counts";

        public double Translate(double value) => value;

        public double TranslateToBase(double value) => value;

        public bool AddCallback(IServerChange callback) => true;

        public bool RemoveCallback(IServerChange callback) => true;

        public void EventRefresh(IServerChange callback) { }
    }
}
