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
	///	Beam Width Basis 1D
	/// </summary>
    public class BeamWidthBasis1D : Calculation1D, IProgrammableCalculation, IPersistent
	{
        /// <summary>
        /// Serializes re-selection of dependent results between the property setter and settings
        /// callbacks.
        /// </summary>
        private readonly object _calculateLock = new object();

        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter =
            new ProgrammableCalculationChangeRouter();

        /// <summary>
        /// Only X and Y widths exist for 1D data; there is no overall diameter result.
        /// </summary>
        private readonly IResult _beamWidthX;
        private readonly IResult _beamWidthY;
        
        private BeamWidthBasisType _beamWidthType;
        
        private IResult _dependentResultX;
        private IResult _dependentResultY;
        
        private IManageProgrammableSettings _settingsManager;

		/// <summary>
		/// ctor
		/// </summary>
        public BeamWidthBasis1D()
		{
            // General use results
            _beamWidthX = AddResult("BeamWidth1DX", ResultType.ResultBeamWidth);
			// Hidden so these serve as inputs for other calculations.
			_beamWidthX.Hide();

            _beamWidthY = AddResult("BeamWidth1DY", ResultType.ResultBeamWidth);
			_beamWidthY.Hide();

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
				// check for needed changes
                if (_beamWidthType == value && _dependentResultX != null)
				{
                    // Returns early only when dependents are already bound; with a null X
                    // dependent the first binding still happens for an unchanged type.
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
				// Missing type key means no stored settings yet, so this calculation's current
				// settings are published as defaults.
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
			// Stored under the BeamWidthBasis name, the same key the 2D calculation uses.
			var node = new PersistentStateDictionary
                {
                    {BeamWidthBasisSettings.BEAM_WIDTH_TYPE.ToString(), _beamWidthType}
                };

			return node;
		}

		/// <summary>
		/// Compute the data set results
		/// </summary>
		public override void Calculate()
		{
            // set the final results
            _beamWidthX.Value = _dependentResultX.Value;
            _beamWidthY.Value = _dependentResultY.Value;			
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
			lock (_calculateLock)
			{
				// find settings manager
				if (_settingsManager == null)
				{
					// The first call only locates and subscribes to the settings manager; binding
					// happens on the re-entrant call triggered by the settings refresh.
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
						ReleaseDependentResult(_dependentResultX);
                        // Both are released unconditionally, which assumes X and Y are always
                        // distinct results.
                        ReleaseDependentResult(_dependentResultY);
					}

					switch (_beamWidthType)
					{
						// Every type currently maps to the d4Sigma 1D results.
						default: // the default is d4Sigma
                            _dependentResultX = GetDependentResult("d4Sigma1D_XM_");
                            _dependentResultY = GetDependentResult("d4Sigma1D_Ym_");
							break;
					}
				}
				// done
			}
		}

        /// <summary>
        /// Checks if any of the results used in the calculation are dead
        /// </summary>
        /// <returns>true is there are valid results, false otherwise</returns>
        protected override bool ValidDependentResults()
        {
            // Any dead dependent result invalidates the whole calculation; an empty collection
            // counts as valid.
            foreach (var result in _dependentResults.Values)
            {
                if (result.IsDead)
                {
                    return false;
                }
            }
            return true;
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

			// A sender of another type makes the cast throw first; this only guards against null.
			if (settings == null)
			{
				throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}

			SetProgrammableSettings(settings.GetSettings(ProgrammableCalculationNames.BEAM_WIDTH_BASIS.ToString()));
		}

		#endregion
	}

}
