using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Management;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace Fenreria.Shared
{
    /// <summary>
    /// Checks attached USB devices by matching vendor and product ids as substrings of WMI device
    /// ids.
    /// </summary>
    public static class USBDevices
    {
        public static bool DeviceConnected(string vid, string pid = null)
        {
            // WMI, which lists the attached devices, is Windows': elsewhere (Mono has none) this
            // cannot tell, and answers that the device may be there, so that the caller asks the
            // device's own library (the Talnezo enumeration, 119).
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return true;
            }

            IList<string> deviceAddresses = LookUpUsbDeviceAddresses();
            foreach (string deviceAddress in deviceAddresses)
            {
                // A null pid matches any product, so only the vendor id is checked.
                bool addressContainsPid = pid == null || deviceAddress.Contains(pid);
                bool addressContainsVid = deviceAddress.Contains(vid);
                if (addressContainsVid && addressContainsPid)
                {
                    return true;
                }
            }
            return false;
        }

        public static IList<string> LookUpUsbDeviceAddresses()
        {
            var usbControllerDevices = QueryMi("Select * from Win32_USBControllerDevice");
            List<string> usbDeviceAddresses = new List<string>();
            foreach (ManagementBaseObject usbControllerDevice in usbControllerDevices)
            {
                // Dependent is a WMI object path; the part after "DeviceID=" holds the vendor and
                // product ids.
                string dependent = (string)usbControllerDevice.GetPropertyValue("Dependent");
                //Build an array - token 1 on the device id from the dependents node;
                var startupDevice = dependent.Split(new[] { "DeviceID=" }, 2, System.StringSplitOptions.None)[1];
                usbDeviceAddresses.Add(startupDevice);
            }

            return usbDeviceAddresses;
        }

        /// <summary>
        /// The searcher is disposed on return while the caller still enumerates the returned
        /// collection.
        /// </summary>
        private static ManagementObjectCollection QueryMi(string query)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                return searcher.Get();
            }
        }
    }
}
