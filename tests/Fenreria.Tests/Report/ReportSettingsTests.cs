using System;
using System.Collections.Generic;
using System.IO;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.Application;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Report;
using Fenreria.Interfaces.Setup;
using Fenreria.Report.Manager;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Report
{
    /// <summary>
    /// The report's settings as the main program (004) keeps them: its report manager (013) made on
    /// the program's trunk, whose state the program files under REPORTS in the setup that its
    /// persister writes, and hands back to a report manager when the setup is loaded.
    /// </summary>
    public class ReportSettingsTests : IDisposable
    {
        private readonly string _folder = ProgramRunner.NewTempFolder();

        public void Dispose() => Directory.Delete(_folder, true);

        private static (ReportManager Manager, IReportSettings Settings) NewReport()
        {
            var program = new CoreLogicTrunk();
            program.AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), new BeamGageProfessionalApplicationInfo());
            var manager = new ReportManager(program);
            var trunk = (ICoreLogicTrunk)manager.GetInterfaceX(ReportInterfaces.REPORT_TRUNK.ToString());
            return (manager, (IReportSettings)trunk.GetInterfaceX(ReportInterfaces.REPORT_SETTINGS.ToString()));
        }

        private static Persister NewPersister(string file)
        {
            var trunk = new CoreLogicTrunk();
            trunk.AddInterfaceX(nameof(IHDF5Serializer), new HDF5Serializer(EmptyAppLogger.Default, new HDF5SerializationBinder()));
            var persister = new Persister(trunk);
            persister.Set(file);
            return persister;
        }

        [Fact]
        public void ReportSettings_SavedInASetup_AreRestoredByTheNextRunsReportManager()
        {
            var (manager, settings) = NewReport();
            settings.Histogram = true;
            settings.BeamDisplay3D = false;
            settings.Partitions = new Dictionary<string, bool> { ["Left"] = true, ["Right"] = false };
            var file = Path.Combine(_folder, "report.bgSetup");
            var setup = new PersistentStateDictionary { ["REPORTS"] = manager.GetState() };
            Assert.Equal(PersisterStatus.GOOD, NewPersister(file).WriteSetup(setup));

            var loaded = new PersistentStateDictionary();
            Assert.Equal(PersisterStatus.GOOD, NewPersister(file).ReadSetup(loaded));
            var (next, restored) = NewReport();
            next.SetState((IPersistentStateDictionary)loaded["REPORTS"]);

            Assert.True(restored.Histogram);
            Assert.False(restored.BeamDisplay3D);
            Assert.True(restored.BeamDisplay2D);
            Assert.Equal(new Dictionary<string, bool> { ["Left"] = true, ["Right"] = false }, restored.Partitions);
        }

        /// <summary>
        /// A listener that edits the dictionary that the getter gives and hands it back, as the report
        /// panel hands back its partitions, keeps every partition and is told of them.
        /// </summary>
        [Fact]
        public void Partitions_EditedAndHandedBack_AreKept_AndSentToListeners()
        {
            var (_, settings) = NewReport();
            settings.Partitions = new Dictionary<string, bool> { ["Left"] = true, ["Right"] = false };
            var told = new List<IDictionary<string, bool>>();
            var router = new ReportRouter();
            router.ReportPartitionsDictChange += sender => told.Add(new Dictionary<string, bool>((IDictionary<string, bool>)sender));
            ((ISupportServerChange)settings).AddCallback(router);

            var partitions = settings.Partitions;
            partitions["Right"] = true;
            settings.Partitions = partitions;

            var expected = new Dictionary<string, bool> { ["Left"] = true, ["Right"] = true };
            Assert.Equal(expected, settings.Partitions);
            Assert.Equal(expected, Assert.Single(told));
        }
    }
}
