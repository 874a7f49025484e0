/*
 * Builds a report layer on top of a shared core logic trunk and publishes its parts through a
 * string-keyed interface table. The constructor wraps the given trunk in a report trunk and
 * registers it. LoadGUIElements later loads the report UI, hands it that report trunk, and
 * registers the UI too. Callers fetch either entry by name. Saving nests the report trunk's state
 * under one key, and restoring passes that sub-state back to the trunk.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Report;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Report.Manager
{
    public class ReportManager : MVCManager, IPersistent
    {
        private ICoreLogicTrunk _reportTrunk;

        public ReportManager(ICoreLogicTrunk beamGageTrunk)
        {
            _reportTrunk = new ReportCoreLogicTrunk(beamGageTrunk);
            // Registering the outer trunk under the BEAMGAGE_TRUNK name lets report code reach it
            // through the report trunk's own lookup.
            _reportTrunk.AddInterfaceX(BeamGageInterfaces.BEAMGAGE_TRUNK.ToString(), beamGageTrunk);
            _supportInterfaceDict.Add(ReportInterfaces.REPORT_TRUNK.ToString(), _reportTrunk);
        }

        public override void LoadGUIElements()
        {
            var dllPath = SourcePath + "/Fenreria.Report.UI.dll";
            var reportGui = LoadAbstractGUI(dllPath, ReportInterfaces.REPORT_UI.ToString(), _reportTrunk);
            _supportInterfaceDict.Add(ReportInterfaces.REPORT_UI.ToString(), reportGui);
        }

        public override object GetInterfaceX(string interfaceX)
        {
            // Uppercasing lets "report_ui" find the key REPORT_UI. Unknown names return null
            // rather than throwing.
            interfaceX = interfaceX.ToUpper();
            if (_supportInterfaceDict.ContainsKey(interfaceX))
            {
                return _supportInterfaceDict[interfaceX];
            }
            return null;
        }

        #region IPersistent Members
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary persistence = new PersistentStateDictionary();
            IPersistent persist = _supportInterfaceDict[ReportInterfaces.REPORT_TRUNK.ToString()] as IPersistent;
            persistence.Add(ReportStateNames.REPORT_TRUNK.ToString(), persist.GetState());
            return persistence;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // If the key is absent, the trunk's current state is kept as it is.
            if (nodes.ContainsKey(ReportStateNames.REPORT_TRUNK.ToString()))
            {
                IPersistent persist = _supportInterfaceDict[ReportInterfaces.REPORT_TRUNK.ToString()] as IPersistent;
                if (persist != null)
                {
                    persist.SetState(nodes[ReportStateNames.REPORT_TRUNK.ToString()] as IPersistentStateDictionary);
                }
            }
        }

        public void UpdateState(IPersistentStateDictionary nodes)
        {
        }
        #endregion
    }
}
