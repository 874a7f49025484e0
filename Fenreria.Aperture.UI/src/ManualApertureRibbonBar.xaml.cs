/*
 * Shows a manual aperture's center, width, height, rotation and shape in a WPF ribbon bar and
 * writes the user's edits back to it. The constructor gets the aperture and the coordinate and
 * length translators, hooks router events to the handlers, then asks for a refresh so the controls
 * fill at once. Changes from the core go through ShapeToUI and DimensionsToUI, which read and
 * translate values on the calling thread and post them to the dispatcher with _firedFromCore
 * raised. User edits go the other way: a handler converts the value to base units and writes it on
 * a new background thread, and sequence counters under a shared lock drop older pending writes.
 */
namespace Fenreria.Aperture.UI
{
    #region Using directives
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using DevComponents.WpfRibbon;
    using Fenreria.Aperture.UI.Properties;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared.Routers;
    using Fenreria.Shared.Routers.Result_Engine;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    #endregion Using directives

    /// <summary>
    /// Interaction logic for ManualApertureRibbonBar.xaml
    /// </summary>
    public partial class ManualApertureRibbonBar : RibbonBar, IVisibilityPersistence
    {
        #region Private Data Members

        /// <summary>
        /// Read from whichever thread raises the router events and written only from the background
        /// threads started by the handlers below.
        /// </summary>
        private IManualAperture _aperture;
        private ApertureChangeRouter _apertureChangeRouter;
        private ITranslatorState _translatorState;
        private TranslatorStateRouter _translatorStateRouter;
        private ITranslateResults _xCoordTranslator;
        private ITranslateResults _yCoordTranslator;
        private ITranslateResults _lengthTranslator;
        /// <summary>
        /// Raised only inside dispatcher delegates while controls are set in code, so that the
        /// update handlers they trigger return at once instead of writing the same values back to
        /// the aperture.
        /// </summary>
        private bool _firedFromCore;
        /// <summary>
        /// Serializes the four property writers with one another; Reset and the shape changes do
        /// not take it.
        /// </summary>
        private readonly object _apertureWriteLock = new object();
        /// <summary>
        /// Per-property counters that each edit increments. The background thread compares its
        /// captured number under the lock and skips the write if a newer edit came in. For example,
        /// three quick width edits give 1, 2 and 3; a thread holding 1 or 2 that gets the lock
        /// after the third increment sees 3 and returns.
        /// </summary>
        private int _centerWriteSeq;
        private int _widthWriteSeq;
        private int _heightWriteSeq;
        private int _rotationWriteSeq;

        #endregion Private Data Members

        #region Constructor

        public ManualApertureRibbonBar(ISupportGetInterfaceX resultEngine, IResultTranslator resultTranslator)
        {
            // Set before InitializeComponent so that resource lookups made while loading use this
            // culture.
            Properties.Resources.Culture = Fenreria.Shared.SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();
            // Each required interface is checked for null, and the constructor throws
            // InvalidOperationException if it is missing, so later code can use these fields
            // without checks.
            _aperture = resultEngine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString()) as IManualAperture;
            if (_aperture == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get MANUAL_APERTURE from resultEngine"); }

            _apertureChangeRouter = new ApertureChangeRouter();
            _apertureChangeRouter.DimensionsChange += ApertureDimensionsChange;
            _apertureChangeRouter.ShapeChange += ApertureShapeChange;
            _apertureChangeRouter.IsEnabledChange += IsEnabledChange;
            // Handlers are attached before the router is registered, so no callback arrives
            // without a handler.
            _aperture.AddCallback(_apertureChangeRouter);

            _translatorState = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString()) as ITranslatorState;
            if (_translatorState == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get the TranslatorState from the ResultTranslatorCLT"); }

            _translatorStateRouter = new TranslatorStateRouter();
            _translatorStateRouter.BeamWidthUnitsChange += BeamWidthUnitsChange;
            // AddCallback reports failure with false rather than throwing, so the result is
            // checked here.
            if (!_translatorState.AddCallback(_translatorStateRouter)) { throw new InvalidOperationException("ManualApertureRibbonBar was uanble to register for TranslatorState changes"); }

            _xCoordTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_xCoordTranslator == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get the XCoordTranslator from the ResultTranslator"); }

            _yCoordTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_yCoordTranslator == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get the YCoordTranslator from the ResultTranslator"); }

            _lengthTranslator = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
            if (_lengthTranslator == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get the LenghtTranslator from the ResultTranslator"); }

            OriginChangeRouter originChangeRouter = new OriginChangeRouter();
            ISupportServerChange origin = (resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.ORIGIN.ToString()) as ISupportServerChange);
            if (origin == null) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to get the Origin from the ResultTranslator"); }
            if (!origin.AddCallback(originChangeRouter)) { throw new InvalidOperationException("ManualApertureRibbonBar was unable to register for Origin change events"); }
            originChangeRouter.OriginChange += OriginChange;

            // Refresh comes last because the handlers it reaches use every translator field set
            // above. Translator state goes first so unit labels and step sizes are set before
            // dimensions are shown.
            _translatorState.EventRefresh(_translatorStateRouter);
            _aperture.EventRefresh(_apertureChangeRouter);
        }

        #endregion Constructor

        #region Private Methods

        private void OriginChange(object sender)
        {
            DimensionsToUI();
        }

        private void ApertureShapeChange(object sender)
        {
            ShapeToUI();
            DimensionsToUI();
        }

        private void ApertureDimensionsChange(object sender)
        {
            DimensionsToUI();
        }

        private void DimensionsToUI()
        {
            // Values are read and translated here on the caller's thread; only the assignments are
            // posted to the UI thread.
            decimal centerX = (decimal)_xCoordTranslator.Translate(_aperture.CenterX);
            decimal centerY = (decimal)_yCoordTranslator.Translate(_aperture.CenterY);
            decimal width = (decimal)_lengthTranslator.Translate(_aperture.Width);
            decimal height = (decimal)_lengthTranslator.Translate(_aperture.Height);
            // Rotation is stored in radians and shown in degrees, e.g. π/2 becomes 90.
            decimal angle = (decimal)((_aperture.Rotation * 180) / Math.PI);

            // BeginInvoke returns without waiting, so the controls update after this method has
            // returned.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
            {
                _firedFromCore = true;
                _centerX.Value = centerX;
                _centerY.Value = centerY;

                _width.Value = width;
                _height.Value = height;

                _angle.Value = angle;
                _firedFromCore = false;
            }));
        }

        private void IsEnabledChange(object sender)
        {
            ShapeToUI();
        }

        private void BeamWidthUnitsChange(object sender)
        {
            LengthUnits units = _translatorState.BeamWidthUnits;

            // Invoke waits, so labels and step sizes are in place before DimensionsToUI posts new
            // values.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate ()
            {
                _units1.Text = _units2.Text = _units3.Text = _units4.Text = UnitHelper.GetLengthUnitString(units);
                // Each spinner step is one base length unit in display units: if the translator
                // scales by 1000, each step is 1000. The angle step is left as it is.
                _centerX.Change = _centerY.Change = _width.Change = _height.Change = (decimal)_lengthTranslator.Translate(1.0);
            }));

            DimensionsToUI();
        }

        /// <summary>
        /// Called only from the ShapeToUI delegate, so it runs on the UI thread.
        /// </summary>
        private void enableDisableControls(bool enable)
        {
            _centerX.IsEnabled = enable;
            _centerY.IsEnabled = enable;

            _width.IsEnabled = enable;
            _height.IsEnabled = enable;

            _angle.IsEnabled = enable;
            _resetButton.IsEnabled = enable;
        }

        /// <summary>
        /// Both coordinates are written together, whichever spinner raised the event.
        /// </summary>
        private void updateCenter(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore) { return; }
            // turn decimal to double
            double decimalX = Convert.ToDouble(_centerX.Value);
            double decimalY = Convert.ToDouble(_centerY.Value);

            // take into account misplaced zero
            double centerX = _xCoordTranslator.TranslateToBase(decimalX);
            double centerY = _yCoordTranslator.TranslateToBase(decimalY);

            int seq = Interlocked.Increment(ref _centerWriteSeq);
            // A new thread per edit keeps the UI from waiting on the aperture setter.
            Thread thread = new Thread(delegate ()
            {
                lock (_apertureWriteLock)
                {
                    // A newer center edit was requested after this one, so this write is dropped
                    // and the newer thread writes.
                    if (seq != _centerWriteSeq) { return; }
                    _aperture.CenterX = centerX;
                    _aperture.CenterY = centerY;
                }
            });
            thread.Start();


        }

        private void updateWidth(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore) { return; }
            double decimalWidth = Convert.ToDouble(_width.Value);

            // take into account misplaced zero
            double width = _lengthTranslator.TranslateToBase(decimalWidth);

            int seq = Interlocked.Increment(ref _widthWriteSeq);
            // Same pattern as updateCenter: the write happens only if no newer width edit was
            // requested.
            Thread thread = new Thread(delegate () { lock (_apertureWriteLock) { if (seq == _widthWriteSeq) { _aperture.Width = width; } } });
            thread.Start();
        }
        private void updateHeight(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore) { return; }
            double decimalHeight = Convert.ToDouble(_height.Value);
            // take into account misplaced zero
            double height = _lengthTranslator.TranslateToBase(decimalHeight);

            int seq = Interlocked.Increment(ref _heightWriteSeq);
            Thread thread = new Thread(delegate () { lock (_apertureWriteLock) { if (seq == _heightWriteSeq) { _aperture.Height = height; } } });
            thread.Start();
        }
        private void updateRotation(object sender, RoutedEventArgs e)
        {
            if (_firedFromCore) { return; }
            // No translator here: degrees go straight to radians, e.g. 90 becomes π/2.
            double angle = (((double)_angle.Value) * Math.PI) / 180;

            int seq = Interlocked.Increment(ref _rotationWriteSeq);
            Thread thread = new Thread(delegate () { lock (_apertureWriteLock) { if (seq == _rotationWriteSeq) { _aperture.Rotation = angle; } } });
            thread.Start();
        }

        private void Reset(object sender, RoutedEventArgs e)
        {
            // Not locked or sequenced; the new values come back through the aperture callbacks.
            Thread thread = new Thread(delegate () { _aperture.Reset(); });
            thread.Start();
        }

        private void ChangeManualShape(object sender, RoutedEventArgs e)
        {
            ApertureShape shape;
            ButtonDropDown button = sender as ButtonDropDown;
            Thread thread;

            if (button == _buttonDropDown_NoShape)
            {
                // The no-shape choice only disables the aperture and leaves its stored shape
                // unchanged.
                thread = new Thread(delegate () { _aperture.IsEnabled = false; });
            }
            else
            {
                // Each shape button's Tag holds the integer value of an ApertureShape; int.Parse
                // throws if it is not numeric.
                shape = (ApertureShape)int.Parse(button.Tag.ToString());
                // Choosing the shape that is already active writes nothing and only syncs the
                // checked buttons and values back to the aperture.
                if (_aperture.Shape == shape && _aperture.IsEnabled)
                {
                    ShapeToUI();
                    DimensionsToUI();
                    return;
                }

                // Shape is set before enabling, so the aperture is enabled with the chosen shape.
                thread = new Thread(delegate () { _aperture.Shape = shape; _aperture.IsEnabled = true; });
        }

            thread.Start();

        }
        private void ShapeToUI()
        {
            bool isEnabled = _aperture.IsEnabled;
            ApertureShape shape = _aperture.Shape;
            
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
            {
                _firedFromCore = true;
                string tag = _buttonDropDown_NoShape.Tag.ToString();
                // A disabled aperture selects the no-shape button; otherwise the shape's integer
                // is matched, e.g. value 2 matches the button tagged "2".
                if (isEnabled) { tag = ((int)shape).ToString(); }

                foreach (ButtonDropDown button in _manualApertureShape.Items)
                {
                    if (tag == button.Tag.ToString())
                    {
                        button.IsChecked = true;
                        // The drop-down header shows the selected button's text.
                        _manualApertureShape.Header = button.Header;
                    }
                    else { button.IsChecked = false; }
                }

                // The edit controls and reset button are usable only while the aperture is
                // enabled.
                enableDisableControls(isEnabled);
                _firedFromCore = false;
            }));
        }


        #endregion Private Methods

        #region Public Properties

        public string VisibilityPersistenceString
        {
            get
            {
                // The privilege name serves as the key under which this bar's visibility is
                // stored.
                return AperturePrivileges.MANUALAPERTURE_PRIVILEGE.ToString();
            }
        }

        #endregion Public Properties
    }
}
