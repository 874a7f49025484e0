/*
 * Selects one USB power meter by serial number, finds its device handle, and streams readings from
 * a single channel of it. SelectPowerMeter fills _pmInfo and _deviceHandle, then sets Channel,
 * which does all the device work: it stops streaming, disables the old channel, reads the mode and
 * ranges, notifies listeners, registers the router and starts streaming on the new channel. Each
 * reading arrives through the router into MeasureArrivedEvent, which rescales it and adds a unit
 * prefix. Disconnect undoes the streaming setup, and SetState also goes through the Channel
 * setter, so a meter must be selected before either is used.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.UsbX
{
    public class UsbXSelectConnect : PowerMeterBase, IPowerMeterSelectConnect, ISupportServerChange, IPersistent, IPrivilege
    {
        private readonly ICoreLogicTrunk _usbxCoreLogicTrunk;
        private readonly IMivelinUsbX _mivelinUsbX;
        private short _deviceHandle;
        private short _deviceIndex = -1;
        private short _measurementMode;
        private object _rangeStrings;
        private short _rangeIndex;
        private readonly MeasureArrivedRouter _measureArrivedRouter;

        public UsbXSelectConnect(ICoreLogicTrunk usbxCoreLogicTrunk) 
        {
            _usbxCoreLogicTrunk = usbxCoreLogicTrunk;
           // The device interface is looked up by its enum name, and the router is subscribed once
           // here so that later AddCallback and RemoveCallback calls only attach or detach the
           // same router.
           _mivelinUsbX = _usbxCoreLogicTrunk.GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString()) as
                        IMivelinUsbX;

           _measureArrivedRouter = new MeasureArrivedRouter();
           _measureArrivedRouter.MeasureArrivedEvent += MeasureArrivedEvent;
        }

        public ICoreLogicTrunk PowerMeterCoreLogicTrunk
        {
            get { throw new NotImplementedException(); }
        }

        public void SelectPowerMeter(IPMInfo pmInfo)
        {
            IList<IPMInfo> pmInfoList = new List<IPMInfo>();
            var usbXEnumerator = _usbxCoreLogicTrunk.GetInterfaceX(PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString()) as
                                 IPowerMeterEnumerator;

            pmInfoList = usbXEnumerator.EnumeratePowerMeters();
            // Matching is by serial number only. The enumerator leaves out meters with no head, so
            // the position in its list is not the device index; the device index is that of the
            // device with the same serial number.
            for (short i = 0; i < pmInfoList.Count; i++)
            {
                if (pmInfo.SerialNumber == pmInfoList[i].SerialNumber)
                {
                    _pmInfo = pmInfoList[i];
                    short numberOfDevices = 0;
                    _mivelinUsbX.GetNumberOfDevices(ref numberOfDevices);
                    // Walks every device index and keeps the handle of each one it visits, so
                    // after the break _deviceIndex and _deviceHandle belong to the device whose
                    // integer serial, as a string, equals the selected serial.
                    for (_deviceIndex = 0; _deviceIndex < numberOfDevices; _deviceIndex++)
                    {
                        int serialNumber = 0;
                        object nameString = null;
                        _mivelinUsbX.GetDeviceHandle(_deviceIndex, ref _deviceHandle);
                        _mivelinUsbX.GetDeviceInfo(_deviceHandle, ref serialNumber, ref nameString);
                        if (serialNumber.ToString() == _pmInfo.SerialNumber)
                            break;
                    }
                    // Picks the first channel whose IDString is not empty; for example, with ID
                    // strings "", "", "X" the channel is 2, and if all are empty ch ends at the
                    // channel count.
                    short ch = 0;
                    foreach (ChannelInfo sensorInfo in _pmInfo.ChannelInfo)
                    {
                        if (sensorInfo.IDString != string.Empty) break;
                        ch += 1;
                    }
                    // Setting Channel here, not _channel, runs the setter's whole start-up
                    // sequence, and it needs _pmInfo and _deviceHandle to be set first.
                    Channel = ch;
                    return;
                }
            }
            throw new IndexOutOfRangeException("SelectPowerMeter(IPMInfo) not found");
        }

        public void Disconnect()
        {
            // Streaming is stopped before the channel is disabled and the router removed, and
            // _pmInfo is cleared last, so SelectedPowerMeter returns null only after teardown
            // succeeds.
            _mivelinUsbX.StopAllCS();
            _mivelinUsbX.EnableDisableChannelForCS(_deviceHandle, _channel, 0);
            if (!_mivelinUsbX.RemoveCallback(_measureArrivedRouter))
            {
                throw new InvalidOperationException("PulsarSelectConnect is unable to remove MeasureArrivedEvent callback");
            }
            _pmInfo = null;
        }

        public IPowerMeter SelectedPowerMeter
        {
            get
            {
                if (_pmInfo != null)
                    return this;
                else
                    return null;
            }
        }

        public IPMInfo SelectedPowerMeterInfo
        {
            get { return _pmInfo; }
        }

        public override short Channel
        {
            set
            {
                if (_pmInfo == null)
                {
                    throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can set a channel");
                }

                // Values outside 0 to 3 are ignored without an exception, leaving the current
                // channel and streaming unchanged.
                if (value >= 0 && value <= 3)
                {
                    _mivelinUsbX.StopAllCS();
                    // The old channel is only disabled when it differs from the new one and lies
                    // in the valid range, so reselecting the same channel keeps it enabled.
                    if (value != _channel && _channel >= 0 && _channel <= 3)
                    {
                        _mivelinUsbX.EnableDisableChannelForCS(_deviceHandle, _channel, 0);
                    }
                    _channel = value;
                    _mivelinUsbX.GetMeasurementMode(_deviceHandle, _channel, ref _measurementMode);
                    _reading.Value = 0;
                    // Mode 0 is reported in joules and any other mode in watts, and the reading is
                    // reset to 0 until the first measurement arrives.
                    _reading.Units = (_measurementMode == 0) ? "J" : "W";
                    _rangeIndex = 0;
                    _rangeStrings = null;
                    _mivelinUsbX.GetRanges(_deviceHandle, _channel, ref _rangeIndex, ref _rangeStrings);
                    // Listeners are told about the change before streaming restarts, so they see
                    // the new channel with a zeroed reading.
                    _powerMeterChannelChangeCallbacks.CallAll(cb => cb.PowerMeterChannelChanged(this));

                    if (!_mivelinUsbX.AddCallback(_measureArrivedRouter))
                    {
                        throw new InvalidOperationException("PulsarSelectConnect is unable to register for MeasureArrivedEvent");
                    }
                    _mivelinUsbX.EnableDisableChannelForCS(_deviceHandle, _channel, 1);
                    _mivelinUsbX.StartCS(_deviceHandle);
                }
            }
        }

        public override void GetData()
        {
            _mivelinUsbX.GetData();
        }

        private void MeasureArrivedEvent(object obj)
        {
            var measureArgs = obj as MeasureArrivedEventArgs;
            // Scales the reading by steps of 1000 until its magnitude is at least 1, tracking the
            // steps in decimals. The sign is kept because only the absolute value is tested. For
            // example, 0.0025 W becomes 2.5 with decimals 1, giving "mW". 25000 W goes to 0.025
            // with decimals -2 and then back to 25 with decimals -1, giving 25 "kW". Zero is not
            // scaled and gets no prefix.
            _reading = measureArgs.Measurement;
            int decimals = 0;
            double value = Math.Abs(_reading.Value);
            if (value > 0)
            {
                while (value > 10)
                {
                    decimals--;
                    value /= 1000;
                    _reading.Value /= 1000;
                }
                while (value < 1)
                {
                    decimals++;
                    value *= 1000;
                    _reading.Value *= 1000;
                }
            }
            string units = (_measurementMode == 0) ? "J" : "W";
            string prefix = "";
            // A decimals value outside -2 to 4 leaves the prefix empty, so the unit shows no
            // prefix while the value stays scaled.
            switch (decimals)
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
        /// The state holds only the channel number and scale, under the enum-name keys that
        /// SetState reads back.
        /// </summary>
        public new IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            if (_pmInfo == null)
            {
                throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can save the state");
            }

            state[ChannelInfoState.CHANNELNUMBER.ToString()] = _channel;
            state[PMInfoState.SCALE.ToString()] = _scale;
            return state;
        }

        /// <summary>
        /// Each value is restored in its own try block, so a missing key, a value of the wrong
        /// boxed type, or an unselected meter leaves that setting as it was without stopping the
        /// other. The channel unbox needs a boxed short, so a boxed int throws and is ignored.
        /// </summary>
        public new void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // This goes through the Channel setter, so restoring the channel also restarts
                // streaming on the device.
                Channel =
                    (short)nodes[ChannelInfoState.CHANNELNUMBER.ToString()];
            }
            catch
            {
            }

            try
            {
                Scale = (double)nodes[PMInfoState.SCALE.ToString()];
            }
            catch
            {
            }
        }

        public void UpdateState(IPersistentStateDictionary nodes)
        {
        }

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
