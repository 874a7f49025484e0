/*
 * Copies each frame's acquisition metadata into named results: timestamp, shift, binning, pixel
 * scale, comment, exposure, gain and black level, plus multitap, camera temperature, model and
 * serial number when the frame carries metadata. ReceiveData does all the work, and Calculate is
 * empty. Most values are checked against a cached nullable field and written only when they
 * differ. ClearResultValues resets those caches to null, so the next frame writes them all again.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

using EvsaLix.Application;
using EvsaLix.Results;

namespace ResultsLib.Static
{
    [AllowedApplications(ApplicationTypes.Beamstar)]
    public class FrameInfo : Calculation, IApplicationConfigurable
    {
        public const string FrameInfoName = "FrameInfo";

        #region Variables

        private double? _shift;
        private double? _scale;
        private double? _binning;
        private double? _exposureStamp;
        private double? _gainStamp;
        private double? _blackLevelStamp;
        private double? _cameraTemp;

        private string _cameraModel;
        private string _cameraSerialNumber;

        private MultiTapStatus? _multitap;

        #endregion

        #region Constructors

        public FrameInfo()
        {
            Name = FrameInfoName;
            DefaultGroup = "frameInfo"; // this is required to be the same as ResultNames.FrameInfoGroup; it is currently hardcoded for legacy problems

            // One local is reused for every AddResult; ReceiveData finds results by these name
            // strings, so the names must match exactly.
            IResult result = null;

            result = AddResult("frameInfoTimestamp", ResultType.ResultTimestamp); 
            result.StatisticsSupported = false;

            result = AddResult("frameInfoPixelScale", ResultType.ResultPixelScale);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoBinning", ResultType.ResultPixel);
            result.StatisticsSupported = false;

            result = AddResult("Shift", ResultType.ResultInt);
            result.StatisticsSupported = false;
            result.Hide();

            result = AddResult("frameInfoComment", ResultType.ResultLines);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoExposure", ResultType.ResultTakenExposure);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoGain", ResultType.ResultGain);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoBlackLevel", ResultType.ResultBlackLevel);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoMultitap", ResultType.ResultLines);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoCameraSerialNumber", ResultType.ResultLines);
            result.StatisticsSupported = false;

            result = AddResult("frameInfoCameraModel", ResultType.ResultLines);
            result.StatisticsSupported = false;

            // The temperature result is the only one here that keeps the default for
            // StatisticsSupported.
            result = AddResult("frameInfoCameraTemperature", ResultType.ResultTemperature);
        }

        #endregion

        #region Methods

        public override void SetPartitionName(ISupportInterfaceX engine, string partitionName)
        {
            // The partition key is the PARTITION prefix, a dot and the partition name; a failed
            // lookup throws before the base call runs.
            Partition = (IPartition)engine.GetInterfaceX(ResultEngineInterfaces.PARTITION + "." + partitionName);
            if(Partition == null) throw new InvalidOperationException("FrameInfo unable to find the needed partition: " + partitionName);

            base.SetPartitionName(engine, partitionName);
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            // A nullable local lets each comparison work against a cache that is still null,
            // because any number compared with null counts as a change.
            double? value = (double)0;

            _results["frameInfoTimestamp"].Value = frame.TimeStamp.ToBinary();

            value = (double)frame.NormalizedShift;
            // Example: after a clear, _shift is null, so a shift of 3 is written and cached; if
            // the next frame also has 3, the write is skipped.
            if (value != _shift)
            {
                _results["Shift"].Value = value;
                _shift = value;
            }

            value = frame.BinningX;
            if (value != _binning)
            {
                _results["frameInfoBinning"].Value = value;
                _binning = value;
            }

            double scale = frame.PixelScaleXum;

            // Scale is the frame's pixel scale times the binning cached just above, so it must
            // stay after the binning block; for example, 4.4 µm at binning 2 gives 8.8.
            value = _binning == null ? (double?)null : scale * (double)_binning;

            if (value != _scale)
            {
                _results["frameInfoPixelScale"].Value = value;
                _scale = value;
            }

            _results["frameInfoComment"].OValue = frame.Comment;

            value = frame.ExposureStamp;
            if (value != _exposureStamp)
            {
                // A negative stamp is shown as null, but the raw value is cached, so a repeated
                // negative stamp is not written again.
                _results["frameInfoExposure"].Value = value >= 0.0 ? value : (double?)null;
                _exposureStamp = value;
            }

            value = frame.GainStamp;
            if (value != _gainStamp)
            {
                _results["frameInfoGain"].Value = value >= 0.0 ? value : (double?)null;
                _gainStamp = value;
            }

            value = frame.BlacklevelStamp;
            if (value != _blackLevelStamp)
            {
                _results["frameInfoBlackLevel"].Value = value >= 0.0 ? value : (double?)null;
                _blackLevelStamp = value;
            }

            // Frames that don't implement IFrameMetadata skip this block and leave these results
            // at their previous values.
            var fileFrame = frame as IFrameMetadata;
            if (fileFrame != null)
            {
                var multitap = fileFrame.GetMetadata<MultiTapStatus>(FrameMetadataKeys.Multitap);

                if (multitap != _multitap)
                {
                    // MultiTapStatus.None is shown as "---"; other values are shown by their enum
                    // name.
                    _results["frameInfoMultitap"].OValue = multitap == MultiTapStatus.None ? "---" : multitap.ToString();

                    _multitap = multitap;
                }

                // Temperature, model and serial number are written on every metadata frame, with
                // no change check.
                var cameraTemp = fileFrame.GetMetadata<double?>(FrameMetadataKeys.CameraTemperature);
                _results["frameInfoCameraTemperature"].Value = cameraTemp;
                _cameraTemp = cameraTemp;

                var cameraModel = fileFrame.GetMetadata<string>(FrameMetadataKeys.DataSource);
                _results["frameInfoCameraModel"].OValue = cameraModel;
                _cameraModel = cameraModel;

                var cameraSerialNumber = fileFrame.GetMetadata<string>(FrameMetadataKeys.DataSourceSerialNumber);
                _results["frameInfoCameraSerialNumber"].OValue = cameraSerialNumber;
                _cameraSerialNumber = cameraSerialNumber;
            }
        }

        public override void ClearResultValues()
        {
            base.ClearResultValues();

            // With these caches back at null, the next ReceiveData writes every change-checked
            // result.
            _shift = null;
            _binning = null;
            _scale = null;
            _exposureStamp = null;
            _gainStamp = null;
            _blackLevelStamp = null;
            _multitap = null;
            _cameraTemp = null;
        }

        /// <summary>
        /// There is nothing to do here, because ReceiveData sets every result as each frame
        /// arrives.
        /// </summary>
        public override void Calculate()
        {
        }

        #endregion

        #region IApplicationConfigurable Members

        /// <summary>
        /// This method will be called exactly once right after the calculation is instantiated.
        /// You may use this method to direct the calc to hide results, etc.
        /// </summary>
        /// <param name="application">Example: ApplicationTypes.Beamstar</param>
        public void Configure(ApplicationTypes application)
        {
            // Other application types keep these three results visible; only Shift is hidden by
            // the constructor.
            if (application != ApplicationTypes.Beamstar) return;

            Results["frameInfoTimestamp"].Hide();
            Results["frameInfoPixelScale"].Hide();
            Results["frameInfoBinning"].Hide();
        }

        #endregion

        /// <summary>
        /// Set only by SetPartitionName, from the engine's partition lookup.
        /// </summary>
        protected IPartition Partition { get; private set; }
    }
}
