/*
 * Adds an always-visible exposure, gain and black level group whose caption follows which of those
 * controls the view model shows. A reactive subscription rebuilds the caption whenever any of the
 * three Hide flags changes, and it is disposed together with the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Quabevel.UI
{
    public class QuabevelEGBLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                return pageBuilder.BuildGroup<EGBViewModel>("EGBGroup", groupBuilder =>
                {
                    groupBuilder.ConfigureGroup(v =>
                    {
                        // WhenAny passes the flags in the order black level, gain, exposure. The
                        // labels are still added in the order Exposure, Gain, BlackLevel and
                        // joined with " | ". For example, HideGain true with the others false
                        // gives "Exposure | BlackLevel". When all three are hidden, the caption is
                        // an empty string.
                        v.Content.WhenAny(x => x.HideBlackLevel, x => x.HideGain, x => x.HideExposure,
                                (bl, g, e) =>
                                {
                                    List<string> labels = new List<string>();
                                    if (!e.Value)
                                    {
                                        labels.Add(SPResource.Exposure);
                                    }

                                    if (!g.Value)
                                    {
                                        labels.Add(SPResource.Gain);
                                    }

                                    if (!bl.Value)
                                    {
                                        labels.Add(SPResource.BlackLevel);
                                    }

                                    return String.Join(" | ", labels);
                                })
                                .Subscribe(c => { groupBuilder.WithCaption(c); })
                            .DisposeWith(v.Content);

                        v.IsVisible = true;
                       
                    }).WithSortOrder(4).WithTemplate(ClientProfilingUITemplates.EGB);
                });
            }).ConfigureAwait(false);
        }
    }
}
