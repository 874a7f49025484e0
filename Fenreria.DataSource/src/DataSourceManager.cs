namespace Fenreria.DataSource
{
    using EvsaLix.Configuration;
    using EvsaLix.Diagnostics;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Applications;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.RawDataSource.Config;
    using Fenreria.Interfaces.Setup;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Runtime.Remoting;
    using System.Text;
    using System.Threading;

    public abstract class DataSourceManager : MVCManager, IPersistentUpdate, IManageRibbonVisibility
    {
        protected Exception _sourceControlsLoadException = null;
        DataSourceChangeRouter _dataSourceChangeRouter = new DataSourceChangeRouter();

        private readonly IAppLogger _logger;

        private bool _disposed;

        protected DataSourceManager(ISupportGetInterfaceX mainTrunk, IAppLogger logger = null)
        {
            _logger = logger;

            // The trunk is built on first use, not in the constructor, so GetDataSourceTrunk
            // (virtual) runs after derived constructors. The same first use hooks the change
            // router and stores the trunk under SOURCE_SELECT_CONNECT, so any path that touches
            // DataSourceTrunk registers the callback.
            _dataSourceTrunk = new Lazy<ICoreLogicTrunk>( () =>
            {
                ICoreLogicTrunk dataSourceTrunk = GetDataSourceTrunk(mainTrunk);
                _dataSourceChangeRouter.DSChanged += DataSourceChanged;
                // AddCallback and EventRefresh run only when the source object supports server
                // change; otherwise DataSourceChanged is never raised through the router.
                ISourceSelectConnect ssc = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISourceSelectConnect;
                (ssc as ISupportServerChange)?.AddCallback(_dataSourceChangeRouter);
                (ssc as ISupportServerChange)?.EventRefresh(_dataSourceChangeRouter);
                _supportInterfaceDict[DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()] = dataSourceTrunk;
                return dataSourceTrunk;
            });
        }

        private readonly Lazy<ICoreLogicTrunk> _dataSourceTrunk;

        protected ICoreLogicTrunk DataSourceTrunk => _dataSourceTrunk.Value;

        protected virtual ICoreLogicTrunk GetDataSourceTrunk(ISupportGetInterfaceX mainTrunk)
        {
            return new DataSourceCoreLogicTrunk(mainTrunk);
        }

        protected ISourceSelectConnect SourceSelectConnect
        {
            get
            {
                return DataSourceTrunk.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString());
            }
        }

        protected IAutoX AutoX
        {
            get
            {
                return DataSourceTrunk.GetInterface<IAutoX>(DataSourceInterfaces.AUTOX.ToString());
            }
        }

        protected IVideoTrigger VideoTrigger
        {
            get
            {
                return DataSourceTrunk.GetInterface<IVideoTrigger>(DataSourceInterfaces.VIDEO_TRIGGER.ToString());
            }
        }

        public override void LoadGUIElements()
        {
            // Dictionary.Add throws on a repeated key, so this method can run only once per
            // manager.
            IAbstractGUI ribbonDS = LoadAbstractGUI(SourcePath + "/Fenreria.DataSource.UI.dll", "CONTROLS_RIBBON_SOURCE_RESIDENT", DataSourceTrunk);
            _supportInterfaceDict.Add(DataSourceRibbonPanels.CONTROLS_RIBBON_SOURCE_RESIDENT.ToString(), ribbonDS);
            DataSourceTrunk.AddInterfaceX(DataSourceRibbonPanels.SOURCE_SELECT_CONNECT_RIBBON.ToString(), ribbonDS);

            IAbstractGUI ribbonFrameSelection = LoadAbstractGUI(SourcePath + "/Fenreria.Capture.UI.dll", "CONTROLS_RIBBON_FRAME_SELECTION", DataSourceTrunk);
            _supportInterfaceDict.Add("CONTROLS_RIBBON_FRAME_SELECTION", ribbonFrameSelection);
            IAbstractGUI ribbonCapture = LoadAbstractGUI(SourcePath + "/Fenreria.Capture.UI.dll", "CONTROLS_RIBBON_CAPTURE", DataSourceTrunk);
            _supportInterfaceDict.Add("CONTROLS_RIBBON_CAPTURE", ribbonCapture);
            DataSourceTrunk.AddInterfaceX(DataSourceRibbonPanels.CAPTURE_RIBBON.ToString(), ribbonCapture);

            IAbstractGUI qat = LoadAbstractGUI(SourcePath + "/Fenreria.DataSource.UI.dll", "CONTROLS_QAT_SOURCE", DataSourceTrunk);
            _supportInterfaceDict.Add("CONTROLS_QAT_SOURCE", qat);
        }

        protected abstract void HandleLoadSourceControls(string sourceUIAssembly);

        // We cannot fix the base SourcePath (where our files are) since Utility has to use this
        // to load the 'other' DLLs.
        private string GetSourceUIName()
        {
            // Everything up to the last dot is kept and "UI.dll" appended, e.g. "Cam.Driver.dll"
            // becomes "Cam.Driver.UI.dll". A name with no dot gives just "UI.dll".
            string[] wNameSplit = SourceSelectConnect.DataSourceInfo.FileName.Split('.');
            StringBuilder wFindFileName = new StringBuilder();
            for (int x = 0; x < (wNameSplit.Length - 1); x++)
            {
                wFindFileName.Append(wNameSplit[x]);
                wFindFileName.Append('.');
            }
            wFindFileName.Append("UI.dll");
            DirectoryInfo di = new DirectoryInfo(SourcePath);
            FileInfo[] rgFiles = di.GetFiles(wFindFileName.ToString(), SearchOption.TopDirectoryOnly);
            // Exactly one match is required; no match returns an empty string, which the caller
            // turns into FileNotFoundException.
            if (rgFiles.Length == 1)
                return SourcePath + @"\" + wFindFileName;
            return String.Empty;
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // DATA_SOURCE_TRUNK is answered without a dictionary entry, but reading
            // DataSourceTrunk here can itself add the SOURCE_SELECT_CONNECT entry on first use.
            if (!_supportInterfaceDict.ContainsKey(interfaceX))
            {
                if (interfaceX == DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) return DataSourceTrunk;
            }
            if (!_supportInterfaceDict.ContainsKey(interfaceX))
                return null;

            return _supportInterfaceDict[interfaceX];
        }

        public void DataSourceChanged(object sender)
        {
            ISourceSelectConnect ssc = sender as ISourceSelectConnect;
            if (ssc == null)
                return;
            // The stale CAPTURE panel is dropped under the dictionary lock because this runs from
            // the source-change callback, not the UI thread.
            lock (_supportInterfaceDict)
            {
                if (_supportInterfaceDict.ContainsKey(DataSourceRibbonPanels.CAPTURE.ToString()))
                    _supportInterfaceDict.Remove(DataSourceRibbonPanels.CAPTURE.ToString());

            }

            const int attempts = 2;

            // Two passes in all: a SocketException or RemotingException on the first pass sleeps
            // and retries once, and on the last pass the same exception is rethrown. A pass where
            // the source has no raw trunk or no info yet is skipped silently, so two such passes
            // return without loading any UI.
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                try
                {
                    if (ssc.RawDataSourceTrunk == null || ssc.DataSourceInfo == null)
                        continue;

                    string sourceUIfileName = GetSourceUIName();
                    if (sourceUIfileName == String.Empty)
                        throw new FileNotFoundException("File for: " + SourceSelectConnect.DataSourceInfo.FileName + " UI not found");


                    // Cleared before each load so that a failure from this attempt is not confused
                    // with one left over from an earlier change.
                    _sourceControlsLoadException = null; // so we can tell if the load failed
                                                         // the Resident load for ControlObjectMVC does some of it on main UI thread so we 
                                                         // have to call it that side -- should consider blocking this side until scan is complete
                    HandleLoadSourceControls(sourceUIfileName);
                    // should be set by load, but if we happen to be faster than the callback now that we have an option dialog it will be null
                    if (_sourceControlsLoadException != null)
                    {
                        // Rethrowing here routes a load failure through the same retry filter as a
                        // direct remoting error.
                        throw _sourceControlsLoadException;
                    }
                }
                catch (Exception e)
                {
                    
                    // RemotingException: TCP Server went away and now has been restarted.
                    // just retry -- if the source is really gone it will not connect and the error will be handled there
                    // source went away just after start camera, maybe between world scan and local scan.
                    // We're getting reports that that TCP Server was still there but restarted and this catches
                    // both sides, might still be an issue if server went away.   TCPclient/Tcpd/TCP Remoting -- this error
                    // is avaiable at both place - this is client probably better place to catch
                    // repeat this block but catch SocketException
                    if ((e is SocketException || e is RemotingException) && attempt < attempts - 1)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }

                    throw; // not that our caller is prepared to handle this!
                }

                break; // out of for loop
            }
        }

        public override void Dispose()
        {
            // The callback removal and source disposal run once; failures are swallowed so the
            // dictionary is still cleared and the flag set.
            if (!_disposed)
            {
                try
                {
                    (DataSourceTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as ISupportServerChange)?.RemoveCallback(_dataSourceChangeRouter);
                    SourceSelectConnect.Dispose();
                }
                catch (Exception) { }
            }
            _supportInterfaceDict.Clear();
            _disposed = true;
        }

        public void UpdateState(IPersistentStateDictionary nodes)
        {
            _logger?.Information($"DataSourceManager::UpdateState(nodes.Keys.Count={nodes?.Keys.Count})");

            // Standalone setups never push source, AutoX or trigger state.
            if (nodes == null || _CurrentWorkingFileType == Fenreria.Interfaces.Setup.SetupType.STANDALONE)
                return;

            // Always do these
            var node = (IPersistentStateDictionary)nodes[DataSourceState.SOURCE_SELECT_CONNECT.ToString()];
            _logger?.Information($"nodes[DataSourceManagerState.SOURCE_SELECT_CONNECT.ToString()] is {(node == null ? "null" : "not null")}");

            var sscPersistenUpdate = (IPersistentUpdate)SourceSelectConnect;
            _logger?.Information($"SSC is {(sscPersistenUpdate == null ? "null" : "not null")}");

            // The source is restored first because its connection result decides whether AutoX and
            // trigger state are applied below.
            sscPersistenUpdate?.UpdateState((IPersistentStateDictionary)nodes[DataSourceState.SOURCE_SELECT_CONNECT.ToString()]);

            // AutoX/VideoTrigger events are only needed if the connection did not take place
            if (!SourceSelectConnect.ProviderConnected)
            {
                node = (IPersistentStateDictionary)nodes[DataSourceState.AUTOX.ToString()];
                _logger?.Information($"nodes[DataSourceManagerState.AUTOX.ToString()] is {(node == null ? "null" : "not null")}");

                var autoXPersistent = (IPersistent)AutoX;
                _logger?.Information($"AutoX is {(autoXPersistent == null ? "null" : "not null")}");

                autoXPersistent?.SetState((IPersistentStateDictionary)nodes[DataSourceState.AUTOX.ToString()]);

                node = (IPersistentStateDictionary)nodes[DataSourceState.VIDEO_TRIGGER.ToString()];
                _logger?.Information($"nodes[DataSourceManagerState.VIDEO_TRIGGER.ToString()] is {(node == null ? "null" : "not null")}");
                var videoTriggerPersistentUpdate = (IPersistentUpdate)VideoTrigger;
                _logger?.Information($"VideoTrigger is {(videoTriggerPersistentUpdate == null ? "null" : "not null")}");

                videoTriggerPersistentUpdate?.UpdateState((IPersistentStateDictionary)nodes[DataSourceState.VIDEO_TRIGGER.ToString()]);
            }
        }

        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            // Only NORMAL and MINIMAL setups may switch the data source; every other type keeps
            // the current one.
            if (_CurrentWorkingFileType != Fenreria.Interfaces.Setup.SetupType.NORMAL && _CurrentWorkingFileType != Fenreria.Interfaces.Setup.SetupType.MINIMAL)
                nodes.Remove(DataSourceState.SOURCE_SELECT_CONNECT.ToString()); // source doesn't change on Recall of 'canned' config setups

            // MINIMAL setups keep the current crop and capture state by removing those keys before
            // the trunk sees them.
            if (_CurrentWorkingFileType == Fenreria.Interfaces.Setup.SetupType.MINIMAL)
            {
                nodes.Remove(DataSourceState.CROP.ToString()); // we don't want to change these because they
                nodes.Remove(DataSourceState.CROP_RECTANGLE.ToString()); // affect rectangles fitted in RegionSettingsRecall
                nodes.Remove(DataSourceState.CAPTURE.ToString()); // might affect
            }

            (DataSourceTrunk as IPersistent)?.SetState(nodes);
        }

        public IPersistentStateDictionary GetState()
        {
            // Returns null when the trunk does not implement IPersistent.
            return (DataSourceTrunk as IPersistent)?.GetState();
        }

        public abstract IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg);
    }
}
