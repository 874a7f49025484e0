/*
 * Registers the file console's services with the composition graph so the UI can resolve them.
 * Four file console interfaces are fetched from the raw data source trunk by their string names.
 * The playback controller is then registered and wrapped in
 * FilePlaybackProcessingOverrideDecorator, and the playback view model is registered last.
 * Configure adds nothing, so all registration happens in Compose.
 */
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.UI.Client;
using BeamWatch.Source.FileConsole.UI.Controllers;
using BeamWatch.Source.FileConsole.UI.ViewModels;

namespace BeamWatch.Source.FileConsole.UI
{
    public class FileConsoleUICompositionSource : ICompositionSource
    {
        #region Implementation of ICompositionSource

        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            // Each factory runs only when its interface is requested, and looks it up on the trunk
            // by the enum member's name converted to text.
            compositionGraph.RegisterDataSource(() => compositionGraph.GetInterfaceFromRawDataSourceTrunk<IFileConsoleAccess>(FileConsoleInterfaces.CoreFileConsoleAccess.ToString()));
            compositionGraph.RegisterDataSource(() => compositionGraph.GetInterfaceFromRawDataSourceTrunk<IPlaybackFile>(FileConsoleInterfaces.CorePlaybackFileAccess.ToString()));
            compositionGraph.RegisterDataSource(() => compositionGraph.GetInterfaceFromRawDataSourceTrunk<IPlaybackRate>(FileConsoleInterfaces.CorePlaybackRateAccess.ToString()));
            compositionGraph.RegisterDataSource(() => compositionGraph.GetInterfaceFromRawDataSourceTrunk<IFrameRate>(FileConsoleInterfaces.CoreFrameRateAccess.ToString()));

            compositionGraph.RegisterDataSource<IFilePlaybackController, FilePlaybackController>();
            // Anything asking for IFilePlaybackController gets the decorator wrapping
            // FilePlaybackController, so a mode change also switches frame processing on or off.
            compositionGraph.RegisterDecorator(typeof(IFilePlaybackController), typeof(FilePlaybackProcessingOverrideDecorator), DataSourceLifestyle.Current);

            compositionGraph.RegisterDataSource<FilePlaybackViewModel>();
        }

        #endregion
    }
}
