/*
 * Adds the exposure/gain/black-level group to the data-source ribbon page, with a caption that
 * follows which controls are visible. Gain is hidden first. A reactive subscription then rebuilds
 * the caption from the three Hide flags whenever any of them changes, and it is disposed together
 * with the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Vimba.UI
{
    public class VimbaEGBLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
                pageBuilder.BuildGroup<EGBViewModel>("EGBGroup", groupBuilder =>
                    groupBuilder.ConfigureGroup(v => {
                        v.Content.HideGain = true;

                        // Headers are always ordered Exposure, Gain, Black Level, regardless of
                        // the lambda's argument order. With exposure and black level shown, the
                        // caption is those two resource strings joined by " | ". With all three
                        // hidden, it is an empty string.
                        v.Content.WhenAny(x => x.HideBlackLevel, x => x.HideGain, x => x.HideExposure,
                                (bl, g, e) => {
                                    var headers = new List<string>();
                                    if (e.Value == false) {
                                        headers.Add(SPResource.Exposure);
                                    }

                                    if (g.Value == false) {
                                        headers.Add(SPResource.Gain);
                                    }

                                    if (bl.Value == false) {
                                        headers.Add(SPResource.BlackLevel);
                                    }

                                    return string.Join(" | ", headers);
                                })
                            .Subscribe(c => groupBuilder.WithCaption(c)).DisposeWith(v.Content);

                        v.IsVisible = true;
                    }).WithSortOrder(100).WithTemplate(ClientProfilingUITemplates.EGB))).ConfigureAwait(false);
        }
    }
}
