/*
 * Lists the Quabevel cameras attached to the system as data source descriptors. It asks the camera
 * API for a count, fills a version array, then briefly opens each camera by its 1-based index to
 * read its model and closes it again. Descriptors are cached by serial number, so a camera seen
 * before is returned as the same object without being reopened.
 */
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenreria.Source.QuabevelCamera
{
    public class QuabevelRawDataSourceEnumerator : SingletonRefObject, Interfaces.RawDataSource.IRawDataSourceEnumerator
    {
        private readonly IAppLogger _logger;
        private readonly IQuabevelAPI _lucamAPI;
        /// <summary>
        /// Lives as long as the enumerator, so entries from earlier calls are reused by later
        /// enumerations.
        /// </summary>
        private readonly Dictionary<string, IDSInfo> _serialNumberMap = new Dictionary<string, IDSInfo>();

        public QuabevelRawDataSourceEnumerator(ICoreLogicTrunk trunk)
        {
            // The camera API is required and its absence throws, while the logger below may be
            // null and is only used through null-conditional calls.
            _lucamAPI = (IQuabevelAPI)trunk.GetInterfaceX(QuabevelInterfaces.LUCAM_CAMERA_API.ToString());
            if (_lucamAPI == null)
                throw new InvalidOperationException(
                    "QuabevelRawDataSourceEnumerator was unable to find QuabevelCameraAPI in trunk");

            _logger = trunk.GetInterfaceX(LoggerInterfaces.APP_LOGGER.ToString()) as IAppLogger;
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            IList<IDSInfo> dsiList = new List<IDSInfo>();

            // Find out how many Quabevel cameras are attached to the system
            uint numberOfQuabevelCameras = _lucamAPI.LucamNumCameras();
            _logger?.Debug($"LucamAPI found {numberOfQuabevelCameras} devices");
            if (numberOfQuabevelCameras < 1)
                return dsiList;

            // Enumerate the attached devices
            LucamVersion[] lucam_version = null;
            // The API fills lucam_version; the loop below is bounded by that array's length rather
            // than by numberFound.
            uint numberFound = _lucamAPI.LucamEnumCameras(ref lucam_version, numberOfQuabevelCameras);
            if (numberFound < 1)
                return dsiList;

            for (uint deviceNo = 0; deviceNo < lucam_version.Length; deviceNo++)
            {
                string serialNumber = lucam_version[deviceNo].serialnumber.ToString();
                // A known serial skips opening the device entirely.
                if (_serialNumberMap.TryGetValue(serialNumber, out IDSInfo previouslyCreatedDataSource))
                {
                    dsiList.Add(previouslyCreatedDataSource);
                    continue;
                }

                // Open the lucam
                nint hCamera = _lucamAPI.LucamCameraOpen(deviceNo + 1);
                if (hCamera == IntPtr.Zero)
                    break;

                // Get Lucam model and create IDSInfo
                LucamModel lucamModel = _lucamAPI.GetLucamModel();
                // An unknown model closes and skips the device without caching it, so it is
                // retried next time.
                if (lucamModel == LucamModel.UNKNOWN)
                {
                    _lucamAPI.LucamCameraClose();
                    continue;
                }

                _logger?.Debug($"Found lucam device with model {lucamModel} and serial {serialNumber}");
                IDSInfo newDataSource = KnownDataSources.CreateQuabevelDataSource(lucamModel, serialNumber);
                // If closing fails the loop stops and the new descriptor is neither returned nor
                // cached.
                if (!_lucamAPI.LucamCameraClose())
                    break;

                dsiList.Add(newDataSource);
                // Cached only after a successful close, so a device whose close failed is opened
                // again on the next call.
                _serialNumberMap.SetOrAddValue(serialNumber, newDataSource);
            }

            // Logs one display name per line, or a zero-device message when the list is empty.
            _logger?.Information(
                dsiList.Any()
                    ? "Quabevel enumeration found the following" + Environment.NewLine + string.Join(Environment.NewLine, dsiList.Select(ds => ds.DisplayName(false)))
                    : "Quabevel enumeration found 0 devices");

            return dsiList;
        }
    }
}
