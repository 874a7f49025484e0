/*
 * An on-demand ribbon loader that adds a "RingCoreSimulatorGroup" group to the BeamMaker page. The
 * group is bound to BeamMakerViewModel and to the BeamMaker XAML template. When its content is
 * configured, it subscribes the persister setup to the "RingCoreSimulator" setting path for as
 * long as that content lives.
 */
using System.Threading.Tasks;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using RingCoreProfiler.Source.BeamMaker.UI.Templates;

namespace Fenreria.Source.BeamMaker.UI
{
    public class RingCoreSimulatorGroupLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithBeamMakerPage((pb) =>
            {
                // Sort order 50 places this group among others on the shared BeamMaker page, not
                // in its own category.
                return pb.BuildGroup<RingCoreProfiler.Source.BeamMaker.UI.ViewModels.BeamMakerViewModel>("RingCoreSimulatorGroup", gb =>
                {
                    gb.WithCaption("Ring-Core Simulator")
                    .WithSortOrder(50)
                    .WithTemplate(BeamMakerUITemplates.BeamMaker)
                    .ConfigureContent((c) =>
                    {
                        // TryDisposeWith ties the settings subscription to the content c, so it
                        // ends when the content is disposed.
                        builder.PersisterSelector.Setup
                        .Subscribe(EvsaLix.Configuration.SettingPath.Create("RingCoreSimulator"))
                        .TryDisposeWith(c);
                    });
                });
            }).ConfigureAwait(false);
        }
    }
}
