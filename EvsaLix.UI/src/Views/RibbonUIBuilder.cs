using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Docking;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.ViewModels.Ribbon;
using ReactiveUI;

namespace EvsaLix.UI.Views
{
    /// <summary>
    /// Fills a ribbon host's model. Items are kept in the order of their sort order (items of one order in the order
    /// of building); a name built again reaches the item built first.
    /// </summary>
    public class RibbonUIBuilder : IRibbonUIBuilder
    {
        private readonly RibbonHostViewModel _host;
        private readonly Func<Type, object> _resolve;

        public RibbonUIBuilder(RibbonHostViewModel host, Func<Type, object> resolve, IPersisterSelector persisterSelector)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _resolve = resolve ?? throw new ArgumentNullException(nameof(resolve));
            // May be null, in which case no visibility is remembered.
            PersisterSelector = persisterSelector;
        }

        public IPersisterSelector PersisterSelector { get; }

        public List<Accelerator> Accelerators { get; } = new List<Accelerator>();

        public List<Type> DropHandlerTypes { get; } = new List<Type>();

        public List<IToolTipBuilder> ToolTipBuilders { get; } = new List<IToolTipBuilder>();

        /// <summary>
        /// While set, what takes each item built away again (the items that a data source's loaders build).
        /// </summary>
        public Stack<Action> Removals { get; set; }

        /// <summary>
        /// The resolver's result is cast, so an object that is not a T throws InvalidCastException.
        /// </summary>
        public T BuildViewModel<T>() where T : class => (T)_resolve(typeof(T));

        public Task BuildPage(string name, Func<IRibbonPageBuilder, Task> buildAction) =>
            BuildPage(_host.Ribbon.Pages, name, buildAction);

        public async Task BuildCustomCategory(string name, Func<IRibbonCategoryBuilder, Task> buildAction)
        {
            // An item is placed only after its build action, so a sort order set while building
            // decides its position. An item found by name is neither moved nor added again.
            var created = GetOrCreate(_host.Ribbon.Categories, name, () => new RibbonCategoryViewModel(name), out var category);
            await buildAction(new CategoryBuilder(this, category, created)).ConfigureAwait(false);
            Place(_host.Ribbon.Categories, category, created);
        }

        public async Task BuildBackstageTab(string name, Func<IBackstageTabBuilder, Task> buildAction)
        {
            var created = GetOrCreate(_host.Backstage.Items, name, () => new BackstageTabViewModel(name, _host.Backstage), out var tab);
            // A backstage item of this name that is not a tab makes the cast throw, because tabs
            // and buttons share one set of names.
            await buildAction(new TabBuilder(this, (BackstageTabViewModel)tab, created)).ConfigureAwait(false);
            Place(_host.Backstage.Items, tab, created);
        }

        public Task BuildBackstageButtonItem(string name, Action<IBackstageButtonBuilder> buildAction)
        {
            var created = GetOrCreate(_host.Backstage.Items, name, () => new BackstageButtonViewModel(name), out var button);
            buildAction(new ButtonBuilder((BackstageButtonViewModel)button, created));
            Place(_host.Backstage.Items, button, created);
            return Task.CompletedTask;
        }

        public Task BuildStatusItem<T>(string name, RibbonStatusSide side, Action<IRibbonItemBuilder<T>> buildAction) where T : class =>
            BuildStatusItem(name, side, null, buildAction);

        public Task BuildStatusItem<T>(string name, RibbonStatusSide side, T content, Action<IRibbonItemBuilder<T>> buildAction) where T : class
        {
            var created = GetOrCreate(_host.StatusItems, name, () => new RibbonItemViewModel<T>(name, side), out var item);
            var itemBuilder = new ContentBuilder<T>(this, (RibbonItemViewModel<T>)item);
            // With no build action, the content is still resolved and the item placed.
            buildAction?.Invoke(itemBuilder);
            itemBuilder.Complete(content);
            Place(_host.StatusItems, item, created);
            return Task.CompletedTask;
        }

        public Task BuildWorkspace<T>(string name, Action<IWorkspaceBuilder<T>> buildAction) where T : class =>
            BuildWorkspace<T>(name, b =>
            {
                buildAction(b);
                return Task.CompletedTask;
            });

        public async Task BuildWorkspace<T>(string name, Func<IWorkspaceBuilder<T>, Task> buildAction) where T : class
        {
            var created = GetOrCreate(_host.Dock.Workspaces, name, () => new WorkspaceViewModel<T>(name), out var workspace);
            var workspaceBuilder = new WorkspaceBuilder<T>(this, (WorkspaceViewModel<T>)workspace);
            await buildAction(workspaceBuilder).ConfigureAwait(false);
            // The caller gives no content here, so Complete resolves it unless it is already set.
            workspaceBuilder.Complete(null);
            Place(_host.Dock.Workspaces, workspace, created);
        }

        public void AddAccelerator(Accelerator accelerator) => Accelerators.Add(accelerator ?? throw new ArgumentNullException(nameof(accelerator)));

        public void AddDropHandler<T>() where T : class => DropHandlerTypes.Add(typeof(T));

        public void AddToolTipBuilder(IToolTipBuilder toolTipBuilder) => ToolTipBuilders.Add(toolTipBuilder);

        /// <summary>
        /// The subscription lasts as long as the host.
        /// </summary>
        public void TriggerBackstageVisibility(IObservable<bool> visible) =>
            _host.AddDisposable(visible.Subscribe(v => _host.Backstage.IsOpen = v));

        internal async Task BuildPage(ObservableCollection<RibbonPageViewModel> pages, string name, Func<IRibbonPageBuilder, Task> buildAction)
        {
            var created = GetOrCreate(pages, name, () => new RibbonPageViewModel(name, _host.Ribbon), out var page);
            await buildAction(new PageBuilder(this, page, created)).ConfigureAwait(false);
            Place(pages, page, created);
        }

        internal Task BuildGroup<T>(ObservableCollection<RibbonItemViewModel> groups, string name, T content, Action<IRibbonGroupBuilder<T>> buildAction, Action<RibbonItemViewModel> onCreated)
            where T : class
        {
            var created = GetOrCreate(groups, name, () => new RibbonGroupViewModel<T>(name), out var group);
            var groupBuilder = new GroupBuilder<T>(this, (RibbonGroupViewModel<T>)group);
            buildAction?.Invoke(groupBuilder);
            // Runs only for a new group, after its build action, so settings made while building,
            // such as allowing preferred visibility, are seen.
            if (created)
            {
                onCreated?.Invoke(group);
            }

            // Completed before placing, so the content exists when the group appears.
            groupBuilder.Complete(content);
            Place(groups, group, created);
            return Task.CompletedTask;
        }

        internal void HideBackstage() => _host.Backstage.IsOpen = false;

        private static bool GetOrCreate<TItem>(ObservableCollection<TItem> items, string name, Func<TItem> create, out TItem item)
            where TItem : RibbonItemViewModel
        {
            // Names compare ordinal and case-sensitive, and the first match wins.
            item = items.FirstOrDefault(i => i.Name == name);
            if (item != null)
            {
                return false;
            }

            item = create();
            return true;
        }

        private void Place<TItem>(ObservableCollection<TItem> items, TItem item, bool created) where TItem : RibbonItemViewModel
        {
            if (!created)
            {
                return;
            }

            var index = 0;
            // Inserts after every item of equal or lower order. With orders 0, 1, 10, a new 1 goes
            // to index 2, after the existing 1.
            while (index < items.Count && items[index].SortOrder <= item.SortOrder)
            {
                index++;
            }

            items.Insert(index, item);
            // Removals are pushed only for new items and popped last-first. Each one removes its
            // item and disposes it.
            Removals?.Push(() =>
            {
                items.Remove(item);
                item.Dispose();
            });
        }

        private abstract class ItemBuilder<TBuilder, TItem> : IRibbonItemBuilderBase<TBuilder>
            where TItem : RibbonItemViewModel
            where TBuilder : class
        {
            protected ItemBuilder(TItem item, bool created)
            {
                Item = item;
                Created = created;
            }

            protected TItem Item { get; }

            protected bool Created { get; }

            /// <summary>
            /// Null if a derived builder does not implement TBuilder; every builder here does.
            /// </summary>
            private TBuilder This => this as TBuilder;

            public TBuilder WithCaption(string caption)
            {
                Item.Caption = caption;
                return This;
            }

            public TBuilder WithSortOrder(int sortOrder)
            {
                Item.SortOrder = sortOrder;
                return This;
            }

            public TBuilder WithKeyTip(string keyTip)
            {
                Item.KeyTip = keyTip;
                return This;
            }

            /// <summary>
            /// The action runs only if this build created the item. The task returned is already
            /// complete.
            /// </summary>
            public Task IfCreated(Action<TBuilder> buildAction)
            {
                if (Created)
                {
                    buildAction(This);
                }

                return Task.CompletedTask;
            }

            /// <summary>
            /// Skipped for items found by name, so their first settings are not overwritten.
            /// </summary>
            public Task IfCreated(Func<TBuilder, Task> buildAction) => Created ? buildAction(This) : Task.CompletedTask;
        }

        private sealed class PageBuilder : ItemBuilder<IRibbonPageBuilder, RibbonPageViewModel>, IRibbonPageBuilder
        {
            private readonly RibbonUIBuilder _builder;
            private IAppSettings _visibilitySettings;

            public PageBuilder(RibbonUIBuilder builder, RibbonPageViewModel page, bool created)
                : base(page, created)
            {
                _builder = builder;
            }

            public IRibbonPageBuilder Configure(Action<RibbonPageViewModel> configure)
            {
                configure(Item);
                return this;
            }

            public IRibbonPageBuilder RememberGroupVisibility(IRibbonUIBuilder builder)
            {
                // With no persister selector, nothing is stored.
                _visibilitySettings = builder.PersisterSelector?.AppSettings;
                return this;
            }

            public Task BuildGroup<T>(string name, Action<IRibbonGroupBuilder<T>> buildAction) where T : class =>
                BuildGroup(name, null, buildAction);

            public Task BuildGroup<T>(string name, T content, Action<IRibbonGroupBuilder<T>> buildAction) where T : class =>
                _builder.BuildGroup(Item.Groups, name, content, buildAction, group =>
                {
                    // Only new groups that allow preferred visibility have it stored, under
                    // Ribbon/page name/group name with key "Visible".
                    if (_visibilitySettings != null && group is RibbonGroupViewModel<T> g && g.AllowPreferredVisibility)
                    {
                        // Disposed together with the group.
                        group.AddDisposable(_visibilitySettings.Subscribe(SettingPath.Create("Ribbon", Item.Name, name), "Visible", () => group.IsVisible, v => group.IsVisible = v, true));
                    }
                });
        }

        private sealed class TabBuilder : ItemBuilder<IBackstageTabBuilder, BackstageTabViewModel>, IBackstageTabBuilder
        {
            private readonly RibbonUIBuilder _builder;

            public TabBuilder(RibbonUIBuilder builder, BackstageTabViewModel tab, bool created)
                : base(tab, created)
            {
                _builder = builder;
            }

            public Task BuildGroup<T>(string name, Action<IRibbonGroupBuilder<T>> buildAction) where T : class =>
                BuildGroup(name, null, buildAction);

            public Task BuildGroup<T>(string name, T content, Action<IRibbonGroupBuilder<T>> buildAction) where T : class =>
                _builder.BuildGroup(Item.Groups, name, content, buildAction, null);
        }

        private sealed class CategoryBuilder : ItemBuilder<IRibbonCategoryBuilder, RibbonCategoryViewModel>, IRibbonCategoryBuilder
        {
            private readonly RibbonUIBuilder _builder;

            public CategoryBuilder(RibbonUIBuilder builder, RibbonCategoryViewModel category, bool created)
                : base(category, created)
            {
                _builder = builder;
            }

            public IRibbonCategoryBuilder WithColor(string color)
            {
                Item.Color = color;
                return this;
            }

            public IRibbonCategoryBuilder WithForeground(string color)
            {
                Item.Foreground = color;
                return this;
            }

            public Task BuildPage(string name, Func<IRibbonPageBuilder, Task> buildAction) =>
                _builder.BuildPage(Item.Pages, name, buildAction);
        }

        private sealed class ButtonBuilder : ItemBuilder<IBackstageButtonBuilder, BackstageButtonViewModel>, IBackstageButtonBuilder
        {
            public ButtonBuilder(BackstageButtonViewModel button, bool created)
                : base(button, created)
            {
            }

            public IBackstageButtonBuilder WithCommand(ICommand command)
            {
                Item.Command = command;
                return this;
            }

            public IBackstageButtonBuilder WithVector(IconDescriptor icon)
            {
                Item.Icon = icon;
                return this;
            }
        }

        /// <summary>
        /// Collects how an item's content is configured, and applies it once the content is resolved.
        /// </summary>
        private class ContentBuilder<T> : IRibbonItemBuilder<T> where T : class
        {
            private readonly List<Action<T>> _contentActions = new List<Action<T>>();

            public ContentBuilder(RibbonUIBuilder builder, RibbonItemViewModel<T> item)
            {
                Builder = builder;
                Item = item;
            }

            protected RibbonUIBuilder Builder { get; }

            protected RibbonItemViewModel<T> Item { get; }

            public IRibbonItemBuilder<T> WithSortOrder(int sortOrder)
            {
                Item.SortOrder = sortOrder;
                return this;
            }

            public IRibbonItemBuilder<T> WithTemplate(UITemplate template)
            {
                Item.Template = template;
                return this;
            }

            public IRibbonItemBuilder<T> ConfigureContent(Action<T> configure)
            {
                _contentActions.Add(configure);
                return this;
            }

            public virtual void Complete(T content)
            {
                // The content is set once. Building an item again keeps the first content and
                // ignores the new one, but the new content actions still run on it.
                if (Item.Content == null)
                {
                    Item.Content = content ?? Builder.BuildViewModel<T>();
                }

                foreach (var action in _contentActions)
                {
                    action(Item.Content);
                }
            }
        }

        private sealed class WorkspaceBuilder<T> : ContentBuilder<T>, IWorkspaceBuilder<T> where T : class
        {
            private readonly List<Action<WorkspaceViewModel<T>>> _workspaceActions = new List<Action<WorkspaceViewModel<T>>>();
            private Func<SettingPath, IDisposable> _subscribeVisibility;
            private bool _synchronizeVisibility;

            public WorkspaceBuilder(RibbonUIBuilder builder, WorkspaceViewModel<T> workspace)
                : base(builder, workspace)
            {
            }

            private WorkspaceViewModel<T> Workspace => (WorkspaceViewModel<T>)Item;

            public IWorkspaceBuilder<T> WithCaption(string caption)
            {
                Workspace.Caption = caption;
                return this;
            }

            public new IWorkspaceBuilder<T> WithTemplate(UITemplate template)
            {
                base.WithTemplate(template);
                return this;
            }

            public IWorkspaceBuilder<T> RememberVisibility(Func<SettingPath, IDisposable> subscribe)
            {
                _subscribeVisibility = subscribe;
                return this;
            }

            public IWorkspaceBuilder<T> SynchronizeVisibility()
            {
                _synchronizeVisibility = true;
                return this;
            }

            public IWorkspaceBuilder<T> ConfigureWorkspace(Action<WorkspaceViewModel<T>> configure)
            {
                _workspaceActions.Add(configure);
                return this;
            }

            /// <summary>
            /// The content is tied to the workspace's visibility first, so that the visibility restored from the
            /// settings reaches the content too.
            /// </summary>
            public override void Complete(T content)
            {
                base.Complete(content);
                var workspace = Workspace;
                if (_synchronizeVisibility && workspace.Content is IVisibleAware display)
                {
                    // Ties visibility both ways between the workspace and its content.
                    workspace.AddDisposable(display.VisibleChange.Subscribe(v => workspace.IsVisible = v));
                    workspace.AddDisposable(workspace.WhenAnyValue(w => w.IsVisible).Subscribe(v => display.IsVisible = v));
                }

                var settings = Builder.PersisterSelector?.AppSettings;
                if (_subscribeVisibility != null && settings != null)
                {
                    // Stored under Workspaces/workspace name with key IsVisible.
                    var path = SettingPath.Create("Workspaces", workspace.Name);
                    // The caller's subscription gets the same path and lives as long as the
                    // workspace.
                    workspace.AddDisposable(_subscribeVisibility(path));
                    workspace.AddDisposable(settings.Subscribe(path, nameof(workspace.IsVisible), () => workspace.IsVisible, v => workspace.IsVisible = v, true));
                }

                // Workspace actions run last, after the content and visibility are set.
                foreach (var action in _workspaceActions)
                {
                    action(workspace);
                }
            }
        }

        private sealed class GroupBuilder<T> : ContentBuilder<T>, IRibbonGroupBuilder<T> where T : class
        {
            private readonly List<Action<RibbonGroupViewModel<T>>> _groupActions = new List<Action<RibbonGroupViewModel<T>>>();

            public GroupBuilder(RibbonUIBuilder builder, RibbonGroupViewModel<T> group)
                : base(builder, group)
            {
            }

            private RibbonGroupViewModel<T> Group => (RibbonGroupViewModel<T>)Item;

            public IRibbonGroupBuilder<T> WithCaption(string caption)
            {
                Group.Caption = caption;
                return this;
            }

            public new IRibbonGroupBuilder<T> WithSortOrder(int sortOrder)
            {
                base.WithSortOrder(sortOrder);
                return this;
            }

            public new IRibbonGroupBuilder<T> WithTemplate(UITemplate template)
            {
                base.WithTemplate(template);
                return this;
            }

            public new IRibbonGroupBuilder<T> ConfigureContent(Action<T> configure)
            {
                base.ConfigureContent(configure);
                return this;
            }

            public IRibbonGroupBuilder<T> ConfigureGroup(Action<RibbonGroupViewModel<T>> configure)
            {
                _groupActions.Add(configure);
                return this;
            }

            public IRibbonGroupBuilder<T> TriggerVisibility(IObservable<bool> visible)
            {
                // Lasts as long as the group.
                Group.AddDisposable(visible.Subscribe(v => Group.IsVisible = v));
                return this;
            }

            public IRibbonGroupBuilder<T> TriggerHideBackstage(IObservable<Unit> hide)
            {
                // Hides the backstage each time the observable fires, for as long as the group
                // lives.
                Group.AddDisposable(hide.Subscribe(_ => Builder.HideBackstage()));
                return this;
            }

            public override void Complete(T content)
            {
                // Set here so that group actions can see the content. base.Complete then finds it
                // set and only runs the content actions.
                if (Group.Content == null)
                {
                    Group.Content = content ?? Builder.BuildViewModel<T>();
                }

                // Group actions run before the content actions.
                foreach (var action in _groupActions)
                {
                    action(Group);
                }

                base.Complete(content);
            }
        }
    }
}
