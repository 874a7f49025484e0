/*
 * Keeps the camera's frame rate and its list of supported rates in step with frame-format changes
 * and, on BG01 cameras, multitap changes. Both events re-read the rates through
 * GetSupportedFrameRates, which passes them to UpdateLocalList. When the list differs, listeners
 * are told, and if the cached rate is missing or no longer offered, the fastest rate is applied.
 * The cached rate in _frameRate is shared by the FrameRate property, SetRate and persisted state.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
// ReSharper disable PossibleInvalidOperationException

namespace Fenreria.Source.QuabevelCamera
{
    public class QuabevelFrameRate : SingletonRefObject, IQuabevelFrameRate
    {
        private readonly ICoreLogicTrunk _lucamTrunk;
        private readonly IQuabevelAPI _lucamAPI;
        private readonly ServerChangeCollection<IFrameRateChange> _frameRateCallbacks;
        private readonly RawDataSourceRouter _rdsRouter = new RawDataSourceRouter(nameof(QuabevelFrameRate));
        private List<double> _supportedFrameRates;
        /// <summary>
        /// Null until the getter first reads the rate from the current format or SetRate succeeds;
        /// a null value also makes UpdateLocalList pick the fastest rate.
        /// </summary>
        private double? _frameRate;

        public QuabevelFrameRate(ICoreLogicTrunk trunk)
        {
            _lucamTrunk = trunk;
            _supportedFrameRates = new List<double>();
            _frameRateCallbacks = new ServerChangeCollection<IFrameRateChange>();

            // A direct cast throws InvalidCastException for an object of another type, so the null
            // check below only catches a missing interface.
            _lucamAPI = (IQuabevelAPI)_lucamTrunk.GetInterfaceX("LUCAM_CAMERA_API");
            if (_lucamAPI == null)
                throw new InvalidOperationException("QuabevelFrameRate was unable to find QuabevelCameraAPI in trunk");

            _rdsRouter.FrameFormatChange += FrameFormatChangedEvent;

            var rawDataSource = (ISupportServerChange)_lucamTrunk.GetInterfaceX("RAW_DATA_SOURCE")
                ?? throw new InvalidOperationException("QuabevelFrameRate unable to find RawDataSource in trunk");

            if (!rawDataSource.AddCallback(_rdsRouter))
                throw new InvalidOperationException("QuabevelFrameRate unable to register for frame format changes");

            var multiTapRouter = new MultiTapRouter(nameof(QuabevelFrameRate));
            multiTapRouter.MultiTapChange += MultiTapChangedEvent;
            // The empty property pattern matches only a non-null IMultiTap.
            if (!(_lucamTrunk.GetInterfaceX("MULTITAP") is IMultiTap { } multitap))
                throw new InvalidOperationException("QuabevelFrameRate is not able to find the multitap interface");

            if (!multitap.AddCallback(multiTapRouter))
                throw new InvalidOperationException("QuabevelFrameRate unable to register for MultiTapChangedEvent");
        }

        private void MultiTapChangedEvent(object sender)
        {
            // Multitap changes affect the rate list only on BG01, so other models ignore this
            // event.
            if (_lucamAPI.GetLucamModel() != LucamModel.BG01)
                return;

            var newList = GetSupportedFrameRates();
            UpdateLocalList(newList);
        }

        private void FrameFormatChangedEvent(object sender)
        {
            var newList = GetSupportedFrameRates();
            UpdateLocalList(newList);
        }

        private void UpdateLocalList(List<double> cameraRates)
        {
            // Order is ignored: old [30, 15] and new [15, 30] have equal counts and each rate is
            // found, so nothing is reported.
            bool diff = cameraRates.Count != _supportedFrameRates.Count;
            if (!diff)
            {
                foreach (var rate in cameraRates)
                {
                    diff |= !_supportedFrameRates.Contains(rate);
                }
            }

            if (!diff)
                return; // There are no changes to the framerate, so we don't need to do anything

            // The list is replaced before listeners run, so SupportedFrameRatesChanged handlers
            // read the new rates.
            _supportedFrameRates = cameraRates;
            _frameRateCallbacks.CallAll(cb => { cb.SupportedFrameRatesChanged(this); });

            // Was this valid for this Frame Format?
            if (!_frameRate.HasValue || !_supportedFrameRates.Contains(_frameRate.Value))
            {
                // With an empty list FastestRate returns 0, and SetRate(0) is attempted.
                SetRate(FastestRate(_supportedFrameRates));
            }
        }

        private double FastestRate(IList<double> rates)
        {
            // Starting at 0 makes an empty list yield 0.
            double max = 0;
            foreach (var rate in rates)
            {
                max = Math.Max(max, rate);
            }

            return max;
        }

        public double FrameRate
        {
            get
            {
                if (_frameRate == null)
                {
                    LucamFrameFormat currentFrameFormat = new LucamFrameFormat();
                    _lucamAPI.LucamGetFormat(ref currentFrameFormat, out var rate);
                    _frameRate = rate;
                }
                return _frameRate.Value;
            }
            set
            {
                // Attempting to set rate when value is already set
                if (_frameRate != null && Math.Abs((double)_frameRate - value) < double.Epsilon)
                    return;

                // Fills the list on first use so the check below has rates to compare against;
                // this call may itself notify listeners and change the rate.
                if (_supportedFrameRates == null || _supportedFrameRates.Count == 0)
                    _supportedFrameRates = GetSupportedFrameRates();

                // Only exact matches are accepted: asking for 29.9 when the list holds 30 is
                // silently ignored.
                if (!_supportedFrameRates.Contains(value))
                    return;

                SetRate(value);
            }
        }

        public List<double> GetSupportedFrameRates()
        {
            var rates = new List<double>();


            foreach (var fr in _lucamAPI.LucamEnumAvailableFrameRates())
                rates.Add(fr);

            var model = _lucamAPI.GetLucamModel();
            if (model == LucamModel.BG01 || model == LucamModel.BG02)
            {
                // Special case for PR 22935
                LucamFrameFormat currentFrameFormat = new LucamFrameFormat();
                _lucamAPI.LucamGetFormat(ref currentFrameFormat, out var frameRate);
                // If the frame is not the full sensor width including both offsets, the fastest
                // rate is dropped. For example, width 1024 with xOffset 100 gives 1224, which
                // differs from a PixelX of 1280, so the top rate is removed.
                if (Convert.ToInt64(currentFrameFormat.width + (2 * currentFrameFormat.xOffset)) != (int)_lucamAPI.LucamGetProperty(LucamCameraProperties.PixelX))
                {
                    rates.Remove(FastestRate(rates));
                }
            }

            // Because this method also updates the cached list, callers that pass its result to
            // UpdateLocalList again will find no difference the second time.
            UpdateLocalList(rates);

            return rates;
        }

        private void SetRate(double rate)
        {
            var currentFormat = new LucamFrameFormat();
            // The current format is reused so only the rate changes.
            _lucamAPI.LucamGetFormat(ref currentFormat, out var _);
            var live = _lucamAPI.LucamRunning;
            // Streaming is stopped around the format change and restarted only if it was running,
            // even when LucamSetFormat fails.
            if (live)
                _lucamAPI.LucamStreamVideoControl(LucamStreamingVideoModes.StopStreamingVideo);
            // On failure the cached rate stays as it was and no FrameRateChanged is sent.
            if (_lucamAPI.LucamSetFormat(currentFormat, rate))
            {
                _frameRate = rate;
                _frameRateCallbacks.CallAll(cb => { cb.FrameRateChanged(this); });
            }
            if (live)
                _lucamAPI.LucamStreamVideoControl(LucamStreamingVideoModes.StartStreamingVideo);
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotImplementedException("QuabevelFrameRate.GetFrameRateRange not implemented, should not be called!");
        }

        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("QuabevelFrameRate.AddCallback cannot accept a null parameter");

            // A callback that is not an IFrameRateChange becomes null through the as cast before
            // it reaches the collection.
            return _frameRateCallbacks.AddCallback(callback as IFrameRateChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("QuabevelFrameRate.RemoveCallback cannot accept a null parameter");

            return _frameRateCallbacks.RemoveCallback(callback as IFrameRateChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("QuabevelFrameRate.EventRefresh cannot accept a null parameter");

            if (!(callback is IFrameRateChange framerateChange))
                return;

            // Replays the current rate and the supported list to a single listener.
            framerateChange.FrameRateChanged(this);
            framerateChange.SupportedFrameRatesChanged(this);
        }

        public IPersistentStateDictionary GetState()
        {
            // Reading FrameRate here may query the camera if no rate is cached yet.
            var state = new PersistentStateDictionary
            {
                ["FRAME_RATE"] = FrameRate
            };
            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // A missing key or a stored value that is not a boxed double, such as a boxed int,
                // throws, and the catch leaves the rate unchanged.
                FrameRate = (double)nodes["FRAME_RATE"];
            }
            catch
            {
                // ignored
            }
        }
    }
}
