using BG.ResultEngine;
using BG.Setup;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Result.Factory;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Tests.Setup
{
    /// <summary>
    /// The main program's core as its setup and data managers (003, 041) take it: its trunk, filled as the core's
    /// constructor and CreateSetupAndDataManager (004) fill it (the data source trunk, whose source selection is the
    /// tests' own, and the BG result engine on it, the settings helper, serializer and persister, the process list,
    /// itself as the main application), the program's description with its folders under the test's (the setup
    /// manager clears the user settings' setups as it starts), and its state, which starts as the core's GetState
    /// (version, the program's type, file version) and holds one of its managers' settings; an empty state changes
    /// nothing.
    /// </summary>
    internal sealed class ProgramCore : CoreLogicTrunk, IMVCManager, IPersistentUpdate
    {
        public readonly DataSourceCoreLogicTrunk DataSourceTrunk;
        public string Type;
        public string Version;
        public int Digits = 3;

        public ProgramCore(string folder)
        {
            AddInterfaceX("APPLICATION_INFO", new Description(folder));
            Type = Info.ApplicationType.ToString();
            Version = Info.GetFullVersion();
            DataSourceTrunk = new DataSourceCoreLogicTrunk(this);
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), DataSourceTrunk);
            AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), new BGResultEngineCLT(DataSourceTrunk, new ResultFactory(Info)));
            AddInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString(), new SettingsHelper(folder));
            AddInterfaceX(nameof(IHDF5Serializer), new BGHDF5Serializer(EmptyAppLogger.Default));
            AddInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString(), new Persister(this));
            AddInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString(), this);
            AddInterfaceX("PROCESS", new ProcessAPI());
        }

        private IApplicationInfo Info => this.GetInterface<IApplicationInfo>("APPLICATION_INFO");

        public SetupType SetupType { get; set; }

        public void LoadGUIElements() { }

        public IPersistentStateDictionary GetState() => new PersistentStateDictionary
        {
            ["VERSION_NUMBER"] = Version,
            ["SETUP_APPLICATION_TYPE"] = Type,
            ["StateVersion"] = Info.VersionInfo.FileVersion.ToString(),
            ["RESULTS_MANAGER"] = new PersistentStateDictionary { ["Digits"] = Digits },
        };

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.TryGetValue("RESULTS_MANAGER", out IPersistentStateDictionary results))
                Digits = (int)results["Digits"];
        }

        public void UpdateState(IPersistentStateDictionary nodes) { }

        /// <summary> The program's description (015), its folders under the test's. </summary>
        private sealed class Description : IApplicationInfo
        {
            private readonly IApplicationInfo _program = EvsaLixApplication.FindApplicationInfo();

            public Description(string folder) => DirectoryInfo = new ApplicationDirectoryInfo(folder, folder);

            public ApplicationDirectoryInfo DirectoryInfo { get; }
            public ApplicationTypes ApplicationType => _program.ApplicationType;
            public CompanyInfo CompanyInfo => _program.CompanyInfo;
            public string DisplayName => _program.DisplayName;
            public string Prefix => _program.Prefix;
            public ApplicationVersionInfo VersionInfo => _program.VersionInfo;
            public string Copyright => _program.Copyright;
            public ApplicationFileInfo DataFileInfo => _program.DataFileInfo;
            public ApplicationFileInfo SetupFileInfo => _program.SetupFileInfo;
            public ApplicationUserGuideInfo UserGuideInfo => _program.UserGuideInfo;
            public string ReadMeInfo => _program.ReadMeInfo;
            public ApplicationGraphicsInfo GraphicsInfo => _program.GraphicsInfo;
        }
    }
}
