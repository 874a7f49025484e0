/*
 * Finds attached cameras by asking the API for its device list and turning each matching entry
 * into an IDSInfo. Both the API and the logger come from the trunk. A missing API throws, while a
 * missing logger only silences logging. Unless force is true, a USB presence check runs first and
 * returns an empty list when it fails. One HiPerfTimer times each step for the debug messages. The
 * model comes from the text before the first dash, and the serial is read as hex from the text
 * after "SER".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
    public class TalnezoRawDataSourceEnumerator : SingletonRefObject, ITalnezoRawDataSourceEnumerator
    {
        readonly ICoreLogicTrunk _xenTrunk;
        readonly IAppLogger _logger = null;
        readonly HiPerfTimer _hiPerfTimer = new HiPerfTimer();

        public TalnezoRawDataSourceEnumerator(ICoreLogicTrunk trunk)
        {
            _xenTrunk = trunk;
            // The lookup uses as, so an absent or different-typed logger gives null and every
            // _logger?. call below is skipped.
            _logger = trunk.GetInterfaceX(LoggerInterfaces.APP_LOGGER.ToString()) as IAppLogger;
        }

        /// <summary>
        /// Enumerates attached Talnezo cameras as data sources. When force is false, a missing USB
        /// device with the checked ID ends the call early with an empty list and no Xeneth query.
        /// </summary>
        public IList<IDSInfo> EnumerateDataSources(bool force)
        {
            var camAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;
            // This throws instead of returning an empty list, so callers see a setup problem at
            // once.
            if (camAPI == null) { throw new InvalidOperationException("Could not find the Talnezo API in the Talnezo trunk."); }

            IList<IDSInfo> dsInfoList = new List<IDSInfo>();
            _hiPerfTimer.Start();

            if (!force)
            {
                if (!USBDevices.DeviceConnected("1B21", null)) //This is done to reduce the high disk IO associated w/Talnezo enumeration when a Talnezo camera is not connected.
                {
                    // This lap covers only the USB check, since the timer was started just above.
                    var stampLookUpUsbDeviceAddresses = _hiPerfTimer.Lap;
                    _logger?.Debug($"{nameof(TalnezoRawDataSourceEnumerator)}::{nameof(this.EnumerateDataSources)} - Time to LookUpUsbDeviceAddresses {stampLookUpUsbDeviceAddresses:N3} seconds", Array.Empty<object>());
                    return dsInfoList;
                }
            }

            var stringBuilder = new StringBuilder(1024);
            camAPI.GetDeviceList(stringBuilder);
            _logger?.Debug($"{nameof(TalnezoRawDataSourceEnumerator)}::{nameof(this.EnumerateDataSources)} - Time to GetDeviceList {_hiPerfTimer.Lap:N3} seconds", Array.Empty<object>());

            _hiPerfTimer.Stop();
            _logger?.Debug($"Xeneth found the following devices: {stringBuilder}", Array.Empty<object>());
            var deviceListParts = stringBuilder.ToString().Split(new char[] { '|' });
            // An empty device list splits into a single empty part, so it ends here with no
            // entries.
            if (deviceListParts.Length < 2)
            {
                _logger?.Debug("No compatible devices found", Array.Empty<object>());
                return dsInfoList;
            }
            // Steps two at a time. With an odd part count the last unpaired part is skipped.
            for (var index = 0; index + 1 < deviceListParts.Length; index += 2)
            {
                // Only the second part of each pair is read as the device text; the first part is
                // not used.
                var deviceString = deviceListParts[index + 1];
                if (!string.IsNullOrEmpty(deviceString))
                {
                    _logger?.Debug("Processing device with string " + deviceString, Array.Empty<object>());
                    // string.Contains is ordinal and case-sensitive, so lowercase "xeva-usb" would
                    // not match.
                    var isXevaDevice = deviceString.Contains("XS-USB");
                    isXevaDevice |= deviceString.Contains("XEVA-USB");
                    isXevaDevice |= deviceString.Contains("XEVA-CL");
                    if (!isXevaDevice)
                    {
                        _logger?.Debug(deviceString + " is not a Xeva device and will be ignored", Array.Empty<object>());
                    }
                    else
                    {
                        // Model name is the text before the first '-'. For "XEVA-USB ..." that
                        // gives "TalneZo-XEVA".
                        var dashIndex = deviceString.IndexOf("-", StringComparison.OrdinalIgnoreCase);
                        // Each matched marker contains a dash, so dashIndex is never -1 here.
                        var modelName = "TalneZo-" + deviceString.Substring(0, dashIndex);
                        // The + 4 skips "SER" and one more character; for text ending "(SER 00FF)"
                        // the slice is "00FF", read as hex to 255. If "SER" is missing, the start
                        // becomes 3. A bad slice throws out of the whole call, so later devices
                        // are not listed.
                        var serialStart = deviceString.IndexOf("SER", StringComparison.OrdinalIgnoreCase) + 4;
                        var serialEnd = deviceString.IndexOf(")", StringComparison.OrdinalIgnoreCase);
                        var serialNumber = Convert.ToInt32(deviceString.Substring(serialStart, serialEnd - serialStart), 16);
                        _logger?.Debug($"Found Talnezo device with model {deviceString} and serial {serialNumber}", Array.Empty<object>());
                        // The serial is stored as decimal text ("255" in the example above), and
                        // modelName is passed twice.
                        IDSInfo idsInfo = new DataSourceInfo(Environment.MachineName, modelName, serialNumber.ToString(), "Fenreria.Source.TalnezoCamera.dll", modelName);
                        dsInfoList.Add(idsInfo);
                    }
                }
            }

            // Results are logged once at Information level, with a separate message for zero
            // devices.
            _logger?.Information(dsInfoList.Any() ? "Talnezo enumeration found the following" + Environment.NewLine + string.Join(Environment.NewLine, dsInfoList.Select(ds => ds.DisplayName(false))) : "Talnezo enumeration found 0 devices.", Array.Empty<object>());
            return dsInfoList;
        }

        /// <summary>
        /// This overload passes false, so the USB presence check applies.
        /// </summary>
        public IList<IDSInfo> EnumerateDataSources() => this.EnumerateDataSources(false);
    }
}
