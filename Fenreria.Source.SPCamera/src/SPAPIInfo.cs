/*
 * Carries a camera's serial number, feature value and a version number as plain settable
 * properties with no checks or conversions; [Serializable] lets formatters that honour the
 * attribute write out its three fields.
 */
using Fenreria.Interfaces.SP;
using System;

namespace Fenreria.Source.SPCamera
{
    [Serializable]
    public class SPAPIInfo : ISPAPIInfo
    {
        private UInt32 _CameraSerialNumber;
        /// <summary>
        /// Holds the raw value as set; no bits are interpreted here.
        /// </summary>
        private UInt32 _CameraFeatures;
        private Int32 _version;

        public UInt32 CameraSerialNumber
        {
            get
            {
                return _CameraSerialNumber;
            }

            set
            {
                _CameraSerialNumber = value;
            }
        }

        public UInt32 CameraFeatures
        {
            get
            {
                return _CameraFeatures;
            }

            set
            {
                _CameraFeatures = value;
            }
        }

        public Int32 Version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }
    }
}
