using System;

using Fenreria.Interfaces.DataSource;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;
using Fenreria.BeamDisplay;

namespace Fenreria.BeamDisplay.Manager
{
    /// <summary>
    /// Centralized instantiation, management, and usage of the common logic and user interface of the BeamDisplay component
    /// </summary>
    public class BeamDisplayManager : MVCManager, IPersistent
    {
        #region Member Type Definitions

        /// <summary>
        /// This is kept as a field because SetState restores the 1D and crosshair settings through
        /// it.
        /// </summary>
        private ISupportInterfaceX _resultEngine = null;

        private ICoreLogicTrunk _beamDisplayCore = null;

        #endregion // Member Type Definitions

        #region Construction and Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="beamGage"></param>
        public BeamDisplayManager(ICoreLogicTrunk beamGage)
        {
            if (null == beamGage)
                throw new ArgumentNullException("BeamGage");

            // Dependencies - The DataSourceTrunk and ResultEngine, etc. are supplied from above 
            var dataSourceTrunk = beamGage.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            // Each required dependency is checked at once. This way a missing one stops
            // construction here instead of failing later inside the core.
            if (null == dataSourceTrunk)
                throw new InvalidOperationException("BeamDisplayManager was unable to find the DataSourceTrunk in the BeamGage trunk");

            _resultEngine = beamGage.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;
            if (null == _resultEngine)
                throw new InvalidOperationException("BeamDisplayManager was unable to find the ResultEngine in the BeamGage trunk");

            var resultTranslatorTrunk = beamGage.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ICoreLogicTrunk;
            if (null == resultTranslatorTrunk)
                throw new InvalidOperationException("BeamDisplayManager was unable to find the ResultTranslatorTrunk in the BeamGage trunk");

            // The core is created first so that the shared dependencies below can be attached to
            // it. Those must be in place before any UI is loaded against the core.
            _beamDisplayCore = new BeamDisplayCoreLogicTrunk(beamGage);

            _beamDisplayCore.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), dataSourceTrunk);

            _beamDisplayCore.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE), _resultEngine); 
            _beamDisplayCore.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR), resultTranslatorTrunk); 

            // The core trunk is exposed from construction, before LoadGUIElements runs. The UI
            // trunk only becomes available after LoadGUIElements.
            this._supportInterfaceDict.Add(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString(), _beamDisplayCore );
        }
        #endregion //Construction and Destruction

        #region Methods Overrides

        /// <summary>
        /// The methods sets up an attempt to crate ui layers for a component, if successful this ui layer shold neither know or content any Core business logic, It should be a pure GUI with no logic. 
        /// </summary>
        public override void LoadGUIElements()
        {
            // The UI module is loaded from the manager's source folder. Both the UI trunk and the
            // status bar items come from this one file.
            var dllPath = SourcePath + "/Fenreria.BeamDisplay.UI.dll";
            var beamDisplayUI = LoadAbstractGUI(dllPath, BeamDisplayUIInterfaces.RIBBON_DOCK_UI.ToString(), _beamDisplayCore);

            // Register the AbstractGUI with our supported interfaces
            this._supportInterfaceDict.Add(BeamDisplayUIInterfaces.RIBBON_DOCK_UI.ToString(), beamDisplayUI);

            // Add it to our ICoreLogicTrunk so other users can find it
            _beamDisplayCore.AddInterfaceX(BeamDisplayUIInterfaces.RIBBON_DOCK_UI.ToString(), beamDisplayUI);


            // Try to load the StatusBar items
            var statusBarItems = LoadAbstractGUI(dllPath, "BEAM_DISPLAY_STATUS_BAR_ITEMS", _beamDisplayCore);
            // An indexer assignment is used instead of Add, so an existing status bar entry is
            // replaced rather than added a second time.
            this._supportInterfaceDict["BEAM_DISPLAY_STATUS_BAR_ITEMS"] = statusBarItems;
        }

        /// <summary>
        /// This method defines a set of API to access the functions  and services exposed by the component manager. These API can be access through a text string that describes the requested interface
        /// </summary>
        /// <param name="interfaceX"></param>
        public override object GetInterfaceX(string interfaceX)
        {
            // Keys are stored as upper-case enum names, so callers can ask in any case. A null
            // name throws here.
            interfaceX = interfaceX.ToUpper();
            if (_supportInterfaceDict.ContainsKey(interfaceX))
                return _supportInterfaceDict[interfaceX];
            else
                return null;
        }
        #endregion // Methods Overrides

        #region IPersistent Members
        /// <summary>
        /// Returns a EvsaLix.Configuration.IPersistentStateDictionary of all the local settings for each component
        /// </summary>
        /// <returns>A IPersistentStateDictionary object containing all the local settings for each component</returns>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();

            // The 2D model's state is stored under the BEAM_DISPLAY_2D key, and SetState reads that
            // same key back into the 2D model. Both methods must keep this pairing, or saved
            // settings will land in the wrong model.
            IPersistent persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IPersistent;
            if (null != persistant)
                state.Add(BeamDisplayManagerState.BEAM_DISPLAY_2D.ToString(), persistant.GetState());

            // The 3D model is paired with the BEAM_DISPLAY_3D key, and SetState uses the same
            // pairing.
            persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString()) as IPersistent;
            if (null != persistant)
                state.Add(BeamDisplayManagerState.BEAM_DISPLAY_3D.ToString(), persistant.GetState());

            persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayUIInterfaces.COLOR_DISPLAY.ToString()) as IPersistent;
            if (null != persistant)
                state.Add(BeamDisplayManagerState.COLOR_DISPLAY.ToString(), persistant.GetState());

            return state;
        }

        /// <summary>
        /// Restore a set of local UI and Core setting for each component
        /// </summary>
        /// <param name="nodes">A EvsaLix.Configuration.IPersistentStateDictionary containing all the setting per component</param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            IPersistentStateDictionary state;

            // The 1D and crosshair settings go to the result engine, not the display core.
            // GetState does not write either key.
            state = nodes[BeamDisplayManagerState.BEAM_DISPLAY_1D.ToString()] as IPersistentStateDictionary;
            if (null != state)
            {
                IPersistent persistant = _resultEngine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString()) as IPersistent;
                if (null != persistant)
                {
                    persistant.SetState(state);
                }
            }

            // The crosshair settings use a literal key. It must match the name CROSSHAIR, which
            // the enum also defines.
            state = nodes["CROSSHAIR"] as IPersistentStateDictionary;
            if (null != state)
            {
                IPersistent persistant = _resultEngine.GetInterfaceX("CROSSHAIR") as IPersistent;
                if (null != persistant)
                {
                    persistant.SetState(state);
                }
            }

            // This key is read back into the 2D model, matching how GetState wrote it.
            state = nodes[BeamDisplayManagerState.BEAM_DISPLAY_2D.ToString()] as IPersistentStateDictionary;
            if (null != state)
            {
                IPersistent persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IPersistent;
                if (null != persistant)
                {
                    persistant.SetState(state);
                }
            }

            // This key is read back into the 3D model, matching how GetState wrote it.
            state = nodes[BeamDisplayManagerState.BEAM_DISPLAY_3D.ToString()] as IPersistentStateDictionary;
            if (null != state)
            {
                IPersistent persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString()) as IPersistent;
                if (null != persistant)
                {
                    persistant.SetState(state);
                }
            }

            state = nodes[BeamDisplayManagerState.COLOR_DISPLAY.ToString()] as IPersistentStateDictionary;
            if (null != state)
            {
                IPersistent persistant = _beamDisplayCore.GetInterfaceX(BeamDisplayUIInterfaces.COLOR_DISPLAY.ToString()) as IPersistent;
                if (null != persistant)
                {
                    persistant.SetState(state);
                    // Returning here skips the fallback below. That fallback is only for the case
                    // where no color display UI exists.
                    return;
                }

                // If the color display UI is not registered yet, the raw settings are kept in the
                // core under the COLOR_DISPLAY key. Code that can see the core can then pick them
                // up later.
                _beamDisplayCore.AddInterfaceX(BeamDisplayManagerState.COLOR_DISPLAY.ToString(), state);
            }
        }
        #endregion
    }

    /// <summary>
    /// Keys used when reading and writing component state information
    /// </summary>
    public enum BeamDisplayManagerState
    {
        /// <summary>
        /// The settings for the 1D overlay
        /// </summary>
        BEAM_DISPLAY_1D = 0x00,

        /// <summary>
        /// The settings for the 2D overlay
        /// </summary>
        BEAM_DISPLAY_2D = 0x01,

        /// <summary>
        /// The settings for the 3D overlay
        /// </summary>
        BEAM_DISPLAY_3D = 0x02,

        /// <summary>
        /// The settings for the Color Display
        /// </summary>
        COLOR_DISPLAY = 0x03,

        /// <summary>
        /// The settings for the crosshair
        /// </summary>
        CROSSHAIR = 0x04
    }
}
