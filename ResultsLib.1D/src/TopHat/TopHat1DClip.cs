/*
 * Computes the clip levels for the X and Y top-hat cross sections, either as a percent of the peak
 * or as an energy level. InitializeDependentResults binds the Peak1DX, Peak1DY and Shift inputs
 * and registers a change router with the settings manager. The router's callback passes settings
 * to SetProgrammableSettings, which clamps and stores the mode and levels and marks the
 * calculation out of date. Calculate applies the chosen mode to both outputs, and Dispose
 * unregisters the router.
 */
using System;
using EvsaLix.Configuration;
using EvsaLix.Results; 
using Fenreria.Interfaces; 
using Fenreria.Interfaces.Events; 
using Fenreria.Interfaces.ResultEngine; 
using Fenreria.ResultEngine; 
using Fenreria.TreePattern.Interfaces;
using BG.ResultEngine;
using BG.Interfaces;

namespace ResultsLib.TopHat
    {
    ///<summary>
    ///A result calculation that allows the user to toggle between percent clipping level or threshold level. This sets the clip level for the
    ///topHat1DClip calculation. The default is percent clip.
    ///</summary>
    public class TopHat1DClip : Calculation1D, IProgrammableCalculation, IPersistent
        {
        /// <summary>
        /// These inputs are null until InitializeDependentResults runs, and Calculate needs them.
        /// </summary>
        private IResult _topHat1DClipX, _topHat1DClipY, _peak1DX, _peak1DY, _shift;
        /// <summary>
        /// Stored after clamping: the percent level as a 0..1 fraction of the peak, and the energy
        /// level in 0..1e15. Both start at 0.
        /// </summary>
        private double _percentClipLevel, _energyClipLevel;
        private ISupportServerChange _settingsManager;
        /// <summary>
        /// Selects the branch in Calculate; percent mode applies until a USE_PERCENT setting says
        /// otherwise.
        /// </summary>
        private bool _usePercentClip = true;
        private BGProgrammableCalculationChangeRouter _settingsChangeRouter = new BGProgrammableCalculationChangeRouter();

        public TopHat1DClip()
            : base()
            {

            // Both hidden outputs share one clip mode; only the peak that feeds them differs.
            _topHat1DClipX = AddResult( "TopHatClip1DX", ResultType.Counts);
            _topHat1DClipX.Hide();

            _topHat1DClipY = AddResult( "TopHatClip1DY", ResultType.Counts);
            _topHat1DClipY.Hide();
            }
    
        public override void InitializeDependentResults()
            {
            _peak1DX= GetDependentResult("Peak1DX");
            _peak1DY = GetDependentResult("Peak1DY");
            _shift = GetDependentResult( "Shift");

            //Programmable Settings related
            _settingsChangeRouter.ThresholdPercentEnergySettingsChange += ThresholdPercentEnergySettingsChange;
            // A missing manager or a refused callback registration stops initialization with
            // InvalidOperationException; the handler is already attached to the router by then.
            _settingsManager = (ISupportServerChange)_engine.
                                                        GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.
                                                        ToString());
            if (_settingsManager == null)
                {
                throw new System.InvalidOperationException( Name + " calculation is unable to find the result settings manager");
                }

            if (!_settingsManager.AddCallback(_settingsChangeRouter))
                {
                throw new System.InvalidOperationException(Name + " calculation failed to register for settings change events");
                }
            _settingsManager.EventRefresh(_settingsChangeRouter);
            }

        public override void Dispose()
            {
            // _settingsManager is only set in InitializeDependentResults, so Dispose expects that
            // method to have run.
            _settingsManager.RemoveCallback(_settingsChangeRouter);
            base.Dispose();
            }

        public override void Calculate()
            {
            if (_usePercentClip)
                {
                // With level 0.5 and a peak of 200 the clip is 100, while a peak of 1 gives 0.5,
                // which is floored to 1. Nullable .Value throws if a peak has no value.
                _topHat1DClipX.Value = Math.Max( _percentClipLevel * _peak1DX.Value.Value , 1);
                _topHat1DClipY.Value = Math.Max( _percentClipLevel * _peak1DY.Value.Value , 1);
                }
            else
                {
                // The level is truncated to an integer and then shifted left by Shift: 3.7 with
                // shift 2 gives 3 << 2 = 12. C# uses only the low six bits of a ulong shift count.
                double clipEnergy = (ulong)_energyClipLevel << (int)_shift.Value.Value;
                _topHat1DClipX.Value = clipEnergy;
                _topHat1DClipY.Value = clipEnergy;
                }
            }

        private bool UsePercentClip
            {
            set
                {
                // Only a real change marks the calculation out of date.
                if (_usePercentClip == value )
                    {
                    return;
                    }
                else
                    {
                    _usePercentClip = value;
                    _upToDate = false;
                    }
                }
            }

        private bool PercentClip(double clipPercent)
            {
            // Compares with the stored clamped level, so an out-of-range request that clamps to
            // that level is processed again.
            if (_percentClipLevel == clipPercent)
                {
                return false; //nothing changed
                }
         
            double newPercentLevel = Math.Min( clipPercent, 1);
            newPercentLevel = Math.Max(newPercentLevel, 0);


            _percentClipLevel = newPercentLevel;
            _upToDate = false;

            // True only when clamping altered the request. For example, 1.5 is stored as 1 and
            // reports true, so the caller pushes the corrected value back.
            return ( ! (newPercentLevel == clipPercent));
            }

        private bool EnergyClip(double clipEnergy)
            {
            if (_energyClipLevel == clipEnergy)
                {
                return false; //nothing changed
                }

            // Same rule as PercentClip, with a range of 0 to 1e15.
            double newEnergyLevel = Math.Min( clipEnergy, 1e15);
            newEnergyLevel = Math.Max(newEnergyLevel, 0.0);

            _energyClipLevel = newEnergyLevel;
            _upToDate = false;

            return ( !(newEnergyLevel == clipEnergy));
            }

        //________________________________________________________________________
        // Callback method for custom percent and energy button setting changes
        //________________________________________________________________________
        private void ThresholdPercentEnergySettingsChange(object sender)
            {
            // Applies the manager's settings stored under the THRESHOLDPERCENTENERGY name.
            IManageProgrammableSettings manager = (IManageProgrammableSettings)sender;
            if (manager == null)
                {
                throw new System.InvalidOperationException("Expecting a ProgrammableSettingsManager here");
                }
            SetProgrammableSettings(manager.GetSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString()));
            }

        //___________________________________
        // File Persistence
        //___________________________________
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
            {
            // Set when any key is missing or a level was clamped, so that the manager then
            // receives the complete, corrected set.
            bool bAddToManager = false;

            if (nodes.ContainsKey(ThresholdPowerEnergySettings.USE_PERCENT.ToString()))
                {
                // Unboxed with a direct cast, so a stored value of another type throws.
                UsePercentClip = (Boolean) nodes[ThresholdPowerEnergySettings.USE_PERCENT.ToString()];
                }
            else
                {
                bAddToManager = true;
                }
            if (nodes.ContainsKey(ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()))
                {
                bAddToManager |= EnergyClip((double)nodes[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()]);
                }
            else
                {
                bAddToManager = true;
                }

            if (nodes.ContainsKey(ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()))
                {
                bAddToManager |= PercentClip((double)nodes[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()]);
                }
            else
                {
                bAddToManager = true;
                }
            // The handler is detached during AddSettings so that any change event raised by the
            // push does not re-enter SetProgrammableSettings.
            if (bAddToManager)
                {
                //Now add the current settings to the manager
                _settingsChangeRouter.ThresholdPercentEnergySettingsChange -= ThresholdPercentEnergySettingsChange;
                (_settingsManager as IManageProgrammableSettings).AddSettings(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString(), GetProgrammableSettings());               
                _settingsChangeRouter.ThresholdPercentEnergySettingsChange += ThresholdPercentEnergySettingsChange;
                }
            }
     
        public IPersistentStateDictionary GetProgrammableSettings()
            {
            // Uses the same keys that SetProgrammableSettings reads, so its output can be fed back
            // unchanged.
            IPersistentStateDictionary nodes = new PersistentStateDictionary();

            nodes[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()] = _energyClipLevel;
            nodes[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] = _percentClipLevel;
            nodes[ThresholdPowerEnergySettings.USE_PERCENT.ToString()] = _usePercentClip;

            return nodes;
            }

        }
    }
