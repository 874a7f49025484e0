/*
 * Adds a Temperature group with sort order 2 to the advanced data source page. It uses the
 * Temperature XAML template and ties the group's visibility and allowed-visibility preference to
 * its TemperatureViewModel content.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Views;
using BeamWatch.Source.Quabevel.UI.Templates;
using BeamWatch.Source.Quabevel.UI.ViewModels;

namespace BeamWatch.Source.Quabevel.UI
{
    public class TemperatureLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithAdvancedDataSourcePage(pb => pb.BuildGroup<TemperatureViewModel>("TemperatureGroup", gb => gb.WithSortOrder(2).WithCaption("Temperature").WithTemplate(QuabevelCameraUITemplates.Temperature).SynchronizeAllowedVisibilityPreferenceWithContent().SynchronizeVisibilityWithContent())).ConfigureAwait(false);
        }
    }
}
