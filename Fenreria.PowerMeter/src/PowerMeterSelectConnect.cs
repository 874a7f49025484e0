/*
 * Acts as the outer power-meter selector: it finds a meter-specific connector in the core logic
 * tree, delegates selection to it, and republishes its events to local subscribers.
 * SelectPowerMeter first tears down any current inner connector. It then looks up a sub-trunk by
 * the meter info's FileName and takes that sub-trunk's "POWERMETER_SELECT_CONNECT" entry as the
 * new inner connector. The selected meter is registered under "POWERMETER" on the root trunk, and
 * change routers are attached so inner events reach this object's four callback lists with this
 * object as sender. GetState and SetState save and rebuild the selection plus the inner
 * connector's own nested state.
 */
using System;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.PowerMeter
{
    public class PowerMeterSelectConnect : SingletonRefObject, IPowerMeterSelectConnect
    {
        /// <summary>
        /// Root trunk used as a registry: the selected meter is published here under "POWERMETER",
        /// and a null entry is written there whenever the connection is dropped.
        /// </summary>
        private readonly ICoreLogicTrunk _powerMeterCoreLogicTrunk;

        /// <summary>
        /// Inner connector taken from the selected meter's sub-trunk; null means no meter is
        /// connected, and every public member checks it before delegating.
        /// </summary>
        private IPowerMeterSelectConnect _powerMeterSelectConnect;
        
        /// <summary>
        /// Subscribers told before (PowerMeterChanging) and after (PowerMeterChanged) each select
        /// or disconnect.
        /// </summary>
        private readonly ServerChangeCollection<IPowerMeterChange> _powerMeterChangeCallbacks = new ServerChangeCollection<IPowerMeterChange>();
        
        /// <summary>
        /// The channel, trigger and scale lists are filled by AddCallback and fired only by the
        /// router handlers further down.
        /// </summary>
        private readonly ServerChangeCollection<IPowerMeterChannelChange> _powerMeterChannelChangeCallbacks = new ServerChangeCollection<IPowerMeterChannelChange>();

        private readonly ServerChangeCollection<IPowerMeterTriggerChange> _powerMeterTriggerChangeCallbacks = new ServerChangeCollection<IPowerMeterTriggerChange>();

        private readonly ServerChangeCollection<IPowerMeterScaleChange> _powerMeterScaleChangeCallbacks = new ServerChangeCollection<IPowerMeterScaleChange>();
        
        /// <summary>
        /// May be null when no default factory exists, so every log call goes through the
        /// null-conditional operator.
        /// </summary>
        private IAppLogger _logger = SerilogFactory.DefaultFactory?.Logger;

        public PowerMeterSelectConnect(ICoreLogicTrunk trunk)
        {
            _powerMeterCoreLogicTrunk = trunk;
        }

        //*******************************************************************

        #region Public Properties

        /// <summary>
        /// Root of an interface X tree.
        /// </summary>
        public ICoreLogicTrunk PowerMeterCoreLogicTrunk => _powerMeterCoreLogicTrunk;

        #endregion

        //*******************************************************************

        #region IPowerMeterSelectConnect

        //*******************************************************************

        /// <summary>
        /// Select and connet to a Power Meter
        /// </summary>
        /// <param name="pmInfo">Power Meter Info.</param>
        public void SelectPowerMeter(IPMInfo pmInfo)
        {
            // With pmInfo null and no meter selected, both sides are null and Equals returns true,
            // so the call returns here without reaching the ArgumentNullException below.
            if (Equals(pmInfo, SelectedPowerMeterInfo))
                    return;
            if (pmInfo == null)
                throw new ArgumentNullException("pmInfo");
            try
            {
                // Tears down the previous inner connector so the new one starts fresh; subscribers
                // see a Changing/Changed pair around the removal.
                if (_powerMeterSelectConnect != null)
                {
                    _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanging(this);});

                    lock (_powerMeterSelectConnect)
                    {
                        _powerMeterSelectConnect.Disconnect();
                        _powerMeterSelectConnect = null;
                        // Clears the published meter so tree consumers stop using the old one
                        // before the new selection starts.
                        _powerMeterCoreLogicTrunk.AddInterfaceX("POWERMETER", null);
                    }
                    _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanged(this); });
                }
            }
            catch (Exception)
            {
                // If disconnecting threw, the state is still reset and subscribers still get
                // PowerMeterChanged, so the selection below runs from a clean, null connector.
                _powerMeterSelectConnect = null;
                _powerMeterCoreLogicTrunk.AddInterfaceX("POWERMETER", null);
                _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanged(this); });
            }

            try
            {
                _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanging(this);});

                // The meter info's FileName is the key of the sub-trunk that holds the
                // meter-specific connector; a missing or wrongly typed entry leaves the connector
                // null and ends in the exception below.
                ICoreLogicTrunk pmCoreLogicTrunk = _powerMeterCoreLogicTrunk.GetInterfaceX(pmInfo.FileName) as ICoreLogicTrunk;
                if (pmCoreLogicTrunk != null)
                {
                    _powerMeterSelectConnect = pmCoreLogicTrunk.GetInterfaceX("POWERMETER_SELECT_CONNECT") as IPowerMeterSelectConnect;
                    // Registers this object in the sub-trunk so the inner connector's tree can
                    // find its parent.
                    pmCoreLogicTrunk.AddInterfaceX("POWERMETER_PARENT", this);
                }

                if (_powerMeterSelectConnect == null)
                    throw new Exception("Could not connect to Power Meter '" + pmInfo + "'");
                
                _powerMeterSelectConnect.SelectPowerMeter(pmInfo);

                _logger?.Information("Power Meter Connected: " + pmInfo);
                // Publishes the inner connector's meter only after its SelectPowerMeter call
                // succeeded, so the "POWERMETER" entry never points at a half-selected device.
                _powerMeterCoreLogicTrunk.AddInterfaceX("POWERMETER", _powerMeterSelectConnect.SelectedPowerMeter);

                _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanged(this); });

                // Each router turns one inner callback type into an ordinary event, which this
                // class forwards to its own subscribers with itself as sender.
                PowerMeterChannelChangeRouter channelRouter = new PowerMeterChannelChangeRouter();
                channelRouter.ChannelChanged += PowerMeterChannelChanged;
                if (!_powerMeterSelectConnect.AddCallback(channelRouter))
                    throw new Exception("SelectPowerMeter cannot add ChannelChanged event callback");
                // Refreshing right after registering pushes the inner connector's current state
                // through the router, so local subscribers get initial values without waiting for
                // a change.
                _powerMeterSelectConnect.EventRefresh(channelRouter);

                // The trigger router is attached only for meters flagged with an external trigger;
                // otherwise trigger subscribers are never fired by this connection.
                if (pmInfo.ExternalTrigger)
                {
                    PowerMeterTriggerChangeRouter triggerRouter = new PowerMeterTriggerChangeRouter();
                    triggerRouter.TriggerChanged += PowerMeterTriggerChanged;
                    if (!_powerMeterSelectConnect.AddCallback(triggerRouter))
                        throw new Exception("SelectPowerMeter cannot add TriggerChanged event callback");
                    _powerMeterSelectConnect.EventRefresh(triggerRouter);
                }

                PowerMeterScaleChangeRouter scaleRouter = new PowerMeterScaleChangeRouter();
                scaleRouter.ScaleChanged += PowerMeterScaleChanged;
                if (!_powerMeterSelectConnect.AddCallback(scaleRouter))
                    throw new Exception("SelectPowerMeter cannot add ScaleChanged event callback");
                _powerMeterSelectConnect.EventRefresh(scaleRouter);
            }
            catch (Exception error)
            {
                // Any failure in the selection steps clears the connector and is rethrown as
                // PowerMeterUnavailableException carrying the original message and inner
                // exception.
                _powerMeterSelectConnect = null;
                throw new PowerMeterUnavailableException(error.Message, error);
            }
        }

        /// <summary>
        /// Disconnet a Power Meter
        /// </summary>
        public void Disconnect()
        {
            _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanging(this); });

            _logger?.Information("Power Meter Disconnected: " + SelectedPowerMeterInfo);

            try
            {
                // The inner connector is disconnected and cleared while holding its lock.
                lock (_powerMeterSelectConnect)
                {
                    _powerMeterSelectConnect.Disconnect();
                    _powerMeterSelectConnect = null;
                    _powerMeterCoreLogicTrunk.AddInterfaceX("POWERMETER", null);
                }
            }
            catch (Exception)
            {
                // If disconnecting throws, the connector and the "POWERMETER" entry are still
                // cleared, so the object always ends up disconnected.
                _powerMeterSelectConnect = null;
                _powerMeterCoreLogicTrunk.AddInterfaceX("POWERMETER", null);
            }

            _powerMeterChangeCallbacks.CallAll((cb) => { cb.PowerMeterChanged(this); });
        }

        public IPowerMeter SelectedPowerMeter
        {
            get
            {
                try
                {
                    // Reading through the inner connector means the result follows the inner
                    // selection.
                    if (_powerMeterSelectConnect != null)
                        return _powerMeterSelectConnect.SelectedPowerMeter;
                }
                // Ignore exception! A hardware exception of some kind has occured
                catch (Exception)
                {
                }
                return null;
            }
        }

        public IPMInfo SelectedPowerMeterInfo
        {
            get
            {
                try
                {
                    // Any exception from the inner connector is turned into null, the same result
                    // as when no meter is selected.
                    return _powerMeterSelectConnect?.SelectedPowerMeterInfo;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The router handlers ignore the sender and fire with this object, so subscribers never
        /// see the inner connector.
        /// </summary>
        private void PowerMeterChannelChanged(object sender)
        {
            _powerMeterChannelChangeCallbacks.CallAll((cb) => { cb.PowerMeterChannelChanged(this); });
        }

        private void PowerMeterTriggerChanged(object sender)
        {
            _powerMeterTriggerChangeCallbacks.CallAll((cb) => { cb.PowerMeterTriggerChanged(this); });
        }

        private void PowerMeterScaleChanged(object sender)
        {
            _powerMeterScaleChangeCallbacks.CallAll((cb) => { cb.PowerMeterScaleChanged(this); });
        }
        
        #region ISupportServerChange

        /// <summary>
        /// Register an event callback
        /// </summary>
        /// <param name="callback">IServerChange derived interface seeking updates</param>
        public bool AddCallback(IServerChange callback)
        {
            // Cases are tried in order, so a callback that implements several change interfaces is
            // added only to the first matching list; for example, one implementing both
            // IPowerMeterChange and IPowerMeterScaleChange goes into the meter-change list only.
            switch (callback)
            {
                case IPowerMeterChange _:
                {
                    lock (_powerMeterChangeCallbacks)
                        return _powerMeterChangeCallbacks.AddCallback(callback as IPowerMeterChange);
                }

                case IPowerMeterChannelChange _:
                {
                    lock (_powerMeterChannelChangeCallbacks)
                        return _powerMeterChannelChangeCallbacks.AddCallback(callback as IPowerMeterChannelChange);
                }

                case IPowerMeterTriggerChange _:
                {
                    lock (_powerMeterTriggerChangeCallbacks)
                        return _powerMeterTriggerChangeCallbacks.AddCallback(callback as IPowerMeterTriggerChange);
                }

                case IPowerMeterScaleChange _:
                {
                    lock(_powerMeterScaleChangeCallbacks)
                        return _powerMeterScaleChangeCallbacks.AddCallback(callback as IPowerMeterScaleChange);
                }

                // Callbacks of any other IServerChange type are not stored and the caller gets
                // false.
                default :
                    return false;
            }
        }

        /// <summary>
        /// Un-register an event callback.
        /// </summary>
        /// <param name="callback">IServerChange derived interface no longer seeking updates</param>
        public bool RemoveCallback(IServerChange callback)
        {
            // Uses the same case order as AddCallback, so a multi-interface callback is looked up
            // in the same list it was added to.
            switch (callback)
            {
                case IPowerMeterChange _:
                    return _powerMeterChangeCallbacks.RemoveCallback(callback as IPowerMeterChange);

                case IPowerMeterChannelChange _:
                    return _powerMeterChannelChangeCallbacks.RemoveCallback(
                        callback as IPowerMeterChannelChange);

                case IPowerMeterTriggerChange _:
                    return _powerMeterTriggerChangeCallbacks.RemoveCallback(
                        callback as IPowerMeterTriggerChange);

                case IPowerMeterScaleChange _:
                    return _powerMeterScaleChangeCallbacks.RemoveCallback(
                        callback as IPowerMeterScaleChange);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Refresh all related event handlers.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IPowerMeterChange)?.PowerMeterChanged(this);
            (callback as IPowerMeterChannelChange)?.PowerMeterChannelChanged(this);
            (callback as IPowerMeterTriggerChange)?.PowerMeterTriggerChanged(this);
            (callback as IPowerMeterScaleChange)?.PowerMeterScaleChanged(this);
        }
        #endregion

        #endregion

        //*******************************************************************

        #region IPersistent

        //*****************************************************************************
        /// <summary>
        /// Return the persistent state of the
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            // Returns an empty dictionary when no meter is selected, which SetState later reads
            // back with every key missing.
            PersistentStateDictionary nodes = new PersistentStateDictionary();

            if (_powerMeterSelectConnect?.SelectedPowerMeterInfo != null)
            {
                try
                {
                    // The four identity fields are what SetState uses to rebuild a PMInfo;
                    // FILENAME matters most because it selects the sub-trunk.
                    nodes["MANUFACTURER"] = _powerMeterSelectConnect.SelectedPowerMeterInfo.Manufacturer;
                    nodes["MODELNUMBER"] = _powerMeterSelectConnect.SelectedPowerMeterInfo.ModelNumber;
                    nodes["SERIALNUMBER"] = _powerMeterSelectConnect.SelectedPowerMeterInfo.SerialNumber;
                    nodes["FILENAME"] = _powerMeterSelectConnect.SelectedPowerMeterInfo.FileName;
                }
                catch (Exception)
                {
                }

                // Nested state of the inner connector is stored only if it implements IPersistent;
                // otherwise the entry holds null.
                nodes["POWER_METER"] = (_powerMeterSelectConnect as IPersistent)?.GetState();
            }
            return nodes;
        }

        //*****************************************************************************
        /// <summary>
        /// Set the persistent state.
        /// </summary>
        /// <param name="nodes">nodes representing the state to set.</param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // Rebuilds the selection key from the four saved identity strings; any entry that
                // is not a string becomes null.
                PMInfo pmInfo = new PMInfo
                {
                    Manufacturer = nodes["MANUFACTURER"] as string,
                    ModelNumber = nodes["MODELNUMBER"] as string,
                    SerialNumber = nodes["SERIALNUMBER"] as string,
                    FileName = nodes["FILENAME"] as string
                };

                if (pmInfo.ToString() == "~~~")
                    return;
                // Reselects only when nothing is connected or the saved info differs from the
                // current one, so restoring the same state twice does not reconnect the meter.
                if (_powerMeterSelectConnect == null || !pmInfo.Equals(_powerMeterSelectConnect.SelectedPowerMeterInfo))
                    SelectPowerMeter(pmInfo);

                // Nested state is applied only after a successful selection, because
                // SelectPowerMeter clears the connector when it fails.
                if (_powerMeterSelectConnect != null)
                {
                    (_powerMeterSelectConnect as IPersistent)?.SetState(nodes["POWER_METER"] as
                        IPersistentStateDictionary);
                }
            }
            catch
            {
                // Any failure while restoring ends here. A selected meter is disconnected; if no
                // meter is selected, nothing more is done.
                if (_powerMeterSelectConnect != null)
                    Disconnect();
            }
        }
        
        #endregion

        //*******************************************************************

        #region IPrivilege

        /// <summary>
        /// Get the privilege setting
        /// </summary>
        /// <returns>returns a privilege dictionary</returns>
        public IPrivilegeDictionary GetPrivilege()
        {
            // No privileges are defined for the power meter, so callers always get an empty
            // dictionary.
            IPrivilegeDictionary nodes = new PrivilegeDictionary();
            return nodes;
        }

        /// <summary>
        /// Set the privilege.
        /// </summary>
        /// <param name="nodes">privilege settings</param>
        public void SetPrivilege(IPrivilegeDictionary nodes)
        {
        }

        /// <summary>
        /// The power meter adds no privileges to the dictionary, and none of them disables a panel.
        /// </summary>
        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
        }

        /// <summary>
        /// Every panel is enabled for every application type, since no privilege can disable one.
        /// </summary>
        public bool GetEnabled(EvsaLix.Application.ApplicationTypes applicationType, string panel) => true;

        public bool GetEnabled(string panel) => true;

        #endregion
    }
}
