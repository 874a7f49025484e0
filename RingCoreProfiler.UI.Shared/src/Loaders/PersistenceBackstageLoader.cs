/*
 * Wires setup and data persistence into the ribbon. It builds one view model for each, binds the
 * routed setup and data commands to their commands as accelerators, registers the file drop
 * handler, and adds Open and Save backstage buttons plus a recent-files group.
 */
using EvsaLix.UI;
using EvsaLix.UI.Icons;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using RingCoreProfiler.UI.Shared.Templates;
using RingCoreProfiler.UI.Shared.ViewModels;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace RingCoreProfiler.UI.Shared.Loaders
{
    public class PersistenceBackstageLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            // Setup accelerators have no explicit gesture, and each one routes a setup command to
            // the matching setup view model command.
            var setupVm = builder.BuildViewModel<RingCoreSetupPersistenceViewModel>();

            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(SetupCommands.SaveSetup, setupVm.SaveCommand)
                ));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(SetupCommands.SaveSetupAs, setupVm.SaveAsCommand)
                ));
            builder.AddAccelerator(new Accelerator(
                new RoutedCommandSink(SetupCommands.OpenSetup, setupVm.OpenCommand)
                ));

            var dataVm = builder.BuildViewModel<RingCoreDataPersistenceViewModel>();

            builder.AddAccelerator(new Accelerator(
                sink: new RoutedCommandSink(DataCommands.SaveData, dataVm.SaveAsCommand)));

            // Only save-as gets an explicit gesture, Shift+Control+S, with global set to false.
            builder.AddAccelerator(new Accelerator(
                gesture: "Shift+Control+S",
                sink: new RoutedCommandSink(DataCommands.SaveDataAs, dataVm.SaveAsCommand),
                global: false));

            builder.AddAccelerator(new Accelerator(
                sink: new RoutedCommandSink(DataCommands.OpenData, dataVm.OpenCommand)));

            builder.AddDropHandler<FileDropHandler>();

            await builder.BuildBackstageButtonItem("Open", b =>
            {
                b.WithCommand(DataCommands.OpenData)
                    .WithCaption(SPResource.Open)
                    .WithVector(FileIcons.FolderOpen)
                    .WithSortOrder(1)
                    .WithKeyTip("O");

            }).ConfigureAwait(false);

            // Sort orders 1 and 3 leave a gap at 2 between Open and Save.
            await builder.BuildBackstageButtonItem("Save", b =>
            {
                b.WithCommand(DataCommands.SaveDataAs)
                    .WithCaption(SPResource.Save)
                    .WithVector(ContentIcons.Save)
                    .WithSortOrder(3)
                    .WithKeyTip("S");

            }).ConfigureAwait(false);

            await builder.BuildWithRecentFilesBackstageTab(tb =>
            {
                // The recent-files group reuses the same dataVm instead of building a new one, so
                // it shares the recent list and events with the accelerators.
                return tb.BuildGroup<RingCoreDataPersistenceViewModel>("RecentDataFiles", dataVm, gb =>
                {
                    gb.WithCaption(SPResource.RecentDataFiles)
                        .WithTemplate(SharedUITemplates.Persistence);
                    gb.ConfigureContent(vm =>
                    {
                        // StartWith seeds the current count so visibility is set at once, and
                        // later count changes update it: 0 files hides the group, 1 shows it.
                        gb.TriggerVisibility(vm.RecentFiles.ObserveReadOnlyCount().StartWith(vm.RecentFiles.Count)
                            .Select(c => (c > 0)));
                        // Each FileOpening event closes the backstage.
                        gb.TriggerHideBackstage(vm.FileOpening.Select(_ => System.Reactive.Unit.Default));
                    });
                });
            }).ConfigureAwait(false);
        }
    }
}
