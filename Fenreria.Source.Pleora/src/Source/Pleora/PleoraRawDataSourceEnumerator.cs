/*
 * Builds the list of known data sources. It runs SDK discovery through the trunk's SYSTEM entry,
 * walks every interface and device, and maps each device to a data-source descriptor by vendor or
 * model name. A device can match several branches and produce several descriptors, and a device
 * that matches none stays in the device-info cache but yields no descriptor. The cache is rebuilt
 * on every enumeration and serves GetDeviceInfo, which enumerates again only when the cache has no
 * match.
 */
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenreria.Source.Pleora {
    public class PleoraRawDataSourceEnumerator : SingletonRefObject, IPleoraDSEnumerator, IRawDataSourceEnumerator {
        #region PUBLIC
        public PleoraRawDataSourceEnumerator(ICoreLogicTrunk trunk) {
            _trunk = trunk;
        }

        public IList<IDSInfo> EnumerateDataSources() {
            IPleoraSystem pleoraSystem = (IPleoraSystem)_trunk.GetInterfaceX("SYSTEM");
            // The cache is cleared before the null check, so a missing system still leaves it
            // empty when the exception is thrown.
            _deviceInfoList.Clear();
            if (pleoraSystem == null) throw new InvalidOperationException("No PleoraSystem found in the trunk");
            IAppLogger logger = _trunk.GetInterfaceX("IAppLogger") as IAppLogger;
            List<IDSInfo> ret = new List<IDSInfo>();
            // perform find
            IPleoraResult findResult = pleoraSystem.Find();
            // A failed search returns an empty list, and the cache is already empty at that point.
            if (!findResult.OK) {
                logger?.Error($"Finding pleora devices failed with code {findResult.Code}: {findResult.Desc}");
                return ret;
            }
            // get interface(s) count
            uint interfaceCount = pleoraSystem.GetInterfaceCount();
            logger?.Debug($"Found {interfaceCount} interfaces");
            // get all devices from all interfaces (network cards)
            for (uint i = 0; i < interfaceCount; ++i) {
                IPleoraInterface pleoraInterface = pleoraSystem.GetInterface(i);
                uint             deviceCount     = pleoraInterface.DeviceCount;
                if (deviceCount == 0) {
                    logger?.Debug("No devices found on " + pleoraInterface.DisplayName);
                    continue;
                }
                logger?.Debug($"Found {deviceCount} devices on {pleoraInterface.DisplayName}");
                for (uint j = 0; j < deviceCount; ++j) {
                    // An exception on one device is logged and skips only that device; the loop
                    // then moves on.
                    try {
                        IPleoraDeviceInfo devInfo = pleoraInterface.GetDeviceInfo(j);
                        if (devInfo == null) continue;
                        // Devices are added before any filtering, so models skipped below can
                        // still be found by serial.
                        _deviceInfoList.Add(devInfo);
                        // For PleoraDeviceInfo this is the device IP for GEV devices and the host
                        // machine name for all other devices.
                        string connectionId = devInfo.IPAddress;
                        if (!devInfo.ValidConfiguration) {
                            logger?.Warning("Current address for " + devInfo.ModelName + " (SN:" + devInfo.SerialNumber + ") is " + devInfo.IPAddress + "/" + devInfo.GetSubnetMask
                              + " which is flagged as incompatible with adapter at " + devInfo.InterfaceIPAddress + "/"
                              + devInfo.ConnectionSubnetMask);
                            // An invalid configuration replaces the connection ID with the device
                            // IP, device mask, adapter IP and adapter mask, each value preceded by
                            // an underscore.
                            connectionId = "_" + devInfo.IPAddress + "_" + devInfo.GetSubnetMask + "_" + devInfo.InterfaceIPAddress + "_" + devInfo.ConnectionSubnetMask;
                        }
                        //Allied
                        if (devInfo.VendorName.ToLower().Contains("allied"))       {
                            if (devInfo.Model.Contains("1800 U-511m"))
                                continue;
                            // The model is split on spaces and the second word is read directly,
                            // so a model with a single word makes splits[1] throw and the catch
                            // logs it.
                            IList<string> splits = devInfo.Model.Split(' ');
                            if (splits[0].Contains("GT5120")
                             || splits[0].Contains("GT4096")
                             || (splits[0].Contains("1800") && splits[1].Contains("U-")))
                                continue;
                            // A second word containing G-008 maps to SP1201; every other model
                            // that reaches this line maps to SP1203.
                            string         nameModel = splits[1].Contains("G-008") ? "SP1201" : "SP1203";
                            // Group 1 captures the second run of digits, so "X12 Y-345" gives
                            // "345"; the result is used only in the log line.
                            Regex          r  = new Regex(".*?\\d+.*?(\\d+)");
                            Match          m  = r.Match(devInfo.Model);
                            logger?.Debug($"Found allied vision with id {devInfo.ConnectionID}, model name '{devInfo.ModelName}', model '" + devInfo.Model + "' (" + nameModel + "), serial " + devInfo.SerialNumber + " (" + m.Groups[1] + ")");
                            // Only the last five characters of the serial are passed on, and a
                            // serial shorter than five characters makes Substring throw, which the
                            // catch logs.
                            IDSInfo alliedVisionInfo = KnownDataSources.CreateAlliedVisionDataSource(nameModel, connectionId, devInfo.SerialNumber.Substring(devInfo.SerialNumber.Length - 5));
                            ret.Add(alliedVisionInfo);
                        }
                        //Elreno
                        if (devInfo.VendorName.ToLower().Contains("elreno")) {
                            logger?.Debug("Found elreno with id " + devInfo.ConnectionID + ", model name '" + devInfo.ModelName + "', serial " + devInfo.SerialNumber);
                            ret.Add(KnownDataSources.CreateElrenoDataSource(devInfo.ModelName, connectionId, devInfo.SerialNumber));
                        }
                        //PyroCam
                        if (devInfo.ModelName.ToLower().Contains("pyrocam")) {    
                            logger?.Debug(devInfo.isPvDeviceInfoU3V ? "Found pyrocam U3V with id " + devInfo.ConnectionID + ", model name '" + devInfo.ModelName + "', model '" + devInfo.Model + "', serial " + devInfo.SerialNumber : "Found pyrocam GEV with id " + devInfo.ConnectionID + ", model name '" + devInfo.ModelName + "', model '" + devInfo.Model + "', serial " +
                             devInfo.SerialNumber);
                            IDSInfo camInfoIv = KnownDataSources.CreatePyrocamIVDataSource(devInfo.ModelName, connectionId, devInfo.SerialNumber);
                            ret.Add(camInfoIv);
                        }
                        //Basler
                        if (devInfo.VendorName.ToLower().Contains("basler")) {
                            logger?.Debug("Found basler with id " + devInfo.ConnectionID + ", model name '" + devInfo.ModelName + "', model '" + devInfo.Model + "', serial " +
                             devInfo.SerialNumber);
                            IDSInfo baslerInfo = KnownDataSources.CreateBaslerDataSource(devInfo.ModelName, connectionId, devInfo.SerialNumber);
                            ret.Add(baslerInfo);
                        }
                        // This branch passes devInfo.ConnectionID rather than the connectionId
                        // built above, and always uses model SP301Q.
                        if (devInfo.ModelName.ToLower().Contains("acuros")) {
                            string model        = "SP301Q";
                          logger?.Debug("Found pleora with id " + devInfo.ConnectionID + ", model name '" + devInfo.ModelName + "', model '" + devInfo.Model + "', serial " +
                                        devInfo.SerialNumber);
                            //Change model to support 301Q without Acuros being detected 
                            IDSInfo swirInfo = KnownDataSources.CreateSwirDataSource(
                                model, devInfo.ConnectionID, devInfo.SerialNumber);
                            ret.Add(swirInfo);
                        }
                    }
                    catch (Exception e) {
                        logger?.Error(e, "An error occurred while querying device on " + pleoraInterface.DisplayName);
                    }
                }
            }

            logger?.Information(ret.Any() ? "Pleora enumeration found the following" + Environment.NewLine + string.Join(Environment.NewLine, ret.Select(ds => ds.DisplayName(true))) : "Pleora enumeration found 0 devices");
            return ret;
        }

        /// <summary>
        /// Searches the cache first. On a miss it enumerates again, which clears and refills the
        /// cache, then searches once more and returns null if the device is still absent.
        /// </summary>
        public IPleoraDeviceInfo GetDeviceInfo(string serialNumber) {
            IPleoraDeviceInfo ret = GetInfoFromList(serialNumber);
            if (ret != null) return ret;
            EnumerateDataSources();
            return GetInfoFromList(serialNumber);
        }
        #endregion

        #region PRIVATE

        private IPleoraDeviceInfo GetInfoFromList(string serialNumber) {
            if (_deviceInfoList.Count > 0) {
                foreach (IPleoraDeviceInfo info in _deviceInfoList) {
                    // Matching is by substring, so a short serial returns the first cached device
                    // whose serial contains it; "12" matches "51234". Non-GEV serials are compared
                    // in their decimal form.
                    if (info.SerialNumber.Contains(serialNumber)) {
                        return info;
                    }
                }
            }
            return null;
        }

        private readonly ICoreLogicTrunk    _trunk;
        private readonly List<IPleoraDeviceInfo> _deviceInfoList = new List<IPleoraDeviceInfo>();
        #endregion
    }
}
