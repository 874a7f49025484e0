/*
 * Changes the IP settings of a camera found by serial number. It gets the device enumerator from
 * the trunk, uses it to look up the camera's MAC address and current settings, then has the SDK
 * apply the new configuration to that MAC. A null subnet mask or gateway argument falls back to
 * the camera's current value.
 */
using System;
using System.Net;
using EvsaLix.Diagnostics;
using PvDotNet;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Source.Pleora.API;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pleora {
    public class PleoraIPConfigurator : SingletonRefObject, IIPConfigurator {
        #region PUBLIC
        public PleoraIPConfigurator(ICoreLogicTrunk trunk, IAppLogger logger) {
            _logger   = logger;
            _dsTrunk = trunk;
        }

        /// <summary>
        /// Returns the requested address once the SDK has accepted it, the camera's current
        /// address when ipAddress does not parse or the SDK rejects it, and a message string when no camera
        /// matches the serial number.
        /// </summary>
        public string SetIP(string serialNumber, string ipAddress, string subnetMask, string defaultGateway) {
            IPleoraDSEnumerator enumer = (IPleoraDSEnumerator)_dsTrunk.GetInterfaceX("DEVICE_ENUMERATOR");
            if (enumer == null) throw new InvalidOperationException("No Pleora Enumerator was found in the trunk");
            _logger?.Information("enumer.GetDeviceInfo(" + serialNumber + ")");
            IPleoraDeviceInfo connectedDeviceInfo = enumer.GetDeviceInfo(serialNumber);
            if (connectedDeviceInfo == null) {
                _logger?.Information("connectedDeviceInfo == null");
                return "connectedDeviceInfo == null";
            }

            // On invalid input nothing is sent to the camera and its present address is returned,
            // so a caller detects failure by comparing the result with the address it asked for.
            if (!IPAddress.TryParse(ipAddress, out _)) {
                _logger?.Information(ipAddress + " is not a valid IP address");
                return connectedDeviceInfo.IPAddress;
            }
            // Serializes concurrent SetIP calls on the same configurator.
            lock (this)  {
                try {
                    _logger?.Information("new IP address = " + ipAddress);
                    // The static SDK call addresses the camera by MAC; for a non-GEV device
                    // GetMACAddress returns a fixed string.
                    PvDeviceGEV.SetIPConfiguration(connectedDeviceInfo.GetMACAddress, ipAddress, subnetMask ?? connectedDeviceInfo.GetSubnetMask, defaultGateway ?? connectedDeviceInfo.GetDefaultGateway);
                    PleoraResult result = new PleoraResult(new PvResult(PvResultCode.OK));
                    _logger?.Information("PleoraResult = " + result.Result.CodeString);
                }
                catch (PvException exception) {
                    PleoraResult result = new PleoraResult(exception.Result);
                    // If a PvException carries a result that still reads OK, execution falls
                    // through and the requested address is returned.
                    if (!result.OK) {
                        _logger?.Error("PleoraResult = " + result.Result.CodeString);
                        return connectedDeviceInfo.IPAddress;
                    }
                }
            }

            return ipAddress;
        }
         #endregion
        #region PRIVATE

        private readonly ICoreLogicTrunk      _dsTrunk;
        private readonly IAppLogger       _logger;
        #endregion
    }
}
