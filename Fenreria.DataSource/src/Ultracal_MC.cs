/*
 * Runs an ultracal pass that finds a camera exposure, then captures one averaged frame and stores
 * it as the Ultracal special frame. CreateUltracalFrame prepares the source, registers this object
 * as a frame computer and waits for a first frame, then sets BeamBlocked, which runs
 * CreateUltracal and exits. CreateUltracal first asks the raw data source to calibrate and
 * otherwise bisects the device exposure range in FindBaseLevel, alternating GetFrame and
 * AnalyzeFrame. The shared _abort flag is polled in every wait loop so any stage can stop early.
 */
using System;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class Ultracal_MC : Ultracal
    {
        private double _exposureLevel;
        public override void CreateUltracalFrame()
        {
            if (_abort && _ultracalInProcess)
                return;

            _frameReceived.Reset();

            _doAveragedFrame = false;

            // A call made while a run is in progress sets _abort and returns, which ends the waits
            // of the running pass.
            _abort = _ultracalInProcess;

            _lockData = false;

            if (_abort)
                return;

            _ultracalInProcess = true;

            _callbacks.CallAll(cb => cb.StatusChange(this));

            RetrieveRawDS();

            GetInitialStates();

            CheckResources();

            _frameComputerManager.AddFrameComputer(this);

            // A paused source delivers no frames, so it is started before the wait below.
            if (_dsStatus == DataSourceStatus.Paused)
                _startSource.Start();

            _frameReceived.Reset();

            // Waiting in one-second slices lets _abort be noticed within about a second.
            while (!_frameReceived.WaitOne(1000, exitContext: false))
            {
                if (_abort)
                    break;
            }

            BeamBlocked = true;
        }

        public override bool BeamBlocked
        {
            // Always reports blocked; writing false does nothing, and writing true finishes the
            // pass.
            get => true;
            set
            {
                if (!value)
                    return;

                if (!_abort)
                    CreateUltracal();

                Exit();
            }
        }
        protected override bool FindBaseLevel()
        {
            //  for this implementation of ultracal, the exposure is set and
            //  frames captured only - no color calculations or degradation/averaging

            _egb.GetExposureRange(out double minNeutral, out double maxNeutral, out double increment, out string msg);

            var minSearch = minNeutral;
            var maxSearch = maxNeutral;

            // Through CreateUltracal the flag is false on entry, so the search starts at the
            // middle of the device range.
            if (!_levelFound)
                _exposureLevel = (minSearch + maxSearch) / 2.0;

            _egb.Exposure = _exposureLevel;
            // The device value is read back because it may differ from the request, and GetFrame
            // matches frame stamps against this stored value.
            _exposureLevel = _egb.Exposure;
            //  at this point max and min search exposure are out of date since the new exposure may be different

            var above = false;
            while (true)
            {
                GetFrame();
                if (_abort)
                    return false;

                var range = AnalyzeFrame();
                switch (range)
                {
                    // Too bright lowers the upper bound to the current exposure; too dark raises
                    // the lower bound.
                    case RangeCheck.Above:
                        maxSearch = _exposureLevel;
                        above = true;
                        break;
                    case RangeCheck.Below:
                        minSearch = _exposureLevel;
                        above = false;
                        break;
                }

                if (range == RangeCheck.InRange)
                    break;

                // Converged when the bounds are within 1.9 increments. The bound opposite the last
                // move is reset to the device limit to search again, and if it is already there
                // the search fails. With increment 1, range 0 to 10 and Above at exposure 1, max
                // becomes 1, the span 1 is within 1.9 and min already equals 0, so false is
                // returned.
                double v = increment + (increment * 0.9);
                if ((maxSearch - minSearch) <= v)
                {
                    //  exposures have converged a step
                    //  ping upper or lower level to detect between two increments
                    if (above)
                    {
                        if (minSearch == minNeutral)
                            return false;
                        minSearch = minNeutral;
                    }
                    else
                    {
                        if (maxSearch == maxNeutral)
                            return false;
                        maxSearch = maxNeutral;
                    }
                }

                _exposureLevel = (minSearch + maxSearch) / 2.0;

                _egb.Exposure = _exposureLevel;
                _exposureLevel = _egb.Exposure;
            }

            return true;
        }

        protected override void GetFrame()
        {
            // Frames stamped with an older exposure are skipped by exact comparison; on abort it
            // returns without a matching frame and callers check _abort next.
            while (_generatedFrame.ExposureStamp != _exposureLevel)
            {
                _frameReceived.Reset();
                _frameReceived.WaitOne(1000);
                if (_abort)
                    return;
                Thread.Sleep(200);
            }
        }
        protected override RangeCheck AnalyzeFrame()
        {
            int[] data = _generatedFrame.Data;

            int maximumValue = 0;
            const int floor = 2130706431;
            const int ceiling = 2088533116;

            // Any single value above floor ends the scan as Above; otherwise the largest value
            // decides, and an empty frame gives Below.
            foreach (int i in data)
            {
                if (i > floor)
                    return RangeCheck.Above;
                maximumValue = Math.Max(maximumValue, i);
            }

            if (maximumValue <= ceiling)
                return RangeCheck.Below;

            return RangeCheck.InRange;
        }
        protected override void CheckResources()
        {
            base.CheckResources();
            if (_trigger != null)
                _trigger.TriggerIn = true;
        }
        protected override void CreateUltracal()
        {
            //  different from standard ultracal - find the level first

            _levelFound = _rawDataSource.CalibrateCamera();

            if (!_levelFound)
            {
                // An exception from the search is swallowed and turned into an abort.
                try
                {
                    _levelFound = FindBaseLevel();
                }
                catch
                {
                    _levelFound = false;
                    _abort = true;
                }
            }

            if (!_levelFound)
                return;

            //  get one last averaged frame - used as a computed frame (similar to flat field)
            var rtr = new ProcessorRouter();
            rtr.AveragingChange += router_AveragingChange;
            rtr.FiveFrames += router_FiveFrames;

            _percentAveraged = 0;
            // Registration failure throws before the averaged frame is requested.
            if (!(_processor as ISupportServerChange).AddCallback(rtr))
                throw new UltracalException("Unable to register for averaging changed event");

            // Requests the averaged frame; the loop waits for the next frame signal, polling
            // _abort each second.
            _doAveragedFrame = true;

            _frameReceived.Reset();

            while (!_frameReceived.WaitOne(1000))
            {
                if (_abort)
                    break;
            }

            (_processor as ISupportServerChange).RemoveCallback(rtr);

            if (_abort)
            {
                _levelFound = false;
                return;
            }

            // _lockData is raised while the frame is finalized and stored as the Ultracal special
            // frame, then lowered.
            _lockData = true;

            _generatedFrame.HasData = true;
            _generatedFrame.SubtractionOffset = CalculateOffset();

            _frameBuffer.SetSpecialFrame(SpecialFrame.Ultracal, _generatedFrame);

            _lockData = false;
        }

        protected override int CalculateOffset()
        {
            // Full scale for the original bit depth, shifted to the normalized position: 12 bits
            // gives 4095, a shift of 4 gives 65520, and the base offset is subtracted from that.
            var baseOffset = (uint)(Math.Pow(2, _generatedFrame.OriginalBitsPerPixel) - 1);
            baseOffset <<= _generatedFrame.NormalizedShift;

            return (int)(baseOffset - base.CalculateOffset());
        }

        protected override void SetInitialStates()
        {
            base.SetInitialStates();

            if (_trigger != null)
                _trigger.TriggerIn = true;

            // Reapplies the exposure left by the last search.
            _egb.Exposure = _exposureLevel;
        }
        protected override void DataSourceChanged(object sender)
        {
            // Only the found-level flag is cleared here.
            _levelFound = false;
        }

    }
}
