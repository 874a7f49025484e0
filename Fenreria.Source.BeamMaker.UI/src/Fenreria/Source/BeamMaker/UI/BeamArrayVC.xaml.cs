/*
 * Shows and edits the selected beam and its X/Y location. The beam maker's XLoc and YLoc are
 * multiplied by the current frame width and height for display in the spin edits, and user edits
 * are divided by them before being written back. The width and height are parsed from the raw data
 * source's current frame format name, which a second router delivers. Server-driven updates raise
 * _beamSelectionFiredByServer around each dispatcher write, so the combo box and spin-edit
 * handlers do not send those values back.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataServer;
using DataSourceInterfaces = Fenreria.Interfaces.DataSource.DataSourceInterfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public partial class BeamArrayVC : IVisibilityPersistence, IInitialized
    {
        readonly ICoreLogicTrunk _bmTrunk;
        readonly RawDataSourceRouter _frmFormatRouter = new RawDataSourceRouter("BeamArrayVC");
        /// <summary>
        /// Shared by the combo box and both spin edits; it is true only inside one dispatcher item
        /// at a time.
        /// </summary>
        bool _beamSelectionFiredByServer;
        Interfaces.DataServer.IConsumer _consumer;

        // current frame format sizes
        int _width;
        /// <summary>
        /// Both stay 0 until the first frame format arrives. Until then locations display as 0, and
        /// a user edit divides by zero, which in double arithmetic gives infinity or NaN.
        /// </summary>
        int _height;

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString { get { return BeamMakerVisibility.BEAMSELECTION.ToString(); } }

        #endregion

        public BeamArrayVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            if (trunk == null)
            {
                throw new ArgumentException("Valid trunk object required to create BeamArrayVC");
            }
            _bmTrunk = trunk;

            Visibility = Visibility.Visible;
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as Interfaces.DataServer.IConsumer;

            //IBeamMaker events.
            var accessRouter = new BMBeamMakerRouter("BeamArrayVC");
            accessRouter.BeamSelectedChange += SelectedBeamChange;
            accessRouter.BeamLocationChange += SelectedBeamChange;
            _bmTrunk.EventRefresh(accessRouter);
            _bmTrunk.AddCallback(accessRouter);

            //RawDataSource events.
            _frmFormatRouter.FrameFormatChange += FrameFormatChanged;
            _bmTrunk.AddCallback(_frmFormatRouter);
            _bmTrunk.EventRefresh(_frmFormatRouter);
        }

        void FrameFormatChanged(object sender)
        {
            var rds = sender as Interfaces.RawDataSource.IRawDataSource;
            if (rds == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            IBeamMaker  bm;
            try
            {
                var currentFF = rds.CurrentFrameFormatName;
                // A name such as "640X480:30" splits into "640", "480" and "30", giving width 640
                // and height 480. A name with no 'X' or ':' leaves one element, and reading
                // sizes[1] throws; that exception is caught below and reported.
                var sizes = currentFF.Split(new[] { 'X', ':' });

                _width = Int32.Parse(sizes[0]); 
                _height = Int32.Parse(sizes[1]);
                // The lookup sits inside the try, so a failure here is also reported and the old
                // sizes stay as the last parsed values.
                bm = (IBeamMaker)_bmTrunk.GetInterfaceX("BEAMMAKER");

            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // Only the locations are rescaled to the new frame size; the beam selection is left
            // unchanged.
            this.xLocationSpinEdit.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _beamSelectionFiredByServer = true;
                // XLoc is read here on the UI thread, outside the try above. For example, XLoc
                // 0.25 with width 640 shows 160.
                xLocationSpinEdit.Value = (decimal)(bm.XLoc * _width);
                _beamSelectionFiredByServer = false;
            }));
            this.yLocationSpinEdit.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _beamSelectionFiredByServer = true;
                yLocationSpinEdit.Value = (decimal)(bm.YLoc * _height);
                _beamSelectionFiredByServer = false;
            }));
        }

        /// <summary>
        /// Handles both selection and location changes, because either can change the index or
        /// coordinates shown.
        /// </summary>
        void SelectedBeamChange(object sender)
        {
            int selectedBeamIndex;
            double xLocation;
            double yLocation;
            var bm = sender as IBeamMaker;
            if (bm == null)
            {
                throw new ArgumentException("IBeamMaker Expected!");
            }
            try
            {
                // All values are read and scaled before dispatching, so a failing read is reported
                // and no control is touched.
                selectedBeamIndex = bm.BeamSelect;
                xLocation = bm.XLoc * _width;
                yLocation = bm.YLoc * _height;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // Each control gets its own dispatcher item, and each item raises and clears the flag
            // itself around its single write.
            SelectedBeamComboBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _beamSelectionFiredByServer = true;
                SelectedBeamComboBox.SelectedIndex = selectedBeamIndex;
                _beamSelectionFiredByServer = false;
            }));
            this.xLocationSpinEdit.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _beamSelectionFiredByServer = true;
                xLocationSpinEdit.Value = (decimal)xLocation;
                _beamSelectionFiredByServer = false;
            }));
            this.yLocationSpinEdit.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                _beamSelectionFiredByServer = true;
                yLocationSpinEdit.Value = (decimal)yLocation;
                _beamSelectionFiredByServer = false;
            }));
        }

        public void InitializeDone() { }

        #region BeamLocation Button Clicks

        void SelectedBeamComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_beamSelectionFiredByServer || _bmTrunk == null) return;

            try
            {
                var bm = (IBeamMaker)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString());
                var selectedItem = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
                // WPF reports -1 when nothing is selected, and that value is not sent to the beam
                // maker.
                if (selectedItem != -1)
                {
                    bm.BeamSelect = selectedItem;
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        void xLocationSpinEdit_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_beamSelectionFiredByServer || _bmTrunk == null) return;

            try
            {
                // The literal equals the enum name BeamMakerInterfaces.BEAMMAKER.ToString() used
                // elsewhere, so the same interface is looked up.
                var bm = (IBeamMaker)_bmTrunk.GetInterfaceX("BEAMMAKER");
                var xLoc = (sender as Controls.SpinEdit).Value;
                // Inverse of the display scaling: 160 entered with width 640 writes 0.25.
                bm.XLoc = (double)xLoc / _width;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        void yLocationSpinEdit_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_beamSelectionFiredByServer || _bmTrunk == null) return;

            try
            {
                var bm = (IBeamMaker)_bmTrunk.GetInterfaceX("BEAMMAKER");
                var yLoc = (sender as Controls.SpinEdit).Value;
                bm.YLoc = (double)yLoc / _height;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        #endregion

    }
}
