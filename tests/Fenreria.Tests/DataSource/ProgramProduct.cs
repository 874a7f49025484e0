using System;
using EvsaLix.Application;
using Fenreria.DataSource;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern;

namespace Fenreria.Tests.DataSource
{
    /// <summary>
    /// The main program's own description under a product of the tests' own, whose registry entry
    /// names the folder of its data server (removed again), and its data source trunk as the data
    /// source manager (086) makes it under the program's main trunk.
    /// </summary>
    public sealed class ProgramProduct : IApplicationInfo, IDisposable
    {
        private readonly IApplicationInfo _program = EvsaLixApplication.FindApplicationInfo();
        private readonly ProductKey _key;

        public ProgramProduct(string root)
        {
            _key = new ProductKey(root, Version.Parse(_program.GetDataServerVersion()));
            MainTrunk.AddInterfaceX("APPLICATION_INFO", this);
        }

        public CoreLogicTrunk MainTrunk { get; } = new CoreLogicTrunk();

        public DataSourceCoreLogicTrunk NewDataSourceTrunk() => new DataSourceCoreLogicTrunk(MainTrunk);

        public string Prefix => _key.Prefix;
        public ApplicationTypes ApplicationType => _program.ApplicationType;
        public CompanyInfo CompanyInfo => _program.CompanyInfo;
        public string DisplayName => _program.DisplayName;
        public ApplicationVersionInfo VersionInfo => _program.VersionInfo;
        public string Copyright => _program.Copyright;
        public ApplicationFileInfo DataFileInfo => _program.DataFileInfo;
        public ApplicationFileInfo SetupFileInfo => _program.SetupFileInfo;
        public ApplicationUserGuideInfo UserGuideInfo => _program.UserGuideInfo;
        public string ReadMeInfo => _program.ReadMeInfo;
        public ApplicationDirectoryInfo DirectoryInfo => _program.DirectoryInfo;
        public ApplicationGraphicsInfo GraphicsInfo => _program.GraphicsInfo;

        public void Dispose() => _key.Dispose();
    }
}
