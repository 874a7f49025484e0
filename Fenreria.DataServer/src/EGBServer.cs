/*
 * Coordinates three client-side operations (ultracal, setup EGB and auto X) so that at most one is
 * driven at a time. Each ToggleStartStop overload first stops the other running operations with a
 * client call and polls every 5 ms until the matching in-process flag clears. It then either stops
 * its own operation, if that was running, or detaches the routers from the previous clients,
 * attaches its router to the new client and starts it. Router events update the cached state
 * fields and are broadcast to listeners held in three collections, each locked on itself.
 * Listeners are added and removed by interface type, EventRefresh pushes current state to one
 * listener, and Dispose detaches the routers.
 */
using System;
using System.Runtime.Remoting;
using System.Net.Sockets;
using System.Threading;

using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataServer
{
    /// <summary>
    /// Serves both as the notification view that listeners read back through the this argument of
    /// each callback, and as the registry those listeners join through AddCallback.
    /// </summary>
    public class EGBServer : SingletonRefObject, IEGBServer, IUltracalNotification, ISupportServerChange, ISetupEGBNotification, IAutoXNotification, IDisposable
    {
        private double _SNR;
        private IFrame _ultracalFrame;
        /// <summary>
        /// Each of the three callback collections is also its own lock object for add, remove and
        /// broadcast.
        /// </summary>
        private ServerChangeCollection<IUltracalChange> _ultracalCallbackImp =
            new ServerChangeCollection<IUltracalChange>();
        private bool _calibrating;
        private int _percentComplete;
        /// <summary>
        /// Stays true until the setter or an AutoXEnableChanged event from a client changes it.
        /// </summary>
        private bool _autoXEnabled = true;
        private IUltracalNotification _ultracal;
        private UltracalSingleInstanceRouter _uRouter;
        private bool _setupEGBInProcess;
        private ServerChangeCollection<ISetupEGBChange> _setupEGBCallbackImp =
            new ServerChangeCollection<ISetupEGBChange>();
        private SetupEGBRouter _setupRouter;
        private ISetupEGBNotification _setupEGB;
        private bool _autoXInProcess;
        private ServerChangeCollection<IAutoXChange> _autoXCallbackImp =
            new ServerChangeCollection<IAutoXChange>();
        private AutoXRouter _autoXRouter;
        private IAutoXNotification _autoX;

        /// <summary>
        /// The three routers are created and subscribed once; the same instances are attached to
        /// and detached from each client that later toggles.
        /// </summary>
        public EGBServer()
        {
            _uRouter = new UltracalSingleInstanceRouter();
            _uRouter.StatusChanged += new Void_Object(_uRouter_StatusChanged);
            _uRouter.FiveFrames += new Void_Object(_uRouter_FiveFrames);
            _uRouter.UltracalFailure += new Void_Object(_uRouter_UltracalFailure);

            _setupRouter = new SetupEGBRouter();
            _setupRouter.SetupEGBStatusChanged += new Void_Object(_setupRouter_SetupEGBStatusChanged);

            _autoXRouter = new AutoXRouter();
            _autoXRouter.AutoXChanged += new Void_Object(_autoXRouter_AutoXChanged);
            _autoXRouter.AutoXEnableChanged += new Void_Object(_autoXRouter_AutoXEnableChanged);

        }

        public void ToggleStartStop(IUltracal ultracal)
        {
            // While setup EGB runs, an ultracal toggle does nothing: it neither stops setup EGB
            // nor starts calibration.
            if (_setupEGBInProcess)
            {
                return;
            }
            if (_autoXInProcess)
            {
                (_autoX as IAutoX).AutoXOn = false; //client call
                // _autoXInProcess is written only by _autoXRouter_AutoXChanged, so this loop ends
                // only after the client reports through the router that auto X has stopped.
                while (_autoXInProcess)
                {
                    Thread.Sleep(5);
                }
            }

            // Calling CreateUltracalFrame while calibrating acts as the stop request; once the
            // status event clears _calibrating, the toggle returns instead of starting a new
            // calibration.
            if (_calibrating)
            {
                (_ultracal as IUltracal).CreateUltracalFrame(); //client call
                while (_calibrating)
                {
                    Thread.Sleep(5);
                }
                return;
            }
            // Detaches the routers from the previously stored clients so that events only from the
            // new client reach them.
            RemoveCallbacks();
            // The router is attached before CreateUltracalFrame so the first status change of the
            // new run is not missed.
            ultracal.AddCallback(_uRouter); //client call
            _ultracal = ultracal;
            ultracal.CreateUltracalFrame();  //client call
        }

        /// <summary>
        /// Stops calibration and auto X first, then treats StartEGB as a stop request if setup EGB
        /// is running, otherwise as the start of a new run.
        /// </summary>
        public void ToggleStartStop(ISetupEGB setupEGB)
        {
            if (_calibrating)
            {
                (_ultracal as IUltracal).CreateUltracalFrame(); //client call
                while (_calibrating)
                {
                    Thread.Sleep(5);
                }
            }
            if (_autoXInProcess)
            {
                (_autoX as IAutoX).AutoXOn = false; //client call
                while (_autoXInProcess)
                {
                    Thread.Sleep(5);
                }
            }
            if (_setupEGBInProcess)
            {
                (_setupEGB as ISetupEGB).StartEGB(); //client call
                while (_setupEGBInProcess)
                {
                    Thread.Sleep(5);
                }
                return;
            }
            // Here too the router is attached before StartEGB so the status change reporting the
            // start reaches _setupRouter.
            RemoveCallbacks();
            _setupEGB = setupEGB;
            (setupEGB as ISupportServerChange).AddCallback(_setupRouter); //client call
            setupEGB.StartEGB(); //client call
        }


        /// <summary>
        /// Stops calibration and setup EGB, then switches auto X off if it is running, or attaches
        /// the router and turns it on.
        /// </summary>
        public void ToggleStartStop(IAutoX autoX)
        {
            if (_calibrating)
            {
                (_ultracal as IUltracal).CreateUltracalFrame(); //client call
                while (_calibrating)
                {
                    Thread.Sleep(5);
                }
            }
            if (_setupEGBInProcess)
            {
                (_setupEGB as ISetupEGB).StartEGB(); //client call
                while (_setupEGBInProcess)
                {
                    Thread.Sleep(5);
                }
            }
            if (_autoXInProcess)
            {
                (_autoX as IAutoX).AutoXOn = false; //client call
                while (_autoXInProcess)
                {
                    Thread.Sleep(5);
                }
                return;
            }

            RemoveCallbacks();
            _autoX = autoX;
            autoX.AddCallback(_autoXRouter); //client call
            autoX.AutoXOn = true;  //client call
        }

        public bool UltracalInProcess
        {
            get { return _calibrating; }
        }

        public int PercentAveraged
        {
            get { return _percentComplete; }
        }

        public double SNR
        {
            get { return _SNR; }
        }
        public IFrame UltracalFrame
        {
            get { return _ultracalFrame; }
        }
        private void _uRouter_StatusChanged(object sender)
        {
            IUltracalNotification un = sender as IUltracalNotification;
            if (un == null)
            {
                throw new UltracalException("UltracalNotification expected an IUltracalNotification");
            }
            // The flag is copied before listeners run, so a listener reading UltracalInProcess
            // sees the new state.
            _calibrating = un.UltracalInProcess;
            // Frame and SNR are read only when calibration has finished, so during a run they keep
            // the last completed result.
            if (!_calibrating)
            {
                _ultracalFrame = un.UltracalFrame;
                _SNR = un.SNR;
            }
            lock (_ultracalCallbackImp)
                _ultracalCallbackImp.CallAll(delegate(IUltracalChange cb) { cb.StatusChange(this); });
        }

        private void _uRouter_FiveFrames(object sender)
        {
            IUltracalNotification un = sender as IUltracalNotification;
            if (un == null)
            {
                throw new UltracalException("EGBServer expected an IUltracalNotification");
            }
            // PercentAveraged is refreshed on each five-frame event and is never reset when a new
            // calibration starts.
            _percentComplete = un.PercentAveraged;
            lock (_ultracalCallbackImp)
                _ultracalCallbackImp.CallAll(delegate(IUltracalChange cb) { cb.FiveFramesAveraged(this); });
        }

        private void _uRouter_UltracalFailure(object sender)
        {
            lock (_ultracalCallbackImp)
                _ultracalCallbackImp.CallAll(delegate(IUltracalChange cb) { cb.UltracalFailed(this); });
        }

        public bool SetupEGBInProcess
        {
            get { return _setupEGBInProcess; }
        }

        private void _setupRouter_SetupEGBStatusChanged(object sender)
        {
            ISetupEGBNotification setup = sender as ISetupEGBNotification;
            if (setup == null)
            {
                throw new SetupEGBException("EGBServer expected an ISetupEGBNotification");
            }
            // This copy is what the polling loops in the ToggleStartStop overloads wait on.
            _setupEGBInProcess = setup.SetupEGBInProcess;
            lock (_setupEGBCallbackImp)
                _setupEGBCallbackImp.CallAll(delegate(ISetupEGBChange cb) { cb.SetupEGBStatusChange(this); });
        }

        public bool AutoXInProcess
        {
            get { return _autoXInProcess; }
        }

        public bool AutoXEnabled
        {
            get { return _autoXEnabled; }
            set
            {
                // Listeners are notified on every set, even when the value is unchanged.
                _autoXEnabled = value;
                lock (_autoXCallbackImp)
                    _autoXCallbackImp.CallAll(delegate(IAutoXChange cb) { cb.AutoXEnableChange(this); });
            }
        }

        private void _autoXRouter_AutoXChanged(object sender)
        {
            IAutoXNotification autoX = sender as IAutoXNotification;
            if (autoX == null)
            {
                throw new AutoXException("EGBServer expected and IAutoNotification");
            }
            _autoXInProcess = autoX.AutoXInProcess;
            lock (_autoXCallbackImp)
                _autoXCallbackImp.CallAll(delegate(IAutoXChange cb) { cb.AutoXChange(this); });
        }


        private void _autoXRouter_AutoXEnableChanged(object sender)
        {
            IAutoXNotification autoX = sender as IAutoXNotification;
            if (autoX == null)
            {
                throw new AutoXException("EGBServer expected and IAutoNotification");
            }
            // Assigned through the property so the setter broadcasts AutoXEnableChange to
            // listeners.
            AutoXEnabled = autoX.AutoXEnabled;
        }

        /// <summary>
        /// Matches in the order ultracal, setup EGB, auto X; a callback implementing several of
        /// these interfaces joins only the first matching collection. A callback of none of these
        /// types is not stored and false is returned.
        /// </summary>
        public virtual bool AddCallback(IServerChange callback)
        {
            bool ret;
            if (callback is IUltracalChange)
            {
                lock (_ultracalCallbackImp)
                    ret = _ultracalCallbackImp.AddCallback(callback as IUltracalChange);
            }
            else if (callback is ISetupEGBChange)
            {
                lock (_setupEGBCallbackImp)
                    ret = _setupEGBCallbackImp.AddCallback(callback as ISetupEGBChange);
            }
            else if (callback is IAutoXChange)
            {
                lock (_autoXCallbackImp)
                    ret = _autoXCallbackImp.AddCallback(callback as IAutoXChange);
            }
            else
            {                
                return false;
            }
            return ret;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            // Follows the same order as AddCallback, so an IUltracalChange callback is removed
            // only from the ultracal collection.
            if (!(callback is IUltracalChange))
            {
                if (callback is ISetupEGBChange)
                {
                    lock (_setupEGBCallbackImp)
                        return _setupEGBCallbackImp.RemoveCallback(callback as ISetupEGBChange);
                }
                if (callback is IAutoXChange)
                {
                    lock (_autoXCallbackImp)
                        return _autoXCallbackImp.RemoveCallback(callback as IAutoXChange);
                }
            }
            lock (_ultracalCallbackImp)
            return _ultracalCallbackImp.RemoveCallback(callback as IUltracalChange);
        }

        /// <summary>
        /// Sends the current state to a single listener, for example one that has just registered.
        /// The checks are independent, so a callback implementing several interfaces receives every
        /// matching refresh; the calls are made outside the collection locks.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IUltracalChange)
            {
                IUltracalChange uChange = callback as IUltracalChange;
                uChange.StatusChange(this);
                uChange.FiveFramesAveraged(this);
            }
            if (callback is ISetupEGBChange)
            {
                ISetupEGBChange setup = callback as ISetupEGBChange;
                setup.SetupEGBStatusChange(this);
            }
            if (callback is IAutoXChange)
            {
                IAutoXChange autoX = callback as IAutoXChange;
                autoX.AutoXChange(this);
                autoX.AutoXEnableChange(this);
            }
        }

        /// <summary>
        /// Each stored client gets a remote RemoveCallback call; a SocketException or
        /// RemotingException from a client that can no longer be reached ends the method quietly,
        /// so a later router may stay attached. Any other exception is rethrown.
        /// </summary>
        private void RemoveCallbacks()
        {
            try
            {
                if (_ultracal != null)
                {
                    _ultracal.RemoveCallback(_uRouter); //client call
                }
                if (_setupEGB != null)
                {
                    (_setupEGB as ISupportServerChange).RemoveCallback(_setupRouter); //client call
                }
                if (_autoX != null)
                {
                    _autoX.RemoveCallback(_autoXRouter); //client call
                }
            }
            catch (Exception ex)
            {
                if (ex is SocketException || ex is RemotingException)
                {
                    return;
                }
                throw ex;
            }
        }
        public void Dispose()
        {
            this.RemoveCallbacks();
        }
    }
}
