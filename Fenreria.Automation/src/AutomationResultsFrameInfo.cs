/*
 * Exposes per-frame information results to automation callers: frame size, timestamp, scaling,
 * offsets, binning, gamma and temperature. The constructor maps each property name to a
 * result-engine name. Every getter looks itself up under its property name, which it reads from
 * its own reflected method name with the "get_" prefix removed. Timestamp is the only getter that
 * converts its value instead of passing it through Result.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationResultsFrameInfo : AutomationResultsFrameInfoBase, IAResultsFrameInfo
    {
         public AutomationResultsFrameInfo(ICoreLogicTrunk trunk) : base(trunk)
        {
            _resultNameMap[nameof(this.ID)] = "frameInfoId";
            _resultNameMap[nameof(this.Width)] = "frameInfoWidth";
            _resultNameMap[nameof(this.Height)] = "frameInfoHeight";
            _resultNameMap[nameof(this.Timestamp)] = "frameInfoTimestamp";
            _resultNameMap[nameof(this.BitsPerPixel)] = "frameInfoBitsPerPixel";
            // PixelScaleX, PixelScaleY and ScaleMultiplier map to the same result name, as do
            // BinningX and BinningY below.
            _resultNameMap[nameof(this.PixelScaleX)] = "frameInfoPixelScale";
            _resultNameMap[nameof(this.PixelScaleY)] = "frameInfoPixelScale";
            _resultNameMap[nameof(this.ScaleMultiplier)] = "frameInfoPixelScale";
            _resultNameMap[nameof(this.OffsetX)] = "frameInfoOffsetX";
            _resultNameMap[nameof(this.OffsetY)] = "frameInfoOffsetY";
            _resultNameMap[nameof(this.BinningX)] = "frameInfoBinning";
            _resultNameMap[nameof(this.BinningY)] = "frameInfoBinning";
            _resultNameMap[nameof(this.Gamma)] = "frameInfoGamma";
            _resultNameMap[nameof(this.Temperature)] = "frameInfoCameraTemperature";
        }

        /// <summary>
        /// Substring(4) strips "get_" from the getter's method name, so get_ID becomes ID, the key
        /// registered with nameof above.
        /// </summary>
        public double ID { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Width { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Height { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Timestamp
        {
            get
            {
                // The stored value is treated as a binary DateTime. It is truncated to long,
                // decoded with FromBinary and returned as an OLE Automation date, with whole days
                // before the point and time of day as the fraction, so noon adds 0.5.
                var result = GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4));
                if (result.Value.HasValue)
                {
                    return System.DateTime.FromBinary((long)result.Value.Value).ToOADate();
                }
                // A result without a value gives 0.0 rather than an exception.
                return 0.0;
            }
        }

        public double BitsPerPixel { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PixelScaleX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double PixelScaleY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double ScaleMultiplier { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double OffsetX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double OffsetY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double BinningX { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double BinningY { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Gamma { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }

        public double Temperature { get { return Result(this.GetResult(System.Reflection.MethodBase.GetCurrentMethod().Name.Substring(4))); } }
    }
}
