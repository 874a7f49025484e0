using System;

using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

using EvsaLix.Results;
using EvsaLix.Configuration;

namespace ResultsLib.Static
{
	/// <summary>
	///	Beam Width Basis 2D
	/// </summary>
	public class BeamWidthBasis : Calculation, IProgrammableCalculation, IPersistent
	{
		/// <summary>
		/// The three published results are filled by copying from whichever dependent results the
		/// current beam width type selects.
		/// </summary>
		private readonly IResult _beamWidthD;
		private readonly IResult _beamWidthX;
		private readonly IResult _beamWidthY;

		private readonly object _calculateLock;

		private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter;

		private BeamWidthBasisType _beamWidthType;

		private IResult _dependentResultD;
		private IResult _dependentResultX;
		private IResult _dependentResultY;

		private IManageProgrammableSettings _settingsManager;

		/// <summary>
		/// ctor
		/// </summary>
		public BeamWidthBasis()
		{
			// Serializes re-selection of dependent results, which can arrive from both the
			// property setter and settings callbacks.
			_calculateLock = new object();

			_settingsChangeRouter = new ProgrammableCalculationChangeRouter();

			Name = ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString();

            // General use results
			_beamWidthX = AddResult("BeamWidthX", ResultType.ResultBeamWidth);
			// Results are hidden so they serve as inputs for other calculations rather than as
			// displayed values.
			_beamWidthX.Hide();

			_beamWidthY = AddResult("BeamWidthY", ResultType.ResultBeamWidth);
			_beamWidthY.Hide();

			_beamWidthD = AddResult("BeamWidth", ResultType.ResultBeamWidth);
			_beamWidthD.Hide();

			// event subscriptions
			_settingsChangeRouter.BeamWidthBasisSettingsChange += _settingsChangeRouter_BeamWidthBasisSettingsChange;
		}

		/// <summary>
		/// BeamWidthType
		/// </summary>
		public BeamWidthBasisType BeamWidthType
		{
			get { return _beamWidthType; } 
			set
			{
                // don't allow someone to set "User" directly
				if (value == BeamWidthBasisType.User)
				{
					// User cannot be chosen through this property; it falls back to None (no basis), which
					// the switch maps to the d4Sigma default.
					value = BeamWidthBasisType.None;
				}

				// check for needed changes
				if (_beamWidthType == value && _dependentResultX != null)
				{
                    // Skips only when the type is unchanged and dependents are already bound; a
                    // null X dependent forces the first binding even for an unchanged type.
                    return;
				}

                _beamWidthType = value;

                // update the dependent results
                InitializeDependentResults();
				// force recalculation
				_upToDate = false;
			}
		}
			
		/// <summary>
		/// Set the specific calculation settings
		/// </summary>
		/// <param name="nodes">Calculation settings sent from software</param>
		/// <remarks>The client sends the current state of the calculation along with all needed data on a snap shot in the results library.</remarks>
		public void SetProgrammableSettings(IPersistentStateDictionary nodes)
		{
            // this assumes the client will provide all settings, including "do not change" settings on the first call
            // additionally, we assume the the client will send all of the display servers their current settings successfully

			var bSetDefaults = false;

			// does the node have a key for the beamWidthType?
			if (nodes.ContainsKey(BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()))
			{
                // initialize the property
				BeamWidthType = (BeamWidthBasisType) nodes[BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()];
			}
			else
			{
				// A settings dictionary without the type key means the manager has nothing yet, so
				// this calculation's current settings are published as the defaults.
				BeamWidthType = _beamWidthType;
				bSetDefaults = true;
			}

			// this check is to prevent a bunch of settings initialization events
			if (bSetDefaults)
			{
				// don't get looped
				_settingsChangeRouter.BeamWidthBasisSettingsChange -= _settingsChangeRouter_BeamWidthBasisSettingsChange;

                // add the current settings to the result settings manager
				_settingsManager.AddSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString(), GetProgrammableSettings());

                // reconnect
                _settingsChangeRouter.BeamWidthBasisSettingsChange += _settingsChangeRouter_BeamWidthBasisSettingsChange;
			}
		}

		/// <summary>
		/// Get the specific calculation settings
		/// </summary>
		/// <returns>A dictionary of calculation setttings</returns>
		/// <remarks>This is to provide the client with the current settings when client setting are enabled</remarks>
        public IPersistentStateDictionary GetProgrammableSettings()
		{
			var node = new PersistentStateDictionary();

			node[BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString()] = _beamWidthType;

			return node;
		}

		/// <summary>
		/// Compute the data set results
		/// </summary>
		public override void Calculate()
		{
            // set the final results
			_beamWidthX.Value = _dependentResultX.Value;
			// X, Y and D may all point to the same dependent result, as in the Pix2Pix case.
			_beamWidthY.Value = _dependentResultY.Value;
			_beamWidthD.Value = _dependentResultD.Value;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public override void Dispose()
		{
			// remove us from the settings manager
			_settingsManager.RemoveCallback(_settingsChangeRouter);

			// dispose
			base.Dispose();
		}

		/// <summary>
		/// Initialize the dependant results
		/// </summary>
		public override void InitializeDependentResults()
		{
			// The first call only finds and subscribes to the settings manager; dependents are
			// bound by the settings callback and the property setter it leads to, which re-enter
			// this method through the else branch.
			lock (_calculateLock)
			{
				// find settings manager
				if (_settingsManager == null)
				{
					// Throws if the engine cannot supply the settings manager, since settings
					// changes could never be received.
					_settingsManager = (IManageProgrammableSettings)_engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());

					if (_settingsManager == null)
					{
						throw new InvalidOperationException(Name + " calculation is unable to find the result settings");
					}

                    // subscribe for settings changes, empty settings (first call) will inform this
                    if (!_settingsManager.AddCallback(_settingsChangeRouter))
					{
						throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
					}

					// now update this calc
					_settingsManager.EventRefresh(_settingsChangeRouter);
				}
				else
				{
					// release the old dependant results
					if (_dependentResultX != null)
					{
						// Shared dependents are released only once, because Pix2Pix assigns one
						// result to X, Y and D.
						ReleaseDependentResult(_dependentResultX);

						if (!ReferenceEquals(_dependentResultY, _dependentResultX))
						{
							ReleaseDependentResult(_dependentResultY);
						}

						if (!ReferenceEquals(_dependentResultD, _dependentResultX) &&
							!ReferenceEquals(_dependentResultD, _dependentResultY))
						{
							ReleaseDependentResult(_dependentResultD);
						}
					}

					switch (_beamWidthType)
					{
						case BeamWidthBasisType.EPSS954:
							_dependentResultX = GetDependentResult("smallestSlit954_XM_");
							_dependentResultY = GetDependentResult("smallestSlit954_Ym_");
							_dependentResultD = GetDependentResult("smallestAperture865");
							break;
						case BeamWidthBasisType.KnifeEdge1090:
							_dependentResultX = GetDependentResult("knifeEdge1090_XM_");
							_dependentResultY = GetDependentResult("knifeEdge1090_Ym_");
							_dependentResultD = GetDependentResult("knifeEdge1090");
							break;
						case BeamWidthBasisType.KnifeEdge1684:
							_dependentResultX = GetDependentResult("knifeEdge1684_XM_");
							_dependentResultY = GetDependentResult("knifeEdge1684_Ym_");
							_dependentResultD = GetDependentResult("knifeEdge1684");
							break;
						case BeamWidthBasisType.KnifeEdgeProg:
							_dependentResultX = GetDependentResult("knifeEdgeProg_XM_");
							_dependentResultY = GetDependentResult("knifeEdgeProg_Ym_");
							_dependentResultD = GetDependentResult("knifeEdgeProg");
							break;
						case BeamWidthBasisType.PercentEnergy:
							_dependentResultX = GetDependentResult("percentOfTotal_XM_");
							_dependentResultY = GetDependentResult("percentOfTotal_Ym_");
							_dependentResultD = GetDependentResult("percentOfTotal");
							break;
						case BeamWidthBasisType.PercentPeak:
							_dependentResultX = GetDependentResult("percentOfPeak_XM_");
							_dependentResultY = GetDependentResult("percentOfPeak_Ym_");
							_dependentResultD = GetDependentResult("percentOfPeak");
							break;
						case BeamWidthBasisType.MovingSlit:
							_dependentResultX = GetDependentResult("movingSlit_XM_");
							_dependentResultY = GetDependentResult("movingSlit_Ym_");
							_dependentResultD = GetDependentResult("movingSlit");
							break;
						case BeamWidthBasisType.SAProg:
							// Pix2Pix uses one result for all three widths, so X, Y and D report
							// the same value.
							_dependentResultX = _dependentResultY = _dependentResultD = GetDependentResult("smallestAperatureProg");
							break;
						default: // the default is d4Sigma
							_dependentResultX = GetDependentResult("d4Sigma_XM_");
							_dependentResultY = GetDependentResult("d4Sigma_Ym_");
							_dependentResultD = GetDependentResult("d4Sigma");
							break;
					}
				}
				// done
			}
		}

		#region Event Handlers

		/// <summary>
		/// Determines if the programmable calculation settings has changed
		/// </summary>
		/// <param name="sender">the sender</param>
        void _settingsChangeRouter_BeamWidthBasisSettingsChange(object sender)
		{
            // we are assuming that the callback interface is the settings manager
			var settings = (IManageProgrammableSettings)sender;

			// The cast throws before this check when the sender is of another type; this check
			// catches only a null sender.
			if (settings == null)
			{
				throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}

			// Re-reads the whole settings entry, which may in turn set BeamWidthType and rebind
			// dependents.
			SetProgrammableSettings(settings.GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString()));
		}

		#endregion
	}
}
