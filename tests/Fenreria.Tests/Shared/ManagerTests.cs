using System;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

[assembly: NamedObject("TEST_GUI", "Fenreria.Tests.Shared.ManagerTests+Gui")]

namespace Fenreria.Tests.Shared
{
    public class ManagerTests
    {
        [Fact]
        public void AManager_LoadsTheUserInterfaceThatItsAssemblyNames_OnTheManagersTrunk()
        {
            var manager = new Manager();

            manager.LoadGUIElements();

            var gui = Assert.IsType<Gui>(manager.GetInterfaceX("TEST_GUI"));
            Assert.Same(manager.Trunk, gui.CoreLogicTrunk);
            Assert.Throws<InvalidOperationException>(() => manager.Load("OTHER_GUI"));
        }

        private sealed class Manager : MVCManager
        {
            public readonly ICoreLogicTrunk Trunk = new CoreLogicTrunk();

            public IAbstractGUI Load(string key) => LoadAbstractGUI(typeof(ManagerTests).Assembly.Location, key, Trunk);

            public override void LoadGUIElements() => _supportInterfaceDict.Add("TEST_GUI", Load("TEST_GUI"));
        }

        public sealed class Gui : IAbstractGUI
        {
            public Gui(ICoreLogicTrunk trunk) => CoreLogicTrunk = trunk;
            public object UICollection => null;
            public ICoreLogicTrunk CoreLogicTrunk { get; }
        }
    }
}
