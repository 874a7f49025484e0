/*
 * Serves as the application's root logic trunk, a registry that hands out named interface objects.
 * The constructor registers the application info, creates the logger wrapper and runs a one-time
 * setup that adds shared services. GetInterfaceX builds the data source trunk, result engine and
 * result translator on their first request and caches them in the shared dictionary. Each of these
 * pulls in the object it depends on through a recursive call, and names it does not build fall
 * through to the base class.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.Setup;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using RingCoreProfiler.DataSource;
using RingCoreProfiler.ResultEngine;

namespace RingCoreProfiler
{
    public class RingCoreProfilerCLT : CoreLogicTrunk, IPersistent
    {
        #region Fields

        /// <summary>
        /// Looked up once at construction and shared by the APPLICATION_INFO entry and the
        /// ResultFactory handed to the result engine.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;
        private AppLoggerFactoryWrapper _wrapperLoggerFactory; // Used for setting up logging

        #endregion

        #region Constructors

        public RingCoreProfilerCLT()
        {
            _applicationInfo = EvsaLixApplication.FindApplicationInfo();
            AddInterfaceX(nameof(ApplicationInterfaces.APPLICATION_INFO), _applicationInfo);
            // Assigned before any lazy build can run, because the data source trunk receives this
            // wrapper.
            _wrapperLoggerFactory = new AppLoggerFactoryWrapper();

            ConfigureSettings();
        }

        #region GetInterfaceX

        public override object GetInterfaceX(string interfaceX)
        {
            // Only names not yet cached are built, so repeated requests return the same instance.
            // Example: a first RESULT_TRANSLATOR request builds RESULT_ENGINE, which in turn
            // builds DATA_SOURCE_TRUNK, leaving three new entries.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                if (interfaceX == "DATA_SOURCE_TRUNK")
                {
                    AddInterfaceX(interfaceX,
                        new RingCoreDataSourceCLT(this, _wrapperLoggerFactory));
                }

                if (interfaceX == "RESULT_ENGINE")
                {
                    var resultEngine = new RingCoreResultEngine(
                        GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk,
                        new ResultFactory(_applicationInfo));

                    AddInterfaceX(interfaceX, resultEngine);
                }

                if (interfaceX == "RESULT_TRANSLATOR")
                {
                    var resultTranslatorCLT =
                        new RingCoreResultTranslatorCLT(GetInterfaceX("RESULT_ENGINE") as ISupportInterfaceX);

                    AddInterfaceX(interfaceX, resultTranslatorCLT);
                }
            }

            // Names that none of the branches above handled are delegated to the base class.
            return !_interfaceDict.ContainsKey(interfaceX)
                ? base.GetInterfaceX(interfaceX)
                : _interfaceDict[interfaceX];
        }

        #endregion

        #region Persister

        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary();
        }

        public void SetState(IPersistentStateDictionary state)
        {
        }

        #endregion

        #region Setup

        private void ConfigureSettings()
        {
            // If SETUP_MANAGER already exists it this bootstrapping has already been completed.
            if (GetInterfaceX(nameof(PersisterInterfaces.SETUP_MANAGER)) != null)
            {
                // Bootstrapping already complete, do nothing...
                return;
            }

            // Add the Shared Services here before anything else:
            _interfaceDict["BG_PERSISTER"] = new Persister(this);
            _interfaceDict["MAIN_APPLICATION"] = this;
            // An existing PROCESS entry is kept rather than replaced.
            if (_interfaceDict.ContainsKey("PROCESS"))
            {
                return;
            }

            _interfaceDict["PROCESS"] = new ProcessAPI();
        }

        public void Dispose()
        {
            // Dispose the DataSourceFinder, etc...
            DataSourceFinder.Dispose();
        }

        #endregion

        #endregion
    }
}
