using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvsaLix.UI.Docking;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;

namespace EvsaLix.UI.ViewModels.Ribbon
{
    /// <summary>
    /// What the ribbon shell shows: the ribbon, its backstage, the status bar and the docked workspaces. The loaders
    /// fill it through a ribbon UI builder; the shell's XAML draws it.
    /// </summary>
    public class RibbonHostViewModel : ViewModelBase
    {
        public RibbonViewModel Ribbon { get; } = new RibbonViewModel();

        public BackstageViewModel Backstage { get; } = new BackstageViewModel();

        public ObservableCollection<RibbonItemViewModel> StatusItems { get; } = new ObservableCollection<RibbonItemViewModel>();

        public DockViewModel Dock { get; } = new DockViewModel();
    }

    public class RibbonViewModel : ViewModelBase
    {
        public ObservableCollection<RibbonPageViewModel> Pages { get; } = new ObservableCollection<RibbonPageViewModel>();

        public ObservableCollection<RibbonCategoryViewModel> Categories { get; } = new ObservableCollection<RibbonCategoryViewModel>();

        private RibbonPageViewModel _selectedPage;

        public RibbonPageViewModel SelectedPage
        {
            get => _selectedPage;
            set => UpdateProperty(ref _selectedPage, value);
        }

        /// <summary>
        /// The page selected when the ribbon is shown or the selected page goes away.
        /// </summary>
        public RibbonPageViewModel DefaultPage { get; set; }
    }

    /// <summary>
    /// Something of the ribbon that the loaders name, order and caption.
    /// </summary>
    public abstract class RibbonItemViewModel : ViewModelBase
    {
        private string _caption;
        private int _sortOrder;
        private bool _isVisible = true;

        protected RibbonItemViewModel(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public string Caption
        {
            get => _caption;
            set => UpdateProperty(ref _caption, value);
        }

        public int SortOrder
        {
            get => _sortOrder;
            set => UpdateProperty(ref _sortOrder, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public string KeyTip { get; set; }

        public UITemplate Template { get; set; }

        public IconDescriptor Icon { get; set; }
    }

    /// <summary>
    /// An item that shows a view model (a group's or status item's content).
    /// </summary>
    public class RibbonItemViewModel<T> : RibbonItemViewModel where T : class
    {
        public RibbonItemViewModel(string name, RibbonStatusSide side = RibbonStatusSide.Left)
            : base(name)
        {
            Side = side;
        }

        public T Content { get; internal set; }

        public RibbonStatusSide Side { get; }
    }

    public class RibbonGroupViewModel<T> : RibbonItemViewModel<T> where T : class
    {
        public RibbonGroupViewModel(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Whether the user may hide or show the group himself (remembered with the page's groups).
        /// </summary>
        public bool AllowPreferredVisibility { get; set; } = true;
    }

    public class RibbonPageViewModel : RibbonItemViewModel
    {
        private readonly RibbonViewModel _ribbon;

        public RibbonPageViewModel(string name, RibbonViewModel ribbon)
            : base(name)
        {
            _ribbon = ribbon;
        }

        public ObservableCollection<RibbonItemViewModel> Groups { get; } = new ObservableCollection<RibbonItemViewModel>();

        /// <summary>
        /// The page is hidden while none of its groups is visible.
        /// </summary>
        public bool HideIfNoGroupsAreVisible { get; set; }

        public bool HasVisibleGroups => Groups.Any(g => g.IsVisible);

        public void MakeDefault() => _ribbon.DefaultPage = this;

        public void SelectPage() => _ribbon.SelectedPage = this;
    }

    public class RibbonCategoryViewModel : RibbonItemViewModel
    {
        public RibbonCategoryViewModel(string name)
            : base(name)
        {
        }

        public string Color { get; set; }

        public string Foreground { get; set; }

        public ObservableCollection<RibbonPageViewModel> Pages { get; } = new ObservableCollection<RibbonPageViewModel>();
    }

    /// <summary>
    /// A tab of the backstage.
    /// </summary>
    public interface ITabItem
    {
        string Name { get; }

        void SelectTab();
    }

    public class BackstageViewModel : ViewModelBase
    {
        private bool _isOpen;
        private object _selectedItem;

        public ObservableCollection<RibbonItemViewModel> Items { get; } = new ObservableCollection<RibbonItemViewModel>();

        public bool IsOpen
        {
            get => _isOpen;
            set => UpdateProperty(ref _isOpen, value);
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set => UpdateProperty(ref _selectedItem, value);
        }
    }

    public class BackstageTabViewModel : RibbonItemViewModel, ITabItem
    {
        private readonly BackstageViewModel _backstage;

        public BackstageTabViewModel(string name, BackstageViewModel backstage)
            : base(name)
        {
            _backstage = backstage;
        }

        public ObservableCollection<RibbonItemViewModel> Groups { get; } = new ObservableCollection<RibbonItemViewModel>();

        public void SelectTab() => _backstage.SelectedItem = this;
    }

    public class BackstageButtonViewModel : RibbonItemViewModel
    {
        public BackstageButtonViewModel(string name)
            : base(name)
        {
        }

        public ICommand Command { get; set; }
    }

    /// <summary>
    /// A workspace of the shell's window: a display (its content) under its caption, shown or hidden.
    /// </summary>
    public class WorkspaceViewModel<T> : RibbonItemViewModel<T> where T : class
    {
        public WorkspaceViewModel(string name)
            : base(name)
        {
        }
    }

    /// <summary>
    /// The docked workspaces (the displays that a toggle shows or hides) and the layout they stand in.
    /// </summary>
    public class DockViewModel : ViewModelBase
    {
        public ObservableCollection<RibbonItemViewModel> Workspaces { get; } = new ObservableCollection<RibbonItemViewModel>();

        /// <summary>
        /// Checks a saved layout before it is restored, and gives the layout to start from.
        /// </summary>
        public IDockLayoutScrubber LayoutScrubber { get; set; }
    }
}
