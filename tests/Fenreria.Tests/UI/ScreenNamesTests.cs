using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Report;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.UI
{
    /// <summary>
    /// The main program's managers create their screens by the keys they ask the UI assemblies for
    /// (MVCManager.LoadAbstractGUI): each UI assembly in bin/ names, for each such key, a class of its
    /// own that takes the manager's trunk. WPF does not run here, so the screens are not created.
    /// </summary>
    public sealed class ScreenNamesTests
    {
        /// <summary> The keys as the managers make them. </summary>
        public static IEnumerable<object[]> Screens => new[]
        {
            new object[] { "Fenreria.DataSource.UI.dll", "CONTROLS_RIBBON_SOURCE_RESIDENT" }, // 086's data source manager
            new object[] { "Fenreria.DataSource.UI.dll", "CONTROLS_QAT_SOURCE" },
            new object[] { "Fenreria.Capture.UI.dll", "CONTROLS_RIBBON_FRAME_SELECTION" },
            new object[] { "Fenreria.Capture.UI.dll", "CONTROLS_RIBBON_CAPTURE" },
            new object[] { "Fenreria.Aperture.UI.dll", "APERTURE_UI" }, // 009's result manager
            new object[] { "Fenreria.Aperture.UI.dll", "COMPUTATIONS_QAT" },
            new object[] { "Fenreria.Logger.UI.dll", LoggerUIInterfaces.CONTROLS_RIBBON_LOGGING.ToString() }, // 035's logger manager
            new object[] { "Fenreria.Report.UI.dll", ReportInterfaces.REPORT_UI.ToString() }, // 013's report manager
        };

        [Theory]
        [MemberData(nameof(Screens))]
        public void TheUIAssembly_NamesAScreenThatTakesTheManagersTrunk_ForEachKeyItsManagerAsks(string assembly, string key)
        {
            var ui = Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, assembly));
            var named = Assert.Single(ui.GetCustomAttributes<NamedObjectAttribute>(), a => a.AttributeName == key);
            var type = ui.GetType(named.ObjectName, true);
            Assert.NotNull(type.GetConstructor(new[] { typeof(ICoreLogicTrunk) }));
        }
    }
}
