/*
 * Publishes frame geometry (partition width, height and offsets), original bit depth, gamma and
 * sequence ID on top of the common frame results. ReceiveData scales each frame's size by the
 * Partition's fractional size and offset, and writes a result only when the new value differs from
 * its cached copy. It then hands the frame to the base class. It reads Partition on every frame,
 * so SetPartitionName must have run before any frame arrives. ClearResultValues resets the base
 * caches and these caches together, so the next frame publishes everything again.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ResultEngine;

using EvsaLix.Application;
using EvsaLix.Results;

namespace ResultsLib.Static
{
    /// <summary>
    /// Beamstar uses the base FrameInfo only; every other application gets these extra frame
    /// geometry results.
    /// </summary>
    [DisallowedApplications(ApplicationTypes.Beamstar)]
    public class FrameInfoFull : FrameInfo
    {
        #region Variables

        /// <summary>
        /// Last values written to each geometry result; null means nothing has been written since
        /// construction or the last clear.
        /// </summary>
        private double? _width;
        private double? _height;
        private double? _offX;
        private double? _offY;
        private double? _bpp;
        private double? _gamma;

        #endregion

        #region Constructors

        public FrameInfoFull()
        {
            IResult result = null;

            result = AddResult("frameInfoWidth", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoHeight", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoOffsetX", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoOffsetY", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoBitsPerPixel", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            // Gamma is registered as an integer result, while the other geometry values use the
            // pixel type.
            result = AddResult("frameInfoGamma", ResultType.ResultInt);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoId", ResultType.ResultPixel);
            result.StatisticsSupported = false;
        }

        #endregion

        #region Methods

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            // The null here is overwritten before its first comparison.
            double? value = null;

            // Partition sizes and offsets are fractions of the frame, e.g. width 1000 with
            // partition width 0.5 gives 500 pixels.
            value = Math.Round(frame.Width * Partition.Width);
            // The value is never null, so a null cache always compares unequal and forces the
            // first write.
            if (value != _width)
            {
                _results["frameInfoWidth"].Value = value;
                _width = value;
            }

            // Math.Round uses round-half-to-even, so height 5 with partition height 0.5 gives 2,
            // not 3.
            value = Math.Round(frame.Height * Partition.Height);
            if (value != _height)
            {
                _results["frameInfoHeight"].Value = value;
                _height = value;
            }

            // Adds the frame's own offset to the partition's offset within the frame.
            value = Math.Round(frame.Width * Partition.OffsetX) + frame.OffsetX;
            if (value != _offX)
            {
                _results["frameInfoOffsetX"].Value = value;
                _offX = value;
            }

            // For example, height 800 with partition offset 0.25 and frame offset 10 gives 200 +
            // 10 = 210.
            value = Math.Round(frame.Height * Partition.OffsetY) + frame.OffsetY;
            if (value != _offY)
            {
                _results["frameInfoOffsetY"].Value = value;
                _offY = value;
            }

            value = frame.OriginalBitsPerPixel;
            if (value != _bpp)
            {
                _results["frameInfoBitsPerPixel"].Value = value;
                _bpp = value;
            }

            value = frame.OriginalGamma;
            if (value != _gamma)
            {
                _results["frameInfoGamma"].Value = value;
                _gamma = value;
            }

            // Written on every frame with no change check, unlike the cached values above.
            _results["frameInfoId"].Value = frame.SequenceID;

            // The base class handles timestamp, scale, exposure, gain and metadata after these
            // geometry results.
            base.ReceiveData(frame, lines);
        }

        public override void ClearResultValues()
        {
            base.ClearResultValues();
            // Cleared so the first frame after a reset republishes all geometry values.
            _width = null;
            _height = null;
            _offX = null;
            _offY = null;
            _bpp = null;
            _gamma = null;
        }
        #endregion



    }
}
