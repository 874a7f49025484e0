/*
 * Exposes a result engine and result translator taken from a trunk, saves and restores their
 * state, and turns a fixed privilege group into an on/off flag. Names are looked up in the
 * manager's own interface dictionary first, then passed to the trunk. GetState and SetState handle
 * the engine, the translator, a results window and every registered floating container, each under
 * its own key. The results window comes from the COMPUTATION_UI object added in LoadGUIElements
 * and is fetched the first time it is needed. SetPrivilege stores each group's authorization as a
 * bool under the group's name, and GetEnabled reads it back.
 */
using System;
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces;
using EvsaLix.Application;
using Fenreria.Result;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Privilege;
using Fenreria.Privileges;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.Manager
{
	public enum ResultManagerState
	{
		COMPUTATION_TRUNK
	   , 
	}

	public class ResultManager : MVCManager, ICoreLogicTrunk,
	   IResultManager, IPersistent, IPrivilege
	{
	    ICoreLogicTrunk _bgTrunk = null;
		IPersistent _resultEngine;
	    IPersistent _resultTranslator;
		IPersistent _resultsWindow;
		IPrivilegeDictionary _userPrivilege;
		IPrivilegeDictionary _appPrivilege;

        /// <summary>
        /// Kept in registration order; GetState saves these and SetState restores them, matched by
        /// their ID.
        /// </summary>
        IList<IFloatingResultContainer> _floatingResultContainers = new List<IFloatingResultContainer>();

		public ResultManager(ICoreLogicTrunk trunk)
		   : base()
		{
			_bgTrunk = trunk;

            // A direct cast is used, so an object that is not IPersistent throws
            // InvalidCastException before the null check runs.
            _resultEngine = (IPersistent)_bgTrunk.GetInterfaceX("RESULT_ENGINE");
            if (_resultEngine == null)
            {
                throw new InvalidOperationException("ResultManager unable to find ResultEngine in trunk");
            }
			AddInterfaceX("RESULT_ENGINE", _resultEngine);

            _resultTranslator = (IPersistent)_bgTrunk.GetInterfaceX("RESULT_TRANSLATOR");
            if (_resultTranslator == null)
            {
                throw new InvalidOperationException("ResultManager unable to find ResultTranslator in trunk");
            }
            AddInterfaceX("RESULT_TRANSLATOR", _resultTranslator);

			AddInterfaceX("BEAMGAGE_TRUNK", _bgTrunk);
			// This must come after _bgTrunk is assigned, because SetPrivilege reads
			// APPLICATION_INFO from the trunk. An empty dictionary leaves every user group empty.
			SetPrivilege(new PrivilegeDictionary());
		}
        
		public void AddInterfaceX(string interfaceX, object o)
		{
			_supportInterfaceDict[interfaceX] = o;
		}

		public override object GetInterfaceX(string interfaceX)
		{
			// The helper is re-added on every request, so the dictionary lookup below returns it.
			if (interfaceX == "PRIVILEGE_HELPER")
			{
				AddInterfaceX("PRIVILEGE_HELPER", PrivilegeHelper.GetPrivilegeHelper());
			}
			if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString())
			{
				return this;
			}
			else if (_supportInterfaceDict.ContainsKey(interfaceX))
			{
				return _supportInterfaceDict[interfaceX];
			}
			else
			{
				// Names the manager does not hold are passed to the trunk.
				return _bgTrunk.GetInterfaceX(interfaceX);
			}
		}

		public override void LoadGUIElements()		
		{
			IAbstractGUI computationUI = LoadAbstractGUI(SourcePath + @"/Fenreria.Result.UI.dll"
															, "COMPUTATION_UI"
															, this);


			IAbstractGUI apertureUI = LoadAbstractGUI(SourcePath + @"/Fenreria.Aperture.UI.dll"
															, "APERTURE_UI"
															, this);

			IAbstractGUI computationQATUI = LoadAbstractGUI(SourcePath + @"/Fenreria.Aperture.UI.dll"
															, "COMPUTATIONS_QAT"
															, this);

			// Registering COMPUTATION_UI is what lets UpdateResultWindow find the results window
			// later.
			_supportInterfaceDict.Add("COMPUTATION_UI", computationUI);
			_supportInterfaceDict.Add("APERTURE_UI", apertureUI);
			_supportInterfaceDict.Add("COMPUTATIONS_QAT"
															, computationQATUI);
		}

		public void SetState(IPersistentStateDictionary nodes)
		{
			// The window is fetched here rather than in the constructor, because the GUI is only
			// loaded by LoadGUIElements.
			if (_resultsWindow == null)
				UpdateResultWindow();


			if (_resultTranslator != null)
			{
				// Each part is restored inside its own empty catch, so a failure in one part does
				// not stop the rest from being restored.
				try
				{
					if (nodes != null && nodes.ContainsKey("RESULT_TRANSLATOR"))
					{
						_resultTranslator.SetState((IPersistentStateDictionary)nodes["RESULT_TRANSLATOR"]);
					}
				}
				catch { }
			}

			if (_resultsWindow != null)
			{
				try
				{
					// Unlike the engine and translator, the window still gets SetState(null) when
					// no state is given. A non-dictionary RESULT_UI value arrives as null because
					// of the "as" cast.
					if (nodes != null)
						_resultsWindow.SetState(nodes["RESULT_UI"] as IPersistentStateDictionary);
					else
						_resultsWindow.SetState(null);
				}
				catch { }
			}

			if (_resultEngine != null)
			{
				try
				{
					if (nodes != null && nodes.ContainsKey("RESULT_ENGINE") == true)
					{
						_resultEngine.SetState((IPersistentStateDictionary)nodes["RESULT_ENGINE"]);
					}
				}
				catch { }
			}

            try
            {
                if (nodes != null && nodes.ContainsKey("FLOATING_RESULTS") == true)
                {
                    IPersistentStateDictionary floatingResults = nodes["FLOATING_RESULTS"] as IPersistentStateDictionary;
                    // Only containers registered now are restored. Saved entries whose IDs match
                    // no registered container are ignored.
                    foreach (IFloatingResultContainer container in _floatingResultContainers)
                    {
                        if (floatingResults.ContainsKey(container.ID))
                        {
                            container.SetState(floatingResults[container.ID] as IPersistentStateDictionary);
                        }
                    }
                }
            }
            catch { }
        }

		public IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary nodes = new PersistentStateDictionary();
			if (_resultEngine != null)
				nodes.Add("RESULT_ENGINE", _resultEngine.GetState());

            if (_resultTranslator != null)
                nodes.Add("RESULT_TRANSLATOR", _resultTranslator.GetState());

			if (_resultsWindow == null)
				UpdateResultWindow();
			if (_resultsWindow != null)
				nodes.Add("RESULT_UI", _resultsWindow.GetState());

            IPersistentStateDictionary floatingResults = new PersistentStateDictionary();
            foreach (var container in _floatingResultContainers)
            {
                floatingResults.Add(container.ID, container.GetState());
            }
            // This entry is always written, even when no containers are registered, so a saved
            // state always has FLOATING_RESULTS.
            nodes.Add("FLOATING_RESULTS", floatingResults);

			return nodes;
		}

		private void UpdateResultWindow()
		{
			if (_supportInterfaceDict.ContainsKey("COMPUTATION_UI"))
			{
				IAbstractGUI computationUI = (IAbstractGUI)_supportInterfaceDict["COMPUTATION_UI"];
				_resultsWindow = (computationUI as IResultRibbonDockUI).GetResultWindow;
			}
		}

        public void RegisterFloatingResultContainer(IFloatingResultContainer container)
        {
            _floatingResultContainers.Add(container);
        }

        public void UnregisterFloatingResultContainer(IFloatingResultContainer container)
        {
            _floatingResultContainers.Remove(container);
        }

		public IPrivilegeDictionary GetPrivilege()
		{
			MakeUserPrivilege();
			return _userPrivilege;
		}

		private void MakeUserPrivilege()
		{
			// The app groups must exist first, because the user dictionary gets one empty group
			// for each app group key. Both dictionaries are built only once.
			MakeAppPrivilege();
			if (_userPrivilege == null)
			{
				_userPrivilege = new PrivilegeDictionary();
				foreach (string name in _appPrivilege.Keys)
				{
					_userPrivilege[name] = new PrivilegeDictionary();
				}
			}
		}

		private void MakeAppPrivilege()
		{
			if (_appPrivilege == null)
			{
				_appPrivilege = new PrivilegeDictionary();
				IPrivilegeDictionary privileges = new PrivilegeDictionary();

				// This builds a single group, DELTA_PRIVILEGE, holding three flags; it is the only
				// group SetPrivilege stores an authorization for.
				privileges["BEAM_MIC"] = false;
				privileges["BG_STANDARD"] = false;
				privileges["BG_PROFESSIONAL"] = true;
				_appPrivilege["DELTA_PRIVILEGE"] = privileges;
			}
		}

		public void SetPrivilege(IPrivilegeDictionary privilege)
		{
			MakeUserPrivilege();
			if (privilege != null)
			{
				// Only groups that are also app groups are copied. Other keys in the given
				// dictionary are ignored, and a matching group replaces the user's entry.
				foreach (string name in _appPrivilege.Keys)
				{
					if (privilege.ContainsKey(name))
					{
						try
						{
							_userPrivilege.Remove(name);
						}
						catch { }
						_userPrivilege[name] = privilege[name];
					}
				}
			}
			// Authorization is worked out again on every call. With no helper, every group counts
			// as authorized.
			IPrivilegeHelper helper = GetInterfaceX("PRIVILEGE_HELPER") as IPrivilegeHelper;
			foreach (string name in _appPrivilege.Keys)
			{
				bool isAuthorized = true;
				if (helper != null)
					isAuthorized = helper.IsAuthorized(_bgTrunk.GetInterface<IApplicationInfo>("APPLICATION_INFO").ApplicationType, _appPrivilege[name] as IPrivilegeDictionary, _userPrivilege[name] as IPrivilegeDictionary);
				// For example, DELTA_PRIVILEGE is stored as a bool, so
				// GetInterfaceX("DELTA_PRIVILEGE") and GetEnabled("DELTA_PRIVILEGE") return the
				// last result.
				AddInterfaceX(name, isAuthorized);
			}
		}

		public void GetPrivilege(ref IPrivilegeDictionary privileges)
		{
			privileges = GetPrivilege();
		}

		/// <summary>
		/// The groups were authorized for this program's application type when they were set.
		/// </summary>
		public bool GetEnabled(ApplicationTypes applicationType, string panel)
		{
			// applicationType is not used; the call is passed to the single-argument overload.
			return GetEnabled(panel);
		}

		public bool GetEnabled(string panel)
		{
			try
			{
				// The lookup goes through GetInterfaceX, so it may fall back to the trunk. Only a
				// bool result is used: GetEnabled("COMPUTATION_UI") returns true, and so does any
				// lookup that throws.
				object o = GetInterfaceX(panel);
				if (o is bool)
				{
					return (bool)o;
				}
			}
			catch { }
			return true;
		}

		public bool AddCallback(IServerChange callback)
		{
			// The callback is not stored; both registration calls just return true.
			return true;
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return true;
		}

		public void EventRefresh(IServerChange callback)
		{
		}
	}
}
