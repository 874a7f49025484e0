/*
 * Adjusts exposure and gain through the EGB object of the consumer's raw data source trunk, so
 * that a reported maximum pixel value moves into the band from MIN_RANGE to MAX_RANGE. A reading
 * above the band lowers gain toward its minimum first, then halves exposure. A reading below the
 * band raises exposure while gain is at its minimum, then sets full exposure, then adds gain.
 * Flags kept between calls damp one-step swings and can switch to gain-only changes, which an
 * active trigger also forces.
 */
using System;

using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.DataServer;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    [Serializable] public class ExposureGainCalculatorException : System.Exception
    {
        public ExposureGainCalculatorException() { }
        public ExposureGainCalculatorException(string message) : base(message) { }
        public ExposureGainCalculatorException(string message, System.Exception inner) : base(message, inner) { }
    }

    public class ExposureGainCalculator : SingletonRefObject, IAutoXCalculator, ISetupEGBCalculator
    {
        private readonly IConsumer _consumer;
        private IEGB _egb;
        /// <summary>
        /// _increasedByOne marks that the last rise was under two steps; _decreasedByOne marks that
        /// the last exposure cut was a single step. Both steer the next call.
        /// </summary>
        private bool _increasedByOne, _decreasedByOne;
        private double _prevExposureValue;          // In milliseconds.
        /// <summary>
        /// Set when a too-bright reading follows a small rise, or by an active trigger; cleared by
        /// any call that changes nothing and by any reading above MAX_RANGE.
        /// </summary>
        private bool _useGainExclusively;
        
        /// <summary>
        /// MIN_RANGE &lt; TARGET_RANGE &lt; MAX_RANGE; the raising paths scale the reading toward
        /// TARGET_RANGE.
        /// </summary>
        public const int MAX_RANGE = 2032140288;
        public const int MIN_RANGE = 1711276032;
        public const int TARGET_RANGE = 1925185536;

        public ExposureGainCalculator(ISupportGetInterfaceX dsTrunk)
        {
            // Only the consumer is looked up here; the raw data source trunk, EGB and trigger are
            // fetched again on every Calculate call.
            if (((_consumer = dsTrunk.GetInterfaceX("CONSUMER") as IConsumer) == null))
                throw new InvalidOperationException("ExposureGainCalculator could not get IConsumer");
        }

        public bool Calculate(int maxValue, out double exposureSet, out double gainSet, out ProcessingStatus status)
        {
            ISupportGetInterfaceX rds;
            if (((rds = _consumer.RawDataSourceTrunk) == null))
                throw new InvalidOperationException("ExposureGainCalculator could not get raw data source trunk");

            if (((_egb = rds.GetInterfaceX("EGB") as IEGB) == null))
                throw new InvalidOperationException("ExposureGainCalculator could not get IEGB");

            // The trigger may be absent; every later use checks for null.
            ITrigger trigger = rds.GetInterfaceX("TRIGGER") as ITrigger;

            double minExp, maxExp, stepExp; string sUnits;
            _egb.GetExposureRange(out minExp, out maxExp, out stepExp, out sUnits);
            // Only milliseconds for exposure and decibels for gain are handled; other units throw
            // before any setting is touched.
            if (sUnits != "ms")
                throw new ExposureGainCalculatorException("No calculation implementation for exposure in units of \"" + sUnits + "\"");

            double minGain, maxGain, stepGain;
            _egb.GetGainRange(out minGain, out maxGain, out stepGain, out sUnits);
            if (sUnits != "dB")
                throw new ExposureGainCalculatorException("No calculation implementation for gain in units of \"" + sUnits + "\"");

            double origExp = _egb.Exposure, origGain = _egb.Gain;

            status = ProcessingStatus.Default;

            if (maxValue <= TARGET_RANGE) _increasedByOne = false;
            // Inside the band nothing is written, so Changed returns false with Default status and
            // clears the gain-only flag.
            if (((maxValue <= MAX_RANGE) && (maxValue >= MIN_RANGE)))
            {
                if (maxValue <= TARGET_RANGE) _decreasedByOne = false;
                return this.Changed(origExp, origGain, out exposureSet,out gainSet, ref status);
            }
            if (maxValue > MAX_RANGE) _useGainExclusively = false;
            if ((trigger != null) && !_useGainExclusively) _useGainExclusively = (trigger.TriggerIn || trigger.TriggerOut);
            status = ProcessingStatus.Manual;

            if (maxValue > MAX_RANGE)
            {
                if (_egb.Gain > minGain)
                {
                    double newGain;
                    if ((_egb.Exposure == maxExp) || _useGainExclusively)
                    {
                        // A too-bright reading right after a small rise leaves the settings
                        // unchanged.
                        if (_increasedByOne) return Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
                        // Halves the distance to minGain, but takes at least one gain step, e.g.
                        // gain 12, min 0 gives 6; gain 0.5, min 0, step 1 gives -0.5, which is
                        // clamped to 0 below.
                        newGain = _egb.Gain - ((_egb.Gain - minGain) / 2.0);
                        if (!_useGainExclusively) _egb.Exposure = (_egb.Exposure - stepExp);
                        if ((_egb.Gain - newGain) < stepGain) newGain = _egb.Gain - stepGain;
                    }
                    else newGain = minGain;
                    if (newGain < minGain) newGain = minGain;
                    _egb.Gain = newGain;
                    return this.Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
                }
                if (_useGainExclusively) return Changed(origExp, origGain, out exposureSet, out gainSet, ref status);

                // When a small exposure rise overshoots, exposure returns to its value before that
                // rise, one gain step is added instead, and the gain-only flag is set.
                if (_increasedByOne && !_useGainExclusively)
                {
                    _useGainExclusively = true;
                    _egb.Exposure = _prevExposureValue;
                    _egb.Gain = origGain + stepGain;
                    return Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
                }
                // Halves exposure; when that would cut one step or less, it cuts exactly one step
                // and records it, e.g. exposure 2, step 1 gives 1. The result is clamped at
                // minExp.
                double newExposure = _egb.Exposure / 2.0;
                if (_egb.Exposure - newExposure <= stepExp)
                {
                    newExposure = _egb.Exposure - stepExp;
                    _decreasedByOne = true;
                }
                _egb.Exposure = (newExposure < minExp) ? minExp : newExposure;
                return this.Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
            }
            // Too dim with gain at its minimum: exposure is scaled so the reading would reach
            // TARGET_RANGE, e.g. minExp 1, exposure 11, maxValue half of TARGET_RANGE gives 1 + 2
            // × 10 = 21. With a zero reading or zero interval it grows by a tenth of minExp plus
            // maxExp.
            if (((trigger == null) || !_useGainExclusively) && (_egb.Gain <= minGain) && (_egb.Exposure < maxExp))
            {
                double newExposure;
                double interval = _egb.Exposure - minExp;
                newExposure = ((maxValue != 0) && interval != 0) 
                              ? ((double)TARGET_RANGE / maxValue * interval) + minExp
                              : _egb.Exposure + (((minExp + maxExp) / 10.0));
                double exposureChange = newExposure - _egb.Exposure;
                // After a single-step cut, the next rise is held to one step.
                if (_decreasedByOne)
                {
                    exposureChange = 0; _decreasedByOne = false;
                }
                if (exposureChange <= stepExp)
                {
                    newExposure = _egb.Exposure + stepExp; exposureChange = stepExp;
                }
                // A rise under two steps saves the starting exposure for the overshoot path above.
                if ((exposureChange / stepExp) < 2.0)
                {
                    _prevExposureValue = origExp; _increasedByOne = true;
                }
                _egb.Exposure = (newExposure < maxExp) ? newExposure : maxExp;
                return this.Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
            }
            // Reached when gain is above its minimum or exposure is already at its maximum; if
            // exposure is short of maximum, it jumps to full exposure with minimum gain.
            if (((trigger == null) || !_useGainExclusively) && (_egb.Exposure < maxExp))
            {
                _egb.Exposure = maxExp;
                _egb.Gain = minGain;
                return this.Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
            }
            // Adds 20·log10(TARGET_RANGE / maxValue) dB, e.g. a reading at half TARGET_RANGE adds
            // about 6.02 dB. A zero reading gives infinity and ends at maxGain.
            double newGainValue = _egb.Gain + (Math.Log10((double)TARGET_RANGE / maxValue) * 20.0);        // 20.0calculation based on light doubling when 6dB added
            double gainChange = newGainValue - _egb.Gain;
            if (gainChange < stepGain)
            {
                newGainValue = _egb.Gain + stepGain;
                gainChange = stepGain;
            }
            if ((gainChange / stepGain) < 2.0) _increasedByOne = true;
            _egb.Gain = (newGainValue <= maxGain) ? newGainValue : maxGain;
            return this.Changed(origExp, origGain, out exposureSet, out gainSet, ref status);
        }

        private bool Changed(double originalExp, double originalGain, out double exposureSet, out double gainSet, ref ProcessingStatus status)
        {
            exposureSet = _egb.Exposure;
            gainSet = _egb.Gain;
            // An exposure change takes precedence in the status when both changed; only a call
            // that changed nothing clears the gain-only flag.
            if (originalExp != exposureSet) { status = ProcessingStatus.ExposureChanged; return true; }
            if (originalGain != gainSet) { status = ProcessingStatus.GainChanged; return true; }
            _useGainExclusively = false;
            return false;
        }

        #region IAutoXCalculator
        /// <summary>
        /// Lightcycle algorithm for calculating new Exposure and GAin settings
        /// </summary>
        /// <param name="maxValue">maximum pixel value</param>
        /// <param name="exposureSet">Exposure setting</param>
        /// <param name="gainSet">Gain setting</param>
        /// <returns>True if either exposure or Gain setting has been recalculated</returns>
        public bool Calculate(int maxValue, out double exposureSet, out double gainSet)
        {
            ProcessingStatus status;

            // Discards the status.
            return Calculate(maxValue, out exposureSet, out gainSet, out status);
        }

        public void Calculate(int maxValue, out ProcessingStatus status)
        {
            double exposureSet, gainSet;

            // Discards the settings and keeps only the status.
            Calculate(maxValue, out exposureSet, out gainSet, out status);
        }
        #endregion
    }
}
