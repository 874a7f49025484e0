/*
 * Ribbon panel for camera offset correction. The user picks a compression axis (none, X or Y),
 * sets an offset angle either in degrees or as its cosine ratio, and toggles and sizes optical
 * scaling. User edits are pushed to the processor or the optical scale. Those objects report their
 * state back through routers, whose events update the controls on the dispatcher. Guard flags are
 * raised while server values are written into controls, so the change events they trigger are not
 * sent back. The constructor throws if the processor, its change registration, the result
 * translator trunk or the optical scale is unavailable.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared.Routers.DataSource;
using Fenreria.Shared.Routers.Result_Engine;


namespace Fenreria.Capture.UI
{
    /// <summary>
    /// Interaction logic for CameraOffset.xaml
    /// </summary>
    public partial class CameraOffsetUI : IVisibilityPersistence, IInitialized
    {
        #region members
        ICoreLogicTrunk _dataSourceTrunk;
        IProcessor _processor;
        /// <summary>
        /// True while controls are being filled from the processor; AngleChanged and RatioChanged
        /// return early while it is set.
        /// </summary>
        bool _angleChangeFiredByServer;
        /// <summary>
        /// Multiplying degrees by this gives radians, e.g. 60 * π/180 ≈ 1.047.
        /// </summary>
        const double RADIAN_CONVERSION = Math.PI/180;
        /// <summary>
        /// Last angle entered through AngleSpinEdit, reapplied when an X or Y axis is chosen;
        /// server updates do not change it.
        /// </summary>
        double _angle = 0.1;

        private IOpticalScale _opticalScale;
        private readonly OpticalScaleChangeRouter _opticalScaleRouter = new OpticalScaleChangeRouter();
        /// <summary>
        /// Guards the optical scaling checkbox and value box in the same way
        /// _angleChangeFiredByServer guards the angle controls.
        /// </summary>
        private bool _enableFiredFromServer;
        private bool _scaleChangeFiredFromServer;

        #endregion members


        #region factory
        public CameraOffsetUI(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            InitializeAxisSelection();
            InitializeOpticalScaling();

            // only allow Camera Offset correction if licensed
            if (dataSourceTrunk.GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) is IPrivilege privilege)
            {
                // Without a privilege interface the visibility is left unchanged.
                Visibility = privilege.GetEnabled(CapturePrivileges.CAMERAOFFSET_RIBBONBAR_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;
            }

            // get link to processing system
            _dataSourceTrunk = dataSourceTrunk;
            _processor = (IProcessor)_dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString());

            if(_processor == null)
                throw new InvalidOperationException("CameraOffest UI element was unable to get the core processor");

            // Camera UI respond to Processor server changes (offset angle)
            _angleChangeFiredByServer = true;
            // The guard was raised just before, so setting ranges and steps cannot push values to
            // the processor.
            _processor.OffSetAngleRange(out var minAngle, out var maxAngle, out var stepAngle);
            // The angle minimum is one step above the processor's reported minimum.
            AngleSpinEdit.Minimum = (decimal)(minAngle + stepAngle);
            // Cosine falls as the angle rises from 0 to 180 degrees, so the ratio bounds swap: the
            // smallest angle gives the largest ratio. E.g. an angle range of 0 to 60 gives ratios
            // from 0.5 to 1.
            RatioSpinEdit.Maximum = (decimal)Math.Cos(minAngle * RADIAN_CONVERSION);
            AngleSpinEdit.Maximum = (decimal)maxAngle;
            RatioSpinEdit.Minimum = (decimal)Math.Cos(maxAngle * RADIAN_CONVERSION);
            AngleSpinEdit.Change = (decimal) stepAngle;
            RatioSpinEdit.Change = (decimal)0.001;


            var processorRouter = new ProcessorRouter();
            processorRouter.OffsetAngleChange += processorRouter_OffsetAngleChange;
            processorRouter.CompressionAxisChange += processorRouter_CompressionAxisChange;

            // The cast assumes the processor also implements ISupportServerChange; failure to
            // register aborts construction.
            if (!(_processor as ISupportServerChange).AddCallback(processorRouter))
            {
                throw new InvalidOperationException("CameraOffset UI is unable to register for changes");
            }
            // The guard is dropped before EventRefresh, which raises the current angle and axis so
            // the controls show the processor's state.
            _angleChangeFiredByServer = false;
            (_processor as ISupportServerChange).EventRefresh(processorRouter);


            // optical scaling
            var translatorTrunk = _dataSourceTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ICoreLogicTrunk;
            if(translatorTrunk == null)
                throw new InvalidOperationException("CameraOffset UI is unable to find the result translator CLT");

            _opticalScale = translatorTrunk.GetInterfaceX(ResultTranslatorInterfaces.OPTICAL_SCALE.ToString()) as IOpticalScale;
            if(_opticalScale == null)
                throw new InvalidOperationException("CameraOffset UI is unable to find the optical scale");

            _opticalScaleRouter.EnableChange += ScaleEnableChange;
            _opticalScaleRouter.ScaleValueChange += ScaleValueChange;

            if (!_opticalScale.AddCallback(_opticalScaleRouter))
            {
                throw new InvalidOperationException("OpticalScale UI is unable to register for Optical Scale Change events");
            }
            // Pushes the current enable state and scale value into the controls right away.
            _opticalScale.EventRefresh(_opticalScaleRouter);
        }

        private void ScaleValueChange(object sender)
        {
            if(!(sender is IOpticalScale opticalScale))
                throw new InvalidOperationException("Expected a IOpticalScale here");

            // Read on the calling thread; only the value is carried into the dispatcher call.
            var value = (decimal) opticalScale.ScaleValue;

            Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new ThreadStart(() =>
                {
                    // The guard brackets the write so ScaleChange does not send the value back to
                    // the optical scale.
                    _scaleChangeFiredFromServer = true;
                    opticalScalingValue.Value = value;
                    _scaleChangeFiredFromServer = false;
                }));
        }

        private void ScaleEnableChange(object sender)
        {
            if (!(sender is IOpticalScale opticalScale))
                throw new InvalidOperationException("Expected a IOpticalScale here");

            var enabled = opticalScale.Enabled;
            // Hidden rather than Collapsed keeps the value box's layout space when scaling is off.
            var visible = enabled ? Visibility.Visible : Visibility.Hidden;

            // if the source of this change is across the network
            // this click will fire on the network thread,
            // so this causes a local change with a remote
            // result 
            _enableFiredFromServer = true;
            // The guard is set before queueing and cleared inside the queued work, so clicks
            // handled in between are ignored as well.
            Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new ThreadStart(() =>
                {
                    opticalScaling.IsChecked = enabled;
                    opticalScalingValue.Visibility = visible;
                    _enableFiredFromServer = false;
                }));
        }

        #endregion factory

        #region events
        // UI element sending changes to server
        private void OpticalScaling_Click(object sender, RoutedEventArgs e)
        {
            if(_enableFiredFromServer)
                return;

            // Sends the negation of IsChecked as it reads inside the click handler.
            var enabled = !opticalScaling.IsChecked;
                
            // The write runs on a new thread, so the UI thread does not wait on the optical scale.
            new Thread(new ThreadStart(() =>
            {
                _opticalScale.Enabled = enabled;
            })).Start();
        }
        private void ScaleChange(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if(_scaleChangeFiredFromServer)
                return;

            var value = (double)opticalScalingValue.Value;
            new Thread(new ThreadStart(() =>
            {
                _opticalScale.ScaleValue = value;
            })).Start();
        }

        // UI element responding to server changes
        private void processorRouter_CompressionAxisChange(object sender)
        {
            if (!(sender is IProcessor processor))
            {
                throw new InvalidOperationException("Expecting an IProcessor here");
            }

            CompressionAxis axis = processor.CompressAxis;
            // Send priority lets this run ahead of the Render-priority angle update that
            // processorRouter_OffsetAngleChange queues just before calling it.
            _ = Dispatcher.BeginInvoke(DispatcherPriority.Send,  new ThreadStart( () =>
            {
                switch (axis)
                {
                    case CompressionAxis.X:
                        Axis.Source = (FindResource("XAxis") as Image).Source;
                        UpdateAxisHeader(Properties.Resources.CompressAxisX);
                        break;
                    case CompressionAxis.Y:
                        Axis.Source = (FindResource("YAxis") as Image).Source;
                        UpdateAxisHeader(Properties.Resources.CompressAxisY);
                        break;
                    // Any value other than X or Y clears the icon and shows the None header.
                    default:
                        Axis.Source = null;
                        UpdateAxisHeader(Properties.Resources.CompressAxisNone);
                        break;
                }
                // when No axis of compression selected don't show the angle slider
                AngleStack.Visibility = axis == CompressionAxis.NONE ? Visibility.Hidden : Visibility.Visible;
                // The ratio row follows the angle row, so both are hidden when no axis is
                // selected.
                RatioStack.Visibility = AngleStack.Visibility;
            }));
         }

        private void processorRouter_OffsetAngleChange(object sender)
        {
            if (!(sender is IProcessor processor))
            {
                throw new InvalidOperationException("Expecting an IProcessor here");
            }

            double angle = processor.OffsetAngle;
            // E.g. an angle of 60 degrees gives a ratio of 0.5.
            double ratio = Math.Cos(RADIAN_CONVERSION * angle);

            _ = Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                _angleChangeFiredByServer = true;
                AngleSpinEdit.Value = (decimal)angle;
                RatioSpinEdit.Value = (decimal) ratio;
                _angleChangeFiredByServer = false;
            }));

            // Each angle change also refreshes the axis display.
            processorRouter_CompressionAxisChange(sender);
        }

        private void AngleChanged(object sender, RoutedEventArgs e)
        {
            if (_angleChangeFiredByServer)
                return;

            // Stored so that a later axis choice reapplies it.
            _angle = (double)AngleSpinEdit.Value;
            // The processor write is queued on the application dispatcher at Background priority,
            // after pending input and render work.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                _processor.OffsetAngle = _angle;
            }));
        }
        private void RatioChanged(object sender, RoutedEventArgs e)
        {
            if (_angleChangeFiredByServer)
                return;

            // Converts the ratio back to degrees, e.g. 0.5 gives acos(0.5) ≈ 1.047 rad, which is
            // 60 degrees; a ratio of 1 gives 0, which the clamp below raises to 0.1. _angle is not
            // updated from this path.
            var angle = Math.Acos((double)RatioSpinEdit.Value) / RADIAN_CONVERSION;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                _processor.OffsetAngle = Math.Max(0.1, angle); // don't allow 0
            }));
        }


        #endregion events

        #region IVisibilityPersistence Members
        public string VisibilityPersistenceString => CapturePrivileges.CAMERAOFFSET_RIBBONBAR_PRIVILEGE.ToString();
        public void InitializeDone()
        {
            //Camera Offset Visibility settings are handled at startup.
        }
        #endregion

        private void AxisSelection_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is DevComponents.WpfRibbon.ButtonDropDown))
                throw new ArgumentException("Expecting a ButtonDropDown here");

            // The chosen axis is recognized by comparing the button header with the localized
            // strings; any other header counts as NONE.
            var axisHdr = (sender as DevComponents.WpfRibbon.ButtonDropDown).Header.ToString();
            var axis = CompressionAxis.NONE;
            if (axisHdr == Properties.Resources.CompressAxisX)
                axis = CompressionAxis.X;
            if (axisHdr == Properties.Resources.CompressAxisY)
                axis = CompressionAxis.Y;
            
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if (axis == CompressionAxis.NONE) // need to target offset to 0 otherwise we get a black processed window
                    _processor.OffsetAngle = 0;
                else
                {
                    // The axis is set before the angle. The angle reapplied is _angle, the last
                    // value typed in degrees, or 0.1 if none was typed.
                    _processor.CompressAxis = axis;
                    _processor.OffsetAngle = _angle;
                }
            }));
        }

        /// <summary>
        /// Builds three checkable menu items, None, X and Y in that order, each routed to
        /// AxisSelection_Click; UpdateAxisHeader later checks the item whose header matches.
        /// </summary>
        private void InitializeAxisSelection()
        {
            var buttonDropDown = new DevComponents.WpfRibbon.ButtonDropDown {Role = DevComponents.WpfRibbon.eButtonRole.MenuItem};
            buttonDropDown.Header = Properties.Resources.CompressAxisNone;
            buttonDropDown.IsCheckable = true;
            AxisSelection.Items.Add(buttonDropDown);
            buttonDropDown.Click += new RoutedEventHandler( AxisSelection_Click);

            buttonDropDown = new DevComponents.WpfRibbon.ButtonDropDown { Role = DevComponents.WpfRibbon.eButtonRole.MenuItem };
            buttonDropDown.Header = Properties.Resources.CompressAxisX;
            buttonDropDown.IsCheckable = true;
            AxisSelection.Items.Add(buttonDropDown);
            buttonDropDown.Click += new RoutedEventHandler(AxisSelection_Click);

            buttonDropDown = new DevComponents.WpfRibbon.ButtonDropDown { Role = DevComponents.WpfRibbon.eButtonRole.MenuItem };
            buttonDropDown.Header = Properties.Resources.CompressAxisY;
            buttonDropDown.IsCheckable = true;
            AxisSelection.Items.Add(buttonDropDown);
            buttonDropDown.Click += new RoutedEventHandler(AxisSelection_Click);
        }

        private void UpdateAxisHeader(string axis)
        {
            AxisSelection.Header = axis;
            foreach (DevComponents.WpfRibbon.ButtonDropDown btn in AxisSelection.Items)
            {
                // Only items whose header equals the given text end up checked; all others are
                // cleared.
                btn.IsChecked = btn.Header.ToString() == axis;
            }
        }

        private void InitializeOpticalScaling()
        {
            // The value box starts hidden until the optical scale reports that scaling is enabled.
            opticalScalingValue.Visibility = Visibility.Hidden;
        }
    }
}
