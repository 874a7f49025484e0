/*
 * Sets up the file console's ribbon pieces. PreLoad adds resource-based tool tips. Load builds a
 * playback view model, binds its open command to Ctrl+O and hides the backstage whenever a file
 * open is requested. The loader keeps that view model and disposes it along with itself.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using BeamWatch.Source.FileConsole.UI.Properties;
using Fenreria.UI.Client.ViewModels;

namespace BeamWatch.Source.FileConsole.UI
{
    public class FileConsoleUILoader : RibbonUILoader
    {
        private DataPlaybackViewModel _vm;
        #region Overrides of RibbonUILoader

        public override Task Load(IRibbonUIBuilder builder)
        {
            // Kept in a field so DisposeAsync can release it later.
            _vm = builder.BuildViewModel<DataPlaybackViewModel>();

            builder.AddAccelerator(new Accelerator(new RoutedCommandSink(DataCommands.PlayBackFile, _vm.OpenCommand), "Ctrl+O", false));

            // Changing when the backstage is visible
            builder.TriggerBackstageVisibility(_vm.FileOpening.Select((FileRequest _) => false));

            return Task.CompletedTask;
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(Resource.ResourceManager));
            return Task.CompletedTask;
        }

        #endregion

        #region Overrides of DisposableBase

        protected override ValueTask DisposeAsync(bool disposing)
        {
            // On the non-disposing path nothing is released, and the view model is disposed only
            // on explicit disposal.
            if (!disposing)
            {
                return default;
            }

            return _vm.DisposeAsync();
        }

        #endregion
    }
}
