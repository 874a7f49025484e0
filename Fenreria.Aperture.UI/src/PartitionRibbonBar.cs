/*
 * A WPF ribbon bar that shows the partitions held by the result engine's partition manager. It
 * lets the user switch, rename and remove partitions, add one from the manual aperture, and see
 * the active partition's center and size in translated units. The constructor fetches every needed
 * interface and registers routers. Change notifications then come back through router events, and
 * each handler marshals its UI work onto the dispatcher with a synchronous Send-priority Invoke.
 * User actions call the partition manager on new background threads, so their visible effects
 * arrive only later through those same router callbacks.
 */
namespace Fenreria.Aperture.UI
{
    using EvsaLix.Results.Translation;
    using DevComponents.WpfRibbon;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers;
    using Fenreria.Shared.Routers.Result_Engine;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class PartitionRibbonBar : RibbonBar, IVisibilityPersistence
    {
        #region Private Data

        /// <summary>
        /// Turns manual aperture notifications into IsEnabledChange, which drives the add button's
        /// visibility.
        /// </summary>
        private ApertureChangeRouter _apertureRouter = new ApertureChangeRouter();
        /// <summary>
        /// Carries partition manager notifications; all three handlers are attached before the
        /// router is registered with the manager.
        /// </summary>
        private PartitionsChangeRouter _partitionsRouter = new PartitionsChangeRouter();
        /// <summary>
        /// Kept after construction because the crosshair dialog is built from it.
        /// </summary>
        private ISupportGetInterfaceX _resultEngine;

        private IPartitionManager _partitionManager;

        private IManualAperture _manualAperture;

        /// <summary>
        /// The three translators turn partition format values into displayed units in SetDimensions
        /// and are handed to the crosshair dialog.
        /// </summary>
        private ITranslateResults _xTranslator;
        private ITranslateResults _yTranslator;
        private ITranslateResults _lengthTranslator;
        #endregion

        #region public: member functions

        /// <summary>
        /// Throws InvalidOperationException when any required interface cannot be obtained or any
        /// callback registration reports failure, so a constructed bar always has every field set.
        /// </summary>
        public PartitionRibbonBar(ISupportGetInterfaceX resultEngine, ISupportGetInterfaceX resultTranslator)
        {
            InitializeComponent();

            // Set before SetTooltips runs, so the resource strings it reads are looked up in this
            // culture.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _resultEngine = resultEngine;
            if (_resultEngine == null)
            {
                throw new InvalidOperationException("PartionRibbonBar need the result engine");
            }

            _manualAperture = _resultEngine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString()) as IManualAperture;
            if (_manualAperture == null)
            {
                throw new InvalidOperationException("Partition Ribbon Bar is unable to get the manual aperture");
            }

            _partitionManager = _resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
            if (_partitionManager == null)
            {
                throw new InvalidOperationException("Partition Ribbon Bar is unable to get the partition manager");
            }

            // Needs InitializeComponent to have run, since it reads the tooltips of the named
            // controls.
            SetTooltips();

            // The handler is attached before registration and refresh, so any event raised by
            // EventRefresh already sets the add button's visibility.
            _apertureRouter.IsEnabledChange += ApertureEnableChange;
            if (!_manualAperture.AddCallback(_apertureRouter))
            {
                throw new InvalidOperationException("Partition Ribbon Bar failed to register for aperture change events");
            }

            // Pushes the aperture's current state through the router instead of waiting for the
            // next change.
            _manualAperture.EventRefresh(_apertureRouter);


            _partitionsRouter.ActivePartitionChange += ActivePartitionChange;

            _partitionsRouter.NumPartitionsChange += NumPartitionsChange;
            _partitionsRouter.PartitionNameChange += PartitionNameChange;
            if (!_partitionManager.AddCallback(_partitionsRouter))
            {
                throw new InvalidOperationException("Partition Ribbon Bar failed to register for partitions change events");
            }

            // Shows the selector as an inline drop-down list whose items are menu-item buttons
            // built in SetPartionNameList.
            _partitionSelector.FontWeight = FontWeights.Normal;
            _partitionSelector.Role = eButtonRole.List;
            _partitionSelector.ExpandPosition = eExpandPosition.Bottom;
            _partitionSelector.InlineExpand = true;
            _partitionSelector.PopupType = eDropDownType.Standard;

			_xTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString()) as ITranslateResults;
			if(_xTranslator == null)
			{
				throw new InvalidOperationException("Partition Ribbon Bar is unable to find the X-Coord translator");
			}
			_yTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString()) as ITranslateResults;
			if (_yTranslator == null)
			{
				throw new InvalidOperationException("Partition Ribbon Bar is unable to find the Y-Coord translator");
			}
			_lengthTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
			if (_lengthTranslator == null)
			{
				throw new InvalidOperationException("Partition Ribbon Bar is unable to find the Length translator");
			}

			// Runs only after all three translators are found, because the refresh can reach
			// ActivePartitionChange, which calls SetDimensions, and that reads the translator
			// fields.
			_partitionManager.EventRefresh(_partitionsRouter);

            // Get Translator State
            ISupportServerChange translatorState = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString()) as ISupportServerChange;
            if(translatorState == null)
            {
                throw new InvalidOperationException("Partition Ribbon Bar was unable to get the TranslatorState from the ResultTranslatorCLT");
            }
            TranslatorStateRouter translatorStateRouter = new TranslatorStateRouter();
            // A change of units or of origin reruns SetDimensions, so the shown figures follow the
            // new setting.
            translatorStateRouter.BeamWidthUnitsChange += SetDimensions;
            if(!translatorState.AddCallback(translatorStateRouter))
            {
                throw new InvalidOperationException("Partition Ribbon Bar was uanble to register for TranslatorState changes");
            }

            // Get Origin
            OriginChangeRouter originRouter = new OriginChangeRouter();
            ISupportServerChange origin = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString()) as ISupportServerChange;
            if (origin == null)
            {
                throw new InvalidOperationException("Partition Ribbon Bar was unable to get the Origin from the ResultTranslator");
            }
            if(!origin.AddCallback(originRouter))
            {
                throw new InvalidOperationException("Partition Ribbon Bar was unable to register for Origin change events");
            }
            originRouter.OriginChange += SetDimensions;

            // The ribbon's dialog launcher opens the crosshair dialog.
            LaunchDialog += CrosshairDialogLauncherClicked;
        }
        #endregion



        #region TreePattern Callbacks

        /// <summary>
        /// A rename and a count change both rebuild the whole list the same way.
        /// </summary>
        private void PartitionNameChange(object sender)
        {
            SetPartionNameList(sender as IPartitionManager);
        }
        private void NumPartitionsChange(object sender)
        {
            SetPartionNameList(sender as IPartitionManager);
        }

        /// <summary>
        /// Reads names and the active name on the calling thread, then replaces every item on the
        /// UI thread. The launcher is hidden when exactly one partition exists: names ["Full
        /// Frame"] give Count 1 and Collapsed, while two names give Visible. Throws if the sender
        /// is not a partition manager.
        /// </summary>
        private void SetPartionNameList(IPartitionManager pm)
        {
            if (pm == null)
            {
                throw new InvalidOperationException("Expecting an IPartitionManager here");
            }
            IList<string> names = pm.GetPartitionNames();
            string currName = pm.ActivePartition;
            Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => { 
                _partitionSelector.Items.Clear();
                DialogLauncherVisible = names.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
                foreach (string n in names)
                {
                    ButtonEx item = new ButtonEx();
                    item.Header = n;
                    item.StaysOpenOnClick = false;
                    item.IsCheckable = true;
                    item.Role = eButtonRole.MenuItem;
                    // Items are recreated on each rebuild, so each new button needs its own click
                    // handler.
                    item.Click += partitionButton_Click;
                    _partitionSelector.Items.Add(item);
                    // Exact string match; if the active name is missing from the list, no item
                    // ends up checked.
                    if (currName == n)
                    {
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsChecked = false;
                    }
                }
            }));
        }
        /// <summary>
        /// Rechecks items by header, then updates the name box and the figures. For "Full Frame"
        /// the remove button is Hidden, which keeps its layout space, and the name box is disabled.
        /// </summary>
        private void ActivePartitionChange(object sender)
        {
            IPartitionManager pm = sender as IPartitionManager;
            if (pm == null)
            {
                throw new InvalidOperationException("Expecting an IPartitionManager here");
            }
            Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                foreach (ButtonEx item in _partitionSelector.Items)
                {
                    item.IsChecked = (pm.ActivePartition == (string)item.Header);
                    if (item.IsChecked)
                    {
                        bool full = ((string)item.Header == "Full Frame");
                        _cancelPartitionButton.Visibility =  full ? Visibility.Hidden : Visibility.Visible;
                        _partitionName.IsEnabled = !full;
                    }
                }
                _partitionName.Text = pm.ActivePartition;
                // Called with a null sender. Its nested Invoke is made from the UI thread and so
                // runs inline.
                SetDimensions(null);
            }));

        }
        /// <summary>
        /// Center is half the extent plus the offset, translated. For example, Major 200 and
        /// OffsetX 50 pass 200 / 2.0 + 50 = 150 to the X translator, while Width passes 200 to the
        /// length translator. Values print with three decimals and the units.
        /// </summary>
        private void SetDimensions(object sender)
        {
            Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                // The full frame shows no figures, so all four labels are collapsed rather than
                // filled.
                if(_partitionManager.ActivePartition == "Full Frame")
                {
                    _centerX.Visibility = Visibility.Collapsed;
                    _centerY.Visibility = Visibility.Collapsed;
                    _width.Visibility = Visibility.Collapsed;
                    _height.Visibility = Visibility.Collapsed;
                }
                else
                {
                    var format = _partitionManager.GetPartition(_partitionManager.ActivePartition).LimitingFormat;
                    _centerX.Text = string.Format("X Pos: {0:n3} {1}", _xTranslator.Translate(format.Major / 2.0 + format.OffsetX), _xTranslator.Units);
                    _centerY.Text = string.Format("Y Pos: {0:n3} {1}", _yTranslator.Translate(format.Minor / 2.0 + format.OffsetY), _xTranslator.Units);
                    _width.Text = string.Format("Width: {0:n3} {1}", _lengthTranslator.Translate(format.Major), _lengthTranslator.Units);
                    _height.Text = string.Format("Height: {0:n3} {1}", _lengthTranslator.Translate(format.Minor), _lengthTranslator.Units);
                    _centerX.Visibility = System.Windows.Visibility.Visible;
                    _centerY.Visibility = System.Windows.Visibility.Visible;
                    _width.Visibility = System.Windows.Visibility.Visible;
                    _height.Visibility = System.Windows.Visibility.Visible;
                }
            }));

        }
        /// <summary>
        /// Shows the add button only while the manual aperture reports itself enabled. Throws if
        /// the sender is not the manual aperture.
        /// </summary>
        private void ApertureEnableChange(object sender)
        {
            IManualAperture manual = sender as IManualAperture;
            if (manual == null)
            {
                throw new InvalidOperationException("Expecting the manual aperture here");
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _addPartitionButton.Visibility = (manual.IsEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }));

        }

        #endregion

        #region User Events

        /// <summary>
        /// Opens the dialog modally, owned by the main window, placed at the clicked element's
        /// screen origin shifted by this bar's desired width and height.
        /// </summary>
        private void CrosshairDialogLauncherClicked(object sender, RoutedEventArgs e)
        {
            PartitionCrosshairs launcher = new PartitionCrosshairs(_resultEngine, _xTranslator, _yTranslator, _lengthTranslator);
            launcher.ShowInTaskbar = false;
            Point p = (e.OriginalSource as Visual).PointToScreen(new Point(0, 0));
            launcher.Top = p.Y + this.DesiredSize.Height;
            launcher.Left = p.X + DesiredSize.Width;
            launcher.Owner = Application.Current.MainWindow;
            launcher.ShowInTaskbar = false;
            launcher.ShowDialog();
        }

        /// <summary>
        /// The new partition appears through the NumPartitionsChange and ActivePartitionChange
        /// callbacks, not from this method.
        /// </summary>
        private void _addPartitionButton_Click(object sender, RoutedEventArgs e)
        {
            new System.Threading.Thread(new ThreadStart(() =>
            {
                // A null name is passed. Full-frame size is the aperture size divided by its
                // percent, and the origin is the center percent minus half the size percent. For
                // example, Width 100 with WidthPercent 0.25 gives 400, and CenterXPercent 0.5
                // gives 0.5 − 0.125 = 0.375.
                _partitionManager.GetOrCreatePartition(null, (int)(_manualAperture.Width / _manualAperture.WidthPercent), (int)(_manualAperture.Height / _manualAperture.HeightPercent), _manualAperture.WidthPercent, _manualAperture.HeightPercent, _manualAperture.CenterXPercent - _manualAperture.WidthPercent / 2, _manualAperture.CenterYPercent - _manualAperture.HeightPercent / 2);
            })).Start();
            
        }

        /// <summary>
        /// Removes whichever partition is active when the background thread runs, which is read
        /// there and not at click time.
        /// </summary>
        private void _cancelPartitionButton_Click(object sender, RoutedEventArgs e)
        {
            new System.Threading.Thread(new ThreadStart(() =>
            {
                _partitionManager.RemovePartition(_partitionManager.ActivePartition);
            })).Start();
           
        }

        /// <summary>
        /// Each of the four controls' ToolTip must be a SuperToolTip, otherwise the cast yields
        /// null and the assignment throws.
        /// </summary>
        private void SetTooltips()
        {
            (_centerX.ToolTip as SuperToolTip).Header = "X Center Postion";
            (_centerX.ToolTip as SuperToolTip).Content = Properties.Resources.partitionXContent;
            (_centerY.ToolTip as SuperToolTip).Header = "Y Center Postion";
            (_centerY.ToolTip as SuperToolTip).Content = Properties.Resources.partitionYContent;
            (_height.ToolTip as SuperToolTip).Header = Properties.Resources.partitionHeightHeader;
            (_height.ToolTip as SuperToolTip).Content = Properties.Resources.partitionHeightContent;
            (_width.ToolTip as SuperToolTip).Header = Properties.Resources.partitionWidthHeader;
            (_width.ToolTip as SuperToolTip).Content = Properties.Resources.partitionWidthContent;
        }

        private void partitionButton_Click(object sender, RoutedEventArgs e)
        {
            // The header is read on the UI thread before the thread starts. Check marks change
            // only when ActivePartitionChange arrives.
            string name = (string)(sender as ButtonEx).Header;
            new System.Threading.Thread(new ThreadStart(() =>
            {
                _partitionManager.ActivePartition = name;
            })).Start();
            
        }

        /// <summary>
        /// Only Return commits a rename. The text is captured on the UI thread, and Handled stops
        /// further handling of that key.
        /// </summary>
        private void partitionNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            string newName = _partitionName.Text;
            e.Handled = true;
            new System.Threading.Thread(new ThreadStart(() =>
            {
                // Renames whichever partition is active when the thread runs; the list and name
                // box refresh through PartitionNameChange.
                _partitionManager.RenamePartition(_partitionManager.ActivePartition, newName);
            })).Start();
            
        }
        #endregion

        #region IVisibilityPersistance
        /// <summary>
        /// Returns the partition privilege's enum name as this bar's key for visibility
        /// persistence.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get
            {
                return AperturePrivileges.PARTITION_PRIVILEGE.ToString();
            }
        }
        #endregion
    }
}
