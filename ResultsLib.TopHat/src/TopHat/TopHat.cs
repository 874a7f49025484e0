/*
 * Computes top-hat beam figures from a 2D frame in two stages. TopHatClip derives a clip level in
 * counts, either as a fraction of the peak or as an energy setting shifted by the Shift result,
 * and keeps that setting in step with a settings manager through change callbacks. TopHat then
 * reads that clip with the total and peak, scans each line's pixels in parallel, and derives
 * effective counts, area, average counts per pixel, flatness, fractional energy and edge
 * steepness.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using System;
using EvsaLix.Results;
using System.Windows;
using BG.Interfaces;
using BG.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System.Threading.Tasks;

namespace ResultsLib.TopHat
{
    /// <summary>
    /// Registers six results in its constructor; topHatEffective and topHatEffAvgFluenceCounts are
    /// hidden raw-count values that other calculations look up by name.
    /// </summary>
    public class TopHat : Calculation2D
    {
       
        IResult _effective;
        IResult _effectiveArea;
        IResult _effectiveAvgFluence;
        IResult _flatness;
        IResult _fractional;
        IResult _edgeSteepness;

        //These are needed to make the calculations
        IResult _total;
        IResult _peak;
        IResult _topHatClip;

        //Constructor
        public TopHat()
        {
            this.DefaultGroup = "topHat";

            _flatness = this.AddResult("topHatFlatness", ResultType.Scalar);
            _flatness.ISO = true;
            _flatness.ISOReference = "13694 3.2.9";

            _effectiveArea = this.AddResult("topHatEffectiveArea", ResultType.Area);
            _effectiveArea.ISO = true;
            _effectiveArea.ISOReference = "13694 3.2.7";

            _effective = this.AddResult("topHatEffective", ResultType.Scalar);
            _effective.Hide();

            _fractional = this.AddResult("topHatFractional_PE_", ResultType.Scalar);
            _fractional.ISO = true;
            _fractional.ISOReference = "13694 3.2.2";

            _effectiveAvgFluence = this.AddResult("topHatEffAvgFluenceCounts", ResultType.Scalar);
            _effectiveAvgFluence.Hide();

            _edgeSteepness = this.AddResult("topHatEdgeSteepness", ResultType.Scalar);
            _edgeSteepness.ISO = true;
            _edgeSteepness.ISOReference = "13694 3.2.12";
        }

        //After the object is constructed, TreePattern initializes all of the dependant value it needs.
        public override void InitializeDependentResults()
        {
            _total = GetDependentResult("powerEnergyTotal");
            _peak = GetDependentResult("powerEnergyPeak");
            _topHatClip = GetDependentResult("TopHatClip");
        }

        //Calculations
        public override void Calculate()
        {
            double total = (double)_total.Value;
            double peak = (double)_peak.Value;
            double clipLevel = (double)_topHatClip.Value;
            long totalCounts = 0;
            double area = 0.0;

            // Edge thresholds are fixed fractions of the peak and independent of the clip: a peak
            // of 1000 gives 100 and 900.
            double tenClip = peak * 0.1;
            double nintyClip = peak * 0.9;
            double areaTen = 0;
            double areaNinty = 0;

            int[] data = _lines.Data;
            int pitch = _lines.FrameWidth;

            // Each line is summed into local counters that are merged under a lock once per line,
            // so the shared totals are only touched inside that lock.
            System.Threading.Tasks.Parallel.ForEach(_lines.Lines, line =>
            {
                long localTotalCounts = 0;
                long localArea = 0;
                long localAreaTen = 0;
                long localAreaNinty = 0;


                Point start = line.Start;
                int row = (int)start.Y;
                int end = (int)line.End.X;
                for (int x = (int)start.X; x <= end; x++)
                {
                    int val = data[row * pitch + x];
                    // Only pixels at or above the clip add to the effective counts and area; the
                    // ten and ninety percent tests below count every pixel of the line.
                    if (val >= clipLevel)
                    {
                        localTotalCounts += val;
                        localArea++;
                    }
                    if (val >= tenClip)
                    {
                        localAreaTen++;
                    }
                    if (val >= nintyClip)
                    {
                        localAreaNinty++;
                    }
                }
                lock (this)
                {
                    totalCounts += localTotalCounts;
                    area += localArea;
                    areaTen += localAreaTen;
                    areaNinty += localAreaNinty;
                }
            });

            // Average counts per pixel is the clipped sum over the clipped area, e.g. 80000 counts
            // over 100 pixels gives 800.
            var effectiveCounts = (double)totalCounts;
            var effectiveCountsPerPixel = effectiveCounts / area;

            _effective.Value = effectiveCounts;
            _effectiveAvgFluence.Value = effectiveCountsPerPixel;
            _effectiveArea.Value = area;
            // Flatness compares that average with the peak: 800 against a peak of 1000 gives 0.8.
            _flatness.Value = effectiveCountsPerPixel / peak;
           

            // Fraction of the total power or energy that lies above the clip level; totalCounts is
            // converted to double for the division.
            var fractional = totalCounts / total;
            _fractional.Value = fractional;

            // Share of the ten-percent area that lies below ninety percent: 500 pixels above 10%
            // and 400 above 90% give 0.2.
            var edgeSteepness = (areaTen - areaNinty) / areaTen;
            _edgeSteepness.Value = edgeSteepness;
        }

    }

    /// <summary>
    /// Produces the hidden TopHatClip result from the peak, the Shift result and a settings
    /// dictionary pushed in through the change router.
    /// </summary>
    public class TopHatClip : Calculation, IProgrammableCalculation, EvsaLix.Configuration.IPersistent
    {
        IResult _topHatClip;
        IResult _peak;
        IResult _shift;
        /// <summary>
        /// The percent clip is a fraction in [0, 1] and the energy clip is held in [0, 1E15] before
        /// shifting; _usePercentClip picks which one Calculate uses.
        /// </summary>
        double _percentClipLevel;
        double _energyClipLevel;
        bool _usePercentClip = true;

        BGProgrammableCalculationChangeRouter _settingsChangeRouter = new BGProgrammableCalculationChangeRouter();
        ISupportServerChange _settingsManager;

        //Constructor
        public TopHatClip()
            : base()
        {
            Name = BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString();
            _topHatClip = AddResult("TopHatClip", ResultType.Scalar);
            _topHatClip.Hide();
        }

        /// <summary>
        /// Binds peak and Shift, then subscribes the handler before registering the router, so the
        /// refresh at the end can deliver the current settings into SetProgrammableSettings; a
        /// missing settings manager or failed registration throws.
        /// </summary>
        public override void InitializeDependentResults()
        {
            _peak = GetDependentResult("powerEnergyPeak");
            _shift = GetDependentResult("Shift");
            
            // Connect to the PE threshold settings
            _settingsChangeRouter.ThresholdPercentEnergySettingsChange += ThresholdPercentEnergySettingsChange;

            _settingsManager = (ISupportServerChange)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
            if (_settingsManager == null)
            {
                throw new InvalidOperationException(Name + " calculation is unable to find the result settings manager");
            }
            // Register for notification of changes to the clip threshold settings
            if (!_settingsManager.AddCallback(_settingsChangeRouter))
            {
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
            }
            // Make sure the settings are up-to-date
            _settingsManager.EventRefresh(_settingsChangeRouter);

        }

        public override void Dispose()
        {
            _settingsManager.RemoveCallback(_settingsChangeRouter);
            base.Dispose();
        }

        //Calculations
        public override void Calculate()
        {
            // Percent mode scales the peak, e.g. 0.5 of 4000 gives 2000; energy mode truncates the
            // energy level to an integer and shifts it left by Shift, e.g. 3 with a shift of 4
            // gives 48.
            double topHatClip = _usePercentClip ? _percentClipLevel * (double)_peak.Value : (ulong)_energyClipLevel << (int)_shift.Value;

            // Absolute minimum clip level of 1 count
            topHatClip = Math.Max(topHatClip, 1);

            _topHatClip.Value = topHatClip;
        }

        /// <summary>
        /// Write-only; a real change clears _upToDate, while setting the same value leaves it
        /// alone.
        /// </summary>
        private bool UsePercentClip
        {
            set
            {
                if (_usePercentClip != value)
                {
                    _usePercentClip = value;
                    _upToDate = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the request had to be clamped to [0, 1], e.g. 1.5 stores 1.0 and
        /// returns true; an identical value returns false without clearing _upToDate.
        /// </summary>
        private bool PercentClip(double clipPercent)
        {
            if (_percentClipLevel == clipPercent)
            {
                return false;
            }
            double percent = Math.Min(clipPercent, 1.0);
            percent = Math.Max(percent, 0.0);
            _percentClipLevel = percent;
            _upToDate = false;
            return percent != clipPercent;
        }

        /// <summary>
        /// Same pattern as PercentClip with a range of [0, 1E15]: true means the stored energy
        /// differs from what was asked for.
        /// </summary>
        private bool EnergyClip(double clipEnergy)
        {
            if (_energyClipLevel == clipEnergy)
            {
                return false;
            }

            double energy = Math.Min(clipEnergy, 1E15);
            energy = Math.Max(energy, 0.0);
            _energyClipLevel = energy;
            _upToDate = false;
            return energy != clipEnergy;
        }

        private void ThresholdPercentEnergySettingsChange(object sender)
        {
            var mgr = (IManageProgrammableSettings)sender;
            if (mgr == null)
            {
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
            }
            SetProgrammableSettings(mgr.GetSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString()));
        }
        
        /// <summary>
        /// add becomes true when a key is missing or a value was clamped, and the current state is
        /// then written back so the stored settings match what this calculation uses; USE_PERCENT
        /// is never clamped, so it only sets add when absent.
        /// </summary>
        public void SetProgrammableSettings(EvsaLix.Configuration.IPersistentStateDictionary nodes)
        {
            bool add = false;
            if (nodes.ContainsKey(ThresholdPowerEnergySettings.USE_PERCENT.ToString()))
            {
                UsePercentClip = (bool)nodes[ThresholdPowerEnergySettings.USE_PERCENT.ToString()];
            }
            else
            {
                add = true;
            }
            if (nodes.ContainsKey(ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()))
            {
                add |= EnergyClip((double)nodes[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()]);
            }
            else
            {
                add = true;
            }
            if (nodes.ContainsKey(ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()))
            {
                add |= PercentClip((double)nodes[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()]);
            }
            else
            {
                add = true;
            }
            if (add)
            {
                // The handler is detached while writing back, so it is not attached to the router
                // during its own AddSettings call, and is reattached afterwards.
                _settingsChangeRouter.ThresholdPercentEnergySettingsChange -= ThresholdPercentEnergySettingsChange;

                (_settingsManager as IManageProgrammableSettings).AddSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString(), GetProgrammableSettings());

                _settingsChangeRouter.ThresholdPercentEnergySettingsChange += ThresholdPercentEnergySettingsChange;
            }
        }

        /// <summary>
        /// Snapshot of the three settings under the same keys SetProgrammableSettings reads.
        /// </summary>
        public EvsaLix.Configuration.IPersistentStateDictionary GetProgrammableSettings()
        {
            EvsaLix.Configuration.IPersistentStateDictionary nodes = new EvsaLix.Configuration.PersistentStateDictionary();
            nodes[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()] = _energyClipLevel;
            nodes[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] = _percentClipLevel;
            nodes[ThresholdPowerEnergySettings.USE_PERCENT.ToString()] = _usePercentClip;
            return nodes;
        }
       
    }
}
