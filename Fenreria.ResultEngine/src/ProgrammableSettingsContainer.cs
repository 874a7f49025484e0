/*
 * Keeps calculation settings and tells remote listeners when they change.
 * ProgrammableSettingsContainer adds listener callbacks to the base settings container, turning
 * each setting change into SettingValueChanged followed by SettingDistributed.
 * ProgrammableSettingsManager holds one settings dictionary per programmable calculation, keyed by
 * a ProgrammableCalculationNames member name, fills it from the result factory at construction,
 * and on each accepted change sends the matching per-calculation notification and then
 * SettingsDistributed. SetState restores saved settings through AddSettings while holding
 * SettingsDistributed back until the whole batch is in, and GetState hands back the same
 * dictionary for saving.
 */
using System;
using System.Linq;

using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Results;

using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;


namespace Fenreria.ResultEngine
{
    public class ProgrammableSettingsContainer : CalculationSettingsContainer, IProgrammableSettingsContainer
    {
        private readonly ServerChangeCollection<IProgrammableSettingChange> _changeCallbacks = new ServerChangeCollection<IProgrammableSettingChange>();

        public ProgrammableSettingsContainer(IAppLogger logger) : base(logger)
        {
        }

        #region IProgrammableSettingsContainer Members

        public bool AddCallback(IServerChange callback)
        {
            return _changeCallbacks.AddCallback(callback as IProgrammableSettingChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _changeCallbacks.RemoveCallback(callback as IProgrammableSettingChange);
        }

        /// <summary>
        /// Brings one new listener up to date: SettingDistributed first, then one
        /// SettingValueChanged per current setting key. Settings is copied with ToList, so the loop
        /// walks a snapshot. A callback of another type returns with no calls.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            IProgrammableSettingChange cb = callback as IProgrammableSettingChange;
            if (cb == null)
            {
                return;
            }

            cb.SettingDistributed();

            foreach (CalculationSetting setting in Settings.ToList())
            {
                cb.SettingValueChanged(setting.Key.Value);
            }
        }

        #endregion

        /// <summary>
        /// Base handling runs first; then every listener gets the changed key, and only after that
        /// loop does each get SettingDistributed.
        /// </summary>
        protected override void OnSettingChanged(CalculationSettingChangeEventArgs args)
        {
            base.OnSettingChanged(args);
            _changeCallbacks.CallAll(cb => cb.SettingValueChanged(args.Key.Value));  
            _changeCallbacks.CallAll(cb => cb.SettingDistributed());
        }
    }
    #region ProgrammableManager


    public class ProgrammableSettingsManager : IManageProgrammableSettings, IPersistent
    {
        #region Member Fields

        /// <summary>
        /// True only while SetState restores a batch; AddSettings then skips its own
        /// SettingsDistributed.
        /// </summary>
        protected bool _settingState;
        /// <summary>
        /// Maps a ProgrammableCalculationNames member name to that calculation's settings; Settings
        /// and GetState return this same instance.
        /// </summary>
        protected PersistentStateDictionary _settings = new PersistentStateDictionary();
        protected ServerChangeCollection<IProgrammableCalculationChange> _changeCallbacks = new ServerChangeCollection<IProgrammableCalculationChange>();

        /// <summary>
        /// Only Item1 of its result is read; true means the incoming settings match the stored ones
        /// and no change is reported.
        /// </summary>
        private PersistentStateDictionaryComparer _stateComparer = new PersistentStateDictionaryComparer();
        #endregion

        #region Constructor

        /// <summary>
        /// A name the factory does not resolve to an IProgrammableCalculation gets no entry here,
        /// so GetSettings returns an empty dictionary for it until AddSettings stores one.
        /// </summary>
        public ProgrammableSettingsManager(IResultFactory factory)
        {
            // not all result types have result settings

            IProgrammableCalculation currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.KNIFE_EDGE.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.KNIFE_EDGE.ToString()] = currentCalculation.GetProgrammableSettings();
            }
            
            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.MOVING_SLIT.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.MOVING_SLIT.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.SMALLEST_APERTURE.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.SMALLEST_APERTURE.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.EFFICIENCY.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.EFFICIENCY.ToString()] = currentCalculation.GetProgrammableSettings();
            }
            
            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.PulseWidth.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.PulseWidth.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.PulseRate.ToString()) as IProgrammableCalculation;
            if (currentCalculation != null)
            {
                _settings[ProgrammableCalculationNames.PulseRate.ToString()] = currentCalculation.GetProgrammableSettings();
            }

            currentCalculation = factory.GetInterfaceX(ProgrammableCalculationNames.OPTICAL_SCALE.ToString()) as IProgrammableCalculation;           
            // The optical scale entry is always created with a scale of 1.0, whatever the factory
            // returned for it.
            IPersistentStateDictionary node = new PersistentStateDictionary();
            _settings[ProgrammableCalculationNames.OPTICAL_SCALE.ToString()] = node;
            node[OpticalScaleSettings.OPTICAL_SCALE.ToString()] = 1.0;
        }
        #endregion

        #region IProgrammableSettingsManager Members

        public IPersistentStateDictionary Settings 
        {
            get
            {
                return _settings;   
            }
        }
        /// <summary>
        /// Returns false and stores nothing when key is not a ProgrammableCalculationNames member
        /// name. Returns true without notifying when an entry exists and the comparer reports the
        /// new settings as matching it; a null settings value skips the comparison and is stored.
        /// </summary>
        public virtual bool AddSettings(string key, IPersistentStateDictionary settings)
        {
            ProgrammableCalculationNames pcKey;
            if (Enum.TryParse(key, out pcKey) == false)
            {
                return false;
            }
            if (_settings.ContainsKey(key) && (settings != null) && _stateComparer.Compare(settings, _settings[key]).Item1)
            {
                return true;
            }

            // The entry is replaced before the switch, so a member with no case below is still
            // stored when the InvalidOperationException is thrown.
            _settings[key] = settings;

            // Each member maps to one listener method; the positional stability load, reset and
            // save members call actions instead, and reset and save pass no manager.
            switch (pcKey)
            {
                case ProgrammableCalculationNames.CALIBRATION_OFFSETS:
                    _changeCallbacks.CallAll(cb => cb.CalibrationOffsetSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.BEAM_WIDTH_BASIS:
                    _changeCallbacks.CallAll(cb => cb.BeamWidthBasisSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.KNIFE_EDGE:
                    _changeCallbacks.CallAll(cb => cb.KnifeEdgeSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.PERCENT_TOTAL_CLIP:
                    _changeCallbacks.CallAll(cb => cb.PercentTotalSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.PERCENT_PEAK_CLIP:
                    _changeCallbacks.CallAll(cb => cb.PercentPeakSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.MOVING_SLIT:
                    _changeCallbacks.CallAll(cb => cb.MovingSlitSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.SMALLEST_APERTURE:
                    _changeCallbacks.CallAll(cb => cb.SmallestApertureSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.PulseWidth:
                    _changeCallbacks.CallAll(cb => cb.PulseWidthSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.PulseRate:
                    _changeCallbacks.CallAll(cb => cb.PulseRateSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.EFFICIENCY:
                    _changeCallbacks.CallAll(cb => cb.EfficiencySettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.OPTICAL_SCALE:
                    _changeCallbacks.CallAll(cb => cb.OpticalScaleSettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.POSITIONAL_STABILITY:
                    _changeCallbacks.CallAll(cb => cb.PositionalStabilitySettingsChanged(this));
                    break;
                case ProgrammableCalculationNames.POSITIONAL_STABILITY_LOAD:
                    _changeCallbacks.CallAll(cb => cb.PositionalStabilityLoadCalled(this));
                    break;
                case ProgrammableCalculationNames.POSITIONAL_STABILITY_RESET:
                    _changeCallbacks.CallAll(cb => cb.PositionalStabilityResetCalled());
                    break;
                case ProgrammableCalculationNames.POSITIONAL_STABILITY_SAVE:
                    _changeCallbacks.CallAll(cb => cb.PositionalStabilitySaveCalled());
                    break;
                default:
                    throw new InvalidOperationException("ProgrammableCalculationName not handled.");
            }

            // Outside SetState each accepted change ends with SettingsDistributed to every
            // listener; during SetState this waits for the whole batch.
            if (_settingState == false)
            {
                foreach (IProgrammableCalculationChange cb in _changeCallbacks.GetCallbacks())
                {
                    cb.SettingsDistributed();
                }
            }
            return true;
        }

        /// <summary>
        /// A missing key yields a new empty dictionary that is not stored, so edits to it stay
        /// local unless passed to AddSettings.
        /// </summary>
        public IPersistentStateDictionary GetSettings(string key)
        {
            if (_settings.ContainsKey(key))
            {                
                return (IPersistentStateDictionary)_settings[key];
            }
            return new PersistentStateDictionary();
        }
        #endregion

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            return _changeCallbacks.AddCallback(callback as IProgrammableCalculationChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _changeCallbacks.RemoveCallback(callback as IProgrammableCalculationChange);
        }

        /// <summary>
        /// Replays the settings-changed notification for each calculation to one listener so it can
        /// read current values through this manager. The load, reset and save actions and
        /// SettingsDistributed are not sent.
        /// </summary>
        public virtual void EventRefresh(IServerChange callback)
        {
            IProgrammableCalculationChange cb = callback as IProgrammableCalculationChange;
            if (cb == null)
            {
                return;
            }
            cb.BeamWidthBasisSettingsChanged(this);
            cb.KnifeEdgeSettingsChanged(this);
            cb.PercentTotalSettingsChanged(this);
            cb.PercentPeakSettingsChanged(this);
            cb.MovingSlitSettingsChanged(this);
            cb.SmallestApertureSettingsChanged(this);
            cb.EfficiencySettingsChanged(this);
            cb.PulseRateSettingsChanged(this);
            cb.PulseWidthSettingsChanged(this);
            cb.OpticalScaleSettingsChanged(this);
            cb.PositionalStabilitySettingsChanged(this);
            cb.CalibrationOffsetSettingsChanged(this);
        }
        #endregion

        #region IPersistable Members

        /// <summary>
        /// Each saved key goes through AddSettings, so unknown names are skipped and unchanged
        /// entries send nothing; each value is cast to PersistentStateDictionary. Example:
        /// restoring three changed calculations sends three per-calculation notifications but only
        /// one SettingsDistributed per listener, from the loop after the flag is cleared.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            _settingState = true;
            foreach(string key in nodes.Keys)
            {                
                AddSettings(key, (PersistentStateDictionary)nodes[key]);
            }
            _settingState = false;
            foreach (IProgrammableCalculationChange cb in _changeCallbacks.GetCallbacks())
            {
                cb.SettingsDistributed();
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller's edits reach this manager without
        /// any notification.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return _settings;
        }

        #endregion
    }
    #endregion
}
