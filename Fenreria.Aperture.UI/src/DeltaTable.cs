/*
 * Shows a square grid comparing every pair of partitions for one named result, with a
 * DeltaResultUI cell for each ordered pair of different partitions. The window goes online when
 * visible and offline when hidden or closing. Enable registers router callbacks with the partition
 * manager, the partition delta and, for image results, an intensity translator; Disable removes
 * them and tears down the cells. Partition events feed PreTableBuild, which starts BuildTable on
 * the UI thread. _enableLock orders Enable and Disable, while _buildLock allows one build at a
 * time and lets Cancel and Disable wait for a running build to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using Fenreria.Shared.UI;

namespace Fenreria.Aperture.UI
{
   /// <summary>
   /// Interaction logic for DeltaTable.xaml
   /// </summary>
   public partial class DeltaTable : DevComponents.WpfDock.DockWindow, Fenreria.Interfaces.IVisibilityPersistence
   {
      /// <summary>
      /// Builds the pass/fail submenu placed in each cell's context menu.
      /// </summary>
      readonly MenuHelper _menuHelper = new MenuHelper();
      /// <summary>
      /// Header text before units; UpdateHeader appends " (units)" when a translator is set.
      /// </summary>
      readonly string _headerWithoutUnits;
      readonly Fenreria.Shared.Routers.ResultEngine.PartitionDeltaChangeRouter _partitionDeltaChangeRouter;
      readonly Fenreria.Interfaces.ResultEngine.IPartitionManager _partitionManager;
      readonly Fenreria.Shared.Routers.Result_Engine.PartitionsChangeRouter _partitionsChangeRouter;
      readonly Fenreria.TreePattern.Interfaces.ISupportGetInterfaceX _resultEngine;
      /// <summary>
      /// Prefix of each cell's result name and suffix of the partition-delta interface key.
      /// </summary>
      readonly string _resultName;
      readonly Fenreria.Interfaces.ResultEngine.IResultTranslator _resultTranslatorCLT;
      readonly Fenreria.Shared.Routers.Result_Engine.TranslatedResultStateChangeRouter _translatorRouter;
      /// <summary>
      /// Cells created by the current build; each is disabled before the grid is rebuilt or the
      /// window goes offline.
      /// </summary>
      readonly IList<DeltaResultUI> _resultUIs = new List<DeltaResultUI>();
      /// <summary>
      /// One shared empty menu is assigned to every cell header so ContextMenuOpening fires; the
      /// real menu replaces it at that moment.
      /// </summary>
      System.Windows.Controls.ContextMenu _dummyContextMenu;
      /// <summary>
      /// Serialises Enable and Disable so the _online flag and callback registration change
      /// together.
      /// </summary>
      System.Threading.SemaphoreSlim _enableLock = new System.Threading.SemaphoreSlim(1, 1);
      /// <summary>
      /// Held for the whole of BuildTable; Cancel and Disable take it to wait until a running build
      /// has returned.
      /// </summary>
      System.Threading.SemaphoreSlim _buildLock = new System.Threading.SemaphoreSlim(1, 1);
      Fenreria.Interfaces.ResultEngine.IPartitionDelta _partitionDelta;
      /// <summary>
      /// Replaced after each cancel, so a build started later gets an uncancelled token.
      /// </summary>
      System.Threading.CancellationTokenSource _tokenSource = new System.Threading.CancellationTokenSource();
      Fenreria.Interfaces.ResultEngine.ITranslateResults _translator;
      /// <summary>
      /// Partition list, without "Full Frame", that the last build was started for; an equal list
      /// is ignored. Disable clears it so the first event after re-enabling rebuilds.
      /// </summary>
      IList<string> _lastPartitionList = new List<string>();
      /// <summary>
      /// True between Enable and Disable; BuildTable does nothing while it is false.
      /// </summary>
      bool _online;
      /// <summary>
      /// Set once Loaded has run; visibility changes before that are ignored.
      /// </summary>
      bool _loadedFired;

      /// <summary>
      /// Resolves the partition manager from the result engine and throws InvalidOperationException
      /// if it is absent. The routers are created and wired here but only registered with their
      /// sources in Enable. The translator is kept only if it implements IResultTranslator,
      /// otherwise the field is null.
      /// </summary>
      public DeltaTable(
         Fenreria.TreePattern.Interfaces.ISupportGetInterfaceX resultEngine,
         Fenreria.TreePattern.Interfaces.ISupportGetInterfaceX resultTranslator,
         string name,
         string header,
         string resultName)
      {
         this.InitializeComponent();
         this.Loaded += this.WindowLoaded;
         this.AutoHideOpenChanged += this.Window_AutoHideOpenChanged;
         _resultEngine = resultEngine;
         _resultTranslatorCLT = resultTranslator as Fenreria.Interfaces.ResultEngine.IResultTranslator;
         this.Name = name;
         _headerWithoutUnits = header;
         _resultName = resultName;

         _partitionManager = resultEngine.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as Fenreria.Interfaces.ResultEngine.IPartitionManager;
         if(_partitionManager == null)
         {
            throw new System.InvalidOperationException("DeltaTable window unable to retrieve PartitionManager");
         }

         _partitionsChangeRouter = new Fenreria.Shared.Routers.Result_Engine.PartitionsChangeRouter();
         _partitionsChangeRouter.PartitionNameChange += this._partitionsChangeRouter_PartitionNameChange;

         _partitionDeltaChangeRouter = new Fenreria.Shared.Routers.ResultEngine.PartitionDeltaChangeRouter();
         _partitionDeltaChangeRouter.NumResultsChange += this._partitionDeltaChangeRouter_NumResultsChange;

         _translatorRouter = new Fenreria.Shared.Routers.Result_Engine.TranslatedResultStateChangeRouter();
         _translatorRouter.StateChange += this._translatorRouter_StateChange;

         // _translator is still null here, so the header starts without units.
         this.UpdateHeader();
      }

      #region IVisibilityPersistence Members
      public string VisibilityPersistenceString
      {
         get { return Fenreria.Interfaces.ResultEngine.AperturePrivileges.DELTA_PRIVILEGE.ToString(); }
      }
      #endregion

      /// <summary>
      /// Raised by the partition delta when its result count changes; rebuilds from the delta's own
      /// partition names.
      /// </summary>
      void _partitionDeltaChangeRouter_NumResultsChange(object sender)
      {
         var item = sender as Fenreria.Interfaces.ResultEngine.IPartitionDelta;
         if(item == null)
         {
            return;
         }

         var partitionNames = item.PartitionNames;
         this.PreTableBuild(item, partitionNames);
      }

      /// <summary>
      /// Raised on partition renames; ignored until Enable has found a partition delta, then
      /// rebuilds with the manager's current names.
      /// </summary>
      void _partitionsChangeRouter_PartitionNameChange(object sender)
      {
         var item = sender as Fenreria.Interfaces.ResultEngine.IPartitionManager;
         if(item == null || _partitionDelta == null)
         {
            return;
         }

         var partitionNames = item.GetPartitionNames();
         this.PreTableBuild(_partitionDelta, partitionNames);
      }

      /// <summary>
      /// Removes "Full Frame" from the list it is given, so the caller's list is changed. Example:
      /// last list [A,B], incoming [Full Frame,A,B] becomes [A,B] and is skipped; incoming [A,B,C]
      /// is stored, any running build is stopped, and a new one is queued.
      /// </summary>
      void PreTableBuild(Fenreria.Interfaces.ResultEngine.IPartitionDelta delta, IList<string> partitionNames)
      {
         var index = partitionNames.IndexOf("Full Frame");
         if(index >= 0)
         {
            partitionNames.RemoveAt(index);
         }

         if(_lastPartitionList.SequenceEqual(partitionNames))
         {
            return;
         }
         _lastPartitionList = partitionNames;

         // Blocks until a running build exits, then renews the token used below.
         this.Cancel();

         // The token is read when the lambda runs on the UI thread, not when it is queued.
         UserInterfaceTask.OnMain.Invoke(async () => await BuildTable(delta, partitionNames, _tokenSource.Token));
      }

      void _translatorRouter_StateChange(object sender)
      {
         this.UpdateHeader();
      }

      /// <summary>
      /// Partition names fill row 0 and column 0, the diagonal gets a dashes placeholder, and every
      /// other cell gets an enabled DeltaResultUI. Example: [A,B,C] puts names at indices 1 to 3
      /// and creates six cells: A-B, A-C, B-A, B-C, C-A and C-B. On cancellation it returns early
      /// with a partial grid, whose children the next build clears.
      /// </summary>
      async Task BuildTable(Fenreria.Interfaces.ResultEngine.IPartitionDelta delta, IList<string> partitionNames, System.Threading.CancellationToken token)
      {
         await _buildLock.WaitAsync();
         try
         {
            // Offline windows, and builds superseded before they got the lock, do nothing.
            if(!_online || token.IsCancellationRequested)
            {
               return;
            }

            // A cancel here returns with some old cells still listed, so they are disabled later
            // by the next build or by Disable.
            foreach(var ui in _resultUIs)
            {
               if(token.IsCancellationRequested)
               {
                  return;
               }
               await ui.Disable();
            }
            _resultUIs.Clear();
            _grid.Children.Clear();

            var items = new List<String>(partitionNames);
            var duplicateItems = new List<String>(partitionNames);

            System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
            rowDef1.Height = System.Windows.GridLength.Auto;
            _grid.RowDefinitions.Add(rowDef1);
            System.Windows.Controls.ColumnDefinition colDef1 = new System.Windows.Controls.ColumnDefinition();
            colDef1.Width = System.Windows.GridLength.Auto;
            _grid.ColumnDefinitions.Add(colDef1);
            // Zero or one partition leaves nothing to compare, so only a message is placed at
            // (0,0).
            if(items.Count <= 1)
            {
               _grid.Children.Add(CreatePartitionNameTextBlock(global::Fenreria.Aperture.UI.Properties.Resources.noPartitionsToCompare, 0, 0));
               return;
            }

            // Index 0 holds the name labels, so partition i sits at row and column i+1.
            int rowi = 1;
            foreach(string rowName in items)
            {
               if(token.IsCancellationRequested)
               {
                  return;
               }
               System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
               rowDef2.Height = System.Windows.GridLength.Auto;
               _grid.RowDefinitions.Add(rowDef2);
               System.Windows.Controls.ColumnDefinition colDef2 = new System.Windows.Controls.ColumnDefinition();
               colDef2.Width = System.Windows.GridLength.Auto;
               _grid.ColumnDefinitions.Add(colDef2);
               // Arguments are (text, column, row): the first call labels column rowi in the top
               // row, the second labels row rowi in the left column.
               _grid.Children.Add(CreatePartitionNameTextBlock(rowName, rowi, 0));
               _grid.Children.Add(CreatePartitionNameTextBlock(rowName, 0, rowi));

               int coli = 1;
               foreach(string colName in duplicateItems)
               {
                  if(token.IsCancellationRequested)
                  {
                     return;
                  }

                  // A partition against itself gets a placeholder at column coli, row rowi.
                  if(rowName == colName)
                  {
                     _grid.Children.Add(CreatePartitionNameTextBlock("-----------", coli, rowi));
                  }
                  else
                  {
                     // Delta keys are built from partition IDs, not display names.
                     string rowPartitionName = _partitionManager.NameToID(rowName);
                     string colPartitionName = _partitionManager.NameToID(colName);

                     // If either name has no ID, the whole build stops and leaves the grid partly
                     // filled.
                     if(String.IsNullOrEmpty(rowPartitionName) || String.IsNullOrEmpty(colPartitionName))
                     {
                        return;
                     }

                     // The cell's result name is _resultName, a dot, then the delta key. The row
                     // ID is passed first, so the mirrored cell asks with the arguments swapped.
                     var resultUI = new DeltaResultUI(_resultName + "." + delta.GetDeltaKey(rowPartitionName, colPartitionName), _resultEngine, _resultTranslatorCLT);
                     await resultUI.Enable();
                     _resultUIs.Add(resultUI);
                     _grid.Children.Add(resultUI.Header);
                     // Tag links the header back to its cell so Header_ContextMenuOpening can find
                     // it.
                     resultUI.Header.Tag = resultUI;

                     if(_dummyContextMenu == null)
                     {
                        _dummyContextMenu = new System.Windows.Controls.ContextMenu();
                     }
                     resultUI.Header.ContextMenu = _dummyContextMenu;
                     resultUI.Header.ContextMenuOpening += this.Header_ContextMenuOpening;

                     System.Windows.Controls.Grid.SetRow(resultUI.Header, rowi);
                     System.Windows.Controls.Grid.SetColumn(resultUI.Header, coli);
                  }

                  ++coli;
               }

               ++rowi;
            }
         }
         finally
         {
            _buildLock.Release();
         }
      }

      /// <summary>
      /// Built fresh on each opening; it holds only the pass/fail submenu for the cell's setup and
      /// display options.
      /// </summary>
      System.Windows.Controls.ContextMenu CreateContextMenu(DeltaResultUI deltaResultUI)
      {
         var contextMenu = new System.Windows.Controls.ContextMenu();
         contextMenu.Items.Add(_menuHelper.CreatePassFailMenu(deltaResultUI.PassFailSetup, deltaResultUI.DisplayOptions));
         return contextMenu;
      }

      /// <summary>
      /// Parameters are column then row. Makes a bold, centred label with a 14 left margin and a 3
      /// bottom margin.
      /// </summary>
      static System.Windows.FrameworkElement CreatePartitionNameTextBlock(string text, int col, int row)
      {
         var tb = new System.Windows.Controls.TextBlock
         {
            Text = text,
            FontWeight = System.Windows.FontWeights.Bold,
            Margin = new System.Windows.Thickness(14, 0, 0, 3),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
         };

         System.Windows.Controls.Grid.SetRow(tb, row);
         System.Windows.Controls.Grid.SetColumn(tb, col);

         return tb;
      }

      /// <summary>
      /// Does nothing if already offline. It cancels the token and then takes the build lock,
      /// holding it until the end so no build can run during teardown. releaseBuildLock makes sure
      /// the lock is released only if this path reached it.
      /// </summary>
      async Task Disable()
      {
         await _enableLock.WaitAsync();
         bool releaseBuildLock = false;
         try
         {
            if(!_online)
            {
               return;
            }
            _online = false;

            _tokenSource.Cancel();
            releaseBuildLock = true;
            await _buildLock.WaitAsync();
            // Fresh token for builds after the next Enable.
            _tokenSource = new System.Threading.CancellationTokenSource();
            foreach(var resultUI in _resultUIs.ToList())
            {
               await resultUI.Disable();
            }
            _resultUIs.Clear();
            _lastPartitionList.Clear();

            // Runs on a worker thread; the partition delta is looked up again by its interface key
            // before its callback is removed.
            await Task.Run(() =>
            {
               _partitionDelta = _resultEngine.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.PARTITION_DELTA.ToString() + "." + _resultName) as Fenreria.Interfaces.ResultEngine.IPartitionDelta;

               _partitionManager.RemoveCallback(_partitionsChangeRouter);
               _partitionDelta?.RemoveCallback(_partitionDeltaChangeRouter);
               _partitionDelta = null;

               if(_translator != null)
               {
                  _translator?.RemoveCallback(_translatorRouter);
                  _translator = null;
               }
            });

            _grid.Children.Clear();
         }
         finally
         {
            if(releaseBuildLock)
            {
               _buildLock.Release();
            }
            _enableLock.Release();
         }
      }

      /// <summary>
      /// Sets _online before registering, so builds triggered by the new callbacks are accepted. If
      /// the engine has no partition delta for the result name, nothing is registered but the
      /// window still counts as online.
      /// </summary>
      async Task Enable()
      {
         await _enableLock.WaitAsync();
         try
         {
            if(_online)
            {
               return;
            }
            _online = true;

            await Task.Run(() =>
            {
               _partitionDelta =
                  _resultEngine.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultEngineInterfaces.PARTITION_DELTA.ToString() + "." + _resultName) as Fenreria.Interfaces.ResultEngine.IPartitionDelta;

               if(_partitionDelta == null)
               {
                  return;
               }

               _partitionManager.AddCallback(_partitionsChangeRouter);
               _partitionDelta.AddCallback(_partitionDeltaChangeRouter);
               _partitionDelta.EventRefresh(_partitionDeltaChangeRouter);

               // Only image results use the intensity translator, so only they add units to the
               // header.
               if(_partitionDelta.ResultType == EvsaLix.Results.ResultType.Image)
               {
                  _translator = _resultTranslatorCLT.GetInterfaceX(Fenreria.Interfaces.ResultEngine.ResultTranslatorInterfaces.INTENSITY_TRANSLATOR.ToString()) as Fenreria.Interfaces.ResultEngine.ITranslateResults;
                  _translator?.AddCallback(_translatorRouter);
                  _translator?.EventRefresh(_translatorRouter);
               }
            });
         }
         finally
         {
            _enableLock.Release();
         }
      }

      /// <summary>
      /// Just before a cell's menu opens, the shared dummy menu is swapped for one built from the
      /// cell stored in the header's Tag.
      /// </summary>
      void Header_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
      {
         var header = sender as System.Windows.FrameworkElement;
         if(header == null)
         {
            return;
         }
         header.ContextMenu = this.CreateContextMenu(header.Tag as DeltaResultUI);
      }

      /// <summary>
      /// The header is assigned through UserInterfaceTask.OnMain, so this can be called from the
      /// constructor or from a translator state event.
      /// </summary>
      void UpdateHeader()
      {
         var headerText = _translator == null ? _headerWithoutUnits : (_headerWithoutUnits + " (" + _translator.Units + ")");
         UserInterfaceTask.OnMain.Invoke(() => this.Header = headerText);
      }

      /// <summary>
      /// Visible enables; Hidden or Collapsed disables.
      /// </summary>
      async Task UpdateOnline()
      {
         bool isVisible = Visibility == System.Windows.Visibility.Visible;
         if(isVisible)
         {
            await this.Enable();
         }
         else
         {
            await this.Disable();
         }
      }

      /// <summary>
      /// Opening or closing an auto-hidden window re-evaluates whether it is online.
      /// </summary>
      async void Window_AutoHideOpenChanged(object sender, System.Windows.RoutedEventArgs e)
      {
         await this.UpdateOnline();
      }

      /// <summary>
      /// Closing always takes the window offline, whatever its visibility.
      /// </summary>
      async void Window_Closing(object sender, DevComponents.WpfDock.CancelSourceRoutedEventArgs e)
      {
         await this.Disable();
      }

      /// <summary>
      /// Ignored until Loaded has run once.
      /// </summary>
      async void Window_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
      {
         if(!_loadedFired)
         {
            return;
         }

         await this.UpdateOnline();
      }

      async void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Sometimes this method gets called when dock window is created and sometimes (seemingly when window is hidden) it does not.  
         // Baffling.  Therefore, the reliance on the _loadedFired flag.
         _loadedFired = true;
         await this.UpdateOnline();
      }

      /// <summary>
      /// Signals the current token, then blocks the calling thread until any running build releases
      /// the build lock. Releasing right after Wait means it only waits and does not hold the lock.
      /// A new token is then installed for the next build.
      /// </summary>
      void Cancel()
      {
         _tokenSource.Cancel();
         _buildLock.Wait();
         _buildLock.Release();
         _tokenSource = new System.Threading.CancellationTokenSource();
      }
   };
};
