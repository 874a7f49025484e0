/*
 * Extends the Pleora raw data source for the Elreno camera. Connecting resets to a default frame
 * setter, then runs the base connection. If connected, it writes a fixed set of line, timer and
 * PLC parameters and reads the current format back from the camera. It then selects that format by
 * its "width,height,0,0" name and sets gain to zero. `UpdateCurrentFormat` rebuilds
 * `_currentFormat` from live camera parameters, and `GetSupportedFrameFormats` depends on its
 * width. The licence getter falls back to reading characters over the camera's serial port.
 */
using System.Collections.Generic;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.Pleora;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    public class ElrenoRawDataSource : PleoraRawDataSource
    {
        public ElrenoRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
        {
            _currentFormat = new ElrenoFrameSetter(_dsTrunk); //create default
        }

        public override bool Connect(IDSInfo dsInfo)
        {
            // The default frame setter replaces any format left from an earlier connection before
            // the base connect runs.
            _currentFormat = new ElrenoFrameSetter(_dsTrunk); //create default
            // If the base connect reports success while `_connected` is still false, this returns
            // true at once and skips the camera setup. Otherwise the result is `_connected`.
            if (base.Connect(dsInfo) && !_connected)
                return true;

            if (_connected)
            {
                // Fixed values are written in this order before the format is read back from the
                // camera.
                this.UseEnumParameter("LineSelector", p => p.Value = 9);
                this.UseIntegerParameter("TimerDurationRaw", p => p.Value = 13304);
                this.UseIntegerParameter("TimerDelayRaw", p => p.Value = 1);
                this.UseEnumParameter("TimerTriggerSource", p => p.Value = 1);
                this.UseIntegerParameter("TimerGranularityFactor", p => p.Value = 333);
                this.UseEnumParameter("PLC_Q0_Variable0", p => p.Value = 2);

                // The name follows the same "width,height,0,0" pattern as the supported-format
                // list: a camera reporting 800 x 600 selects "800,600,0,0".
                UpdateCurrentFormat();
                var frameFormatName = _currentFormat.Width + "," + _currentFormat.Height.ToString() + "," + "0" + "," + "0";
                SetFrameFormatByName(frameFormatName);

                //correct gain
                var iEgb = (IEGB)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
                // This runs after the camera has been configured, so a missing EGB interface
                // throws with the parameters above already written.
                if (iEgb == null)
                    throw new System.InvalidOperationException("No EGB object found when connecting to the Elreno");
                iEgb.Gain = 0.0;
            }

            return _connected;
        }

        /// <summary>
        /// Same sequence as the IDSInfo overload, but the device is found by serial number.
        /// </summary>
        public override bool Connect(string serialNumber)
        {
            _currentFormat = new ElrenoFrameSetter(_dsTrunk); //create default
            if (base.Connect(serialNumber) && !_connected)
                return true;

            if (_connected)
            {
                this.UseEnumParameter("LineSelector", p => p.Value = 9);
                this.UseIntegerParameter("TimerDurationRaw", p => p.Value = 13304);
                this.UseIntegerParameter("TimerDelayRaw", p => p.Value = 1);
                this.UseEnumParameter("TimerTriggerSource", p => p.Value = 1);
                this.UseIntegerParameter("TimerGranularityFactor", p => p.Value = 333);
                this.UseEnumParameter("PLC_Q0_Variable0", p => p.Value = 2);

                UpdateCurrentFormat();
                var frameFormatName = _currentFormat.Width + "," + _currentFormat.Height.ToString() + "," + "0" + "," + "0";
                SetFrameFormatByName(frameFormatName);

                //correct gain
                var iEgb = (IEGB)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
                if (iEgb == null)
                    throw new System.InvalidOperationException("No EGB object found when connecting to the Elreno");
                iEgb.Gain = 0.0;
            }

            return _connected;
        }

        public override IList<string> GetSupportedFrameFormats()
        {
            var formats = new List<string>();

            // The four binned sizes are offered only when the current width is one of these sizes. Any
            // other width offers just the maximum frame size.
            if (_currentFormat.Width == 1600 || _currentFormat.Width == 800 || _currentFormat.Width == 532 || _currentFormat.Width == 400)
            {
                formats.Add("1600,1200,0,0");
                formats.Add("800,600,0,0");
                formats.Add("532,400,0,0");
                formats.Add("400,300,0,0");
            }
            else
            {
                formats.Add(string.Format("{0},{1},0,0", _currentFormat.MaxWidth, _currentFormat.MaxHeight));
            }

            return formats;
        }

        /// <summary>
        /// Callbacks fire only when the value actually changes; setting the same value again
        /// notifies no one.
        /// </summary>
        public override bool Lens
        {
            set
            {
                if (_lens == value)
                    return;
                _lens = value;
                _lensCallbacks.CallAll(cb => cb.LensChanged(this));
            }
        }

        public override bool SupportsAutoExposure
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// While disconnected, the previous `_currentFormat` is kept. Width and Height reads are
        /// not caught, so their failures reach the caller. Every other parameter falls back on
        /// failure: binning to 0, the maxima to the current size, offsets to 0, and pixel format to
        /// the default below.
        /// </summary>
        protected override void UpdateCurrentFormat()
        {
            if (!IsConnected)
                return;

            var binningMode = 0;
            try
            {
                binningMode = this.UseEnumParameter("BinningMode", p => p.Value);
            }
            catch
            {
                // ignored
            }

            var width = (int)this.UseIntegerParameter("Width", p => p.Value);

            var maxWidth = width;
            try
            {
                maxWidth = (int)this.UseIntegerParameter("WidthMax", p => p.Value);
            }
            catch
            {
                // ignored
            }

            var height = (int)this.UseIntegerParameter("Height", p => p.Value);

            var maxHeight = height;
            try
            {
                maxHeight = (int)this.UseIntegerParameter("HeightMax", p => p.Value);
            }
            catch
            {
                // ignored
            }

            var offsetX = 0;
            var offsetY = 0;
            // Both offsets share one try. If OffsetX is read but OffsetY fails, offsetX keeps its
            // read value and offsetY stays 0.
            try
            {
                offsetX = (int)this.UseIntegerParameter("OffsetX", p => p.Value);
                offsetY = (int)this.UseIntegerParameter("OffsetY", p => p.Value);
            }
            catch
            {
                // ignored
            }

            var format = 0x01080001;
            try
            {
                format = this.UseEnumParameter("PixelFormat", p => p.Value);
            }
            catch
            {
                // ignored
            }

            // The same binning mode is used for both axes.
            _currentFormat = new ElrenoFrameSetter(_dsTrunk, maxWidth, maxHeight, offsetX, offsetY, width, height, binningMode, binningMode, BinType.Binning, TranslateBitEncoding(format));

            // The scales come from the new frame setter, which sets 4.4 µm in its constructor.
            _xScale = ((IRawFrame)_currentFormat).PixelScaleXum;
            _yScale = ((IRawFrame)_currentFormat).PixelScaleYum;
        }

        protected override char[] LicenseChars
        {
            get
            {
                var buffer = base.LicenseChars;
                // A first character other than '?' means the base buffer is used as is.
                if (buffer[0] != '?')
                    return buffer;

                // The serial port is looked up once and cached for later reads.
                if (_serialPort == null)
                    _serialPort = (IPleoraSerialPortIPEngine)_dsTrunk.GetInterfaceX(PleoraInterfaces.SERIAL_PORT.ToString());
               
                // Character i is read from serial address 0xAF00 + i, so a buffer of 8 reads
                // 0xAF00 to 0xAF07.
                for (var i = 0; i < buffer.Length; i++)
                    buffer[i] = _serialPort.ReadChar((uint)(0xAF00 + i));
                return buffer;
            }
            set
            {
                base.LicenseChars = value;
            }
        }

        private IPleoraSerialPortIPEngine _serialPort;
    }
}
