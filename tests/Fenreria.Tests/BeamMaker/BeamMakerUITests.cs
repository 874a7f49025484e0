using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Xunit;

namespace Fenreria.Tests.BeamMaker
{
    /// <summary>
    /// The simulated beam source's ribbon panels (097) follow the source through their routers: the beam array
    /// panel takes the beam's place from BMBeamMakerRouter's BeamLocationChange, which the router raises when
    /// the source's beam maker reports a move. The router is taken from the user interface beside the plug-in
    /// in bin/ (no WPF type is touched) and registered with the source's trunk as the panel registers it.
    /// </summary>
    public sealed class BeamMakerUITests
    {
        [Fact]
        public void TheBeamMakerRouter_HandsThePanelsTheBeamsNewPlace()
        {
            var trunk = BeamGeneratorTests.CreateTrunk();
            var ui = Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.BeamMaker.UI.dll"));
            var router = (IBeamMakerChange)Activator.CreateInstance(ui.GetType("Fenreria.Source.BeamMaker.UI.BMBeamMakerRouter", true), "BeamArrayVC");
            var places = new List<double>();
            router.GetType().GetEvent("BeamLocationChange").AddEventHandler(router, new Void_Object(sender => places.Add(((IBeamMaker)sender).XLoc)));
            Assert.True(trunk.AddCallback(router));

            ((IBeamMaker)trunk.GetInterfaceX("BEAMMAKER")).XLoc = 0.25;

            Assert.Equal(new[] { 0.25 }, places);
        }
    }
}
