/*
 * Registers a beam-profile trunk on a parent trunk and lazily builds two beam-profile objects, one
 * constructed with true under the X key and one with false under the Y key, while lookups this
 * trunk cannot answer fall through to the parent. Saved state is a dictionary holding the X and Y
 * profiles' states, and restoring accepts either those keys or BEAMPROFILE_1/BEAMPROFILE_2. A
 * fixed application privilege table is paired with a user table of the same panel keys.
 * SetPrivilege merges incoming entries into the user table and stores one bool per panel in the
 * interface table, which GetEnabled reads back.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Interfaces.Privilege;
using Fenreria.Privileges;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamProfile
{
    public class BeamProfileCoreLogicTrunk : CoreLogicTrunk, IPersistent, IPrivilege
    {
        /// <summary>
        /// Parent trunk: it is passed to each BeamProfile, answers lookups this trunk cannot, and
        /// supplies the application type for authorization.
        /// </summary>
        private readonly ICoreLogicTrunk _mainTrunk;
        
        /// <summary>
        /// Both tables are built lazily, and the user table always gets the same panel keys as the
        /// application table.
        /// </summary>
        private IPrivilegeDictionary _userPrivilege;
        private IPrivilegeDictionary _appPrivilege;

        public BeamProfileCoreLogicTrunk(ICoreLogicTrunk mainTrunk)
        {
            _mainTrunk = mainTrunk;
            // Registration comes before SetPrivilege because SetPrivilege resolves the privilege
            // helper and application info through the trunk chain.
            mainTrunk.AddInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_TRUNK.ToString(), this);
            // An empty dictionary leaves every user entry empty but still computes and stores an
            // enabled flag for each panel, so GetEnabled has a value from construction on.
            SetPrivilege(new PrivilegeDictionary());
        }

        /// <summary>
        /// Each profile is created only on the first request for its key and reused afterwards. The
        /// final lookup tries the base table first and returns the parent's result only when the
        /// base returns null.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            if (interfaceX == BeamProfileInterfaces.BEAM_PROFILE_X.ToString() && !_interfaceDict.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_X.ToString()))
            {
                _interfaceDict.Add(BeamProfileInterfaces.BEAM_PROFILE_X.ToString(), new BeamProfile(_mainTrunk, true));
            }
            if (interfaceX == BeamProfileInterfaces.BEAM_PROFILE_Y.ToString() && !_interfaceDict.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString()))
            {
                _interfaceDict.Add(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString(), new BeamProfile(_mainTrunk, false));
            }
            if (interfaceX == PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
            {
                // Only registers the helper, and the base lookup below then returns it.
                CreatePrivilegeHelper();
            }
            if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString())
            {
                // Answered directly rather than from the table, so IPrivilege requests never reach
                // the parent trunk.
                return this;
            }
            return base.GetInterfaceX(interfaceX) ?? _mainTrunk.GetInterfaceX(interfaceX);
        }

        private void CreatePrivilegeHelper()
        {
            if (!_interfaceDict.ContainsKey(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()))
            {
                AddInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), PrivilegeHelper.GetPrivilegeHelper());
            }
        }

        /// <summary>
        /// Forwards the callback to every object already in the table that supports server changes.
        /// A failing object is skipped so the rest still receive it. Profiles created later by
        /// GetInterfaceX are not given the callback here.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            foreach (var obj in _interfaceDict.Values)
            {
                try
                {
                    if (obj is ISupportServerChange)
                    {
                        (obj as ISupportServerChange).AddCallback(callback);
                    }
                }
                catch
                {
                    //do nothing;
                }
            }
            return base.AddCallback(callback);
        }

        public IPersistentStateDictionary GetState()
        {
            // Both GetInterfaceX calls create the profiles if they do not exist yet, so saving
            // always yields both entries.
            var nodes = new PersistentStateDictionary();
            nodes.Add(BeamProfileInterfaces.BEAM_PROFILE_X.ToString(), 
                (GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_X.ToString())
                    as IPersistent).GetState());

            nodes.Add(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString(),
                (GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString())
                    as IPersistent).GetState());

            return nodes;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // The X key is preferred. If it is absent or its value is not a state dictionary,
                // BEAMPROFILE_1 is used instead.
                if (nodes.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_X.ToString()) || nodes.ContainsKey("BEAMPROFILE_1"))
                {
                    var node = nodes.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_X.ToString())
                        ? nodes[BeamProfileInterfaces.BEAM_PROFILE_X.ToString()] as IPersistentStateDictionary
                        : null;
                    if (node == null)
                        node = nodes["BEAMPROFILE_1"] as IPersistentStateDictionary; 
                    (GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_X.ToString()) as IPersistent).SetState(node);
                }
                // Any exception in this block ends the restore silently, so a failure while
                // restoring X also skips Y.
                if (nodes.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString()) || nodes.ContainsKey("BEAMPROFILE_2"))
                {
                    var node = nodes.ContainsKey(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString())
                        ? nodes[BeamProfileInterfaces.BEAM_PROFILE_Y.ToString()] as IPersistentStateDictionary
                        : null;
                    if (node == null)
                        node = nodes["BEAMPROFILE_2"] as IPersistentStateDictionary;
                    (GetInterfaceX(BeamProfileInterfaces.BEAM_PROFILE_Y.ToString()) as IPersistent).SetState(node);
                }
            }
            catch
            {
            }
        }

        #region IPrivilege Members
        /// <summary>
        /// Returns the live user table itself, so callers see later SetPrivilege changes.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }
        /// <summary>
        /// Unsupported, as is the application-type overload of GetEnabled.
        /// </summary>
        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once and never rebuilt. The graph and results keys get the panel index appended,
        /// for example the graph privilege name followed by 1 and then 2. Every entry requires
        /// BEAM_MIC set to false.
        /// </summary>
        private void MakeAppPrivilege()
        {
            if (_appPrivilege == null)
            {
                _appPrivilege = new PrivilegeDictionary();
                
                var tmpPrivilege0 = new PrivilegeDictionary();
                tmpPrivilege0["BEAM_MIC"] = false;
                _appPrivilege["BEAMPROFILE_PRIVILEGE"] = tmpPrivilege0;

                int idx = 1;
                var tmpPrivilege1 = new PrivilegeDictionary();
                tmpPrivilege1["BEAM_MIC"] = false;
                _appPrivilege[$"{BeamProfilePrivileges.BEAM_PROFILE_GRAPH_PRIVILEGE}{idx}"] = tmpPrivilege1;
                var tmpPrivilege2 = new PrivilegeDictionary();
                tmpPrivilege2["BEAM_MIC"] = false;
                _appPrivilege[$"{BeamProfilePrivileges.BEAM_PROFILE_RESULTS_PRIVILEGE}{idx}"] = tmpPrivilege2;

                idx = 2;
                var tmpPrivilege3 = new PrivilegeDictionary();
                tmpPrivilege3["BEAM_MIC"] = false;
                _appPrivilege[$"{BeamProfilePrivileges.BEAM_PROFILE_GRAPH_PRIVILEGE}{idx}"] = tmpPrivilege3;
                var tmpPrivilege4 = new PrivilegeDictionary();
                tmpPrivilege4["BEAM_MIC"] = false;
                _appPrivilege[$"{BeamProfilePrivileges.BEAM_PROFILE_RESULTS_PRIVILEGE}{idx}"] = tmpPrivilege4;
            }
        }

        /// <summary>
        /// Fills the user table only on its first build, giving each panel an empty dictionary.
        /// </summary>
        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string panelName in _appPrivilege.Keys)
                {
                    _userPrivilege[panelName] = new PrivilegeDictionary();
                }
            }
        }

        /// <summary>
        /// Only keys found in the application table are copied, so unknown keys in the input are
        /// ignored. Panels missing from the input keep their previous user entry, and a null input
        /// only recomputes the flags.
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();
            if (privilege != null)
            {
                foreach (string panelName in _appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(panelName))
                    {
                        //overwrite
                        try
                        {
                            _userPrivilege.Remove(panelName);
                        }
                        catch
                        {
                        }
                        _userPrivilege[panelName] = privilege[panelName];
                    }
                }
            }

            // The first call creates and registers the helper through GetInterfaceX.
            var privilegeHelper = GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
            foreach(string panelName in _appPrivilege.Keys)
            {
                // With no helper every panel defaults to enabled.
                var enabled = true;
                if (privilegeHelper != null)
                {
                    enabled = privilegeHelper.IsAuthorized(_mainTrunk.GetInterface<IApplicationInfo>("APPLICATION_INFO").ApplicationType, _appPrivilege[panelName] as IPrivilegeDictionary, _userPrivilege[panelName] as IPrivilegeDictionary);
                }
                AddInterfaceX(panelName, enabled);
            }
            
        }

        /// <summary>
        /// Returns the stored flag. If the lookup, which can fall through to the parent trunk,
        /// yields no bool or throws, the panel is treated as enabled.
        /// </summary>
        public bool GetEnabled(string panel)
        {
            try
            {
                var obj = GetInterfaceX(panel);
                if (obj is bool)
                {
                    return (bool)obj;
                }
            }
            catch
            {
            }
            return true;
        }
        #endregion

        #region IPrivilege 멤버

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
