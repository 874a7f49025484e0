/*
 * Tracks on the client side whether an EGB search is running. It subscribes a router to the raw
 * data source's EGB server and resubscribes whenever the data source changes. Each status change
 * updates the local flag and write-protects the frame buffer while a search runs. It then forwards
 * the change to this object's listeners under a lock on the callback collection.
 */
using System;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class SetupEGBClient : ISetupEGBNotification, ISupportServerChange
    {
        private string _uniqueKey;
        private SetupEGBRouter _sRouter;
        private ICoreLogicTrunk _coreObs;
        private bool _inProcess;
        private ServerChangeCollection<ISetupEGBChange> _callbackImp;

        public SetupEGBClient(ICoreLogicTrunk coreTrunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            _callbackImp = new ServerChangeCollection<ISetupEGBChange>();
            _coreObs = coreTrunk;
            var dSource = _coreObs.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ISupportServerChange;
            if (dSource == null)
            {
                throw new SetupEGBException("SetupEGBClient is unable to register for Data Source changes");
            }
            var DSCChangeRouter = new DataSourceChangeRouter();
            DSCChangeRouter.DSChanged += DataSourceChanged;
            dSource.AddCallback(DSCChangeRouter);
            _sRouter = new SetupEGBRouter();
            _sRouter.SetupEGBStatusChanged += _sRouter_SetupEGBStatusChanged;
            ConnectToServer();
        }

        /// <summary>
        /// Returns silently when there is no consumer, raw trunk or EGB server, so a later
        /// data-source change can retry. EventRefresh pushes the server's current state at once so
        /// the in-process flag is correct without waiting for a change.
        /// </summary>
        private void ConnectToServer()
        {
            var dataServer = _coreObs.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            if (dataServer == null)
            {
                return;
            }
            var trunk = dataServer.RawDataSourceTrunk;
            if (trunk == null)
            {
                return;
            }
            var egbServer = trunk.GetInterfaceX(RawDataSourceInterfaces.EGB_SERVER.ToString()) as ISupportServerChange;
            if (egbServer != null)
            {
                egbServer.AddCallback(_sRouter);
                egbServer.EventRefresh(_sRouter);
            }
        }

        private void _sRouter_SetupEGBStatusChanged(object sender)
        {
            // The sender is expected to expose SetupEGBInProcess; the frame buffer is
            // write-protected exactly while a search is running.
            _inProcess = (sender as ISetupEGBNotification).SetupEGBInProcess;
            FB.WriteProtect = _inProcess;
            lock (_callbackImp)
            {
                _callbackImp.CallAll(cb => cb.SetupEGBStatusChange(this));                
            }
        }

        /// <summary>
        /// Looked up on every access rather than cached, and throws when no frame buffer is
        /// registered.
        /// </summary>
        private IFrameBuffer FB
        {
            get
            {
                var fb = (IFrameBuffer)_coreObs.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());
                if (fb == null)
                {
                    throw new SetupEGBException("Frame Buffer unavailable");
                }
                return fb;
            }
        }

        /// <summary>
        /// Reconnects so status comes from the new source's EGB server.
        /// </summary>
        public void DataSourceChanged(object sender)
        {
            ConnectToServer();
        }
                
        #region ISetupEGBNotification Members

        public bool SetupEGBInProcess => _inProcess;

        #endregion

        #region ISupportCallbacks Members

        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.AddCallback(callback as ISetupEGBChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as ISetupEGBChange);
            }
        }

        /// <summary>
        /// Runs without the lock and notifies only the given listener with the current flag.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is ISetupEGBChange)
            {
                (callback as ISetupEGBChange).SetupEGBStatusChange(this);
            }
        }

        #endregion 
    }
}
