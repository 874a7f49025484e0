/*
 * Registers the BeamMaker UI services in the composition graph. Configure adds nothing. Compose
 * registers three things: a raw data source view, a singleton view model, and a singleton
 * simulator taken from the core logic trunk. BeamMakerViewModel requires the IRingCoreSimulator
 * registered here.
 */
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.Interfaces.DataSource;
using RingCoreProfiler.Source.BeamMaker.UI.ViewModels;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client;

namespace RingCoreProfiler.Source.BeamMaker.UI
{
    public class BeamMakerUICompositionSource : ICompositionSource
    {
        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
        }
        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            // `as` gives null when the registered IRawDataSource does not implement
            // IBMRawDataSource; no exception is thrown.
            compositionGraph.RegisterDataSource<IBMRawDataSource>(() => compositionGraph.GetInstance<IRawDataSource>() as IBMRawDataSource);
            compositionGraph.RegisterSingleton<BeamMakerViewModel>();
            // The simulator is found in two steps: the trunk's data source interface is looked up
            // by the DATA_SOURCE_TRUNK name, then the simulator by the "RINGCORESIMULATOR" key.
            compositionGraph.RegisterSingleton<IRingCoreSimulator>(() => compositionGraph.GetInstance<Fenreria.TreePattern.Interfaces.ICoreLogicTrunk>()
                .GetInterface<ISupportGetInterfaceX>(nameof(Fenreria.Interfaces.DataSource.DataSourceInterfaces.DATA_SOURCE_TRUNK))
                .GetInterface<IRingCoreSimulator>("RINGCORESIMULATOR"));
        }
    }
}
