using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// A part's contribution to the ribbon shell. The shell creates every loader of the shell assemblies, calls all
    /// their PreLoads, then all their Loads (RibbonLoaders), and disposes them when it closes.
    /// </summary>
    public abstract class RibbonUILoader : AsyncDisposableBase
    {
        /// <summary>
        /// Runs before any loader's Load: registers what the others may need (tool tips, view models built early).
        /// </summary>
        public virtual Task PreLoad(IRibbonUIBuilder builder) => Task.CompletedTask;

        public abstract Task Load(IRibbonUIBuilder builder);
    }

    /// <summary>
    /// A loader of a data source's screens: the shell loads it when that data source is connected, and takes away
    /// what it built when the source goes.
    /// </summary>
    public abstract class OnDemandRibbonUILoader : RibbonUILoader
    {
    }

    /// <summary>
    /// The data sources as the shell's on-demand loaders follow them: each value, as a source connects, tells which
    /// loaders that source takes (null when none is connected).
    /// </summary>
    public interface IOnDemandLoaderTrigger
    {
        IObservable<Func<OnDemandRibbonUILoader, bool>> SourceConnected { get; }
    }

    /// <summary>
    /// The shell's pass over its loaders: at start every loader but the on-demand ones (all PreLoads, then all Loads);
    /// as a data source connects, the on-demand loaders that it takes, after what the last source's built is taken away.
    /// </summary>
    public sealed class RibbonLoaders
    {
        private readonly IReadOnlyList<RibbonUILoader> _loaders;
        private readonly RibbonUIBuilder _builder;
        private readonly Stack<Action> _built = new Stack<Action>();

        public RibbonLoaders(IReadOnlyList<RibbonUILoader> loaders, RibbonUIBuilder builder)
        {
            _loaders = loaders;
            _builder = builder;
        }

        public Task LoadAsync() => LoadAsync(_loaders.Where(l => !(l is OnDemandRibbonUILoader)).ToList());

        public async Task ConnectAsync(Func<OnDemandRibbonUILoader, bool> takes)
        {
            while (_built.Count > 0)
            {
                _built.Pop()();
            }

            if (takes == null)
            {
                return;
            }

            _builder.Removals = _built;
            try
            {
                await LoadAsync(_loaders.OfType<OnDemandRibbonUILoader>().Where(takes).ToList()).ConfigureAwait(true);
            }
            finally
            {
                _builder.Removals = null;
            }
        }

        private async Task LoadAsync(IReadOnlyList<RibbonUILoader> loaders)
        {
            foreach (var loader in loaders)
            {
                await loader.PreLoad(_builder).ConfigureAwait(true);
            }

            foreach (var loader in loaders)
            {
                await loader.Load(_builder).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Builds the ribbon shell's content: pages and their groups, categories, backstage tabs and buttons, status items
    /// and workspaces, each named once (building a name again reaches what was built), with the view models resolved
    /// from the program's composition graph.
    /// </summary>
    public interface IRibbonUIBuilder
    {
        IPersisterSelector PersisterSelector { get; }

        T BuildViewModel<T>() where T : class;

        Task BuildPage(string name, Func<IRibbonPageBuilder, Task> buildAction);

        Task BuildCustomCategory(string name, Func<IRibbonCategoryBuilder, Task> buildAction);

        Task BuildBackstageTab(string name, Func<IBackstageTabBuilder, Task> buildAction);

        Task BuildBackstageButtonItem(string name, Action<IBackstageButtonBuilder> buildAction);

        Task BuildStatusItem<T>(string name, RibbonStatusSide side, Action<IRibbonItemBuilder<T>> buildAction) where T : class;

        Task BuildStatusItem<T>(string name, RibbonStatusSide side, T content, Action<IRibbonItemBuilder<T>> buildAction) where T : class;

        /// <summary>
        /// A workspace of the window that shows a view model (a display).
        /// </summary>
        Task BuildWorkspace<T>(string name, Action<IWorkspaceBuilder<T>> buildAction) where T : class;

        Task BuildWorkspace<T>(string name, Func<IWorkspaceBuilder<T>, Task> buildAction) where T : class;

        void AddAccelerator(Accelerator accelerator);

        /// <summary>
        /// A handler of what is dropped on the window, resolved from the composition graph.
        /// </summary>
        void AddDropHandler<T>() where T : class;

        void AddToolTipBuilder(IToolTipBuilder toolTipBuilder);

        /// <summary>
        /// Opens and closes the backstage as the values say.
        /// </summary>
        void TriggerBackstageVisibility(IObservable<bool> visible);
    }

    /// <summary>
    /// What the builders of named items share: caption, order, key tip. IfCreated runs only when this build created
    /// the item, so the first loader to build a page or category sets it up and later ones add to it.
    /// </summary>
    public interface IRibbonItemBuilderBase<out TBuilder>
    {
        TBuilder WithCaption(string caption);

        TBuilder WithSortOrder(int sortOrder);

        TBuilder WithKeyTip(string keyTip);

        Task IfCreated(Action<TBuilder> buildAction);

        Task IfCreated(Func<TBuilder, Task> buildAction);
    }

    /// <summary>
    /// What holds groups: a ribbon page or a backstage tab.
    /// </summary>
    public interface IRibbonGroupHostBuilder
    {
        Task BuildGroup<T>(string name, Action<IRibbonGroupBuilder<T>> buildAction) where T : class;

        Task BuildGroup<T>(string name, T content, Action<IRibbonGroupBuilder<T>> buildAction) where T : class;
    }

    public interface IRibbonPageBuilder : IRibbonItemBuilderBase<IRibbonPageBuilder>, IRibbonGroupHostBuilder
    {
        IRibbonPageBuilder Configure(Action<ViewModels.Ribbon.RibbonPageViewModel> configure);

        /// <summary>
        /// The visibility that the user gives the page's groups is kept in the program's settings.
        /// </summary>
        IRibbonPageBuilder RememberGroupVisibility(IRibbonUIBuilder builder);
    }

    public interface IBackstageTabBuilder : IRibbonItemBuilderBase<IBackstageTabBuilder>, IRibbonGroupHostBuilder
    {
    }

    public interface IRibbonCategoryBuilder : IRibbonItemBuilderBase<IRibbonCategoryBuilder>
    {
        IRibbonCategoryBuilder WithColor(string color);

        IRibbonCategoryBuilder WithForeground(string color);

        Task BuildPage(string name, Func<IRibbonPageBuilder, Task> buildAction);
    }

    public interface IBackstageButtonBuilder : IRibbonItemBuilderBase<IBackstageButtonBuilder>
    {
        IBackstageButtonBuilder WithCommand(System.Windows.Input.ICommand command);

        IBackstageButtonBuilder WithVector(IconDescriptor icon);
    }

    /// <summary>
    /// Builds an item that shows a view model (a status item); the content is configured once it is resolved.
    /// </summary>
    public interface IRibbonItemBuilder<T> where T : class
    {
        IRibbonItemBuilder<T> WithSortOrder(int sortOrder);

        IRibbonItemBuilder<T> WithTemplate(Templating.UITemplate template);

        IRibbonItemBuilder<T> ConfigureContent(Action<T> configure);
    }

    public interface IWorkspaceBuilder<T> where T : class
    {
        IWorkspaceBuilder<T> WithCaption(string caption);

        IWorkspaceBuilder<T> WithTemplate(Templating.UITemplate template);

        /// <summary>
        /// Whether the workspace is shown is kept in the program's settings, under a path that the function subscribes
        /// (the settings that keep it).
        /// </summary>
        IWorkspaceBuilder<T> RememberVisibility(Func<SettingPath, IDisposable> subscribe);

        /// <summary>
        /// The workspace is shown while its content is, and the other way round (content that knows whether it is
        /// visible).
        /// </summary>
        IWorkspaceBuilder<T> SynchronizeVisibility();

        /// <summary>
        /// Configures the workspace once its content is resolved.
        /// </summary>
        IWorkspaceBuilder<T> ConfigureWorkspace(Action<ViewModels.Ribbon.WorkspaceViewModel<T>> configure);
    }

    public interface IRibbonGroupBuilder<T> where T : class
    {
        IRibbonGroupBuilder<T> WithCaption(string caption);

        IRibbonGroupBuilder<T> WithSortOrder(int sortOrder);

        IRibbonGroupBuilder<T> WithTemplate(Templating.UITemplate template);

        IRibbonGroupBuilder<T> ConfigureContent(Action<T> configure);

        IRibbonGroupBuilder<T> ConfigureGroup(Action<ViewModels.Ribbon.RibbonGroupViewModel<T>> configure);

        /// <summary>
        /// The group is shown and hidden as the values say, while the group lives.
        /// </summary>
        IRibbonGroupBuilder<T> TriggerVisibility(IObservable<bool> visible);

        /// <summary>
        /// Each value closes the backstage.
        /// </summary>
        IRibbonGroupBuilder<T> TriggerHideBackstage(IObservable<System.Reactive.Unit> hide);
    }
}
