/*
 * Reads camera frames through the Pleora base source and adjusts each frame's metadata and pixels.
 * Connect picks the model from the data source name and stores that model's drift constants. It
 * then reads the firmware version and calls UpdateCurrentFormat, which reads width, height and
 * pixel format and sets the temperature-correction flag. Read relies on that flag: after the base
 * read it rescales the exposure stamp and, when the flag is set, shifts every 16-bit pixel by an
 * amount proportional to the sensor temperature's distance from the model's reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.AlliedVision;
using Fenreria.Shared;
using Fenreria.Source.Pleora;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision
{
    public class AlliedVisionRawDataSource : PleoraRawDataSource
    {
        private readonly IList<string> _supportedFrameFormats;
        protected IRawFrame _currentFrameFormat;
        private int _modelNumber;
        private bool _applyTemperatureCorrection;
        private bool _firmwareVersionNeedsTempAdj;
        private double _referenceTemperature;
        private int _adjustmentPerTemperatureDegree;
        private const int LOW_RES_MODEL = 1201;
        private const int LOW_RES_DRIFT_CORRECTION_VALUE = 3;
        private const double LOW_RES_TEMPERATURE_REFERENCE = 45.0;
        private const int HIGH_RES_MODEL = 1203;
        private const int HIGH_RES_DRIFT_CORRECTION_VALUE = -7;
        private const double HIGH_RES_TEMPERATURE_REFERENCE = 40.0;
        private const int ENUM_VALUE_FOR_SENSOR_BOARD_TEMP = 1;

        public AlliedVisionRawDataSource(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
            : base(alliedVisionCoreLogicTrunk)
        {
            // Filled once from the base's format at construction; this class never updates the
            // list, even when UpdateCurrentFormat replaces the format.
            _supportedFrameFormats = new List<string> { _currentFormat.ToString() };
        }

        public override bool Connect(IDSInfo dsInfo)
        {
            if (!base.Connect(dsInfo))
            {
                return IsConnected;
            }

            // Any name without "1201" is treated as the high-resolution model.
            _modelNumber = dsInfo.DataSourceName.Contains("1201") ? LOW_RES_MODEL : HIGH_RES_MODEL;
            _dsTrunk.AddInterfaceX(AlliedVisionInterfaces.MODEL_NUMBER.ToString(), _modelNumber);

            if (_modelNumber == LOW_RES_MODEL)
            {
                _adjustmentPerTemperatureDegree = LOW_RES_DRIFT_CORRECTION_VALUE;
                _referenceTemperature = LOW_RES_TEMPERATURE_REFERENCE;
            }
            else
            {
                _adjustmentPerTemperatureDegree = HIGH_RES_DRIFT_CORRECTION_VALUE;
                _referenceTemperature = HIGH_RES_TEMPERATURE_REFERENCE;
            }

            // Both versions stay 0 if the callbacks don't set them, which keeps the adjustment
            // flag false.
            int majorFirmwareVersion = 0;
            this.UseIntegerParameter("FirmwareVersionMajor", p => majorFirmwareVersion = (int)p.Value);
            int minorFirmwareVersion = 0;
            this.UseIntegerParameter("FirmwareVersionMinor", p => minorFirmwareVersion = (int)p.Value);
            _firmwareVersionNeedsTempAdj = (majorFirmwareVersion == 2 && minorFirmwareVersion == 14);
            // Must follow the firmware check, because the format update reads
            // _firmwareVersionNeedsTempAdj to set _applyTemperatureCorrection.
            UpdateCurrentFormat();

            this.UseEnumParameter("DPCMode", p => p.Value = ENUM_VALUE_FOR_SENSOR_BOARD_TEMP);
            this.UseEnumParameter("DeviceTemperatureSelector", p => p.Value = ENUM_VALUE_FOR_SENSOR_BOARD_TEMP);

            return IsConnected;
        }

        public override IDSInfo DataSourceInfo
        {
            get { return _currentDSInfo; }
        }

        public override IRawFrameFormat CurrentFrameFormat
        {
            get { return _currentFrameFormat; }
        }

        public override IList<string> GetSupportedFrameFormats()
        {
            return _supportedFrameFormats;
        }

        protected override void UpdateCurrentFormat()
        {
            if (!IsConnected)
            {
                return;
            }
            int width = (int)this.UseIntegerParameter("Width", p => p.Value);
            int height = (int)this.UseIntegerParameter("Height", p => p.Value);
            int pleoraPixelFormat = 0x01080001; // Mono8
            // A failed PixelFormat read is swallowed, leaving the Mono8 default.
            try
            {
                pleoraPixelFormat = this.UseEnumParameter("PixelFormat", p => p.Value);
            }
            catch (Exception) { }
            DataEncoding beamstarPixelFormat = TranslateBitEncoding(pleoraPixelFormat);

            // Correction needs both L16 data and firmware 2.14; any other combination leaves
            // pixels untouched in Read.
            _applyTemperatureCorrection =
                (beamstarPixelFormat == DataEncoding.L16 && _firmwareVersionNeedsTempAdj);

            _currentFormat = new RawFrame(width, height, beamstarPixelFormat, 1, 1);
            // The chained assignments also set the base's _xScale and _yScale, so all four hold 30
            // for model 1201 and 15 otherwise; _currentFormat carries no scale.
            _currentFrameFormat = new RawFrame(width, height, beamstarPixelFormat, 1, 1)
            {
                PixelScaleYum = _xScale = _yScale = (_modelNumber == LOW_RES_MODEL ? 30.0 : 15.0),
                PixelScaleXum = _xScale = _yScale = (_modelNumber == LOW_RES_MODEL ? 30.0 : 15.0)
            };
        }

		public override unsafe bool Read(ref IRawFrame rawFrame)
		{
		    if (!base.Read(ref rawFrame))
		    {
		        return false;
		    }
	
		    //Pleora returns in microseconds
		    rawFrame.ExposureStamp /= 1000.0;
	
		    rawFrame.GainStamp = -1;
            rawFrame.BlacklevelStamp = -1;

		    if (!_applyTemperatureCorrection)
            {
                return true;
            }

            // Stays 0.0 if the callback doesn't set it, which makes d equal to minus the reference
            // temperature.
            var temperature = 0.0;
            this.UseFloatParameter("DeviceTemperature", p => temperature = p.Value);

            double d = temperature - _referenceTemperature;

            // The product is truncated toward zero: for model 1201 at 47.5 degrees, d = 2.5 and 3
            // * 2.5 = 7.5 becomes 7; for model 1203 at 43 degrees, -7 * 3 = -21.
            short adjustment = (short)(_adjustmentPerTemperatureDegree * d);
            int[] data = rawFrame.Data;
            // Pinning keeps the array from moving while the parallel loop writes through the raw
            // pointer.
            fixed (int* fixedPtr = data)
            {
                int* dPtr = fixedPtr;
                // The loop treats each int as two 16-bit pixels, so data.Length iterations cover
                // twice as many pixels.
                Parallel.For(0, data.Length, i =>
                {
                    // Each shifted pixel is clamped to 0..16383, the 14-bit range; the
                    // post-increment moves the pointer to the upper half after the lower half is
                    // stored.
                    short* pixelPtr = (short*)(dPtr + i);
                    //Pixel-0
                    *pixelPtr = (short)Math.Min(16383, (*pixelPtr + adjustment));
                    *pixelPtr = Math.Max((short)0, (*pixelPtr++));
                    //Pixel-1
                    *pixelPtr = (short)Math.Min(16383, (*pixelPtr + adjustment));
                    *pixelPtr = Math.Max((short)0, (*pixelPtr));
                });
            }
            return true;
		}
    }
}
