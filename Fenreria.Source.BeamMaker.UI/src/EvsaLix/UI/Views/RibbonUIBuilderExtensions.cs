/*
 * Extension methods that nest a ribbon page called "BeamMakerPage" inside a custom "BeamMaker"
 * category. BuildWithBeamMakerPage works through BuildWithBeamMakerCategory. Each level first
 * passes its appearance settings to IfCreated and then runs the caller's callback, so the caller
 * always works inside a category and page that have already been styled.
 */
using EvsaLix.UI.Themes;
using System;
using System.Threading.Tasks;

namespace EvsaLix.UI.Views
{
    public static class RibbonUIBuilderExtensions
    {
        /// <summary>
        /// The awaited chain is category build, then page build, then page styling, then
        /// pageBuildAction. The method completes only after the caller's groups have been added.
        /// </summary>
        public static async Task BuildWithBeamMakerPage(this IRibbonUIBuilder builder,
          Func<IRibbonPageBuilder, Task> pageBuildAction)
        {
            // Both arguments are checked here, before any ribbon work starts, so a null argument
            // builds nothing.
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (pageBuildAction == null)
            {
                throw new ArgumentNullException(nameof(pageBuildAction));
            }

            await builder.BuildWithBeamMakerCategory(cb =>
            {
                return cb.BuildPage("BeamMakerPage", async pageBuilder =>
                {
                    // The caption, sort order and key tip are declared in the IfCreated callback.
                    // The caller's action on the next line runs whatever IfCreated does.
                    await pageBuilder.IfCreated(b => b
                        .WithCaption("Settings")
                        .WithSortOrder(1)
                        .WithKeyTip("BM")
                        .Configure(page =>
                        {
                            // With this flag set, the page hides itself when every group on it is
                            // hidden.
                            page.HideIfNoGroupsAreVisible = true;
                        })
                        .RememberGroupVisibility(builder))
                        .ConfigureAwait(false);
                    await pageBuildAction(pageBuilder).ConfigureAwait(false);
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the same builder it was given, so calls can be chained after the await.
        /// </summary>
        public static async Task<IRibbonUIBuilder> BuildWithBeamMakerCategory(
 this IRibbonUIBuilder builder,
 Func<IRibbonCategoryBuilder, Task> categoryBuilder
)
        {
            if (builder is null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (categoryBuilder is null)
            {
                throw new ArgumentNullException(nameof(categoryBuilder));
            }

            await builder.BuildCustomCategory("BeamMaker", async cb =>
            {
                // The category styling goes through IfCreated. It is awaited before the caller's
                // callback, so the color and caption are declared first.
                await cb.IfCreated(ctb =>
                {
                    ctb
                        .WithCaption("Beam Maker")
                        .WithSortOrder(1000)
                        .WithColor("#FFD600")
                        .WithForeground(ThemeColors.LightForegroundColor);
                }).ConfigureAwait(false);

                // The caller's callback always runs after the IfCreated call, whatever that call
                // decided.
                await categoryBuilder(cb).ConfigureAwait(false);
            }
            ).ConfigureAwait(false);

            return builder;
        }
    }
}
