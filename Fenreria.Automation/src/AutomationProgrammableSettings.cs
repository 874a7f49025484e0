/*
 * Reads and writes named numeric settings of the result engine's programmable calculations, plus
 * the divergence angle unit kept in the result translator's state. GetNames maps each
 * AProgrammableSettingsNames value to a settings group name and a value key. As a side effect it
 * also sets private flags that tell SetValue which sibling values of that group to rewrite along
 * with it. SetValue builds a fresh dictionary for the group, copies the current siblings into it
 * through GetValue, then stores it through the lazily fetched settings manager. The two divergence
 * unit names skip all of this and go straight to the translator state.
 */
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using BG.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main'/>
	public class AutomationProgrammableSettings : SingletonRefObject, IAProgrammableSettings
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="trunk"> Parts of Basic LibBeamGageSDK trunk. Used to interact with SDK.</param>
		public AutomationProgrammableSettings(ICoreLogicTrunk trunk)
		{
			// Both interfaces are resolved once here, and if either lookup yields null the
			// constructor throws AutomationCoreCorruptionException, so the rest of the class uses
			// _resultEngine and _translatorTrunk without null checks.
			_resultEngine = (trunk as ISupportGetInterfaceX).GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX;
			if (_resultEngine == null)
				throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_ENGINE));

			_translatorTrunk = (trunk as ISupportGetInterfaceX).GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ISupportGetInterfaceX;
			if (_translatorTrunk == null)
				throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR));
		}

		/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="GetValue"]'/>
		public virtual double GetValue(AProgrammableSettingsNames name)
		{
			// The unit names have no stored value; they report whether the translator currently
			// uses that unit, as 1.0 or 0.0.
			if (name == AProgrammableSettingsNames.DivergenceUnitDeg ||
				name == AProgrammableSettingsNames.DivergenceUnitMRad)
			{
				return CheckDivergenceUnits(name);
			}
			string settingsName;
			string valueName;
			GetNames(name, out settingsName, out valueName);

			// A missing group and a missing key both read as 0.0 rather than throwing, so to
			// callers an unset value looks the same as a stored zero.
			IPersistentStateDictionary settings = Manager.GetSettings(settingsName);
			if (settings == null)
			{
				return 0.00;
			}
			if (!settings.ContainsKey(valueName))
			{
				return 0.00;
			}
			return (double)settings[valueName];
		}

		/// <summary>
		/// Returns 1.0 only when the asked-for unit matches the translator's current divergence
		/// unit, else 0.0; a missing translator state or a unit other than milliradians or degrees
		/// also gives 0.0. Example: with the translator in degrees, DivergenceUnitDeg gives 1.0 and
		/// DivergenceUnitMRad gives 0.0.
		/// </summary>
		private double CheckDivergenceUnits(AProgrammableSettingsNames name)
		{
			ISupportGetInterfaceX translator = _translatorTrunk;
			ITranslatorState trunk =
				translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString()) as ITranslatorState;

			if (trunk == null)
			{
				return 0.00;
			}

			switch (trunk.DivergenceAngleUnits)
			{
				case AngleUnits.Milliradians:
					if (name != AProgrammableSettingsNames.DivergenceUnitMRad)
						return 0.00;
					return 1.00;
				case AngleUnits.Degrees:
					if (name != AProgrammableSettingsNames.DivergenceUnitDeg)
						return 0.00;
					return 1.00;

			}
			return 0;
		}

		/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="SetValue"]'/>
		public void SetValue(AProgrammableSettingsNames name, double value = 0)
		{
			// For the unit names the value argument is ignored: the name alone picks degrees or
			// milliradians, and nothing happens when the translator state is unavailable.
			if (name == AProgrammableSettingsNames.DivergenceUnitDeg ||
				name == AProgrammableSettingsNames.DivergenceUnitMRad)
			{
				ITranslatorState translatorState = _translatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString()) as ITranslatorState;
				if (translatorState != null)
					translatorState.DivergenceAngleUnits = name == AProgrammableSettingsNames.DivergenceUnitDeg ? AngleUnits.Degrees : AngleUnits.Milliradians;
				return;
			}

			string settingsName;
			string valueName;
			GetNames(name, out settingsName, out valueName);
			// The dictionary starts empty and holds only what is added below: sibling values of
			// the group copied from their current stored values, then the new value.
			PersistentStateDictionary settings = new PersistentStateDictionary();
			// Example: SetValue(ThresholdPEPercent, 50) leaves _usePercentage true, so USE_PERCENT
			// becomes true, ENERGY_CLIP is carried over from its stored value, and PERCENT_CLIP is
			// then set to 50 at the end; setting ThresholdPEValue does the reverse. The flags are
			// tested before the GetValue calls here, which matters because each GetValue call runs
			// GetNames again and resets them.
			if (_topHatThresholdSetting)
			{
				settings[ThresholdPowerEnergySettings.USE_PERCENT.ToString()] = _usePercentage;
				if (_usePercentage)
				{
					settings[ThresholdPowerEnergySettings.ENERGY_CLIP.ToString()] = GetValue(AProgrammableSettingsNames.ThresholdPEValue);
				}
				else
				{//use value
					settings[ThresholdPowerEnergySettings.PERCENT_CLIP.ToString()] = GetValue(AProgrammableSettingsNames.ThresholdPEPercent);
				}
			}

			// _divergenceMethod is written first, before the GetValue calls below rerun GetNames
			// and overwrite it with the method of each name they read; FocalLength stores
			// FocalLength, DetectorDistance stores FarFieldWideAngle, and the other divergence
			// names store FarField2Point.
			if (_divergenceSetting)
			{
				settings[DivergenceSettings.DIVERGENCE_METHOD.ToString()] = _divergenceMethod;
				settings[DivergenceSettings.DETECTOR_DISTANCE.ToString()] = GetValue(AProgrammableSettingsNames.DetectorDistance);
				settings[DivergenceSettings.FIRST_POINT_D.ToString()] = GetValue(AProgrammableSettingsNames.FirstPointD);
				settings[DivergenceSettings.FIRST_POINT_X.ToString()] = GetValue(AProgrammableSettingsNames.FirstPointX);
				settings[DivergenceSettings.FIRST_POINT_Y.ToString()] = GetValue(AProgrammableSettingsNames.FirstPointY);
				settings[DivergenceSettings.FOCAL_LENGTH.ToString()] = GetValue(AProgrammableSettingsNames.FocalLength);
				settings[DivergenceSettings.SEPARATION_DISTANCE.ToString()] = GetValue(AProgrammableSettingsNames.SeparationDistance);
			}

			// Knife-edge names set no flag in GetNames, so the pairing is tested by name: both
			// stored values are copied, then the one being set is overwritten below, so setting
			// KnifeEdgeMultiplier to 2 keeps the stored clip level and replaces only the
			// multiplier.
			if (name == AProgrammableSettingsNames.KnifeEdgeMultiplier || name == AProgrammableSettingsNames.KnifeEdgeLowClip)
			{
				settings[nameof(KnifeEdgeSettings.MULTIPLIER)] = GetValue(AProgrammableSettingsNames.KnifeEdgeMultiplier);
				settings[nameof(KnifeEdgeSettings.CLIP_LEVEL)] = GetValue(AProgrammableSettingsNames.KnifeEdgeLowClip);
			}

			// Written last so the new value replaces any copy of its own key that the branches
			// above added.
			settings[valueName] = value;
			Manager.AddSettings(settingsName, settings);

		}


		/// <summary>
		/// Both outputs start empty and both group flags start false on every call, so the
		/// percent-peak, percent-total, moving-slit, smallest-aperture, knife-edge and unit names
		/// cause no flag-driven sibling copying in SetValue. Only the threshold and divergence
		/// cases touch _usePercentage and _divergenceMethod, which otherwise keep their previous
		/// values.
		/// </summary>
		private void GetNames(AProgrammableSettingsNames name, out string settingsName, out string valueName)
		{
			settingsName = string.Empty;
			valueName = string.Empty;
			_topHatThresholdSetting = false;
			_divergenceSetting = false;
			switch (name)
			{
				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="ThresholdPEValue"]'/>
				case AProgrammableSettingsNames.ThresholdPEValue:
					settingsName = BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString();
					valueName = ThresholdPowerEnergySettings.ENERGY_CLIP.ToString();
					_usePercentage = false;
					_topHatThresholdSetting = true;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="ThresholdPEPercent"]'/>
				case AProgrammableSettingsNames.ThresholdPEPercent:
					settingsName = BGProgrammableCalculationNames.THRESHOLDPERCENTENERGY.ToString();
					valueName = ThresholdPowerEnergySettings.PERCENT_CLIP.ToString();
					_usePercentage = true;
					_topHatThresholdSetting = true;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="DetectorDistance"]'/>
				case AProgrammableSettingsNames.DetectorDistance:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.DETECTOR_DISTANCE.ToString();
					_divergenceSetting = true;
					_divergenceMethod = DivergenceMethod.FarFieldWideAngle;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="FirstPointD"]'/>
				case AProgrammableSettingsNames.FirstPointD:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.FIRST_POINT_D.ToString();
					_divergenceMethod = DivergenceMethod.FarField2Point;
					_divergenceSetting = true;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="FirstPointX"]'/>
				case AProgrammableSettingsNames.FirstPointX:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.FIRST_POINT_X.ToString();
					_divergenceMethod = DivergenceMethod.FarField2Point;
					_divergenceSetting = true;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="FirstPointY"]'/>
				case AProgrammableSettingsNames.FirstPointY:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.FIRST_POINT_Y.ToString();
					_divergenceMethod = DivergenceMethod.FarField2Point;
					_divergenceSetting = true;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="FocalLength"]'/>
				case AProgrammableSettingsNames.FocalLength:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.FOCAL_LENGTH.ToString();
					_divergenceSetting = true;
					_divergenceMethod = DivergenceMethod.FocalLength;
					return;


				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="SeparationDistance"]'/>
				case AProgrammableSettingsNames.SeparationDistance:
					settingsName = BGProgrammableCalculationNames.DIVERGENCE.ToString();
					valueName = DivergenceSettings.SEPARATION_DISTANCE.ToString();
					_divergenceSetting = true;
					_divergenceMethod = DivergenceMethod.FarField2Point;
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="PercentPeakClip"]'/>
				case AProgrammableSettingsNames.PercentPeakClip:
					settingsName = ProgrammableCalculationNames.PERCENT_PEAK_CLIP.ToString();
					valueName = PercentPeakSettings.PERCENT_PEAK.ToString();
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="PercentTotalClip"]'/>
				case AProgrammableSettingsNames.PercentTotalClip:
					settingsName = ProgrammableCalculationNames.PERCENT_TOTAL_CLIP.ToString();
					valueName = PercentTotalClipSettings.PERCENT_TOTAL.ToString();
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="MovingSlit"]'/>
				case AProgrammableSettingsNames.MovingSlit:
					settingsName = ProgrammableCalculationNames.MOVING_SLIT.ToString();
					valueName = MovingSlitSettings.CLIP_LEVEL.ToString();
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="SmallestAperture"]'/>
				case AProgrammableSettingsNames.SmallestAperture:
					settingsName = ProgrammableCalculationNames.SMALLEST_APERTURE.ToString();
					valueName = SmallestApertureSettings.CLIP_LEVEL.ToString();
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="KnifeEdgeLowClip"]'/>
				case AProgrammableSettingsNames.KnifeEdgeLowClip:
					settingsName = nameof(ProgrammableCalculationNames.KNIFE_EDGE);
					valueName = nameof(KnifeEdgeSettings.CLIP_LEVEL);
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="KnifeEdgeMultiplier"]'/>
				case AProgrammableSettingsNames.KnifeEdgeMultiplier:
					settingsName = nameof(ProgrammableCalculationNames.KNIFE_EDGE);
					valueName = nameof(KnifeEdgeSettings.MULTIPLIER);
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="DivergenceUnitMRad"]'/>
				case AProgrammableSettingsNames.DivergenceUnitMRad:
					// Empty names are returned for the unit names; both public callers handle
					// those names before ever calling GetNames.
					return;

				/// <include file='ReferenceDocs/AutomationProgrammableSettings.xml' path='/Documentation/Main[@name="DivergenceUnitDeg"]'/>
				case AProgrammableSettingsNames.DivergenceUnitDeg:
					return;
			}
			return;
		}


		/// <summary>
		/// Fetched from the result engine on first use and cached in _manager; if the engine offers
		/// no settings manager this throws AutomationCoreCorruptionException, and the next access
		/// tries again since nothing was cached.
		/// </summary>
		private IManageProgrammableSettings Manager
		{
			get
			{
				if (_manager != null)
				{
					return _manager;
				}
				_manager =
					_resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as IManageProgrammableSettings;
				if (_manager == null)
				{
					throw new AutomationCoreCorruptionException(ResultEngineInterfaces.RESULT_SETTINGS.ToString());
				}
				return _manager;
			}
		}

		private readonly ISupportGetInterfaceX _resultEngine;
		private readonly ISupportGetInterfaceX _translatorTrunk;
		private IManageProgrammableSettings _manager;
		/// <summary>
		/// Scratch state written by GetNames and read by SetValue right after, within the same
		/// call.
		/// </summary>
		private bool _topHatThresholdSetting;
		private bool _divergenceSetting;
		private DivergenceMethod _divergenceMethod;
		private bool _usePercentage;

	}
}
