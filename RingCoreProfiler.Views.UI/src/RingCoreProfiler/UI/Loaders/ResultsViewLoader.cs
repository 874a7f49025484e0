/*
 * Adds a Results workspace to the ribbon's views page, reached through a toggle placed in a Data
 * group, and keeps a separately built ResultsViewModel for its own lifetime. PreLoad creates that
 * view model. Load builds the group, and from inside the group's configuration it builds the
 * workspace and its toggle. DisposeAsync releases the view model that PreLoad stored.
 */
#region Using directives

using EvsaLix.UI.Adapters;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Icons;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using RingCoreProfiler.Views.UI.ViewModels;
using RingCoreProfiler.Views.UI.Templates;
using System.Threading.Tasks;
using EvsaLix.UI.Docking;
using EvsaLix.UI.Templates;
using EvsaLix.UI.Ribbon;

#endregion

namespace RingCoreProfiler.UI.Loaders
{
    public sealed class ResultsViewLoader : RibbonUILoader
    {
        /// <summary>
        /// Set in PreLoad and released in DisposeAsync; Load never reads it.
        /// </summary>
        private ResultsViewModel _resultsViewModel;

        #region Overrides of RibbonUILoader

        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithViewsPage(async pb =>
            {
                await pb.BuildGroup<DisplayToggleViewModel>("ResultsToggleGroup", gb =>
                    {
                        gb.WithCaption(EvsaLix.UI.SPResource.Data)
                            .WithTemplate(ClientUITemplates.DisplayToggle)
                            .WithSortOrder(2);

                        // The workspace is built inside the group's configure callback because its
                        // toggle has to be added to that group's content (gvm.Content), which only
                        // exists here.
                        gb.ConfigureGroup(async gvm =>
                        {
                            await builder.BuildWorkspace<ResultsViewModel>("ResultsWorkspace", wb =>
                            {
                                // ConfigureWorkspace adds a toggle named ResultsToggle with the
                                // Results icon and the key R, bound to the workspace content;
                                // RememberVisibility subscribes each visibility key to the
                                // app-settings persister.
                                wb.WithCaption(EvsaLix.UI.SPResource.Results)
                                        .WithTemplate(ViewsUITemplates.Results)
                                        .ConfigureWorkspace(vm =>
                                            gvm.Content.AddToggle("ResultsToggle", EvsaLix.UI.SPResource.Results, vm.Content, DataIcons.Results, "R"))
                                        .RememberVisibility(key => builder.PersisterSelector.AppSettings.Subscribe(key))
                                        .SynchronizeVisibility();
                            }).ConfigureAwait(false);
                        });
                    }
                );
            }).ConfigureAwait(false);
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            // DisposeAsync dereferences this field without a null check, so PreLoad must run
            // before the loader is disposed with disposing set to true.
            _resultsViewModel = builder.BuildViewModel<ResultsViewModel>();

            return Task.CompletedTask;
        }

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            // When disposing is false, nothing is released.
            if (!disposing)
            {
                return;
            }

            await _resultsViewModel.DisposeAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
