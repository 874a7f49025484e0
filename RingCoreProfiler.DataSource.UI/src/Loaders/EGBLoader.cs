/*
 * Adds an on-demand EGB group to the data source ribbon page. Its caption lists whichever of the
 * exposure, gain and black-level controls are currently shown, and its visibility is read from and
 * written to settings. Both subscriptions are tied to the lifetime of the group content.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI.Loaders {
    public class EGBLoader : OnDemandRibbonUILoader {
        public override async Task Load(IRibbonUIBuilder builder) {
            await builder.BuildWithDataSourcePage(pageBuilder => pageBuilder.BuildGroup<EGBViewModel>("EGBGroup", groupBuilder => {
                    groupBuilder.ConfigureGroup(v => {
                            // WhenAny emits once on subscription and again whenever any of the
                            // three flags changes. With only HideGain set, the caption becomes
                            // "Exposure | BlackLevel"; with all three hidden, it is an empty
                            // string.
                            v.Content.WhenAny(x => x.HideBlackLevel, x => x.HideGain, x => x.HideExposure, (bl, g, e) => {
                                var labels = new List<string>();
                                if (!e.Value) {
                                    labels.Add(SPResource.Exposure);
                                }

                                if (!g.Value) {
                                    labels.Add(SPResource.Gain);
                                }

                                if (!bl.Value) {
                                    labels.Add(SPResource.BlackLevel);
                                }

                                return string.Join(" | ", labels);
                            }).Subscribe(c => {
                                    groupBuilder.WithCaption(c);
                            }).DisposeWith(v.Content);

                            // The group is visible by default; the persisted "Visible" value under
                            // Ribbon/<group name> is then read and written through the getter and
                            // setter delegates.
                            v.IsVisible = true;

                            builder.PersisterSelector.DataSource
                                .Subscribe(SettingPath.Create(new[] { "Ribbon", v.Name }), "Visible", () => v.IsVisible, visible => {
                                    v.IsVisible = visible;
                                }, true).DisposeWith(v.Content);
                        }).WithSortOrder(100)
                        .WithTemplate(ClientProfilingUITemplates.EGB);
                }))
                .ConfigureAwait(false);
        }
    }
}
