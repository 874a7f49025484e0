/*
 * Wires Vimba UI services into the composition graph during Configure; Compose adds nothing.
 */
using SimpleInjector;

using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;

using Fenreria.Interfaces.Vimba;

using Fenreria.UI.Client;
using Fenreria.UI.Client.Controllers;
using RingCoreProfiler.Source.Vimba.UI.ViewModels;


namespace RingCoreProfiler.Source.Vimba.UI
{
    public class VimbaUICompositionSource: ICompositionSource
    {
        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration) { }

        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            compositionGraph
                .Register<IVimbaRawDataSource>(
                    () => {
                        // The as-cast yields null when the current raw data source is not a Vimba
                        // source, and VimbaInfoViewModel then rejects that null with
                        // ArgumentNullException.
                        return compositionGraph.GetInstance<Fenreria.Interfaces.RawDataSource.IRawDataSource> () as IVimbaRawDataSource;
                    },
                    DataSourceLifestyle.Current);


            // Makes the info view model available as a data source for the Camera Info group.
            compositionGraph.RegisterDataSource<VimbaInfoViewModel> ();
        }
    }
}
