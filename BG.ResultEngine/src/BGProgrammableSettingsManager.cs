/*
 * Holds the BG calculations' programmable settings and notifies callbacks when they change. The
 * constructor seeds _settings from the factory's divergence, threshold-percent-energy, histogram
 * and USER1 calculations. AddSettings lets the base manager handle a key first, then stores a
 * BG-named key and raises its specific callback. EventRefresh replays the three BG notices to a
 * single callback.
 */
using System;
using BG.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace BG.ResultEngine
{
    public class BGProgrammableSettingsManager : ProgrammableSettingsManager
    {
        public BGProgrammableSettingsManager(IResultFactory factory)
            : base(factory)
        {
            // Each calculation is optional: if the lookup does not yield an
            // IProgrammableCalculation, its key stays absent from _settings.
            IProgrammableCalculation calc = factory.GetInterfaceX(BGProgrammableCalculationNames.DIVERGENCE.ToString()) as IProgrammableCalculation;
            if (calc != null)
            {
                _settings[BGProgrammableCalculationNames.DIVERGENCE.ToString()] = calc.GetProgrammableSettings();
            }
            calc = factory.GetInterfaceX(BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString()) as IProgrammableCalculation;
            if (calc != null)
            {
                _settings[BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString()] = calc.GetProgrammableSettings();
            }
            calc = factory.GetInterfaceX(BGProgrammableCalculationNames.HISTOGRAM.ToString()) as IProgrammableCalculation;
            if (calc != null)
            {
                _settings[BGProgrammableCalculationNames.HISTOGRAM.ToString()] = calc.GetProgrammableSettings();
            }
            calc = factory.GetInterfaceX(ProgrammableCalculationNames.USER1.ToString()) as IProgrammableCalculation;
            if (calc != null)
            {
                // The USER1 calculation also fills the REFERENCESPOT key, through a second
                // GetProgrammableSettings call.
                _settings[ProgrammableCalculationNames.USER1.ToString()] = calc.GetProgrammableSettings();
                _settings[ProgrammableCalculationNames.REFERENCESPOT.ToString()] = calc.GetProgrammableSettings();
            }
        }

        public override bool AddSettings(string key, IPersistentStateDictionary settings)
        {
            // Keys the base manager accepts never reach the BG handling below.
            if (base.AddSettings(key, settings))
                return true;

            BGProgrammableCalculationNames name;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "12"
            // parses even when no name has that value, and then reaches the default case.
            if (!Enum.TryParse<BGProgrammableCalculationNames>(key, out name))
            {
                return false;
            }
            // An unchanged value for an existing key returns true without storing or notifying,
            // except for the USER3 key.
            if (_settings.ContainsKey(key))
            {
                if (!key.Equals(ProgrammableCalculationNames.USER3.ToString()))
                {
                    if (settings.Equals(_settings[key]))
                    {
                        return true;
                    }
                }
            }
            _settings[key] = settings;
            // Example: key "HISTOGRAM" stores the dictionary, sends HistogramBinningChanged
            // through CallAll, and then sends SettingsDistributed if _settingState is false.
            switch (name)
            {
                case BGProgrammableCalculationNames.DIVERGENCE:
                    _changeCallbacks.CallAll<IBGProgrammableCalculationChange>((cb) => { cb.DivergenceSettingsChanged(this); });
                    break;
                case BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY:
                    _changeCallbacks.CallAll<IBGProgrammableCalculationChange>((cb) => { cb.ThresholdPercentEnergySettingsChanged(this); });
                    break;
                case BGProgrammableCalculationNames.HISTOGRAM:
                    _changeCallbacks.CallAll<IBGProgrammableCalculationChange>((cb) => { cb.HistogramBinningChanged(this); });
                    break;
                default:
                    throw new InvalidOperationException("BGProgrammableCalculationName not handled.");
            }
            // SettingsDistributed goes to every registered callback, not only BG ones, and is
            // withheld while _settingState is true.
            if (!_settingState)
            {
                foreach (IProgrammableCalculationChange cb in _changeCallbacks.GetCallbacks())
                {
                    cb.SettingsDistributed();
                }
            }
            return true;
        }

        public override void EventRefresh(IServerChange callback)
        {
            base.EventRefresh(callback);
            // A callback without the BG interface gets only the base refresh. A BG callback gets
            // all three notices, whether or not those keys were stored.
            IBGProgrammableCalculationChange bgCallback = callback as IBGProgrammableCalculationChange;
            if (bgCallback == null)
                return;
            bgCallback.DivergenceSettingsChanged(this);
            bgCallback.ThresholdPercentEnergySettingsChanged(this);
            bgCallback.HistogramBinningChanged(this);
        }
    }
}
