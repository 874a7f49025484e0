/*
 * Builds the list of connected meters by driving the MivelinFastX interface. It refreshes the
 * device list, then for each device reads its handle, its info and four channels. Channel status
 * codes decide whether an entry is real, a placeholder or skipped. Only devices with at least one
 * real channel are returned.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria;

namespace Mivelin.PowerMeter.Pulsar
{
    public class PulsarEnumerator : IPowerMeterEnumerator
    {
        #region Private members
        /// <summary>
        /// Status codes from GetChannelInfo that select the placeholder and exception branches
        /// below.
        /// </summary>
        private const int InvalidChannel = unchecked((int)0x80040210);
        private const int NoHead = unchecked((int)0x80040212);
        private ICoreLogicTrunk _pulsarCoreLogicTrunk = null;
        #endregion private members
        #region Constructors
        public PulsarEnumerator(ICoreLogicTrunk trunk)
        {
            _pulsarCoreLogicTrunk = trunk;
        }
        #endregion
        #region IPowerMeterEnumerator Members

        /// <summary>
        /// Lists meters that have at least one readable sensor head. Returns an empty list if the
        /// MivelinFastX interface can't be obtained, if opening reports a warning, or if the
        /// device count can't be read.
        /// </summary>
        public IList<IPMInfo> EnumeratePowerMeters()
        {
            List<IPMInfo> pmInfo = new List<IPMInfo>();
            IMivelinFastX opiphirFastX = null;
            try
            {
                // The first request may construct MivelinFastX, which throws if its container
                // can't be created; that exception is caught here.
                opiphirFastX = (_pulsarCoreLogicTrunk as ISupportGetInterfaceX).GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_FASTX.ToString()) as IMivelinFastX;
            }
            catch
            {
                return pmInfo;
            }
            int warning = 0;
            // OpenUSB only reports the constructor's open, so only the warning is checked, not its
            // status.
            int ret = opiphirFastX.OpenUSB(ref warning);
            if (warning != 0)
            {
                return pmInfo;
            }
            // The refresh status is not checked.
            opiphirFastX.RefreshAllDevices();
            short numberOfDevices = 0;
            ret = opiphirFastX.GetNumberOfDevices(ref numberOfDevices);
            if (ret != 0)
            {
                // CloseUSB returns 0 without closing, so the shared instance stays open for later
                // callers.
                opiphirFastX.CloseUSB();
                return pmInfo;
            }
            for (short deviceIndex = 0; deviceIndex < numberOfDevices; deviceIndex++)
            {
                short deviceHandle = 0;
                // The statuses of the handle and device info calls are not checked.
                ret = opiphirFastX.GetDeviceHandle(deviceIndex, ref deviceHandle);
                int serialNumber = 0;
                object nameString = null;
                opiphirFastX.GetDeviceInfo(deviceHandle, ref serialNumber, ref nameString);
                PMInfo info = new PMInfo(
                    "Mivelin",
                    nameString as string,
                    serialNumber.ToString(),
                    true,
                    "Mivelin.PowerMeter.Pulsar.dll") as PMInfo;

                bool validChannels = false;
                IList<IChannelInfo> channelInfo = new List<IChannelInfo>();
                // Four channels are probed on every device.
                for (short channel = 0; channel < 4; channel++)
                {
                    try
                    {
                        object idString = null;
                        // nameString is reset because it still holds the device name. serialNumber
                        // is not reset, so it goes in holding the device serial.
                        nameString = null;
                        ret = opiphirFastX.GetChannelInfo(deviceHandle, channel, ref serialNumber, ref idString, ref nameString);
                        // A missing head adds a placeholder entry but does not make the device
                        // valid.
                        if (ret == NoHead)
                        {
                            ChannelInfo tmpInfo = new ChannelInfo();
                            tmpInfo.IDString = "";
                            tmpInfo.NameString = "No head is connected";
                            tmpInfo.SerialNumber = "";
                            channelInfo.Add(tmpInfo);
                            continue;
                        }
                        // The empty catch below swallows this exception, so an invalid channel is
                        // skipped like any other nonzero status.
                        if (ret == InvalidChannel)
                        {
                            throw new Exception("Invalid head channel");
                        }
                        if (ret != 0)
                        {
                            continue;
                        }
                        validChannels = true;
                        ChannelInfo chInfo = new ChannelInfo();
                        chInfo.IDString = idString as string;
                        chInfo.NameString = nameString as string;
                        chInfo.SerialNumber = serialNumber.ToString();
                        channelInfo.Add(chInfo);
                    }
                    catch
                    {
                    }
                }
                info.ChannelInfo = channelInfo;

                // For example, statuses 0, NoHead, NoHead, InvalidChannel give three entries and
                // the device is listed. Four NoHead give four placeholders, and the device is
                // dropped.
                if (validChannels)
                {
                    pmInfo.Add(info);
                }
            }
            // This only reports a status; the device stays open until MivelinFastX is disposed.
            opiphirFastX.CloseUSB();
            return pmInfo;
        }
        #endregion
    }
}
