/*
 * Acts as a lookup node for the charts module: named objects are kept in a dictionary, some are
 * built lazily on first request, and any name it does not hold is passed on to the main trunk. It
 * also works out which chart functions are enabled. To do this it compares a built-in table of
 * license flags per function with the user's privilege dictionary through a privilege helper, and
 * stores the result as a bool under each function name for GetEnabled to read. The constructor
 * runs this once with an empty privilege dictionary. Persistence covers only the charts master and
 * histogram view model, and only once they exist.
 */
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Privilege;
using Fenreria.Privileges;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using static Fenreria.Interfaces.Applications.ApplicationInterfaces;
using static Fenreria.Interfaces.Privilege.PrivilegeHelperInterfaces;
using static Fenreria.Interfaces.Privilege.PrivilegeInterfaces;
using static Fenreria.Interfaces.RibbonDockUIPrivilege;
using static Fenreria.Charts.ChartEngineStateNames;
using static Fenreria.TreePattern.Interfaces.CoreLogicTrunkExtensions;

namespace Fenreria.Charts
{
    public class ChartEngineCLT: ICreateStripCharts, IPersistent, IPrivilege, ICoreLogicTrunk
    {
        /// <summary>
        /// Fallback for every name this trunk does not hold; SetPrivilege also reads the
        /// application info from it when checking functions.
        /// </summary>
        private readonly ICoreLogicTrunk _mainTrunk;
        /// <summary>
        /// Set only through AddInterfaceX under the data-source trunk name; the charts master is
        /// built with whatever this holds at its first request, which is null if that name was not
        /// added yet.
        /// </summary>
        private ICoreLogicTrunk _dsTrunk;

        private IChartsMaster _chartsMaster;
        private IHistogramViewModel _histogramViewModel;

        private IPrivilegeDictionary _appPrivilege;
        private IPrivilegeDictionary _userPrivilege;

        /// <summary>
        /// Keyed by interface name; holds lazily built objects, interfaces added from outside and
        /// the per-function enabled flags written by SetPrivilege.
        /// </summary>
        private IDictionary<string, object> _dictionary = new Dictionary<string, object>();

        public ChartEngineCLT(ICoreLogicTrunk mainTrunk)
        {
            // Must be set before SetPrivilege runs, since that call reads the application info
            // from the main trunk.
            _mainTrunk = mainTrunk;

            // An empty privilege dictionary leaves every user entry empty and stores an initial
            // enabled flag for each function in the app table.
            SetPrivilege(new PrivilegeDictionary());
        }

       #region ILogicTrunk:
        public void AddInterfaceX(string interfaceX, object o)
        {
            if (interfaceX == nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK))
            {
                _dsTrunk = o as ICoreLogicTrunk;
            }

            // Dictionary.Add throws if the name is already present, so each name can be added
            // once; the data-source trunk is both kept in its field and listed here.
            _dictionary.Add(interfaceX, o);
        }

        public object GetInterfaceX(string interfaceX)
        {

            // Each lazy branch below only makes sure the object is in the dictionary; the lookup
            // near the end then returns it.
            if (interfaceX == ChartsInterfaces.POSITIONAL_STABILITY.ToString())
            {
                // Make the object longer to exist, if it doesn't exist already
                if (!_dictionary.ContainsKey(ChartsInterfaces.POSITIONAL_STABILITY.ToString()))
                {
                    // Created once and kept in the dictionary, so later requests get the same
                    // instance.
                    _dictionary.Add(ChartsInterfaces.POSITIONAL_STABILITY.ToString(), new PositionalStability(this));
                }
            }
            if (interfaceX == ChartsInterfaces.POSITIONAL_STABILITY_DISPLAY.ToString())
            {
                // Make the object longer to exist, if it doesn't exist already
                if (!_dictionary.ContainsKey(ChartsInterfaces.POSITIONAL_STABILITY_DISPLAY.ToString()))
                {
                    AddPositionalStabilityDisplay();
                }
            }
            if (interfaceX == ChartsInterfaces.CHARTS_MASTER.ToString())
            {
                if (_chartsMaster == null)
                {
                    // Takes the data-source trunk as it is at this moment; adding that trunk later
                    // does not reach a master that is already built.
                    _chartsMaster = new ChartsMaster(_dsTrunk);
                    _dictionary.Add(ChartsInterfaces.CHARTS_MASTER.ToString(), _chartsMaster);
                }
            }
            if (interfaceX == ChartsInterfaces.HISTOGRAM_VIEW_MODEL.ToString())
            {
                if (_histogramViewModel == null)
                {
                    _histogramViewModel = new HistogramViewModel();
                    _dictionary.Add(ChartsInterfaces.HISTOGRAM_VIEW_MODEL.ToString(), _histogramViewModel);
                }
            }
            if (interfaceX == PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString())
            {
                // The helper is registered under its own name, after which the dictionary lookup
                // below returns it.
                AddInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString(), PrivilegeHelper.GetPrivilegeHelper());
            }
            if (interfaceX == PrivilegeInterfaces.IPRIVILEGE.ToString())
            {
                // This object answers for the privilege interface itself, without a dictionary
                // entry.
                return this; 
            }

            if (_dictionary.ContainsKey(interfaceX))
            {
                return _dictionary[interfaceX];
            }

            // Names not held here, including panel names that never got an enabled flag, are
            // resolved by the main trunk.
            return _mainTrunk.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// The display is made in a method of its own, so that the trunk works where its WPF types
        /// are not (Mono).
        /// </summary>
        private void AddPositionalStabilityDisplay()
        {
            _dictionary.Add(ChartsInterfaces.POSITIONAL_STABILITY_DISPLAY.ToString(), new PositionalStabilityDisplay(this));
        }

        public bool AddCallback(IServerChange callback)
        { 
            // Returns false because the trunk keeps no change callbacks of its own; EventRefresh
            // below likewise has nothing to replay.
            return false;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return false;
        }

        public void EventRefresh(IServerChange callback)
        {
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each part is restored on its own, and a failure inside one is swallowed so the other
            // part is still restored.
            if (nodes.ContainsKey(CHARTS_MASTER.ToString()))
            {
                if (_chartsMaster == null)
                {
                    // Requesting the interface builds and registers the master, so the saved state
                    // lands on the same instance other callers receive.
                    GetInterfaceX(ChartsInterfaces.CHARTS_MASTER.ToString());
                }
                try
                {
                    _chartsMaster.SetState(nodes[CHARTS_MASTER.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }
            if (nodes.ContainsKey(HISTOGRAM.ToString()))
            {
                if (_histogramViewModel == null)
                {
                    GetInterfaceX(ChartsInterfaces.HISTOGRAM_VIEW_MODEL.ToString());
                }
                try
                {
                    (_histogramViewModel as IPersistent).SetState(nodes[HISTOGRAM.ToString()] as IPersistentStateDictionary);
                }
                catch
                {
                }
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary();
            // Only parts that exist are saved, so an engine whose charts master and histogram were
            // never requested saves an empty dictionary.
            if (_chartsMaster != null)
            {
                nodes[CHARTS_MASTER.ToString()] = _chartsMaster.GetState();
            }

            // The histogram view model exists only once it was requested or restored.
            if (_histogramViewModel != null)
            {
                nodes[HISTOGRAM.ToString()] = (_histogramViewModel as IPersistent).GetState();
            }

            return nodes;
        }
        #endregion

        #region IPrivilege:
        public IPrivilegeDictionary GetPrivilege()
        {
            // Both privilege dictionaries are built on first use, so this never returns null.
            MakeUserPrivilege();
            return _userPrivilege;
        }

        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();

            // Built once: each function in the app table gets an empty user entry, which
            // SetPrivilege may later replace.
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string functionName in _appPrivilege.Keys)
                {
                    _userPrivilege[functionName] = new PrivilegeDictionary();
                }
            }
        }

        private void MakeAppPrivilege()
        {
            if (_appPrivilege == null)
            {
                // Maps each function name to a dictionary of license keys and whether that license
                // grants it; for example, HISTOGRAM_PRIVILEGE_CONTROL is true only for
                // BG_PROFESSIONAL.
                _appPrivilege = new PrivilegeDictionary();

                //STRIPCHART_PRIVILEGE_CONTROL
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = true;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege[ChartsPrivileges.STRIPCHART_PRIVILEGE_CONTROL.ToString()] = licenseDictionary;
                }

                //HISTOGRAM_PRIVILEGE_CONTROL
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = false;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege["HISTOGRAM_PRIVILEGE_CONTROL"] = licenseDictionary;
                }

                //HISTOGRAM_PRIVILEGE_DOCK
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = false;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege["HISTOGRAM_PRIVILEGE_DOCK"] = licenseDictionary;
                }

                //POSITIONAL_STABILITY_PRIVILEGE_CONTROL
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = true;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege["POSITIONAL_STABILITY_PRIVILEGE_CONTROL"] = licenseDictionary;
                }
                //POSITIONAL_STABILITY_PRIVILEGE_DOCK
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = true;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege["POSITIONAL_STABILITY_PRIVILEGE_DOCK"] = licenseDictionary;
                }
                //STRIPCHART_PRIVILEGE_CONTROL
                {
                    IPrivilegeDictionary licenseDictionary = new PrivilegeDictionary();

                    licenseDictionary["BEAM_MIC"] = false;
                    licenseDictionary["BG_STANDARD"] = true;
                    licenseDictionary["BG_PROFESSIONAL"] = true;

                    _appPrivilege["STRIPCHART_PRIVILEGE_CONTROL"] = licenseDictionary;
                }

            }
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();

            //
            // Update user levels:
            //
            if (privilege != null)
            {
                // Only functions in the app table are copied. Other entries in the given
                // dictionary are ignored, and functions it lacks keep their current user entry.
                foreach (string functionName in _appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(functionName))
                    {
                        try
                        {
                            _userPrivilege.Remove(functionName);
                        }
                        catch
                        {
                        }
                        _userPrivilege[functionName] = privilege[functionName];
                    }
                }
            }

            // On first use this lookup builds and registers the privilege helper.
            IPrivilegeHelper privilegeHelper = GetInterfaceX(PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;

            foreach (string key in _appPrivilege.Keys)
            {
                // Defaults to enabled when no helper is available.
                bool enabled = true;
                if (privilegeHelper != null)
                {
                    enabled = privilegeHelper.IsAuthorized(
                    _mainTrunk.GetInterface<IApplicationInfo>(nameof(APPLICATION_INFO)).ApplicationType,
                    _appPrivilege[key] as IPrivilegeDictionary,
                    _userPrivilege[key] as IPrivilegeDictionary);
                       
                }
                // Stored as a bool under the function name, which GetEnabled reads back through
                // GetInterfaceX.
                AddInterfaceX(key, enabled);
            }
        }
        #endregion

        /// <summary>
        /// get the bool for if an agent button should be enbaled or not
        /// </summary>
        /// <param name="panel"></param>
        /// <returns></returns>
        public bool GetEnabled(string panel)
        {
            // Returns the stored flag only when the panel name maps to a bool; any other value or
            // an exception from the lookup gives true. For example, a function stored as false
            // returns false, while a name the main trunk answers with an object returns true.
            try
            {
                object o = GetInterfaceX(panel);
                if (o is bool)
                {
                    return (bool)o;
                }
            }
            catch
            {
            }

            return true;
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            // The application type is not used; only the panel name decides.
            return GetEnabled(panel);
        }

        public IChart CreateChart(string uniqueName, string displayName)
        {
            // The engine keeps no reference to the chart; the caller holds it and its series.
            IChart chart = new Chart(uniqueName, displayName);
            return chart;
        }
    }
}
