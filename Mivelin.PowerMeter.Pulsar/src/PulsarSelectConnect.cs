/*
 * Connects to one power meter through the IMivelinFastX device interface, selects a channel on it
 * and turns incoming measurements into scaled readings with metric unit prefixes. SelectPowerMeter
 * matches the requested meter by serial number, stores its info, finds its device handle and then
 * sets Channel. The Channel setter stops acquisition, switches channels, registers the router
 * callback and restarts acquisition. Measurements reach MeasureArrivedEvent through
 * MeasureArrivedRouter, which overwrites the shared _reading. Disconnect stops acquisition,
 * unregisters the callback and clears the selection.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.Privilege;
using Fenreria.PowerMeter;
using Fenreria.Shared;
using IPMInfo = Fenreria.Interfaces.PowerMeter.IPMInfo;

namespace Mivelin.PowerMeter.Pulsar
{
    public class PulsarSelectConnect : PowerMeterBase, IPowerMeterSelectConnect
    {
        private readonly Fenreria.TreePattern.Interfaces.ICoreLogicTrunk _pulsarCoreLogicTrunk;
        private readonly IMivelinFastX _mivelinFastX;
        /// <summary>
        /// Stays at -1 until SelectPowerMeter runs the device search, which leaves it at the
        /// position where that search stopped.
        /// </summary>
        private Int16 _deviceIndex = -1;
        private Int16 _deviceHandle;
        private Int16 _measurementMode;
        private Object _rangeStrings;
        private Int16 _rangeIndex;
        /// <summary>
        /// Routes device measurements to MeasureArrivedEvent; it is handed to the device in the
        /// Channel setter and taken back in Disconnect.
        /// </summary>
        private readonly MeasureArrivedRouter _measureArrivedRouter;

        public PulsarSelectConnect(Fenreria.TreePattern.Interfaces.ICoreLogicTrunk pulsarCoreLogicTrunk)
        {
            _pulsarCoreLogicTrunk = pulsarCoreLogicTrunk;
            // The device interface is looked up from the trunk by name; a missing or differently
            // typed interface leaves this field null because of the "as" cast.
            _mivelinFastX = _pulsarCoreLogicTrunk.GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString()) as IMivelinFastX;
            _measureArrivedRouter = new MeasureArrivedRouter();
            _measureArrivedRouter.MeasureArrivedEvent += MeasureArrivedEvent;
        }

        public Fenreria.TreePattern.Interfaces.ICoreLogicTrunk PowerMeterCoreLogicTrunk { get { throw new NotImplementedException(); } }

        public void SelectPowerMeter(IPMInfo pmInfo)
        {
            var pmEnum = _pulsarCoreLogicTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) as IPowerMeterEnumerator;
            var list = pmEnum != null ? pmEnum.EnumeratePowerMeters() : new List<IPMInfo>();
            // The enumerator leaves out meters with no head, so the position in its list is not
            // the device index; the device index is that of the device with the same serial number.
            for (Int16 i = 0; i < list.Count; i++)
            {
                if (pmInfo.SerialNumber == list[i].SerialNumber)
                {
                    _pmInfo = list[i];
                    Int16 numberOfDevices = 0;
                    _mivelinFastX.GetNumberOfDevices(ref numberOfDevices);
                    // Walks the devices until one reports the same serial number, comparing the
                    // integer serial as a string; _deviceHandle keeps the handle fetched for the
                    // device where the loop stops.
                    for (_deviceIndex = 0; _deviceIndex < numberOfDevices; _deviceIndex++)
                    {
                        Int32 serialNumber = 0;
                        Object nameString = null;
                        _mivelinFastX.GetDeviceHandle(_deviceIndex, ref _deviceHandle);
                        _mivelinFastX.GetDeviceInfo(_deviceHandle, ref serialNumber, ref nameString);
                        if (serialNumber.ToString() == _pmInfo.SerialNumber)
                            break;
                    }
                    Int16 channel = 0;
                    // Picks the first channel with a nonempty ID string, e.g. IDs empty, empty,
                    // set gives channel 2. If no ID is set, channel equals the number of channels,
                    // and the Channel setter does nothing for values outside 0 to 3.
                    foreach (var channelInfo in _pmInfo.ChannelInfo)
                    {
                        if (channelInfo.IDString != String.Empty)
                            break;
                        channel++;
                    }
                    Channel = channel;
                    return;
                }
            }
            // Reached when no enumerated meter has the requested serial number.
            throw new IndexOutOfRangeException("SelectPowerMeter(IPMInfo) not found");
        }

        public void Disconnect()
        {
            // Acquisition stops before the channel is disabled and the callback removed; _pmInfo
            // is cleared last, so SelectedPowerMeter then returns null.
            _mivelinFastX.StopAllCS();
            _mivelinFastX.EnableDisableChannelForCS(_deviceHandle, _channel, 0);
            if (!_mivelinFastX.RemoveCallback(_measureArrivedRouter))
                throw new InvalidOperationException("PulsarSelectConnect is unable to remove MeasureArrivedEvent callback");
            _pmInfo = null;
        }

        public IPowerMeter SelectedPowerMeter { get { return _pmInfo == null ? null : this; } }
        public IPMInfo SelectedPowerMeterInfo { get { return _pmInfo; } }

        public override Int16 Channel
        {
            set
            {
                if (_pmInfo == null)
                    throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can set a channel");
                // Values outside 0 to 3 are ignored without an error.
                if (value >= 0 && value <= 3)
                {
                    // Acquisition is stopped before the old channel is disabled and restarts only
                    // after the new channel is enabled and the callback added.
                    _mivelinFastX.StopAllCS();
                    if (value != _channel && _channel >= 0 && _channel <= 3) 
                        _mivelinFastX.EnableDisableChannelForCS(_deviceHandle, _channel, 0);
                    _channel = value;
                    // Mode 0 is treated as energy in joules and any other mode as power in watts;
                    // the reading is reset to 0 in those units until a measurement arrives.
                    _mivelinFastX.GetMeasurementMode(_deviceHandle, _channel, ref _measurementMode);
                    _reading.Value = 0;
                    _reading.Units = _measurementMode == 0 ? "J" : "W";
                    _rangeIndex = 0;
                    _rangeStrings = null;
                    // The range index and strings are reset so that GetRanges fills them fresh for
                    // the new channel.
                    _mivelinFastX.GetRanges(_deviceHandle, _channel, ref _rangeIndex, ref _rangeStrings);
                    // Listeners are told of the change before acquisition resumes.
                    _powerMeterChannelChangeCallbacks.CallAll(cb => cb.PowerMeterChannelChanged(this));
                    if (!_mivelinFastX.AddCallback(_measureArrivedRouter))
                        throw new InvalidOperationException("PulsarSelectConnect is unable to register for MeasureArrivedEvent");
                    _mivelinFastX.EnableDisableChannelForCS(_deviceHandle, _channel, 1);
                    _mivelinFastX.StartCS(_deviceHandle);
                }
            }
        }

        public override bool Trigger
        {
            set
            {
                _trigger = value;
                // The device takes the flag as 1 or 0 for the current channel.
                _mivelinFastX.SetExtTrigOnOff(_deviceHandle, _channel, (Int16) (value ? 1 : 0));
                _powerMeterTriggerChangeCallbacks.CallAll(cb => cb.PowerMeterTriggerChanged(this));
            }
        }

        public override void GetData()
        {
            _mivelinFastX.GetData();
        }

        private void MeasureArrivedEvent(object obj)
        {
            // Replaces the shared reading with the arrived measurement, then rescales it in steps
            // of 1000 so its magnitude ends between 1 and 1000, and names the step with a metric
            // prefix.
            var args = obj as MeasureArrivedEventArgs;
            _reading = args.Measurement;
            Int32 powerOrderOfMagnitude = 0;
            Double localReading = Math.Abs(_reading.Value);
            if (localReading != 0)
            {
                // Worked examples: 2500 becomes 2.5 at order -1, giving "k". 0.0042 becomes 4.2 at
                // order 1, giving "m". 50 first drops to 0.05 and then climbs back to 50, ending
                // at order 0 with no prefix.
                while (localReading > 10)
                {
                    powerOrderOfMagnitude--;
                    localReading /= 1000.0;
                    _reading.Value /= 1000.0;
                }
                while (localReading < 1)
                {
                    powerOrderOfMagnitude++;
                    localReading *= 1000.0;
                    _reading.Value *= 1000.0;
                }
            }
            string units = _measurementMode == 0 ? "J" : "W";
            string prefix = "";
            // Orders outside -2 to 4 keep the scaled value but get no prefix.
            switch (powerOrderOfMagnitude)
            {
                case -2:
                    prefix = "M";
                    break;
                case -1:
                    prefix = "k";
                    break;
                case 1:
                    prefix = "m";
                    break;
                case 2:
                    prefix = "u";
                    break;
                case 3:
                    prefix = "n";
                    break;
                case 4:
                    prefix = "p";
                    break;
            }
            _reading.Units = prefix + units;
        }

        /// <summary>
        /// Saves the channel, trigger and scale, and throws if no meter is selected.
        /// </summary>
        public EvsaLix.Configuration.IPersistentStateDictionary GetState()
        {
            var states = new PersistentStateDictionary();
            if (_pmInfo == null)
                throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can save the state");
            states[ChannelInfoState.CHANNELNUMBER.ToString()] = _channel;
            states[PMInfoState.TRIGGER.ToString()] = _trigger;
            states[PMInfoState.SCALE.ToString()] = _scale;
            return states;
        }

        /// <summary>
        /// Each value is applied on its own. A missing key, a wrong type or a failing setter skips
        /// only that value; for example, without a selected meter the channel step throws and is
        /// skipped, while trigger and scale are still attempted.
        /// </summary>
        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {
            try
            {
                Channel = (Int16)nodes[ChannelInfoState.CHANNELNUMBER.ToString()];
            }
            catch { }
            try
            {
                Trigger = (Boolean)nodes[PMInfoState.TRIGGER.ToString()];
            }
            catch { }
            try
            {
                Scale = (Double)nodes[PMInfoState.SCALE.ToString()];
            }
            catch { }
        }

        /// <summary>
        /// Leaves the meter unchanged; only SetState applies stored values.
        /// </summary>
        public void UpdateState(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {}

        public IPrivilegeDictionary GetPrivilege()
        {
            throw new NotImplementedException();
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotImplementedException();
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(string panel)
        {
            throw new NotImplementedException();
        }
    }
}
