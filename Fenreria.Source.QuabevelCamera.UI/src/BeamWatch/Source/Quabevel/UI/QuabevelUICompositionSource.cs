/*
 * Registers the Quabevel UI services: two data source views of the shared raw data source, a
 * single temperature controller and the temperature view model. Configure adds nothing.
 */
using BeamWatch.Source.Quabevel.UI.Controllers;
using BeamWatch.Source.Quabevel.UI.ViewModels;
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using SimpleInjector;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.UI.Client;

namespace BeamWatch.Source.Quabevel.UI
{
    public class QuabevelUICompositionSource : ICompositionSource
    {
        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {

        }

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            // The as cast yields null when the resolved raw data source does not implement the
            // requested interface.
            compositionGraph.RegisterDataSource<IQuabevelRawDataSource>(()=> compositionGraph.GetInstance<IRawDataSource>() as IQuabevelRawDataSource);
            compositionGraph.RegisterDataSource<IRawDataSourceAM>(()=> compositionGraph.GetInstance<IRawDataSource>() as IRawDataSourceAM);

            // Registered as a singleton, so every temperature view model shares one camera
            // callback registration.
            compositionGraph.RegisterSingleton<ITemperatureController, TemperatureController>();
            compositionGraph.RegisterDataSource<TemperatureViewModel>();
        }
    }
}
