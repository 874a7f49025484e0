/*
 * Keeps a cached description of the camera's region of interest and binning in step with what the
 * device actually holds. The constructor takes the Vimba API, acquisition and binning interfaces
 * from the trunk. It reads the device state at once if a camera is online, and again each time the
 * connection changes and the camera is online. SetFrameFormat builds a format from the caller's
 * size, offsets and binning and pushes it through TrySetROIOnDevice. If the device rejects it, the
 * previous cached format is pushed back. In both outcomes the device is then re-read, so
 * FrameFormat reports the accepted values rather than the requested ones.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Vimba;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Source.Vimba.API;

namespace Fenreria.Source.Vimba
{
    [Serializable]
    public class VimbaFrameSetter : IVimbaFrameSetter
    {
        private readonly ICoreLogicTrunk _vimbaTrunk;
        private readonly IVimbaAPI _vimbaAPI;
        private readonly IVimbaBinning _vimbaBinning;
        private readonly IVimbaFrameAcquisition _vimbaFrameAcquisition;

        /// <summary>
        /// Format last read back from the device; stays null until a camera has been online, and
        /// serves as the fallback when a new format is rejected.
        /// </summary>
        private VimbaRawFrame _lastFormat;

        public VimbaFrameSetter(ICoreLogicTrunk trunk)
        {
            _vimbaTrunk = trunk;
            _vimbaAPI = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;
            _vimbaFrameAcquisition = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.ACQUISITION.ToString()) as IVimbaFrameAcquisition;
            _vimbaBinning = _vimbaTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.BINNING.ToString()) as IVimbaBinning;
            
            //  Synchronize with connected camera on invocation.
            if (_vimbaAPI.VimbaCameraIsOnline)
                SyncFrameFormatWithDevice();
            // The handler re-syncs only when the camera is online, so a disconnect leaves the old
            // cached format in place.
            _vimbaAPI.CameraConnectionChanged += (s, e) => OnConnectionChange(s, e);
        }

        private void OnConnectionChange(object sender, System.EventArgs e)
        {
            if (_vimbaAPI.VimbaCameraIsOnline)
                SyncFrameFormatWithDevice();
        }


        public bool SetFrameFormat(int width, int height, int offsetX, int offsetY, int binningX, int binningY)
        {
            // Sensor size, payload size and pixel encoding come from the current device state;
            // only size, offsets and binning come from the caller.
            var format = new VimbaRawFrame(width, _vimbaAPI.GetVimbaInt(VimbaFeature.SensorWidth),
    height,_vimbaAPI.GetVimbaInt(VimbaFeature.SensorHeight), offsetX, offsetY,
                binningX, binningY,_vimbaFrameAcquisition.PayloadSize,GetDataEncoding(),4.5); 

            //  Check for potential errors
            if (!TrySetROIOnDevice(format))
            {
                // The result of restoring the previous format is ignored; false reports only that
                // the requested format failed.
                TrySetROIOnDevice(_lastFormat);
                SyncFrameFormatWithDevice();
                return false;
            }

            // The cache is re-read rather than taken from the request because the device values
            // are rounded and clamped in TrySetROIOnDevice.
            SyncFrameFormatWithDevice();

            return true;
        }

        public IRawFrameFormat FrameFormat
        {
            get { return _lastFormat; }
            // Unlike SetFrameFormat, the failure path here restores the old format without
            // re-reading the device, and a value that is not a VimbaRawFrame is ignored.
            private set
            {
                var format = value as VimbaRawFrame;
                if (format == null)
                    return;

                //  Check for potential errors
                if (!TrySetROIOnDevice(format))
                {
                    TrySetROIOnDevice(_lastFormat);
                    return;
                }

                SyncFrameFormatWithDevice();
            }
        }

        private bool TrySetROIOnDevice(VimbaRawFrame format)
        {
            try
            {
                // Binning is written before any range is queried, so the limits read below reflect
                // the new binning.
                _vimbaBinning.Binning = format.BinningX + "x" + format.BinningY;
                //set offset to zero so it doesn't impact ROI 
                _vimbaAPI.SetVimbaInt(VimbaFeature.OffsetX, 0);
                _vimbaAPI.SetVimbaInt(VimbaFeature.OffsetY, 0);

                _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.Height, out int minHeight, out int maxHeight, out int incHeight);
                _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.Width, out int minWidth, out int maxWidth, out int incWidth);
               
                //round up to the increment, within the allowed range
                int height = Math.Min((int)(Math.Ceiling(format.Height / (double)incHeight) * incHeight), maxHeight);
                height = Math.Max(height, minHeight);
                int width = Math.Min((int)(Math.Ceiling(format.Width / (double)incWidth) * incWidth), maxWidth);
                width = Math.Max(width, minWidth);

                // Size is written before the offset ranges are read, so the offset limits match
                // the new size.
                _vimbaAPI.SetVimbaInt(VimbaFeature.Height, height);
                _vimbaAPI.SetVimbaInt(VimbaFeature.Width, width);
                //round down to the increment, limited by the maximum offset
                _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.OffsetX, out int minOffsetX, out int maxOffsetX, out int incOffsetX);
                _vimbaAPI.GetVimbaIntMinMaxIncrement(VimbaFeature.OffsetY, out int minOffsetY, out int maxOffsetY, out int incOffsetY);
                // Integer division rounds down: offset 103 with increment 8 becomes 12 * 8 = 96,
                // then is capped at maxOffsetX.
                int offsetX = Math.Min((format.OffsetX / incOffsetX) * incOffsetX, maxOffsetX);                
                int offsetY = Math.Min((format.OffsetY / incOffsetY) * incOffsetY, maxOffsetY);

                _vimbaAPI.SetVimbaInt(VimbaFeature.OffsetX, offsetX);
                _vimbaAPI.SetVimbaInt(VimbaFeature.OffsetY, offsetY);


            }
            catch (VMBException)
            {
                //  Unable to set format due to device error, revert back to known format
                return false;
            }

            return true;
        }

        private void SyncFrameFormatWithDevice()
        {
            // Every field is read back from the device; the binning factor is parsed from the
            // first character of the binning string, so "2x2" gives 2.
            _lastFormat = new VimbaRawFrame(_vimbaAPI.GetVimbaInt(VimbaFeature.Width), _vimbaAPI.GetVimbaInt(VimbaFeature.SensorWidth), _vimbaAPI.GetVimbaInt(VimbaFeature.Height),
                _vimbaAPI.GetVimbaInt(VimbaFeature.SensorHeight),
                _vimbaAPI.GetVimbaInt(VimbaFeature.OffsetX), _vimbaAPI.GetVimbaInt(VimbaFeature.OffsetY),
                int.Parse(_vimbaBinning.Binning.Substring(0,1)),int.Parse(_vimbaBinning.Binning.Substring(0, 1)), _vimbaFrameAcquisition.PayloadSize,GetDataEncoding(),4.5); 

        }

        private DataEncoding GetDataEncoding()
        {
           // Only Mono10 and Mono12 have explicit mappings; every other pixel format name yields
           // default(DataEncoding).
           var pixelFormat =  _vimbaAPI.GetVimbaEnum(VimbaFeature.PixelFormat); // gets the literal enum from vimba.
           DataEncoding encoding;
            switch (pixelFormat)
            {
                case "Mono10":
                    encoding = DataEncoding.L16_10;
                    break;
                case "Mono12" :
                    encoding = DataEncoding.L16_12;
                    break;
                default:
                    encoding = default(DataEncoding);
                    break;
            }

            return encoding;
        }
    }
}
