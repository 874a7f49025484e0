/*
 * Layers a beam-display trunk over a main trunk. Interface lookups check this trunk's own entries
 * first, then create the 2D or 3D display model or the privilege helper on demand, and finally
 * fall back to the main trunk. It also acts as IPrivilege: a fixed application table gives each
 * feature key flags under three application-type names, and per-key user overrides sit beside it.
 * SetPrivilege reduces each key to one bool and stores it as an interface entry under that key,
 * which GetEnabled later reads. The constructor runs SetPrivilege once, so every key has a stored
 * bool from construction on.
 */
using System;
using System.Collections.Generic;

using Fenreria.Privileges;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Privilege;

using EvsaLix.Application;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay
{
    public class BeamDisplayCoreLogicTrunk : CoreLogicTrunk, ICoreLogicTrunk, IPrivilege
    {
        ICoreLogicTrunk _mainTrunk;

        public BeamDisplayCoreLogicTrunk(ICoreLogicTrunk mainTrunk)
        {
            // The main trunk is assigned before SetPrivilege runs because SetPrivilege asks it for
            // the application type whenever a privilege helper is found. The empty dictionary
            // means no user overrides at construction.
            _mainTrunk = mainTrunk ?? throw new ArgumentNullException("mainTrunk");
            SetPrivilege(new PrivilegeDictionary());
        }

        /// <summary>
        /// The IPRIVILEGE name returns this trunk only when no local entry is already stored under
        /// it.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            object interfaceObj;
            interfaceObj = base.GetInterfaceX(interfaceX);
            if (interfaceObj != null) return interfaceObj;
            
            //Setup for BeamDisplay2DModel and BeamDisplay3DModel, in a method of their own, so
            //that the trunk works where their WPF types are not (Mono):
            if (interfaceX == BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString() || interfaceX == BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString())
            {
                CreateDisplayModel(interfaceX);
            }

            //Setup for Privillege Helper:
            if (interfaceX == PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
            {
                CreatePrivilegeHelper();
            }

            if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString()) { return this; }

            // This second local lookup picks up an entry that was just created. When creation was
            // skipped, for example because no data source trunk is held here, the main trunk
            // answers instead.
            return base.GetInterfaceX(interfaceX) ?? _mainTrunk.GetInterfaceX(interfaceX);
        }

        void CreateDisplayModel(string interfaceX)
        {
            BeamDisplay2DModel beamDisplayModel2D = base.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as BeamDisplay2DModel;
            BeamDisplay3DModel beamDisplayModel3D = base.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString()) as BeamDisplay3DModel;
            // The data source trunk is searched only among this trunk's own entries; without it,
            // no model is built. Each model is created at most once, receives this trunk, and is
            // stored under the requested name, so later lookups hit the first local check.
            ICoreLogicTrunk dataSource = base.GetInterfaceX(nameof(Fenreria.Interfaces.DataSource.DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            if (dataSource != null )
            {
                if (interfaceX == BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString() && beamDisplayModel2D == null)
                {
                    beamDisplayModel2D = new BeamDisplay2DModel(this);
                    base.AddInterfaceX(interfaceX, beamDisplayModel2D);
                }
                if (interfaceX == BeamDisplayInterfaces.BEAM_DISPLAY_3D.ToString() && beamDisplayModel3D == null)
                {
                    beamDisplayModel3D = new BeamDisplay3DModel(this);
                    base.AddInterfaceX(interfaceX, beamDisplayModel3D);
                }

            }
        }

        void CreatePrivilegeHelper()
        {
            // Checking the inherited dictionary leaves an existing helper entry in place.
            if (!_interfaceDict.ContainsKey(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())) AddInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), PrivilegeHelper.GetPrivilegeHelper());
        }

        IPrivilegeDictionary _userPrivilege;
        IPrivilegeDictionary _appPrivilege;
        #region IPrivilege Members

        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }

        void MakeAppPrivilege()
        {
            if (_appPrivilege == null)
            {
                _appPrivilege = new PrivilegeDictionary();
                // There are thirteen feature keys. Six of them are false under BEAM_MIC, and every
                // other flag is true. SetPrivilege and the user table iterate only these keys, so
                // a new feature must be added here.
                IPrivilegeDictionary pList_1 = new PrivilegeDictionary(); pList_1["BEAM_MIC"] = true; pList_1["BG_STANDARD"] = true; pList_1["BG_PROFESSIONAL"] = true; 
                _appPrivilege["BEAMDISPLAY_RIBBONTAB_PRIVILEGE"] = pList_1;
                IPrivilegeDictionary pList_2 = new PrivilegeDictionary(); pList_2["BEAM_MIC"] = false; pList_2["BG_STANDARD"] = true; pList_2["BG_PROFESSIONAL"] = true; 
                _appPrivilege["COLORBAR_RIBBONBAR_PRIVILEGE"] = pList_2;
                IPrivilegeDictionary pList_3 = new PrivilegeDictionary(); pList_3["BEAM_MIC"] = true; pList_3["BG_STANDARD"] = true; pList_3["BG_PROFESSIONAL"] = true; 
                _appPrivilege["PROPERTIES_RIBBONBAR_PRIVILEGE"] = pList_3;
                IPrivilegeDictionary pList_4 = new PrivilegeDictionary(); pList_4["BEAM_MIC"] = true; pList_4["BG_STANDARD"] = true; pList_4["BG_PROFESSIONAL"] = true; 
                _appPrivilege["CURSOR_RIBBONBAR_PRIVILEGE"] = pList_4;
                IPrivilegeDictionary pList_5 = new PrivilegeDictionary(); pList_5["BEAM_MIC"] = false; pList_5["BG_STANDARD"] = true; pList_5["BG_PROFESSIONAL"] = true; 
                _appPrivilege["CROSSHAIR_RIBBONBAR_PRIVILEGE"] = pList_5;
                IPrivilegeDictionary pList_6 = new PrivilegeDictionary(); pList_6["BEAM_MIC"] = false; pList_6["BG_STANDARD"] = true; pList_6["BG_PROFESSIONAL"] = true; 
                _appPrivilege["PANZOOM2D_RIBBONBAR_PRIVILEGE"] = pList_6;
                IPrivilegeDictionary pList_7 = new PrivilegeDictionary(); pList_7["BEAM_MIC"] = false; pList_7["BG_STANDARD"] = true; pList_7["BG_PROFESSIONAL"] = true; 
                _appPrivilege["PANZOOMROTATETILE3D_RIBBONBAR_PRIVILEGE"] = pList_7;
                IPrivilegeDictionary pList_8 = new PrivilegeDictionary(); pList_8["BEAM_MIC"] = false; pList_8["BG_STANDARD"] = true; pList_8["BG_PROFESSIONAL"] = true; 
                _appPrivilege["COLORPALETTE_PRIVILEGE"] = pList_8;
                IPrivilegeDictionary pList_9 = new PrivilegeDictionary(); pList_9["BEAM_MIC"] = false; pList_9["BG_STANDARD"] = true; pList_9["BG_PROFESSIONAL"] = true; 
                _appPrivilege["ZSCALE_PRIVILEGE"] = pList_9;
                IPrivilegeDictionary pList_10 = new PrivilegeDictionary(); pList_10["BEAM_MIC"] = true; pList_10["BG_STANDARD"] = true; pList_10["BG_PROFESSIONAL"] = true; 
                _appPrivilege["COLORBAR_PRIVILEGE"] = pList_10;
                IPrivilegeDictionary pList_11 = new PrivilegeDictionary(); pList_11["BEAM_MIC"] = true; pList_11["BG_STANDARD"] = true; pList_11["BG_PROFESSIONAL"] = true; 
                _appPrivilege["CURSORTRACKING_PRIVILEGE"] = pList_11;
                IPrivilegeDictionary pList_12 = new PrivilegeDictionary(); pList_12["BEAM_MIC"] = true; pList_12["BG_STANDARD"] = true; pList_12["BG_PROFESSIONAL"] = true; 
                _appPrivilege["CURSORX_PRIVILEGE"] = pList_12;
                IPrivilegeDictionary pList_13 = new PrivilegeDictionary(); pList_13["BEAM_MIC"] = true; pList_13["BG_STANDARD"] = true; pList_13["BG_PROFESSIONAL"] = true; 
                _appPrivilege["CURSORY_PRIVILEGE"] = pList_13;
            }
        }

        void MakeUserPrivilege()
        {
            // The application table is built first because the user table copies its key set.
            // Every key gets an empty dictionary, so SetPrivilege can index _userPrivilege[key]
            // without a missing-key case.
            MakeAppPrivilege();
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string key in _appPrivilege.Keys)
                {
                    _userPrivilege[key] = new PrivilegeDictionary();
                }
            }
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();
            // A null argument skips the merge but still recomputes and republishes every flag.
            if (privilege != null)
            {
                //get new privileges to this dictionary:
                foreach (string key in _appPrivilege.Keys)
                {
                    // Only keys in the application table are taken. Extra keys are ignored, and
                    // absent keys keep their earlier override.
                    if (privilege.ContainsKey(key))
                    {
                        try { _userPrivilege.Remove(key); } catch { }
                        _userPrivilege[key] = privilege[key];
                    }
                }
                
            }
            //set in instances:
            IPrivilegeHelper privilegeHelper = GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
            // Without a privilege helper every key is enabled. With one, the bool comes from
            // IsAuthorized using the main trunk's application type, the key's application flags
            // and its user overrides, so the main trunk must then supply application info.
            foreach (string key in _appPrivilege.Keys)
            {
                bool v = true;
                if (privilegeHelper != null)
                {
                    v = privilegeHelper.IsAuthorized(_mainTrunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString()).ApplicationType, _appPrivilege[key] as IPrivilegeDictionary, _userPrivilege[key] as IPrivilegeDictionary);
                }
                AddInterfaceX(key, v);
            }
        }

        /// <summary>
        /// Any non-bool result, including null for an unknown name, and any exception both yield
        /// true. Because the lookup runs through GetInterfaceX, names not held here are answered by
        /// the main trunk.
        /// </summary>
        public bool GetEnabled(string panel)
        {
            try
            {
                object priv = GetInterfaceX(panel);
                if (priv is bool) return (bool)priv;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// The application type is ignored because the stored flags were already computed for the
        /// main trunk's application type.
        /// </summary>
        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            return GetEnabled(panel);
        }
        #endregion
    }
}
