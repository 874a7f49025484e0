using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.Source.Quabevel.UI.ViewModels;
using SimpleInjector;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.UI.Client;

namespace RingCoreProfiler.Source.Quabevel.UI
{
    public class QuabevelUICompositionSource : ICompositionSource
    {
        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            // Resolves the current raw data source and casts it; a source that does not implement
            // IQuabevelRawDataSource yields null rather than an exception.
            compositionGraph.Register<IQuabevelRawDataSource>(
                () => compositionGraph.GetInstance<IRawDataSource>() as IQuabevelRawDataSource,
                DataSourceLifestyle.Current);
            
            // Registers the view models that the blooming correction and camera info groups are
            // built from.
            compositionGraph.RegisterDataSource<QuabevelInfoViewModel>();
            compositionGraph.RegisterDataSource<BloomingCorrectionViewModel>();
        }
    }
}
