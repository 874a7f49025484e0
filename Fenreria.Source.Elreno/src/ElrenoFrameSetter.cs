/*
 * Describes a camera frame (size, offsets, binning, pixel scale) and writes it to the camera's
 * integer parameters. Every constructor first pulls the raw data source from the trunk and sets
 * the pixel scale, so `_dataSource` and `_dsTrunk` are ready before `SetFormat` runs. `SetFormat`
 * holds the OffsetX, OffsetY, Width and Height parameters open together. It snaps width and height
 * to the camera's limits and picks binning and frame rate from the width. It then centres or
 * clamps the offsets against the binned sensor span and writes all four values back.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.Elreno;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno
{
    [System.Serializable]
    public class ElrenoFrameSetter : RawFrame, IFrameSetter
    {
        /// <summary>
        /// Full constructor used when the current format is read from the camera. The first binning
        /// value is passed as binX and the second as binY.
        /// </summary>
        public ElrenoFrameSetter(ICoreLogicTrunk trunk, int maxWidth, int maxHeight, int offsetX, int offsetY, int w, int h, int binX, int binY, BinType binType, DataEncoding encoding) : base(w, h, encoding, binX, binY, binType)
        {
            // Runs before any field is set, so a trunk without a raw data source throws
            // InvalidOperationException and no object is built.
            SetDataSourceAndScaling(trunk);
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public ElrenoFrameSetter(ICoreLogicTrunk trunk, int maxWidth, int maxHeight, int offsetX, int offsetY, int w, int h) : base(w, h)
        {
            SetDataSourceAndScaling(trunk);
            _maxWidth = maxWidth;
            _maxHeight = maxHeight;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// Sets only the data source and pixel scale; size, limits and offsets keep the base class
        /// defaults.
        /// </summary>
        public ElrenoFrameSetter(ICoreLogicTrunk trunk)
        {
            SetDataSourceAndScaling(trunk);
        }

        public bool SetFormat()
        {
            // When disconnected, returns false without touching any camera parameter.
            if (!_dataSource.IsConnected) return false;
            _dataSource.UseIntegerParameter("OffsetX", offXControl =>
            {
                _dataSource.UseIntegerParameter("OffsetY", offYControl =>
                {
                    _dataSource.UseIntegerParameter("Width", widthControl =>
                    {
                        _dataSource.UseIntegerParameter("Height", heightControl =>
                        {
                            // Both offsets are parked at their minimum here; their final values
                            // are computed and written further down.
                            offXControl.Value = offXControl.Min;
                            offYControl.Value = offYControl.Min;
                            // Width and height are rounded up to the parameter increment and
                            // clamped to its range before the width picks a binning mode.
                            _width = ValidateControlValue(widthControl, _width);
                            _height = ValidateControlValue(heightControl, _height);
                            
                            // Binning and frame rate interfaces are required; a missing one throws
                            // from inside the nested parameter callbacks.
                            var bin = (IBinning)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
                            if (bin == null)
                                throw new System.InvalidOperationException("Need to set the binning here");
                            
                            var frameRate = (IFrameRate)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
                            if (frameRate == null)
                                throw new System.InvalidOperationException("May need to set the frame rate here");
                            

                            var scaling = 1;

                            // The width selects the binning factor, and the matching scaling gives
                            // the sensor span the frame covers: 532 gives 3x3 and a span of 1596.
                            // Only the three binned widths mark a format change and set 17.0 on
                            // the frame rate; 1x1 leaves the frame rate as it is.
                            switch (_width)
                            {
                                case 532:
                                    bin.Binning = "3x3";
                                    scaling = 3;
                                    ((IAmConcernedWithFormatChanges)frameRate).FormatChanging = true;
                                    frameRate.FrameRate = 17.0;
                                    break;
                                case 400:
                                    bin.Binning = "4x4";
                                    scaling = 4;
                                    ((IAmConcernedWithFormatChanges)frameRate).FormatChanging = true;
                                    frameRate.FrameRate = 17.0;
                                    break;
                                case 800:
                                    bin.Binning = "2x2";
                                    scaling = 2;
                                    ((IAmConcernedWithFormatChanges)frameRate).FormatChanging = true;
                                    frameRate.FrameRate = 17.0;
                                    break;
                                default:
                                    bin.Binning = "1x1";
                                    scaling = 1;
                                    break;
                            }

                            // An offset of -1 means centre it. With maxWidth 1600, width 532 and
                            // scaling 3, the offset is (1600 - 1596) / 2 = 2. The offset is then
                            // snapped to the control and capped so that offset + width × scaling
                            // stays within maxWidth.
                            if (_offsetX == -1)
                                _offsetX = (_maxWidth - _width * scaling) / 2;
                            _offsetX = ValidateControlValue(offXControl, _offsetX);
                            _offsetX = System.Math.Min(_offsetX, _maxWidth - _width * scaling);
                            offXControl.Value = _offsetX;

                            if (_offsetY == -1)
                                _offsetY = (_maxHeight - _height * scaling) / 2;
                            _offsetY = ValidateControlValue(offYControl, _offsetY);
                            _offsetY = System.Math.Min(_offsetY, _maxHeight - _height * scaling);
                            offYControl.Value = _offsetY;

                            // The width and height are capped at the maxima only after the offsets
                            // have been worked out from them.
                            _width = System.Math.Min(_maxWidth, _width);
                            widthControl.Value = _width;

                            _height = System.Math.Min(_maxHeight, _height);
                            heightControl.Value = _height;
                        });
                    });
                });
            });
            return true;
        }
        /// <summary>
        /// Rounds setting up to the next multiple of the parameter's Incr, then clamps it to [Min,
        /// Max]. With Incr 4, 530 has remainder 2 and becomes 532. A negative setting has a
        /// non-positive remainder, so it skips the rounding and is lifted only by Min.
        /// </summary>
        private int ValidateControlValue(IPleoraIntegerParameter control, int setting)
        {
            var incr = (int)control.Incr;
            if (setting%incr > 0)
                setting += incr - (setting%incr);

            setting = (int) System.Math.Max(control.Min, setting);
            setting = (int) System.Math.Min(control.Max, setting);
            return setting;
        }

        /// <summary>
        /// Shared by all constructors. It fixes the pixel scale at 4.4 µm on both axes.
        /// </summary>
        private void SetDataSourceAndScaling(ICoreLogicTrunk trunk)
        {
            _dsTrunk = trunk;
            _dataSource = (IPleoraRawDataSource)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            if (_dataSource == null)
                throw new System.InvalidOperationException("No Raw Data Source was found in the trunk");

            _pixelScaleXum = 4.4;
            _pixelScaleYum = 4.4;
        }

        private IPleoraRawDataSource _dataSource;
        private ICoreLogicTrunk _dsTrunk;
    }
}
