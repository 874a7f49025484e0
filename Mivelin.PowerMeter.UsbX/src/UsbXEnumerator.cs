/*
 * Lists attached power meters by driving the shared USB driver obtained from the trunk. It checks
 * the open warning, refreshes and counts devices, then reads each device's info and queries its
 * channel 0. A device is added only when that channel query returns 0 with a non-zero serial
 * number, and any other outcome drops it. CloseUSB is called on each exit that follows the device
 * count.
 */
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using System;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.UsbX
{
    public class UsbXEnumerator : IPowerMeterEnumerator
    {
        private ICoreLogicTrunk _usbxCoreLogicTrunk;
        public UsbXEnumerator(ICoreLogicTrunk trunk)
        {
            _usbxCoreLogicTrunk = trunk;
        }
        public IList<IPMInfo> EnumeratePowerMeters()
        {
            var list = new List<IPMInfo>();

            IMivelinUsbX driver = null;
            try
            {
                // The driver constructor can throw; the catch turns that into an empty list.
                driver = _usbxCoreLogicTrunk.GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_USBX.ToString()) as IMivelinUsbX;
            }
            catch
            {
                return list;
            }
            int warning = 0;
            // Only the warning decides whether to go on; the open result in ret is not checked.
            int ret = driver.OpenUSB(ref warning);
            if (warning != 0)
            {
                return list;
            }

            driver.RefreshAllDevices();

            short numberOfDevices = 0;
            ret = driver.GetNumberOfDevices(ref numberOfDevices);
            if (ret != 0)
            {
                driver.CloseUSB();
                return list;
            }

            // NOTE: This whole code assumes the best case, that each device will contain a unique
            // serial number associated with that actual device and none of that device's 
            // CHANNELS!!

            for (short i = 0; i < numberOfDevices; i++)
            {
                short deviceHandle = 0;
                ret = driver.GetDeviceHandle(i, ref deviceHandle);
                int serialNumber = 0;
                object nameString = null;
                // The return code is not checked. A reply that cannot be parsed leaves
                // serialNumber at 0 and nameString null.
                driver.GetDeviceInfo(deviceHandle, ref serialNumber, ref nameString);

                var pmInfo = new PMInfo("Mivelin", nameString as string, serialNumber.ToString(), false,
                    "Mivelin.PowerMeter.UsbX.dll");

                var foundSerialNumber = false;
                IList<IChannelInfo> channelInfo = new List<IChannelInfo>();

                try
                {
                    object idString = null;
                    nameString = null;
                    // serialNumber still holds the device serial here, so a channel reply that
                    // cannot be parsed passes it back unchanged.
                    ret = driver.GetChannelInfo(deviceHandle, 0, ref serialNumber, ref idString, ref nameString);
                    // A zero serial is routed to the same branch as the code that yields the "No
                    // head is connected" entry.
                    if (serialNumber == 0) ret = -2147220974;
                    switch (ret)
                    {
                        // The empty catch below swallows this throw, so channelInfo stays empty
                        // and the device is not listed.
                        case -2147220976: throw new Exception("Invalid head channel");
                        case -2147220974:
                            {
                                var info = new ChannelInfo();
                                info.IDString = "";
                                info.NameString = "No head is connected";
                                info.SerialNumber = "";
                                channelInfo.Add(info);
                                break;
                            }
                        case 0:
                            {
                                foundSerialNumber = true;
                                var info = new ChannelInfo();
                                info.IDString = idString as string;
                                info.NameString = nameString as string;
                                info.SerialNumber = serialNumber.ToString();
                                channelInfo.Add(info);
                                break;
                            }
                    }
                }
                catch
                {
                }

                pmInfo.ChannelInfo = channelInfo;

                // Placeholder entries are built, but with foundSerialNumber false the device is
                // dropped.
                if (foundSerialNumber)
                {
                    list.Add(pmInfo);
                }
            }
            // This driver's CloseUSB reports 0 without closing the control; the real close happens
            // in its Dispose.
            driver.CloseUSB();
            return list;
        }
    }
}
