/*
 * Shows and edits a result-engine crosshair from a ribbon bar: its tracking mode and its X/Y
 * centre in translated coordinate units. The constructor that takes a trunk looks up the
 * crosshair, the translator state and the X and Y coordinate translators, registers a router with
 * each, and hooks the routers' events to handlers here. Change handlers read core values and post
 * the UI update to the application dispatcher. User edits flow the other way: they are translated
 * back to base units and written to the crosshair on a new thread. The _firedFromCore flag keeps
 * core-driven spin box updates from being written back as user edits.
 */
using System;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.BeamDisplay.UI.Properties;
using EvsaLix.Results.Translation;
using EvsaLix.Results;
using DevComponents.WpfRibbon;
using System.Windows.Controls;
using System.Threading;

namespace Fenreria.BeamDisplay.UI {
    /// <summary>
    /// Interaction logic for CrosshairRibbonBar.xaml
    /// This class loads the ribbon XAML and then interfaces
    /// the XAML with the actual commands.
    /// </summary>
    public partial class CrosshairRibbonBar : IVisibilityPersistence {
        /// <summary>
        /// Construct the Crosshair Ribbon bar
        /// </summary>
        public CrosshairRibbonBar() {
            // The culture is set before InitializeComponent and before any handler compares
            // resource strings, so item headers and the texts they are compared with come from the
            // same culture.
            SetCulture();
            //Load the Xaml on the ribbon bar
            InitializeComponent();
        } //END Constructor

        public CrosshairRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            // Replaces the router built by the field initializer, so the handlers below are
            // attached to the same instance that is registered with the crosshair.
            _crosshairChangeRouter = new CrosshairChangeRouter();

            //I need a unique key to identify each instance of an object because I can't rely
            //on references.
            UniqueKey = System.Guid.NewGuid().ToString();
            SetCulture();
            //Load the Xaml on the ribbon bar
            InitializeComponent();

            //Get the ResultEngine
            //Get Translators
            //Get TranslatorState
            ISupportGetInterfaceX beamDisplayGIX = beamDisplayTrunk;
            // A missing result engine, or one that is not an ISupportGetInterfaceX, turns into
            // null and then into an InvalidOperationException.
            ISupportGetInterfaceX resultEngineGIX = (beamDisplayGIX.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX)
                                                    ?? throw new InvalidOperationException("CursorRibbonBar was unable to get the ResultEngine from the BeamDisplayTrunk");
            IResultTranslator resultTrns = beamDisplayGIX.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as IResultTranslator;

            //Get the Translatorstate            
            _translatorState = (ITranslatorState)resultTrns.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());
            if (_translatorState == null)
            {
                throw new InvalidOperationException("CrosshairRibbonBar was unable to get the TranslatorState from the ResultTranslatorCLT");
            }

            //Create callback for TranslatorState Changes
            _translatorStateRouter = new TranslatorStateRouter();
            _translatorStateRouter.BeamWidthUnitsChange +=
                new Fenreria.Interfaces.Events.Void_Object(BeamWidthUnitsChanged);
            if (!_translatorState.AddCallback(_translatorStateRouter))
            {
                throw new InvalidOperationException("CrosshairRibbonBar was unable to register for TranslatorState changes");
            }

            // One router is registered with both the X and Y translators, so a change in either
            // one raises the same StateChange and refreshes both spin boxes.
            _translatorRouter = new TranslatedResultStateChangeRouter();
            _xCoordTranslator = resultTrns.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_xCoordTranslator == null)
            {
                throw new InvalidOperationException(
                    "CrosshairRibbonBar was unable to get the XCoord Translator from the ResultTranslator");
            }
            if (!_xCoordTranslator.AddCallback(_translatorRouter))
            {
                throw new InvalidOperationException(
                    "CrosshairRibbonBar was unable to register for XCoordTranslator change events");
            }

            _yCoordTranslator = resultTrns.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_yCoordTranslator == null)
            {
                throw new InvalidOperationException(
                    "CrosshairRibbonBar was unable to get the YCoord Translator from the ResultTranslator");
            }
            if (!_yCoordTranslator.AddCallback(_translatorRouter))
            {
                throw new InvalidOperationException(
                    "CrosshairRibbonBar was unable to register for YCoordTranslator change events");
            }
            // Handlers are attached before the EventRefresh calls below. Those calls must also
            // come after every field is set, because BeamWidthUnitsChanged and positionToUI use
            // _crosshair and both translators.
            _translatorRouter.StateChange +=
                new Fenreria.Interfaces.Events.Void_Object(TranslatorStateChanged);


            _crosshair = resultEngineGIX.GetInterfaceX(ResultEngineInterfaces.CROSSHAIR.ToString()) as ICrosshair;
            if (_crosshair == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the Crosshair object from the ResultEngine");
            }
            if (!_crosshair.AddCallback(_crosshairChangeRouter))
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to register for Crosshair change events");
            }
            _crosshairChangeRouter.CrosshairTrackingChange +=
                new Fenreria.Interfaces.Events.Void_Object(CrosshairTrackingChanged);
            _crosshairChangeRouter.CrosshairPositionChange +=
                new Interfaces.Events.Void_Point(CrosshairPositionChanged);

            //Fire the Events to get set for the first time
            _crosshair.EventRefresh(_crosshairChangeRouter);
            _translatorState.EventRefresh(_translatorStateRouter);

            // Showing or hiding the bar re-reads the centre, so the spin boxes are current when it
            // becomes visible.
            IsVisibleChanged += ThisVisibilityChanged;
          

        } //END Constructor

        private void BeamWidthUnitsChanged(object sender)
        {
            // The unit text is computed on the thread that raised the change. Only the label
            // assignments are queued to the UI thread, because controls must be touched there. The
            // position is then refreshed as well.
            string units = UnitHelper.GetLengthUnitString(_translatorState.BeamWidthUnits);
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                Label_Units_1.Content = units;
                Label_Units_2.Content = units;
            }));
            positionToUI();
        }

        private void CrosshairPositionChanged(Point p)
        {
            positionToUI();
        }
        private void TranslatorStateChanged(object sender)
        {
            positionToUI();
          
        }

        private void positionToUI()
        {
            // The centre is copied on the calling thread. Translation and the spin box assignments
            // run later on the UI thread.
            Point center = new Point(_crosshair.Center.X, _crosshair.Center.Y);
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // Raising _firedFromCore around the assignments makes _crosshairSpin_ValueChanged
                // return early if these assignments raise it, so core values are not echoed back
                // to the crosshair. A translated value that is NaN or outside the decimal range
                // makes the decimal cast throw an OverflowException.
                _firedFromCore = true;
                _crosshairXPos.Value = (decimal)_xCoordTranslator.Translate(center.X);
                _crosshairYPos.Value = (decimal)_yCoordTranslator.Translate(center.Y);
                _firedFromCore = false;
            }));

        }
        /// <summary>
        /// The tracking has changed, set the XAML
        /// </summary>
        private void CrosshairTrackingChanged(object sender)
        {
            string cursorTrackingText;
            // Any tracking value other than Peak, Manual or CENTROID, None included, shows the
            // disabled text. For example, Manual gives the manual header with both spin boxes
            // enabled, and None gives the disabled header with both spin boxes disabled.
            switch(_crosshair.Tracking)
            {
                case CrosshairTracking.Peak:
                    cursorTrackingText = Properties.Resources.cursorTrackingPeak;
                    break;
                case CrosshairTracking.Manual:
                    cursorTrackingText = Properties.Resources.cursorTrackingManual;
                    break;
                case CrosshairTracking.CENTROID:
                    cursorTrackingText = Properties.Resources.cursorTrackingCentroid;
                    break;
                default:
                    cursorTrackingText = Properties.Resources.cursorTrackingDisabled;
                    break;
            }
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                                                                           {
                                                                               _firedFromCore = true;
                                                                               _crosshairTrackingButton.Header = cursorTrackingText;

                                                                               _crosshairXPos.IsEnabled = _crosshair.Tracking !=
                                                                                                          CrosshairTracking.None;
                                                                               _crosshairYPos.IsEnabled = _crosshair.Tracking !=
                                                                                                          CrosshairTracking.None;
                                                                               _firedFromCore = false;
                                                                           }));
          
        }
        /// <summary>
        /// Set the new tracking
        /// </summary>
        private void CrosshairTracking_Click(object sender, RoutedEventArgs e)
        {
            ButtonDropDown dropDown = sender as ButtonDropDown;
            CrosshairTracking newTracking = CrosshairTracking.None;

            // The mode is found by matching the clicked item's header against the localized
            // resource strings. A header that matches none of the three, such as the disabled
            // item, leaves newTracking at None.
            if (dropDown.Header.ToString() == Properties.Resources.cursorTrackingManual)
                newTracking = CrosshairTracking.Manual;
            else if (dropDown.Header.ToString() == Properties.Resources.cursorTrackingCentroid)
                newTracking = CrosshairTracking.CENTROID;
            else if (dropDown.Header.ToString() == Properties.Resources.cursorTrackingPeak)
                newTracking = CrosshairTracking.Peak;

            // The crosshair is set on a new thread, so the UI thread does not wait for it. The
            // resulting change comes back through the router and the dispatcher.
            new System.Threading.Thread(() => { _crosshair.Tracking = newTracking; }).Start();
        }
        /// <summary>
        /// Check if the item is checked
        /// </summary>
        private void _crosshairTrackingButton_PopupOpened(object sender, RoutedEventArgs e)
        {
            CrosshairTracking tracking = _crosshair.Tracking;

            // Each item must be a ButtonDropDown, or the foreach cast throws InvalidCastException.
            // An item is checked only when its header matches the text for the current mode, so
            // with distinct headers at most one item is checked.
            foreach (ButtonDropDown dd in _crosshairTrackingButton.Items)
            {
                string str = dd.Header.ToString();
                dd.IsChecked = tracking == CrosshairTracking.Manual && str == Properties.Resources.cursorTrackingManual ||
                               tracking == CrosshairTracking.CENTROID && str == Properties.Resources.cursorTrackingCentroid ||
                               tracking == CrosshairTracking.Peak && str == Properties.Resources.cursorTrackingPeak ||
                               tracking == CrosshairTracking.None && str == Properties.Resources.cursorTrackingDisabled;
            }
        }

        private void _crosshairSpin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_firedFromCore)
                return;

            // Both spin boxes are read together, even though only one changed, and converted back
            // to base units on the UI thread before the worker thread starts.
            Point newCenter = new Point(_xCoordTranslator.TranslateToBase((double) _crosshairXPos.Value),
                                        _yCoordTranslator.TranslateToBase((double) _crosshairYPos.Value));

            
// A user-entered centre moves Peak or CENTROID tracking to Manual before the new point is set.
// Manual and None are left unchanged.
new System.Threading.Thread(() =>
                                            {
                                                //Set to manual if not already
                                                if (_crosshair.Tracking == CrosshairTracking.CENTROID ||
                                                    _crosshair.Tracking == CrosshairTracking.Peak)
                                                    _crosshair.Tracking = CrosshairTracking.Manual;
                                                //Set the Point
                                                _crosshair.Center = newCenter;
                                            }).Start();
        }

        private void ThisVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            positionToUI();
        }

        /// <summary>
        /// Internally mark this class with a unique key
        /// This is useful for managing the tabs and not have to deal with
        /// references
        /// </summary>
        public string UniqueKey { get; } = System.Guid.NewGuid().ToString();


        private ICrosshair _crosshair;
        /// <summary>
        /// _firedFromCore is read and written only on the UI thread, in dispatcher callbacks and in
        /// the spin box handler.
        /// </summary>
        private bool _firedFromCore = false;
        private ITranslatorState _translatorState;
        private TranslatorStateRouter _translatorStateRouter;
        private ITranslateResults _xCoordTranslator;
        private ITranslateResults _yCoordTranslator;
        private TranslatedResultStateChangeRouter _translatorRouter;
        private CrosshairChangeRouter _crosshairChangeRouter = new CrosshairChangeRouter();


        private void SetCulture() {
          // Properties.Resources.Culture sets the culture that later lookups through
          // Properties.Resources use for their strings.
          Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
        }

        #region IVisibilityPersistence Members

        /// <summary>
        /// The name of the crosshair ribbon bar privilege value serves as this bar's visibility
        /// persistence string.
        /// </summary>
        public string VisibilityPersistenceString =>
            BeamDisplayPrivileges.CROSSHAIR_RIBBONBAR_PRIVILEGE.ToString();

        #endregion
    } //END Class

} //END Namespace
