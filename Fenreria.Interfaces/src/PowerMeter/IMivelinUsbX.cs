using System;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Privilege;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    public interface IMivelinUsbX : ISupportServerChange, IDisposable
    {
        int OpenUSB(ref int warning); // Open ALL the power meters accesible by USB.  Use warnings or null.
        int RefreshAllDevices();     // Redetect all the powermeters available (If they're plugged in after opening. )

        int CloseUSB();  // Close ALL the powermeters.

        int GetNumberOfDevices(ref Int16 numberOfDevices);

        int GetDeviceHandle(Int16 deviceIndex, ref Int16 deviceHandle);  // convert index to handle, where handle = index
        int GetDeviceInfo(Int16 deviceHandle, ref Int32 serialNumber, ref Object nameString);  // works with handle
        int GetChannelInfo(Int16 deviceHandle, Int16 channel, ref Int32 serialNumber, ref Object idString, ref Object nameString);

        int GetMeasurementMode(Int16 deviceHandle, Int16 channel, ref Int16 mode); // Returns either ENERGY or POWER <on error, unknown>

        int GetRanges(Int16 deviceHandle, Int16 channel, ref Int16 rangeIndex, ref Object rangeStrings); // Get available ranges as float, store as int. (CONVERSION)

        int StartCS(Int16 deviceHandle);  // Start continuous reading from all channels which have constant streaming enabled.
        int StopCS(Int16 deviceHandle);  // Stop constant streaming for all channels of this device.
        int StopAllCS();                 // Stop constant streaming for ALL devices.
        int EnableDisableChannelForCS(Int16 deviceHandle, Int16 channel, Int16 enable); // Enable/disable streaming for a specific channel.

        int GetData();   // Works ONCE.
    }
}
