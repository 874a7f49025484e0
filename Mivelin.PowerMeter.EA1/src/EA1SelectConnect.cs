/*
 * Adapts one EA1PowerMeter to the program's power meter selection and persistence interfaces.
 * SelectPowerMeter looks the device up through the trunk's "POWERMETER_ENUMERATOR", rejects it if
 * it is outside the current network or already in use, picks the first channel with a non-empty ID
 * string, then creates the meter (which connects), registers it on the trunk as "MIVELIN_EA1" and
 * starts polling. Readings reach Reading through MeasurementArrived, and a lost connection is
 * passed to the parent selector's Disconnect. Disconnect undoes these steps, and the legacy
 * wavelength and range properties use the live meter while it is connected and the base class
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

namespace Mivelin.PowerMeter.EA1
{
    public class EA1SelectConnect : PowerMeterBase, IPowerMeterSelectConnect, ISupportServerChange, EvsaLix.Configuration.IPersistent, Fenreria.Interfaces.Privilege.IPrivilege
    {
        private ICoreLogicTrunk _EA1CoreLogicTrunk;
        /// <summary>
        /// Null while nothing is selected; set only once the meter has connected and initialized.
        /// </summary>
        private EA1PowerMeter _EA1PowerMeter;
        /// <summary>
        /// Only stores the trunk; no device is contacted until SelectPowerMeter.
        /// </summary>
        public EA1SelectConnect(ICoreLogicTrunk trunk)
        {
            _EA1CoreLogicTrunk = trunk;
        }

        public ICoreLogicTrunk PowerMeterCoreLogicTrunk
        {
            // This object doesn't have its own trunk object, so it returns
            // the high level controlling trunk object that contains it.
            get
            {
                return _EA1CoreLogicTrunk;
            }
        }

        public void SelectPowerMeter(IPMInfo pmInfo)
        {
            IList<IPMInfo> pmList = new List<IPMInfo>();

            var enumerator = ((ISupportGetInterfaceX)_EA1CoreLogicTrunk).GetInterfaceX("POWERMETER_ENUMERATOR") as EA1Enumerator;
            pmList = enumerator.EnumeratePowerMeters();
            // The returned info carries the address and in-use flag checked below and the PMInfo
            // stored as the selection.
            var info = (enumerator as EA1Enumerator).GetInfo(pmInfo);
            if (info == null)
            {
                //Connection failed. Reset everything.
                this.Disconnect();
                this.Channel = 0;
                return;
            }

            // Both checks run before any field of this object changes, so a rejected device leaves
            // the previous state alone.
            if (!NetworkExtensions.IsInNetwork(info.IPAddress, null))
            {
                throw new ApplicationException(String.Format("Failed to connect to EA-1: Configured address ({0}) is not in the current network address space.", info.IPAddress));
            }


            if (info.IsInUse)
            {
                throw new ApplicationException("Failed to connect to EA-1: Device is already in use.");
            }


            // Must be set before Channel is assigned, because the Channel setter throws while
            // _pmInfo is null.
            this._pmInfo = info.PMInfo;

            // Counts leading channels with an empty IDString: with ID strings "", "", "A" the
            // first measurement channel is 2; if all are blank the count can exceed 3, which the
            // Channel setter ignores.
            short firstMeasurementChannel = 0;
            // See which channel is the first one with data (first with a non-blank IDString)
            foreach (ChannelInfo channelInfo in this._pmInfo.ChannelInfo)
            {
                if (channelInfo.IDString == "")
                {
                    firstMeasurementChannel++;
                }
                else
                {
                    break;
                }
            }
            Channel = firstMeasurementChannel;
            try
            {
                // The constructor connects and initializes the device, so network and protocol
                // errors surface here and are wrapped below.
                _EA1PowerMeter = new EA1PowerMeter(info);
                ((ISupportInterfaceX)_EA1CoreLogicTrunk).AddInterfaceX("MIVELIN_EA1", _EA1PowerMeter);
                // Handlers are attached after construction, so a failure during initialization
                // raises no event into this object.
                _EA1PowerMeter.PowerMeterDisconnected += _EA1PowerMeter_PowerMeterDisconnected;
                _EA1PowerMeter.MeasurementArrived += _EA1PowerMeter_MeasurementArrived;
                // Start Power readings with EA1's max read period limit
                _EA1PowerMeter.StartPowerReadings(67);
            }
            catch (Exception e)
            {
                this.Disconnect();
                // The original exception stays attached as the inner exception.
                throw new ApplicationException("Failed to connect to EA-1: " + e.Message, e);
            }

        }


        /// <summary>
        /// Hands a lost connection to the parent selector found as "POWERMETER_PARENT" so the whole
        /// selection is torn down; it can run on the polling thread while the meter holds its
        /// connection lock.
        /// </summary>
        void _EA1PowerMeter_PowerMeterDisconnected(object sender, EventArgs e)
        {
            var pmSelect = ((ISupportGetInterfaceX)_EA1CoreLogicTrunk).GetInterfaceX("POWERMETER_PARENT") as Fenreria.PowerMeter.PowerMeterSelectConnect;
            if (pmSelect != null)
                pmSelect.Disconnect();
        }

        /// <summary>
        /// Runs on the meter's polling thread for each reading that parsed.
        /// </summary>
        void _EA1PowerMeter_MeasurementArrived(object sender, MeasureArrivedEventArgs e)
        {
            this.Reading = e.Measurement;
        }

        public void Disconnect()
        {

            if (_EA1PowerMeter != null)
            {
                var enumerator = ((ISupportGetInterfaceX)_EA1CoreLogicTrunk).GetInterfaceX("POWERMETER_ENUMERATOR") as EA1Enumerator;
                if (enumerator != null)
                {
                    enumerator.RemoveDevice(_EA1PowerMeter.Info);
                }
                // Polling stops and both handlers are removed before the meter disconnects, so the
                // PowerMeterDisconnected event it raises does not call back into the parent
                // selector.
                _EA1PowerMeter.StopPowerReadings();
                _EA1PowerMeter.PowerMeterDisconnected -= _EA1PowerMeter_PowerMeterDisconnected;
                _EA1PowerMeter.MeasurementArrived -= _EA1PowerMeter_MeasurementArrived;
                _EA1PowerMeter.Disconnect();
                _EA1PowerMeter = null;

                // The registered interfaces are removed only when the trunk is an
                // EA1CoreLogicTrunk.
                if ((_EA1CoreLogicTrunk as EA1CoreLogicTrunk) != null)
                {
                    (_EA1CoreLogicTrunk as EA1CoreLogicTrunk).RemoveInterfaceX("MIVELIN_EA1");
                    (_EA1CoreLogicTrunk as EA1CoreLogicTrunk).RemoveInterfaceX("POWERMETER_CONFIG");
                }
                

            }

            // Cleared even when no meter exists; afterwards SelectedPowerMeter returns null, and
            // the Channel setter and GetState throw.
            _pmInfo = null;
        }

        public IPowerMeter SelectedPowerMeter
        {
            get
            {
                if (this._pmInfo == null)
                {
                    return null;
                }

                // The selector itself serves as the selected meter, through the PowerMeterBase
                // members it inherits and overrides.
                return this;
            }
        }

        public IPMInfo SelectedPowerMeterInfo
        {
            get
            {
                return _pmInfo;
            }
        }

        public override short Channel
        {
            set
            {
                if (this._pmInfo == null)
                {
                    throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can set a channel");
                }
                // Values outside 0 to 3 are ignored, with no error and no callback.
                if ((value >= 0) && (value <= 3))
                {
                    base._channel = value;
                    base._powerMeterChannelChangeCallbacks.CallAll(delegate(IPowerMeterChannelChange cb)
                    {
                        cb.PowerMeterChannelChanged(this);
                    });
                }
            }
        }

        /// <summary>
        /// Power with no prefix, matching the "W" unit EA1PowerMeter puts on each measurement.
        /// </summary>
        public override EvsaLix.Results.Translation.EnergyUnitBase PowerMeterUnitBase
        {
            get
            {
                return EvsaLix.Results.Translation.EnergyUnitBase.Power;
            }
        }

        public override EvsaLix.Results.Translation.EnergyUnitQuantifier PowerMeterUnitQuantifier
        {
            get
            {
                return EvsaLix.Results.Translation.EnergyUnitQuantifier.None;
            }
        }

        #region IPersistent Members

        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            EvsaLix.Configuration.PersistentStateDictionary state = new EvsaLix.Configuration.PersistentStateDictionary();

            // Nothing can be saved until a meter is selected.
            if (this._pmInfo == null)
            {
                throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can save the state");
            }

            state["CHANNELNUMBER"] = base._channel;
            state["SCALE"] = base._scale;

            // The nested CONFIG entry is added only when the trunk exposes "POWERMETER_CONFIG";
            // SetState reads back the same three keys.
            var bscState = ((ISupportGetInterfaceX)_EA1CoreLogicTrunk).GetInterfaceX("POWERMETER_CONFIG") as EvsaLix.Configuration.IPersistent;
            if (bscState != null)
                state["CONFIG"] = bscState.GetState();

            return state;
        }


        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {

            //set the channel
            try
            {
                // Each key is restored in its own try, so a missing key, a value of another type,
                // or the Channel setter throwing while nothing is selected skips only that step.
                this.Channel = (short)((IDictionary<string, object>)nodes)["CHANNELNUMBER"];
            }
            catch { }
            
                

            try
            {
                this.Scale = (double)((IDictionary<string, object>)nodes)["SCALE"];
            }
            catch { }

            // A missing CONFIG key is skipped, like the channel and scale steps above it.
            object configNode;
            if (((IDictionary<string, object>)nodes).TryGetValue("CONFIG", out configNode) && (configNode as EvsaLix.Configuration.IPersistentStateDictionary) != null)
            {
                var stateNode = ((IDictionary<string, object>)nodes)["CONFIG"] as EvsaLix.Configuration.IPersistentStateDictionary;
                var bscState = ((ISupportGetInterfaceX)this.PowerMeterCoreLogicTrunk).GetInterfaceX("POWERMETER_CONFIG") as EvsaLix.Configuration.IPersistent;
                // The nested dictionary is passed on only if a "POWERMETER_CONFIG" interface
                // exists on the trunk.
                if (bscState != null)
                    bscState.SetState(stateNode);
            }
        }
        #endregion

        #region IPrivilege Members
        // As the other drivers' selectors (068, 069): the power meter's privileges are the main
        // program's power meter selector's (036), which does not ask the driver.
        public Fenreria.Interfaces.Privilege.IPrivilegeDictionary GetPrivilege()
        {
            throw new NotImplementedException();
        }

        public void GetPrivilege(ref Fenreria.Interfaces.Privilege.IPrivilegeDictionary privileges)
        {
            throw new NotImplementedException();
        }

        public void SetPrivilege(Fenreria.Interfaces.Privilege.IPrivilegeDictionary privilege)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(EvsaLix.Application.ApplicationTypes applicationType, string panel)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(string panel)
        {
            throw new NotImplementedException();
        }
        #endregion


        #region legacy mapping
        /// <summary>
        /// Each legacy property goes to the live meter only while it is connected, and otherwise
        /// falls back to the base class.
        /// </summary>
        public override string[] AvailableWaveLengths
        {
            get
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    return _EA1PowerMeter.AvailableWaveLengths;
                }
                else
                {
                    return base.AvailableWaveLengths;
                }
            }
        }

        public override string WaveLength
        {
            get
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    return _EA1PowerMeter.WaveLength;
                }
                else
                {
                    return base.WaveLength;
                }
            }
            set
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    // Sends commands to the device at once, following the known-list, clamping and
                    // ignore rules of EA1PowerMeter's WaveLength setter.
                    _EA1PowerMeter.WaveLength = value;
                }
                else
                {
                    base.WaveLength = value;
                }
            }
        }

        public override string[] AvailableRanges
        {
            get
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    return _EA1PowerMeter.AvailableRanges;
                }
                else
                {
                    return base.AvailableRanges;
                }
            }
        }

        public override string Range
        {
            get
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    return _EA1PowerMeter.Range;
                }
                else
                {
                    return base.Range;
                }
            }
            set
            {
                if (_EA1PowerMeter != null && _EA1PowerMeter.IsConnected)
                {
                    // Goes straight to the device through the meter's Range setter, which looks
                    // the name up in its AvailableRanges.
                    _EA1PowerMeter.Range = value;
                }
                else
                {
                    base.Range = value;
                }
            }
        }
        #endregion
    }
}
