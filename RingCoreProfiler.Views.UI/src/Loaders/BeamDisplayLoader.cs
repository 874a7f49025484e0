/*
 * Builds a Views ribbon page with two toggle groups, one for the 2D beam display and one for the
 * polar chart. Each group's configuration builds a workspace, and that workspace's configuration
 * adds a toggle bound to its content to the group. Visibility of each workspace is persisted
 * through app settings and kept in sync. PreLoad builds a 2D view model that the loader holds and
 * disposes with itself.
 */
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templates;
using EvsaLix.UI.Views;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using RingCoreProfiler.Views.UI.Templates;
using RingCoreProfiler.Views.UI.ViewModels;
using System;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Docking;
using EvsaLix.UI.Icons;
using System.Threading.Tasks;

namespace RingCoreProfiler.Views.UI.Loaders;

public class BeamDisplayLoader : RibbonUILoader
{
    /// <summary>
    /// Assigned in PreLoad; default! only silences the null warning, so DisposeAsync relies on
    /// PreLoad having run.
    /// </summary>
    private BeamDisplay2DViewModel _2dViewModel = default!;

    public override async Task Load(IRibbonUIBuilder builder)
    {
        await builder.BuildWithViewsPage(async pb =>
        {
            await pb.BuildGroup<DisplayToggleViewModel>("BeamDisplayToggleGroup", gb =>
            {
                // Sort orders 1 and 2 set the relative order of this group and the Charts group.
                gb.WithCaption(SPResource.BeamDisplay)
                    .WithTemplate(ClientUITemplates.DisplayToggle)
                    .WithSortOrder(1)
                    .ConfigureGroup(async group =>
                    {
                        // The workspace is built inside the group's configuration so its toggle
                        // can be added to group.Content once the workspace view model exists.
                        await builder.BuildWorkspace<BeamDisplay2DViewModel>("ProfileWorkspace", b =>
                        {
                            b.WithCaption("2D Beam Display")
                                .WithTemplate(ViewsUITemplates.BeamDisplay2D)
                                .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                                .SynchronizeVisibility()
                                .ConfigureWorkspace(vm =>
                                {
                                    // Added within ConfigureWorkspace because the toggle needs
                                    // vm.Content, available only there.
                                    group.Content.AddToggle(
                                        "2DProfileToggle", 
                                        "2D Beam Display", 
                                        vm.Content, 
                                        DataIcons.BeamDisplay, 
                                        "2D");
                                });
                            // The workspace builder callback does no async work.
                            return Task.CompletedTask;
                        }).ConfigureAwait(false);
                    });
            }).ConfigureAwait(false);

            await pb.BuildGroup<DisplayToggleViewModel>("ChartsToggleGroup", gb =>
            {
                gb.WithCaption("Charts")
                    .WithTemplate(ClientUITemplates.DisplayToggle)
                    .WithSortOrder(2)
                    .ConfigureGroup(async group =>
                    {
                        await builder.BuildWorkspace<PolarDisplayViewModel>("PolarWorkspace", b =>
                        {
                            b.WithCaption("Polar Chart")
                                .WithTemplate(ViewsUITemplates.PolarDisplay)
                                .RememberVisibility(path => builder.PersisterSelector.AppSettings.Subscribe(path))
                                .SynchronizeVisibility()
                                .ConfigureWorkspace(vm =>
                                {
                                    // Same pattern as the 2D toggle, bound to the polar
                                    // workspace's content.
                                    group.Content.AddToggle(
                                        "PolarChartDisplayToggle", 
                                        "Polar Chart", 
                                        vm.Content,
                                        DataIcons.Polar,
                                        "Polar"
                                    );
                                });
                            return Task.CompletedTask;
                        }).ConfigureAwait(false);
                    });
            }).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    public override Task PreLoad(IRibbonUIBuilder builder)
    {
        // Built ahead of Load and kept in a field so DisposeAsync can dispose it.
        _2dViewModel = builder.BuildViewModel<BeamDisplay2DViewModel>();
        return Task.CompletedTask;
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        // On the non-disposing path nothing is released.
        if (!disposing)
        {
            return;
        }

        await _2dViewModel.DisposeAsync();
    }
}
