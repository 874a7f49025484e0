using System;
using System.Threading.Tasks;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// The shell's common pages and backstage tabs, created by the first loader that builds into them.
    /// </summary>
    public static class RibbonPageExtensions
    {
        /// <summary>
        /// Caption, sort order and key tip apply only when this call creates the page; later calls
        /// only add to it. Pages sort as Data Source (0), Views (1), Advanced (10).
        /// </summary>
        public static Task BuildWithDataSourcePage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction) =>
            builder.BuildWithPage("DataSource", "Data Source", 0, "D", pageBuildAction);

        public static Task BuildWithAdvancedDataSourcePage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction) =>
            builder.BuildWithPage("AdvancedDataSource", "Advanced", 10, "V", pageBuildAction);

        public static Task BuildWithViewsPage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction) =>
            builder.BuildWithPage("Views", "Views", 1, "W", pageBuildAction);

        /// <summary>
        /// Backstage tabs sort Recent (2) before Options (100). Their caption and order likewise
        /// apply only on creation.
        /// </summary>
        public static Task BuildWithOptionsBackstageTab(this IRibbonUIBuilder builder, Func<IBackstageTabBuilder, Task> tabBuildAction) =>
            builder.BuildWithTab("Options", "Options", 100, tabBuildAction);

        public static Task BuildWithRecentFilesBackstageTab(this IRibbonUIBuilder builder, Func<IBackstageTabBuilder, Task> tabBuildAction) =>
            builder.BuildWithTab("Recent", "Recent", 2, tabBuildAction);

        private static Task BuildWithPage(this IRibbonUIBuilder builder, string name, string caption, int sortOrder, string keyTip, Func<IRibbonPageBuilder, Task> pageBuildAction)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (pageBuildAction == null) throw new ArgumentNullException(nameof(pageBuildAction));
            return builder.BuildPage(name, async pb =>
            {
                // This runs before the caller's build, so the page remembers group visibility
                // before any of its groups are built.
                await pb.IfCreated(b => b.WithCaption(caption).WithSortOrder(sortOrder).WithKeyTip(keyTip).RememberGroupVisibility(builder)).ConfigureAwait(false);
                await pageBuildAction(pb).ConfigureAwait(false);
            });
        }

        private static Task BuildWithTab(this IRibbonUIBuilder builder, string name, string caption, int sortOrder, Func<IBackstageTabBuilder, Task> tabBuildAction)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (tabBuildAction == null) throw new ArgumentNullException(nameof(tabBuildAction));
            return builder.BuildBackstageTab(name, async tb =>
            {
                await tb.IfCreated(b => b.WithCaption(caption).WithSortOrder(sortOrder)).ConfigureAwait(false);
                await tabBuildAction(tb).ConfigureAwait(false);
            });
        }
    }
}
