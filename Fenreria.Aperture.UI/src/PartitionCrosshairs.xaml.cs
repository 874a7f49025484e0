/*
 * Shows a window with one row per partition other than FULL_FRAME, each holding a tracking check
 * box and X and Y spin editors for that partition's crosshair centre. The constructor gets the
 * partition manager from the result engine and builds the rows, saving every starting value. Each
 * handler finds the crosshair under the key "CROSSHAIR." plus the partition ID taken from the
 * control's Tag. It converts display values back to base units, records the ID in _changedIDs, and
 * applies the change at once on a new thread. Cancel puts the saved values back for the recorded
 * IDs. OK only closes, since edits are already live.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Controls;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace Fenreria.Aperture.UI
{
    /// <summary>
    /// Interaction logic for PartitionCrosshairs.xaml
    /// </summary>
    public partial class PartitionCrosshairs : Window
    {
        /// <summary>
        /// Looked up by name on every use; the partition manager and each crosshair are read from
        /// it rather than stored per row.
        /// </summary>
        ISupportGetInterfaceX _resultEngine;
        IPartitionManager _partitionManager;
        ITranslateResults _xTranslator;
        ITranslateResults _yTranslator;
        ITranslateResults _lengthTranslator;
        /// <summary>
        /// Snapshots taken while building the rows, keyed by partition ID, in display units; Cancel
        /// reads them to restore the crosshairs.
        /// </summary>
        Dictionary<string, decimal> _origXValues;
        Dictionary<string, decimal> _origYValues;
        Dictionary<string, bool> _origEnableds;
        /// <summary>
        /// IDs edited since the rows were built, each held once; Cancel restores only these.
        /// </summary>
        List<string> _changedIDs;

        /// <summary>
        /// Editors keyed by partition ID, so the check box handler can enable or disable the
        /// matching pair.
        /// </summary>
        Dictionary<string, SpinEdit> _xValues = new Dictionary<string, SpinEdit>();
        Dictionary<string, SpinEdit> _yValues = new Dictionary<string, SpinEdit>();
        public PartitionCrosshairs(ISupportGetInterfaceX resultEngine,
            ITranslateResults xTranslator,
            ITranslateResults yTranslator,
            ITranslateResults lengthTranslator)
        {
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
            _resultEngine = resultEngine;
            // The manager is required for building the grid, so a missing or wrongly typed
            // interface fails here instead of later.
            _partitionManager = _resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
            if (_partitionManager == null)
                throw new InvalidOperationException("PartitionCrosshairs is unable to get the partitionManager");
            _xTranslator = xTranslator;
            _yTranslator = yTranslator;
            _lengthTranslator = lengthTranslator;

            CreateGrid();
        }

        void CreateGrid()
        {
            /// Get origional values
            _origXValues = new Dictionary<string, decimal>();
            _origYValues = new Dictionary<string, decimal>();
            _origEnableds = new Dictionary<string, bool>();

            _changedIDs = new List<string>();

            int i = 1;
            // One base unit, converted to display units, used as the step of both spin editors.
            var lengthOneMicron = (decimal)_lengthTranslator.Translate(1.0);

            foreach (var pID in _partitionManager.PartitionIDs)
            {
                // nameof gives the literal "FULL_FRAME", so only the partition with exactly that
                // ID is left out.
                if (pID != nameof(MasterFrameName.FULL_FRAME))
                {
                    var crosshair = _resultEngine.GetInterfaceX(ResultEngineInterfaces.CROSSHAIR.ToString() + "." + pID) as ICrosshair;
                    var x = (decimal)_xTranslator.Translate(crosshair.Center.X);
                    var y = (decimal)_yTranslator.Translate(crosshair.Center.Y);
                    var partition = _partitionManager.GetPartition(pID);

                    // Offsets and sizes are multiplied by the partition's maximum extent; e.g.
                    // OffsetX 0.25, Width 0.5 and MaxWidth 1000 give an X range of 250 to 750
                    // before translation.
                    var partOffsetX = partition.OffsetX * partition.MaxWidth;
                    var partOffsetY = partition.OffsetY * partition.MaxHeight;

                    var rD = new RowDefinition();
                    _partitionGrid.RowDefinitions.Add(rD);
                    var cbTrackingEnabled = new CheckBox();
                    cbTrackingEnabled.Content = _partitionManager.NameOf(_partitionManager.GetPartition(pID));
                    cbTrackingEnabled.Margin = new Thickness(5, 5, 0, 0);
                    cbTrackingEnabled.IsChecked = (crosshair.Tracking == CrosshairTracking.CENTROID);
                    cbTrackingEnabled.Tag = pID;
                    cbTrackingEnabled.Click += checkBox_Checked;
                    var spinEditX = new SpinEdit();
                    spinEditX.DisplayScientific = true;
                    spinEditX.Precision = 3;
                    spinEditX.Change = lengthOneMicron;
                    spinEditX.Tag = pID;
                    spinEditX.Minimum = (decimal)_xTranslator.Translate(partOffsetX);
                    spinEditX.Maximum = (decimal)_xTranslator.Translate(partOffsetX + partition.Width * partition.MaxWidth);
                    // The handler is attached before Value is assigned on the next line, so
                    // setting the start value can already run spinEditX_ValueChanged.
                    spinEditX.ValueChanged += spinEditX_ValueChanged;
                    spinEditX.Value = x;
                    spinEditX.Margin = new Thickness(5, 5, 0, 0);
                    var xUnits = new TextBlock();
                    xUnits.VerticalAlignment = VerticalAlignment.Center;
                    xUnits.Margin = new Thickness(5, 5, 0, 0);
                    var spinEditY = new SpinEdit();
                    spinEditY.Value = y;
                    spinEditY.Change = lengthOneMicron;
                    spinEditY.Margin = new Thickness(5, 5, 0, 0);
                    spinEditY.DisplayScientific = true;
                    spinEditY.Precision = 3;
                    spinEditY.Tag = pID;
                    spinEditY.Maximum = (decimal)_yTranslator.Translate(partOffsetY);
                    spinEditY.Minimum = (decimal)_yTranslator.Translate(partOffsetY + partition.Height * partition.MaxHeight);
                    spinEditY.ValueChanged += spinEditY_ValueChanged;
                    var yUnits = new TextBlock();
                    yUnits.VerticalAlignment = VerticalAlignment.Center;
                    yUnits.Text = _yTranslator.Units;
                    yUnits.Margin = new Thickness(5, 5, 0, 0);

                    // Only these four controls go into the grid.
                    _partitionGrid.Children.Add(cbTrackingEnabled);
                    _partitionGrid.Children.Add(spinEditX);
                    _partitionGrid.Children.Add(spinEditY);
                    _partitionGrid.Children.Add(yUnits);

                    Grid.SetColumn(cbTrackingEnabled, 0);
                    Grid.SetColumn(spinEditX, 1);
                    Grid.SetColumn(spinEditY, 2);
                    Grid.SetColumn(yUnits, 3);

                    // Rows start at 1 because i starts at 1, so row 0 is left free; i advances
                    // once per partition on the last call.
                    Grid.SetRow(cbTrackingEnabled, i);
                    Grid.SetRow(spinEditX, i);
                    Grid.SetRow(spinEditY, i);
                    Grid.SetRow(yUnits, i++);

                    // Saved after Value is assigned, so the snapshot holds the value as the editor
                    // stores it.
                    _origXValues[pID] = spinEditX.Value;
                    _xValues[pID] = spinEditX;

                    _origYValues[pID] = spinEditY.Value;
                    _yValues[pID] = spinEditY;

                    _origEnableds[pID] = (bool)cbTrackingEnabled.IsChecked;

                    // Editors start disabled when the crosshair is not in CENTROID tracking,
                    // matching what the check box handler does later.
                    spinEditX.IsEnabled = _origEnableds[pID];
                    spinEditY.IsEnabled = _origEnableds[pID];
                }
            }

            // Measuring against a large size and arranging at the desired size gives ActualWidth
            // and ActualHeight, which set the window size plus a margin, since ResizeMode forbids
            // resizing.
            _partitionGrid.Measure(new Size(10000, 10000));
            _partitionGrid.Arrange(new Rect(_partitionGrid.DesiredSize));
            Width = _partitionGrid.ActualWidth + 10;
            Height = _partitionGrid.ActualHeight + 50;

            // Clears any IDs that handlers added while the rows were being set up, so Cancel only
            // covers edits the user makes afterwards.
            _changedIDs.Clear();
        }

        void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag set in CreateGrid carries the partition ID linking the check box to its
            // editors and crosshair.
            var cb = sender as CheckBox;
            var pID = (string)cb.Tag;
            var newEnabled = cb.IsChecked.Value;
            _xValues[pID].IsEnabled = newEnabled;
            _yValues[pID].IsEnabled = newEnabled;
            var crosshair = _resultEngine.GetInterfaceX(
                ResultEngineInterfaces.CROSSHAIR.ToString() + "." + pID) as ICrosshair;
            if (!_changedIDs.Contains(pID))
                _changedIDs.Add(pID);
            // The setter runs on its own thread, so the UI thread returns at once; newEnabled is
            // captured before the thread starts.
            ThreadStart tStart = () =>
            {
                crosshair.Tracking = newEnabled ? CrosshairTracking.CENTROID : CrosshairTracking.DISABLED;
            };
            var t = new Thread(tStart);
            t.Start();
        }

        void spinEditX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            var spinX = sender as SpinEdit;
            var pID = (string)spinX.Tag;
            var crosshair = _resultEngine.GetInterfaceX(
                ResultEngineInterfaces.CROSSHAIR.ToString() + "." + pID) as ICrosshair;
            // pt is a copy of the current centre with only X replaced, so Y keeps the value read
            // here when Center is written back.
            var pt = crosshair.Center;
            pt.X = _xTranslator.TranslateToBase((double)spinX.Value);
            if (!_changedIDs.Contains(pID))
            _changedIDs.Add(pID);
            ThreadStart tStart = () =>
            {
                crosshair.Center = pt;
            };
            var t = new Thread(tStart);
            t.Start();
        }

        void spinEditY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            var spinX = sender as SpinEdit;
            var pID = (string)spinX.Tag;
            var crosshair = _resultEngine.GetInterfaceX(
                ResultEngineInterfaces.CROSSHAIR.ToString() + "." + pID) as ICrosshair;
            var pt = crosshair.Center;
            // Same as the X handler, replacing only Y and keeping the X read from the crosshair.
            pt.Y = _yTranslator.TranslateToBase((double)spinX.Value);
            if (!_changedIDs.Contains(pID))
                _changedIDs.Add(pID);
            ThreadStart tStart = () =>
            {
                crosshair.Center = pt;
            };
            var t = new Thread(tStart);
            t.Start();
        }

        /// <summary>
        /// Restores each changed crosshair's centre and tracking from the snapshots, converting
        /// display values back to base units. IDs never touched keep their current state.
        /// </summary>
        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var id in _changedIDs)
            {
                if (id != nameof(MasterFrameName.FULL_FRAME))
                {
                    var newX = _xTranslator.TranslateToBase((double)_origXValues[id]);
                    var newY = _yTranslator.TranslateToBase((double)_origYValues[id]);
                    var newTracking = _origEnableds[id] ? CrosshairTracking.CENTROID : CrosshairTracking.DISABLED;
                    var crosshair = _resultEngine.GetInterfaceX(
                    ResultEngineInterfaces.CROSSHAIR.ToString() + "." + id) as ICrosshair;
                    // Centre is set before tracking within one thread. Each partition gets its own
                    // thread, so the dialog closes without waiting for them.
                    ThreadStart tStart = () =>
                    {
                        crosshair.Center = new Point(newX, newY);
                        crosshair.Tracking = newTracking;
                    };
                    var t = new Thread(tStart);
                    t.Start();
                }
            }
            Close();
        }

        /// <summary>
        /// Edits were applied as they were made, so accepting them needs nothing but closing.
        /// </summary>
        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
