/*
 * Backs a dockable results window that shows result groups in an Infragistics XamDataGrid bound to
 * the Groups of a ResultsWindowManager, which the constructor builds and publishes on the
 * application trunk. Change routers bring privilege, partition list and name, and display-option
 * events from other objects into handlers, and those handlers marshal UI work onto the dispatcher.
 * Results go online or offline as the window shows or hides and as group records expand or
 * collapse. A statistic column stays visible only while some visible, online result carries that
 * statistic. Cell context menus are rebuilt on each right click and offer display options,
 * charting, statistics toggles and pass/fail limit editors. Window state is saved and restored
 * through IPersistent, and a one-slot semaphore serializes partition changes.
 */
namespace Fenreria.Result.UI
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Threading;
  using EvsaLix.Application;
  using EvsaLix.Configuration;
  using EvsaLix.Extensions;
  using Dev = DevComponents.WpfRibbon;
  using Infragistics.DragDrop;
  using Infragistics.Windows.DataPresenter;
  using Infragistics.Windows.DataPresenter.Events;
  using Fenreria.Controls;
  using Fenreria.Interfaces;
  using Fenreria.Interfaces.Applications;
  using Fenreria.Interfaces.Charts;
  using Fenreria.Interfaces.Events;
  using Fenreria.Interfaces.ResultEngine;
  using Fenreria.Result.UI.Properties;
  using Fenreria.Result.UI.Routers;
  using Fenreria.Shared;
  using Fenreria.Shared.UI;
  using Fenreria.TreePattern.Interfaces;

  /// <summary>
  /// Interaction logic for ResultsWindow.xaml
  /// </summary>
  public partial class ResultsWindow : DevComponents.WpfDock.DockWindow, IPersistent
  {
    /// <summary>
    /// Looked up from the trunk in the constructor and used only to add charts; the as cast leaves
    /// it null if the trunk returns another type.
    /// </summary>
    private IManageCharts _chartManager;
    /// <summary>
    /// Result of the row last right-clicked or active on a key press; the menu builders and the
    /// pass/fail grid read it, so it must be set before they run.
    /// </summary>
    private ResultUI _currentResult;
    /// <summary>
    /// Shared context menu; CreateResultContextMenus clears and refills it on each cell right-click
    /// rather than building a new one.
    /// </summary>
    private ContextMenu _popupMenu;
    /// <summary>
    /// Sole child of the pass/fail submenu; its Header is replaced with a freshly built grid each
    /// time the submenu opens, and the focus handler checks whether keyboard focus is inside it.
    /// </summary>
    private MenuItem _gridMenuItem;
    /// <summary>
    /// Select-all item of the most recently built statistics menu; updateSelectAllMenuItem and the
    /// statistic check handler update this item only.
    /// </summary>
    private MenuItem _selectAllMenuItem;

    /// <summary>
    /// Window-wide display options; each change is copied by the router handlers onto every
    /// result's own options.
    /// </summary>
    private IResultDisplayOptions _windowDisplayOptions;
    /// <summary>
    /// Routes change events of _windowDisplayOptions to the five handlers wired in the constructor.
    /// </summary>
    private ResultDisplayOptionsChangeRouter _windowDisplayOptionsRouter;

    /// <summary>
    /// Owns the result groups and results shown in the grid and performs online/offline, partition
    /// and state work.
    /// </summary>
    private ResultsWindowManager _resultWindowManager;
    /// <summary>
    /// Receives partition list and name changes from _resultWindowManager.
    /// </summary>
    private Routers.ResultWindowManagerChangeRouter _resultManagerChangeRouter;

    /// <summary>
    /// Exposes the manager this window created; the same instance is also registered on the trunk.
    /// </summary>
    public ResultsWindowManager ResultWindowManager
    {
      get
      {
        return _resultWindowManager;
      }
    }

    /// <summary>
    /// Read once at construction; partition controls are hidden unless this is Computation, and the
    /// chart menu item is left out for Profiler.
    /// </summary>
    private ApplicationTypes _appType;

    /// <summary>
    /// Carries the main application's privilege changes to
    /// _privChangeRouter_ProtectUserInterfaceChange.
    /// </summary>
    private BeamGageRouter _privChangeRouter = new BeamGageRouter("ResultsWindow");
    /// <summary>
    /// One slot, so only one ChangePartition runs at a time, whether it was started from a
    /// partition button or from the drop-down itself.
    /// </summary>
    private readonly SemaphoreSlim _partitionChangeLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// True while the application protects its UI; it blocks cell context menus and keeps the
    /// partition drop-down and display options button disabled.
    /// </summary>
    private bool _userProtected = false;

    public ResultsWindow(ISupportInterfaceX beamGageTrunk, ISupportGetInterfaceX resultEngine, IResultTranslator translator)
    {
      // Must run first, since the named XAML elements used below (xamDataGrid, _dropDownPartition,
      // _textBlockPartition) are created here.
      this.InitializeComponent();

      this.Name = "COMPUTATION_UI_Main";

      // Subscribed before AddCallback and EventRefresh, so anything the refresh raises through the
      // router already reaches the handler.
      this._privChangeRouter.ProtectUserInterfaceChange += new Void_Object(this._privChangeRouter_ProtectUserInterfaceChange);

      // Without the main application object no privilege events can be received, so construction
      // fails rather than leaving the window unregistered.
      ISupportServerChange bgServer = beamGageTrunk.GetInterfaceX(nameof(ApplicationInterfaces.MAIN_APPLICATION)) as ISupportServerChange;
      if (bgServer == null)
      {
        throw new InvalidOperationException("ResultsWindow is unable to find the BeamGage object");
      }

      if (!bgServer.AddCallback(this._privChangeRouter))
      {
        throw new InvalidOperationException("ResultsWindow is unable to register for privilege change events");
      }

      // Runs after registration so that the router's handler sees whatever the server raises for
      // its current state.
      bgServer.EventRefresh(this._privChangeRouter);

      this._chartManager = beamGageTrunk.GetInterfaceX(ChartsInterfaces.CHART_MANAGER.ToString()) as IManageCharts;

      // The manager is built from the engine, translator and trunk and then published under
      // RESULT_WINDOW_MANAGER for other components to fetch.
      this._resultWindowManager = new ResultsWindowManager(resultEngine, translator, beamGageTrunk);
      beamGageTrunk.AddInterfaceX(BeamGageInterfaces.RESULT_WINDOW_MANAGER.ToString(), this._resultWindowManager);

      this._resultManagerChangeRouter = new ResultWindowManagerChangeRouter();
      // Partition handlers are attached before AddCallback and EventRefresh for the same reason as
      // the privilege router above.
      this._resultManagerChangeRouter.PartitionListChanged += this._resultManagerChangeRouter_PartitionListChanged;
      this._resultManagerChangeRouter.PartitionNameChanged += this._resultManagerChangeRouter_PartitionNameChanged;
      if (!this._resultWindowManager.AddCallback(this._resultManagerChangeRouter))
      {
        throw new InvalidOperationException("ResultsWindow failed to add a callback to the ResultWindowManager");
      }

      this._resultWindowManager.EventRefresh(this._resultManagerChangeRouter);

      // Only the groups present now are wired; child visibility changes re-expand the group's
      // record and recompute all statistic columns, while statistic add/remove recompute that
      // statistic's column.
      foreach (ResultGroupUI group in this._resultWindowManager.Groups)
      {
        group.ChildVisibilityChanged += ChildVisibilityChanged;
        group.statisticAdded += UpdateStatColumnVisibility;
        group.statisticRemoved += UpdateStatColumnVisibility;
      }

      // The grid binds directly to the manager's group collection, so group records are top-level
      // and results appear as their children.
      this.xamDataGrid.DataSource = this._resultWindowManager.Groups;

      // A class handler fires for every CellValuePresenter of any grid, not only this one, and the
      // handler filters by the record's data item.
      EventManager.RegisterClassHandler(typeof(CellValuePresenter), ContextMenuOpeningEvent, new ContextMenuEventHandler(OnCellContextMenuOpening));
      this._windowDisplayOptionsRouter = new ResultDisplayOptionsChangeRouter();
      this._windowDisplayOptionsRouter.DigitsChanged += this._windowDisplayOptionsRouter_DigitsChanged;
      this._windowDisplayOptionsRouter.FontSizeChanged += this._windowDisplayOptionsRouter_FontSizeChanged;
      this._windowDisplayOptionsRouter.FontColorChanged += this._windowDisplayOptionsRouter_FontColorChanged;
      this._windowDisplayOptionsRouter.FormatChanged += this._windowDisplayOptionsRouter_FormatChanged;
      this._windowDisplayOptionsRouter.ScientificNotationChanged += this._windowDisplayOptionsRouter_ScientificNotationChanged;
      // The options object is created after the router's handlers are attached and is then
      // registered with the router on the next line.
      this._windowDisplayOptions = new ResultDisplayOptions();
      (this._windowDisplayOptions as ISupportServerChange).AddCallback(this._windowDisplayOptionsRouter);

      IApplicationInfo appInfo = beamGageTrunk.GetInterface<IApplicationInfo>(nameof(ApplicationInterfaces.APPLICATION_INFO));
      this._appType = appInfo.ApplicationType;

      // Only Computation offers partitions; Hidden keeps their layout space, whereas Collapsed
      // would reclaim it.
      if (this._appType != ApplicationTypes.Computation)
      {
        this._textBlockPartition.Visibility = Visibility.Hidden;
        this._dropDownPartition.Visibility = Visibility.Hidden;
      }

      // BG-9115: Rerender everything when the window is shown or hidden.
      this.Loaded += DockWindow_WindowLoaded;
      // Hooks changes of this window's Visibility dependency property, so results are toggled on
      // every show or hide as well as on Loaded.
      DependencyPropertyDescriptor dobj = DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(UIElement));
      dobj.AddValueChanged(this, this.VisibilityPropertyChanged);
    }

    /// <summary>
    /// Occurs whenever the Visibility property of this window is changed.
    /// </summary>
    private void VisibilityPropertyChanged(object sender, EventArgs e)
    {
      // Both visibility and load paths run the same async toggle through UserInterfaceTask.OnMain.
      UserInterfaceTask.OnMain.Invoke(
        async () =>
        {
          await TurnOnOffResults();
        });
    }

    /// <summary>
    /// Occurs whenever the window is loaded/reloaded to screen.
    /// </summary>
    private void DockWindow_WindowLoaded(object sender, RoutedEventArgs e)
    {
      UserInterfaceTask.OnMain.Invoke(
        async () =>
        {
          await TurnOnOffResults();
        });
    }

    /// <summary>
    /// Determines what to do with the results.
    /// </summary>
    private async Task TurnOnOffResults()
    {
      // Visible brings the manager's visible results online; Hidden or Collapsed takes all results
      // offline. Columns are recomputed afterwards because UpdateStatColumnVisibility counts only
      // online results.
      if (this.Visibility == Visibility.Visible)
      {
        await this._resultWindowManager.SetVisibleResultsOnline();
      }
      else
      {
        await this._resultWindowManager.TakeAllResultsOffline();
      }

      this.UpdateAllStatColumnVisibility();
    }

    private void _privChangeRouter_ProtectUserInterfaceChange(object sender)
    {
      // The sender must be the main application object; anything else throws instead of leaving
      // the flag stale.
      IBeamGage bg = sender as IBeamGage;
      if (bg == null)
      {
        throw new InvalidOperationException("Expecting a IBeamGage here");
      }
      // Stored before dispatching so OnCellContextMenuOpening sees the new value at once; the
      // control enabling then runs synchronously on the UI thread at Send priority.
      this._userProtected = bg.ProtectUserInterface;

      this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
      {
        this._dropDownPartition.IsEnabled = !this._userProtected;
        this._buttonDisplayOptions.IsEnabled = !this._userProtected;
      }));
    }

    private void _resultManagerChangeRouter_PartitionNameChanged(object sender)
    {
      // The name is read on the raising thread, then the UI thread checks the matching button,
      // unchecks the rest and shows the name as the drop-down header.
      var senderText = ((ResultsWindowManager)sender).PartitionName;

      this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
      {
        // Every item is a ButtonEx because PartitionListChanged adds nothing else to this
        // drop-down.
        foreach (Dev::ButtonEx partButton in this._dropDownPartition.Items)
        {
          partButton.IsChecked = (string)partButton.Header == senderText;
        }

        this._dropDownPartition.Header = senderText;
      }));
    }

    private void _resultManagerChangeRouter_PartitionListChanged(object sender)
    {
      // Events from any other sender are ignored.
      if (!(sender is ResultsWindowManager))
      {
        return;
      }

      ResultsWindowManager manager = (sender as ResultsWindowManager);
      // Names and the current partition are captured before the dispatch, so the UI rebuild works
      // from one snapshot.
      IList<string> names = manager.GetPartitionNames();
      string currName = manager.PartitionName;

      this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
      {
        // The list is rebuilt from scratch; each name becomes a checkable button wired to
        // buttonPartition_Click, and only a name equal to the current partition starts checked.
        this._dropDownPartition.Items.Clear();


        foreach (string item in names)
        {
          Dev::ButtonEx btn = new();
          this._dropDownPartition.Items.Add(btn);
          btn.Header = item;
          btn.StaysOpenOnClick = false;
          btn.IsCheckable = true;
          btn.Role = Dev::eButtonRole.Checkable;
          btn.Click += buttonPartition_Click;

          btn.IsChecked = currName == item;
        }
      }));
    }

    private async void buttonPartition_Click(object sender, RoutedEventArgs e)
    {
      // Only ButtonEx items with a non-empty header trigger a change.
      if (!(sender is Dev::ButtonEx senderObj))
      {
        return;
      }

      var partName = senderObj.Header as string;
      if (string.IsNullOrEmpty(partName))
      {
        return;
      }

      try
      {
        // Disabling the drop-down stops further clicks while the change runs; the finally block
        // re-enables it and closes the popup even if ChangePartition throws.
        this._dropDownPartition.IsEnabled = false;

        // ConfigureAwait(true) keeps the continuation on the UI thread, which the finally block
        // needs because it touches controls.
        using (await this._partitionChangeLock.WaitAsyncAsDisposable().ConfigureAwait(true))
        {
          await this._resultWindowManager.ChangePartition(partName).ConfigureAwait(true);
        }
      }
      finally
      {
        this._dropDownPartition.Popup.IsOpen = false;

        this._dropDownPartition.IsEnabled = true;
      }
    }

    private void _windowDisplayOptionsRouter_ScientificNotationChanged(object sender)
    {
      // The one changed property is copied from the window options onto every result in
      // AllResultsDict; per-result edits do not flow back to the window options. The next three
      // handlers follow the same pattern.
      IResultDisplayOptions displayOptions = sender as IResultDisplayOptions;
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        result.DisplayOptions.ScientificNotation = displayOptions.ScientificNotation;
      }
    }

    private void _windowDisplayOptionsRouter_DigitsChanged(object sender)
    {
      IResultDisplayOptions displayOptions = sender as IResultDisplayOptions;
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        result.DisplayOptions.Digits = displayOptions.Digits;
      }
    }

    private void _windowDisplayOptionsRouter_FormatChanged(object sender)
    {
      IResultDisplayOptions displayOptions = sender as IResultDisplayOptions;
      // Format is not copied per result; the manager applies it as the default through
      // SetDefaultFormat.
      this._resultWindowManager.SetDefaultFormat(displayOptions.Format);
    }

    private void _windowDisplayOptionsRouter_FontColorChanged(object sender)
    {
      IResultDisplayOptions displayOptions = sender as IResultDisplayOptions;
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        result.DisplayOptions.FontColor = displayOptions.FontColor;
      }
    }

    private void _windowDisplayOptionsRouter_FontSizeChanged(object sender)
    {
      IResultDisplayOptions displayOptions = sender as IResultDisplayOptions;
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        result.DisplayOptions.FontSize = displayOptions.FontSize;
      }
    }

    private ContextMenu CreateWindowContextMenu()
    {
      // Replaces _popupMenu with a new menu holding only the display options item bound to the
      // window-wide options.
      this._popupMenu = new ContextMenu();

      this._popupMenu.Items.Add(this.CreateDisplayMenuItem(this._windowDisplayOptions));

      return this._popupMenu;
    }

    private void OnCellContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // While the UI is protected, marking the event handled suppresses any menu.
      if (this._userProtected)
      {
        e.Handled = true;
        return;
      }

      (sender as CellValuePresenter).ContextMenu = null;

      // The previous menu is cleared first, so only cells of rows whose item is exactly ResultUI
      // get one; group rows and other types show no menu.
      if (sender is CellValuePresenter && (sender as CellValuePresenter).Record != null && (sender as CellValuePresenter).Record.DataItem.GetType() == typeof(ResultUI))
      {
        // The row is made active and _currentResult set before the menu is built, because every
        // builder reads _currentResult.
        this.xamDataGrid.ActiveRecord = (sender as CellValuePresenter).Record;
        this._currentResult = (sender as CellValuePresenter).Record.DataItem as ResultUI;
        (sender as CellValuePresenter).ContextMenu = this.CreateResultContextMenus(this._currentResult.StatisticsSupported);
      }
    }

    private ContextMenu CreateResultContextMenus(bool supportsStats)
    {
      // Reuses one menu instance; its items are cleared rather than the menu being recreated.
      if (this._popupMenu == null)
      {
        this._popupMenu = new ContextMenu();
      }
      else
      {
        this._popupMenu.Items.Clear();
      }

      // Display options are always offered. Chart appears only with statistics support outside
      // Profiler. Statistics and pass/fail need statistics support. Example: a Profiler result
      // that supports statistics gets Display Options, Statistics and Pass/Fail.
      this._popupMenu.Items.Add(this.CreateDisplayMenuItem(this._currentResult.DisplayOptions));

      if (supportsStats)
      {
        if (this._appType != ApplicationTypes.Profiler)
        {
          this._popupMenu.Items.Add(this.CreateChartMenuItem());
        }

        this._popupMenu.Items.Add(this.CreateStatisticsMenu());
        this._popupMenu.Items.Add(this.CreatePassFailMenu());
      }

      return this._popupMenu;
    }

    private object CreateDisplayMenuItem(IResultDisplayOptions displayOptions)
    {
      MenuItem menu = new();
      menu.Header = "Display Options";
      // The Tag carries which options object to edit, window-wide or per result, so one click
      // handler serves both.
      menu.Tag = displayOptions;
      menu.IsCheckable = false;
      menu.StaysOpenOnClick = false;
      menu.Click += this.DisplayOptionsMenuItem_Click;
      return menu;
    }

    private void DisplayOptionsMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem menuItem = sender as MenuItem;
      this.ShowDisplayOptionsDialog(menuItem.Tag as IResultDisplayOptions);
    }

    private void _buttonDisplayOptions_Click(object sender, RoutedEventArgs e)
    {
      this.ShowDisplayOptionsDialog(this._windowDisplayOptions);
    }

    private void ShowDisplayOptionsDialog(IResultDisplayOptions resultDisplayOptions)
    {
      // Temporary persisting of old display options.
      IPersistentStateDictionary backupDictionary = this._resultWindowManager.GetDisplayOptionsState();

      ResultDisplayOptionsDialog dialog = new(resultDisplayOptions);
      dialog.Owner = System.Windows.Application.Current.MainWindow;
      dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      bool? returnValue = dialog.ShowDialog();
      // Only an explicit false result (cancel) restores the snapshot; true or null keeps whatever
      // the dialog changed.
      if (returnValue.HasValue && !returnValue.Value)
      {
        this._resultWindowManager.SetDisplayOptionsState(backupDictionary);
      }
    }

    private MenuItem CreateChartMenuItem()
    {
      MenuItem menu = new();
      menu.Header = Properties.Resources.Chart;
      // The Tag pins the result at build time, so the click charts that result even if
      // _currentResult changes later.
      menu.Tag = this._currentResult;
      menu.IsCheckable = false;
      menu.StaysOpenOnClick = false;
      menu.Click += this.chartMenuItem_Click;

      return menu;
    }

    private async void chartMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem menu = sender as MenuItem;

      ResultUI resultUI = menu?.Tag as ResultUI;

      if (resultUI == null)
      {
        return;
      }

      // The chart is added by the result's name and its interface name; a menu without a ResultUI
      // tag does nothing.
      await this._chartManager.AddChart(resultUI.ResultName, resultUI.getInterfaceName());
    }


    private object CreateStatisticsMenu()
    {
      MenuItem statMenu = new();
      statMenu.Header = Properties.Resources.StatisticsStr;

      // Select-all comes first, followed by a separator and the five fixed statistics;
      // SelectAllMenuItem_Click walks these siblings, and the Separator is skipped because it is
      // not a MenuItem.
      this._selectAllMenuItem = new MenuItem();
      this._selectAllMenuItem.Header = Properties.Resources.SelectAllStatsStr;
      this._selectAllMenuItem.IsCheckable = true;
      this._selectAllMenuItem.StaysOpenOnClick = true;
      // Needs _selectAllMenuItem assigned just above, since it writes to that field.
      this.updateSelectAllMenuItem(this._currentResult);
      statMenu.Items.Add(this._selectAllMenuItem);

      statMenu.Items.Add(new Separator());
      statMenu.Items.Add(this.createStatisticMenuItem(this._currentResult, "Mean"));
      statMenu.Items.Add(this.createStatisticMenuItem(this._currentResult, "StdDev"));
      statMenu.Items.Add(this.createStatisticMenuItem(this._currentResult, "Max"));
      statMenu.Items.Add(this.createStatisticMenuItem(this._currentResult, "Min"));
      statMenu.Items.Add(this.createStatisticMenuItem(this._currentResult, "SampleSize"));

      return statMenu;
    }

    private object CreatePassFailMenu()
    {
      MenuItem passFailMenu = new();
      passFailMenu.Header = Properties.Resources.passFailHeader;
      passFailMenu.StaysOpenOnClick = true;
      passFailMenu.IsCheckable = false;
      // The grid is built lazily on each submenu open, so its values and formatting reflect the
      // result as it is at that moment.
      passFailMenu.SubmenuOpened += this.passFailMenu_SubmenuOpened;

      this._gridMenuItem = new MenuItem();
      this._gridMenuItem.StaysOpenOnClick = true;
      passFailMenu.Items.Add(this._gridMenuItem);

      return passFailMenu;
    }

    private void passFailMenu_SubmenuOpened(object sender, RoutedEventArgs e)
    {
      if (!(sender is MenuItem))
      {
        return;
      }

      // Bindings on the previous grid's editors and checkboxes are cleared before it is replaced,
      // so the discarded controls no longer hold two-way bindings to the pass/fail objects.
      if ((sender as MenuItem).Items.Count > 0)
      {
        MenuItem item = (sender as MenuItem).Items[0] as MenuItem;
        if (item == null)
        {
          return;
        }

        if (item.Header != null)
        {
          Grid grid = item.Header as Grid;
          if (grid != null)
          {
            foreach (object child in grid.Children)
            {
              if (child is Fenreria.Controls.SpinEdit || child is CheckBox)
              {
                BindingOperations.ClearAllBindings(child as DependencyObject);
              }
            }
          }
        }
      }

      // The fresh grid becomes the placeholder item's Header.
      this._gridMenuItem.Header = this.CreatePassFailGrid();
    }

    private Grid CreatePassFailGrid()
    {
      // Five columns: label, max checkbox, max editor, min checkbox, min editor.
      Grid grid = new();
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition());

      int rowIndex = 0;
      // The first row edits the result's own pass/fail setup; one row follows per statistic except
      // SampleSize. Example: a result with Mean and SampleSize yields rows Value and Mean.
      this.AddPassFailRow(grid, rowIndex++, "Value", this._currentResult.PassFailSetup);

      foreach (StatisticUI statUI in this._currentResult.Statistics)
      {
        if (statUI.StatisticName == "SampleSize")
        {
          continue;
        }

        this.AddPassFailRow(grid, rowIndex++, statUI.StatisticName, statUI.PassFailSetup);
      }

      return grid;
    }

    private void AddPassFailRow(Grid grid, int rowIndex, string header, PassFailUI passFailUI)
    {
      // Each call appends one row definition and places five controls in row rowIndex, so callers
      // must pass consecutive indices starting at zero.
      grid.RowDefinitions.Add(new RowDefinition());

      TextBlock textBlock = new();
      textBlock.Text = header;
      textBlock.Margin = new Thickness(0, 0, 8, 0);
      Grid.SetColumn(textBlock, 0);
      Grid.SetRow(textBlock, rowIndex);
      textBlock.ToolTip = this.CreateToolTip(header);
      grid.Children.Add(textBlock);

      // Create max parts.
      CheckBox maxEnable = new();
      maxEnable.Content = Properties.Resources.Max;
      Grid.SetColumn(maxEnable, 1);
      Grid.SetRow(maxEnable, rowIndex);
      maxEnable.ToolTip = this.CreateToolTip(Properties.Resources.Max);
      // IsChecked is bound two-way to MaxEnabled. The Checked and Unchecked handlers are added
      // after the binding, and the checkbox's Tag points at its editor so those handlers can
      // enable or disable it.
      Binding maxEnableBinding = new("MaxEnabled");
      maxEnableBinding.Mode = BindingMode.TwoWay;
      maxEnableBinding.Source = passFailUI;
      maxEnable.SetBinding(CheckBox.IsCheckedProperty, maxEnableBinding);
      maxEnable.Unchecked += this.resultCheck_Checked;
      maxEnable.Checked += this.resultCheck_Checked;
      grid.Children.Add(maxEnable);

      SpinEdit maxEdit = new();
      maxEdit.MouseEnter += this.resultSpinEdit_MouseEnter;
      maxEdit.MouseLeave += this.resultSpinEdit_MouseLeave;
      maxEdit.PreviewLostKeyboardFocus += this.resultSpinEdit_PreviewLostKeyboardFocus;
      // Editor formatting is taken from the current result's display options once, when the grid
      // is built.
      maxEdit.DisplayScientific = this._currentResult.DisplayOptions.ScientificNotation;
      maxEdit.Precision = this._currentResult.DisplayOptions.Digits;

      maxEdit.MaxHeight = 20;
      maxEdit.MinWidth = 110;
      maxEdit.MaxWidth = 120;
      maxEdit.Margin = new Thickness(4, 0, 8, 0);
      Grid.SetColumn(maxEdit, 2);
      Grid.SetRow(maxEdit, rowIndex);
      maxEdit.ToolTip = this.CreateToolTip(Properties.Resources.Max);
      // Max is bound two-way to the pass/fail object, so edits write straight into the setup.
      Binding maxEditBinding = new("Max");
      maxEditBinding.Mode = BindingMode.TwoWay;
      maxEditBinding.Source = passFailUI;
      maxEdit.SetBinding(Fenreria.Controls.SpinEdit.ValueProperty, maxEditBinding);
      maxEnable.Tag = maxEdit;
      // The initial enabled state comes from MaxEnabled directly; later toggles go through
      // resultCheck_Checked.
      maxEdit.IsEnabled = passFailUI.MaxEnabled;
      grid.Children.Add(maxEdit);

      // Create Min parts.
      CheckBox minEnable = new();
      minEnable.Content = Properties.Resources.Min;
      Grid.SetColumn(minEnable, 3);
      Grid.SetRow(minEnable, rowIndex);
      minEnable.ToolTip = this.CreateToolTip(Properties.Resources.Min);
      // The same local is reused to bind the Min checkbox to MinEnabled.
      maxEnableBinding = new("MinEnabled");
      maxEnableBinding.Mode = BindingMode.TwoWay;
      maxEnableBinding.Source = passFailUI;
      minEnable.SetBinding(CheckBox.IsCheckedProperty, maxEnableBinding);
      minEnable.Unchecked += this.resultCheck_Checked;
      minEnable.Checked += this.resultCheck_Checked;
      grid.Children.Add(minEnable);

      SpinEdit minEdit = new();
      minEdit.MouseEnter += this.resultSpinEdit_MouseEnter;
      minEdit.MouseLeave += this.resultSpinEdit_MouseLeave;
      minEdit.PreviewLostKeyboardFocus += this.resultSpinEdit_PreviewLostKeyboardFocus;
      minEdit.MaxHeight = 20;
      minEdit.MinWidth = 110;
      minEdit.MaxWidth = 120;
      minEdit.DisplayScientific = this._currentResult.DisplayOptions.ScientificNotation;
      minEdit.Precision = this._currentResult.DisplayOptions.Digits;
      minEdit.Margin = new Thickness(4, 0, 8, 0);
      Grid.SetColumn(minEdit, 4);
      Grid.SetRow(minEdit, rowIndex);
      minEdit.ToolTip = this.CreateToolTip(Properties.Resources.Min);
      // The local is reused again to bind the Min editor's value.
      maxEditBinding = new("Min");
      maxEditBinding.Mode = BindingMode.TwoWay;
      maxEditBinding.Source = passFailUI;
      minEdit.SetBinding(Fenreria.Controls.SpinEdit.ValueProperty, maxEditBinding);
      minEnable.Tag = minEdit;
      minEdit.IsEnabled = passFailUI.MinEnabled;
      grid.Children.Add(minEdit);
    }

    private void resultSpinEdit_MouseLeave(object sender, MouseEventArgs e)
    {
      // mouseInEdit tracks whether the pointer is over any pass/fail editor; the focus handler
      // below reads it.
      this.mouseInEdit = false;
    }

    private void resultSpinEdit_MouseEnter(object sender, MouseEventArgs e)
    {
      this.mouseInEdit = true;
    }

    private bool mouseInEdit = false;

    /// <summary>
    /// While focus is inside the pass/fail item and the pointer is not over an editor, marking the
    /// preview handled cancels the focus loss, so the editor keeps focus; with the pointer over
    /// another editor, focus may move.
    /// </summary>
    private void resultSpinEdit_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (this._gridMenuItem.IsKeyboardFocusWithin && !mouseInEdit)
      {
        e.Handled = true;
      }
    }

    private void resultCheck_Checked(object sender, RoutedEventArgs e)
    {
      CheckBox cb = sender as CheckBox;
      // A null IsChecked counts as unchecked, so the editor is disabled.
      bool b = cb.IsChecked.HasValue && cb.IsChecked.Value;
      (cb.Tag as Fenreria.Controls.SpinEdit).IsEnabled = b;
    }

    private object CreateToolTip(string header)
    {
      // The header text is both the tooltip header and its body, wrapped at 180 wide.
      Dev::SuperToolTip toolTip = new Dev::SuperToolTip();
      toolTip.Header = header;
      TextBlock text = new TextBlock();
      text.TextWrapping = TextWrapping.Wrap;
      text.Width = 180;
      text.Text = header;
      toolTip.Content = text;
      return toolTip;
    }

    private void updateSelectAllMenuItem(ResultUI result)
    {
      // Detaching first and reattaching after keeps exactly one Click subscription no matter how
      // often this runs. It is checked when the result has exactly five statistics, the size of
      // the fixed list.
      this._selectAllMenuItem.Click -= this.SelectAllMenuItem_Click;
      this._selectAllMenuItem.IsChecked = result.Statistics.Count == 5;
      this._selectAllMenuItem.Click += this.SelectAllMenuItem_Click;
    }

    private void SelectAllMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem senderItem = sender as MenuItem;
      MenuItem parent = senderItem.Parent as MenuItem;

      // Each sibling MenuItem is set to the select-all state; every actual change raises Checked
      // or Unchecked on a statistic item, which brings that statistic online or removes it.
      bool setting = senderItem.IsChecked;
      foreach (object item in parent.Items)
      {
        if (item is MenuItem && item != senderItem)
        {
          (item as MenuItem).IsChecked = setting;
        }
      }
    }

    private MenuItem createStatisticMenuItem(ResultUI parentResult, string statisticName)
    {
      MenuItem statMenu = new();
      // The header is the localized string looked up by the statistic's invariant name;
      // GetStatisticNameFromResourceString maps it back.
      statMenu.Header = Properties.Resources.ResourceManager.GetString(statisticName); ;
      statMenu.Tag = parentResult;
      statMenu.IsCheckable = true;
      statMenu.StaysOpenOnClick = true;

      StatisticUI statistic = parentResult.GetStatistic(statisticName);

      // Starts checked only when the result already has that statistic and it is online.
      if (statistic != null && statistic.Online)
      {
        statMenu.IsChecked = true;
      }

      // Handlers are attached after the initial IsChecked, so building the menu does not start or
      // remove statistics.
      statMenu.Checked += this.StatisticMenuItem_CheckChanged;
      statMenu.Unchecked += this.StatisticMenuItem_CheckChanged;
      return statMenu;
    }

    private async void StatisticMenuItem_CheckChanged(object sender, RoutedEventArgs e)
    {
      MenuItem statMenuItem = sender as MenuItem;
      ResultUI ParentResultUI = statMenuItem.Tag as ResultUI;

      // The displayed header is turned back into the invariant name before the statistic is looked
      // up.
      string statName = this.GetStatisticNameFromResourceString(statMenuItem.Header as string);
      StatisticUI statistic = ParentResultUI.GetStatistic(statName, true);

      // Checking brings the statistic online and shows its column directly. Unchecking removes it,
      // and the column is recomputed because other results may still carry the same statistic.
      if ((sender as MenuItem).IsChecked)
      {
        await statistic.GoOnline();
        this.ChangeFieldVisibility(statName, Visibility.Visible);

      }
      else
      {
        await ParentResultUI.RemoveStatistic(statistic);
        this.UpdateStatColumnVisibility(statName);
      }

      // Keeps the select-all check in step with the new statistics count.
      this.updateSelectAllMenuItem(ParentResultUI);
    }

    private string GetStatisticNameFromResourceString(string resourceStatisticName)
    {
      // Each localized statistic name is compared in turn; a header matching none of them yields
      // an empty string.
      if (resourceStatisticName.Equals(Fenreria.Result.UI.Properties.Resources.Mean))
      {
        return "Mean";
      }

      if (resourceStatisticName.Equals(Fenreria.Result.UI.Properties.Resources.Min))
      {
        return "Min";
      }

      if (resourceStatisticName.Equals(Fenreria.Result.UI.Properties.Resources.Max))
      {
        return "Max";
      }

      if (resourceStatisticName.Equals(Fenreria.Result.UI.Properties.Resources.StdDev))
      {
        return "StdDev";
      }

      if (resourceStatisticName.Equals(Fenreria.Result.UI.Properties.Resources.SampleSize))
      {
        return "SampleSize";
      }

      return string.Empty;
    }

    private void UpdateAllStatColumnVisibility()
    {
      // Recomputes each of the five fixed statistic columns.
      this.UpdateStatColumnVisibility("Mean");
      this.UpdateStatColumnVisibility("Min");
      this.UpdateStatColumnVisibility("Max");
      this.UpdateStatColumnVisibility("StdDev");
      this.UpdateStatColumnVisibility("SampleSize");
    }

    private void UpdateStatColumnVisibility(string statisticName)
    {
      // The column is shown as soon as any visible, online result has a statistic with this name;
      // otherwise it is collapsed. Example: Max carried only by an offline result leaves Max
      // collapsed.
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        if (result.Visible && result.Online)
        {
          foreach (StatisticUI statistic in result.Statistics)
          {
            if (statistic.StatisticName == statisticName)
            {
              this.ChangeFieldVisibility(statisticName, Visibility.Visible);
              return;
            }
          }
        }
      }

      this.ChangeFieldVisibility(statisticName, Visibility.Collapsed);
    }

    private void ChangeFieldVisibility(string fieldName, Visibility visibility)
    {
      // Changes fields in all fieldlayouts.
      foreach (FieldLayout layout in this.xamDataGrid.FieldLayouts)
      {
        foreach (Field field in layout.Fields)
        {
          if (field.Name == fieldName)
          {
            // An unset or zero width is replaced by 115 before showing, so a revealed column is
            // not zero wide.
            if (!field.Width.HasValue || field.Width.Value.Value == 0)
            {
              field.Width = new FieldLength(115);
            }
            field.Visibility = visibility;
            break;
          }
        }
      }
    }

    private void ChildVisibilityChanged(object sender, EventArgs e)
    {
      // Expands the sender's record, recomputes the columns and clears the active record.
      this.ExpandRecordIfHasChildren(sender);
      this.UpdateAllStatColumnVisibility();
      this.xamDataGrid.ActiveRecord = null;
    }

    private void ExpandRecordIfHasChildren(object obj)
    {
      var rec = this.findRecordWithDataItem(obj);
      if (rec != null && rec.HasChildren)
      {
        rec.IsExpanded = true;
      }
    }

    /// <summary>
    /// Depth-first search from each top-level record; the first match wins, or null if none.
    /// </summary>
    private Record findRecordWithDataItem(object obj)
    {
      foreach (Record rec in this.xamDataGrid.Records)
      {
        Record foundrec = this.findRecordWithDataItem(rec, obj);
        if (foundrec != null)
        {
          return foundrec;
        }
      }

      return null;
    }

    private Record findRecordWithDataItem(Record record, object obj)
    {
      // Data items are matched by reference; only ViewableChildRecords are descended into.
      if (record.IsDataRecord && (record as DataRecord).DataItem == obj)
      {
        return record;
      }

      foreach (Record rec in record.ViewableChildRecords)
      {
        Record foundrec = this.findRecordWithDataItem(rec, obj);
        if (foundrec != null)
        {
          return foundrec;
        }
      }

      return null;
    }

    private async void xamDataGrid_RecordExpanded(object sender, RecordExpandedEventArgs e)
    {
      // For a group record, the group is flagged expanded and its visible results go online one at
      // a time; any other record only triggers the column recompute.
      var item = (e.Record as DataRecord).DataItem;
      if (item is ResultGroupUI)
      {
        ResultGroupUI group = item as ResultGroupUI;
        group.Expanded = true;
        foreach (ResultUI result in group.Results)
        {
          if (result.Visible)
          {
            await result.GoOnline();
          }
        }
      }

      UpdateAllStatColumnVisibility();
    }

    private async void xamDataGrid_RecordCollapsed(object sender, RecordCollapsedEventArgs e)
    {
      // A collapsed group takes all its results offline, visible or not, and records its collapsed
      // state.
      var item = (e.Record as DataRecord).DataItem;
      if (item is ResultGroupUI)
      {
        ResultGroupUI group = item as ResultGroupUI;
        group.Expanded = false;
        foreach (ResultUI result in group.Results)
        {
          await result.GoOffline();
        }
      }

      UpdateAllStatColumnVisibility();
    }

    void ExpandAndCollapseRecords()
    {
      // RecordExpanded is detached while records are synced to each group's Expanded flag, so
      // restoring expansion does not bring results online; RecordCollapsed stays attached. The
      // Send-priority Invoke is synchronous, so reattaching happens after the loop.
      this.xamDataGrid.RecordExpanded -= xamDataGrid_RecordExpanded;
      Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
       {
         foreach (var rec in this.xamDataGrid.Records)
         {
           if (rec is DataRecord)
           {
             var item = (rec as DataRecord).DataItem;
             if (item is ResultGroupUI)
             {
               rec.IsExpanded = (item as ResultGroupUI).Expanded;
             }
           }
         }
       }));
      this.xamDataGrid.RecordExpanded += xamDataGrid_RecordExpanded;
    }

    /// <summary>
    /// Sets the persistent state object.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
      // A null or empty dictionary loads defaults instead. Otherwise each entry is restored
      // separately, and exceptions are swallowed so one bad entry does not stop the rest.
      if (nodes != null && nodes.Keys.Count > 0)
      {
        if (nodes.ContainsKey(ResultsWindowStateNames.RESULT_WINDOW_MANAGER.ToString()))
        {
          try
          {
            this._resultWindowManager.SetState((IPersistentStateDictionary)nodes[ResultsWindowStateNames.RESULT_WINDOW_MANAGER.ToString()]);
          }
          catch
          {
          }
        }

        // Window display options are restored through their IPersistent interface.
        IPersistentStateDictionary displayOptionsState = (IPersistentStateDictionary)nodes[ResultsWindowStateNames.DISPLAY_OPTIONS.ToString()];
        if (displayOptionsState != null)
        {
          try
          {
            (this._windowDisplayOptions as IPersistent).SetState(displayOptionsState);
          }
          catch
          {
          }
        }

        // Width and height are doubles saved from ActualWidth and ActualHeight by GetState, and
        // are set on the UI thread.
        if (nodes.ContainsKey(ResultsWindowStateNames.WIDTH.ToString()))
        {
          try
          {
            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
            {
              this.Width = (double)nodes[ResultsWindowStateNames.WIDTH.ToString()];
            }));
          }
          catch
          {
          }
        }

        if (nodes.ContainsKey(ResultsWindowStateNames.HEIGHT.ToString()))
        {
          try
          {
            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
            {
              this.Height = (double)nodes[ResultsWindowStateNames.HEIGHT.ToString()];
            }));
          }
          catch
          {
          }
        }

        // Handle cellwidths for columns.
        IPersistentStateDictionary cellWidthDictionary = null;
        // Widths are keyed by field name. A positive width becomes a fixed FieldLength, while zero
        // or negative yields a default FieldLength; example: a saved 0 leaves that field with the
        // default length.
        if (nodes.ContainsKey(ResultsWindowStateNames.CELL_WIDTHS.ToString()))
        {
          cellWidthDictionary = (IPersistentStateDictionary)nodes[ResultsWindowStateNames.CELL_WIDTHS.ToString()];
        }

        //BG-9392 Fix for restoring Column Width size
        this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
        {
          try
          {
            if (cellWidthDictionary != null)
            {
              foreach (FieldLayout layout in this.xamDataGrid.FieldLayouts)
              {
                foreach (Field field in layout.Fields)
                {
                  if (cellWidthDictionary.ContainsKey(field.Name))
                  {
                    var cellWidth = (double)cellWidthDictionary[field.Name];
                    if (cellWidth > 0)
                    {
                      field.Width = new FieldLength(cellWidth);
                    }
                    else
                    {
                      field.Width = new FieldLength();
                    }
                  }
                }
              }
            }
          }
          catch
          {
          }
        }));
      }
      else
      {
        // Loads default display option.
        UserInterfaceTask.OnMain.Invoke(async () =>
        {
          await this._resultWindowManager.LoadDefaults();
        });
      }

      // Runs after both branches, so group records match their groups' Expanded flags.
      this.ExpandAndCollapseRecords();

      // Sets visibility
      HashSet<string> statNames = new HashSet<string>();
      // Gathers the name of every statistic on any result, online or not.
      foreach (ResultUI result in this._resultWindowManager.AllResultsDict.Values)
      {
        foreach (StatisticUI statistic in result.Statistics)
        {
          statNames.Add(statistic.StatisticName);
        }
      }

      this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
      {
        try
        {
          foreach (FieldLayout layout in this.xamDataGrid.FieldLayouts)
          {
            foreach (Field field in layout.Fields)
            {
              // Only statistic fields are touched: shown if some result has that statistic,
              // otherwise collapsed.
              if (StatisticUI.IsStatisticName(field.Name))
              {
                if (statNames.Contains(field.Name))
                {
                  field.Visibility = Visibility.Visible;
                }
                else
                {
                  field.Visibility = Visibility.Collapsed;
                }
              }
            }
          }
        }
        catch
        {
        }
      }));
    }

    /// <summary>
    /// Gets the persistent state object.
    /// </summary>
    public IPersistentStateDictionary GetState()
    {
      // Manager and display-option state are gathered first; size and column widths are read on
      // the UI thread.
      IPersistentStateDictionary nodes = new PersistentStateDictionary();
      nodes.Add(ResultsWindowStateNames.RESULT_WINDOW_MANAGER.ToString(), this._resultWindowManager.GetState());
      nodes.Add(ResultsWindowStateNames.DISPLAY_OPTIONS.ToString(), (this._windowDisplayOptions as IPersistent).GetState());

      System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
      {
        // Actual rendered sizes are stored, which SetState casts back to double.
        nodes.Add(ResultsWindowStateNames.WIDTH.ToString(), this.ActualWidth);
        nodes.Add(ResultsWindowStateNames.HEIGHT.ToString(), this.ActualHeight);

        IPersistentStateDictionary cellWidthDictionary = new PersistentStateDictionary();
        foreach (FieldLayout layout in this.xamDataGrid.FieldLayouts)
        {
          foreach (Field field in layout.Fields)
          {
            // BG-9775: Must use CellWidthResolved
            // When storing the XamDataGrid state, Field.Width should not be null, but may sometimes be null
            cellWidthDictionary.Add(field.Name, field.CellWidthResolved);
          }
        }

        // One entry per field name across all layouts, holding the resolved width.
        nodes.Add(ResultsWindowStateNames.CELL_WIDTHS.ToString(), cellWidthDictionary);
      }));

      return nodes;
    }

    /// <summary>
    /// Handle the SizeChanged event for the LabelPresenters of all fields
    /// </summary>
    private void LabelPresenters_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Since the column heights are different,
      // make sure that resizing on one side of the label,
      // also applies to that field of the opposite column-row fieldlayout.
      LabelPresenter label = sender as LabelPresenter;

      // Mirrors a resized label's width onto the field at the same index in the other layout,
      // which assumes exactly two layouts with matching field order. The width is
      // Settings.CellWidth when set and positive, else CellWidthResolved. Example: field 3 in
      // layout 0 at 140 sets field 3 in layout 1 to 140.
      if (this.xamDataGrid.FieldLayouts[0].Fields.Contains(label.Field))
      {
        Field thisField = this.xamDataGrid.FieldLayouts[1].Fields[label.Field.Index];
        double width = double.IsNaN(label.Field.Settings.CellWidth) || label.Field.Settings.CellWidth <= 0 ? label.Field.CellWidthResolved : label.Field.Settings.CellWidth;
        thisField.Width = new FieldLength(width);
      }

      if (this.xamDataGrid.FieldLayouts[1].Fields.Contains(label.Field))
      {
        Field thisField = this.xamDataGrid.FieldLayouts[0].Fields[label.Field.Index];
        double width = double.IsNaN(label.Field.Settings.CellWidth) || label.Field.Settings.CellWidth <= 0 ? label.Field.CellWidthResolved : label.Field.Settings.CellWidth;
        thisField.Width = new FieldLength(width);
      }
    }

    private void xamDataGrid_FieldPositionChanged(object sender, FieldPositionChangedEventArgs e)
    {
      // Update field of the shorter column
      // ActualPosition.Row == 0 or 1, number of rows our xamdatagrid is defined
      for (int i = 0; i < this.xamDataGrid.FieldLayouts.Count; i++)
      {
        // For the layout holding the moved field, every field's position is copied to the
        // same-index field of each other layout; indices beyond that layout's field count are
        // skipped.
        if (this.xamDataGrid.FieldLayouts[i].Fields.Contains(e.Field))
        {
          foreach (Field field in this.xamDataGrid.FieldLayouts[i].Fields)
          {
            for (int j = 0; j < this.xamDataGrid.FieldLayouts.Count; j++)
            {
              if (j != i && field.Index < this.xamDataGrid.FieldLayouts[j].Fields.Count)
              {
                Field thisField = this.xamDataGrid.FieldLayouts[j].Fields[field.Index];
                thisField.ActualPosition = new FieldPosition(field.ActualPosition.Column, field.ActualPosition.Row, field.ActualPosition.ColumnSpan, field.ActualPosition.RowSpan);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Deal with a click event on the Partition Change button.
    /// </summary>
    private async void DropDownPartition_Click(object sender, RoutedEventArgs e)
    {
      if (!(sender is Dev::ButtonDropDown buttonDropDown))
      {
        return;
      }

      // Uses the name in the drop-down header, which PartitionNameChanged keeps set to the current
      // partition.
      string partitionName = buttonDropDown.Header as string;
      if (string.IsNullOrEmpty(partitionName))
      {
        return;
      }

      try
      {
        // Same lock as buttonPartition_Click; the button is re-enabled even if the change throws,
        // and no popup is closed here.
        buttonDropDown.IsEnabled = false;

        using (await this._partitionChangeLock.WaitAsyncAsDisposable().ConfigureAwait(true))
        {
          await this._resultWindowManager.ChangePartition(partitionName).ConfigureAwait(true);
        }
      }
      finally
      {
        buttonDropDown.IsEnabled = true;
      }
    }

    private void xamDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      Record activeRecord = this.xamDataGrid.ActiveRecord;
      DataRecord dr = activeRecord as DataRecord;
      if (dr == null)
      {
        return;
      }

      // Any key press on a result row updates _currentResult; rows whose item is not a ResultUI
      // end the handler.
      this._currentResult = dr.DataItem as ResultUI;
      if (this._currentResult == null)
      {
        return;
      }

      // Ctrl+C puts the result's header line and value line on the clipboard, replacing its
      // contents.
      if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
      {
        // Copy result.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(this._currentResult.GetClipboardHeader());
        sb.AppendLine(this._currentResult.GetClipboardValues());
        Clipboard.Clear();
        Clipboard.SetText(sb.ToString());
        return;
      }
    }
  }
}
