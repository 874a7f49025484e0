/*
 * Shows the result engine's cursor center as two spin values in translated units, along with its
 * tracking mode, and sends user edits of either back to the cursor. The full constructor gets the
 * translator state, the X and Y translators and the cursor from the trunk, and registers routers
 * whose events lead to positionToUI or the tracking handler. It then sets control visibility from
 * privileges. Handlers for incoming changes read cursor data on the calling thread and write the
 * controls through the application dispatcher, setting _firedFromCore meanwhile. User edits are
 * converted back with TranslateToBase and assigned to the cursor on a new thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// Interaction logic for CursorRibbonBar.xaml
    /// </summary>
    public partial class CursorRibbonBar : IVisibilityPersistence
    {
        #region Fields

        CursorChangeRouter _cursorChangeRouter = new CursorChangeRouter();
        private ICursor _cursor;
        /// <summary>
        /// Is true only while dispatcher code writes the spin controls or the tracking button, so
        /// _cursorSpin_ValueChanged returns early instead of sending those values back to the
        /// cursor.
        /// </summary>
        private bool _firedFromCore = false;
        private ITranslatorState _translatorState;
        private TranslatorStateRouter _translatorStateRouter;
        private ITranslateResults _xCoordTranslator;
        private ITranslateResults _yCoordTranslator;
        private TranslatedResultStateChangeRouter _translatorRouter;
        /// <summary>
        /// The persistence key is the name of the cursor ribbon bar privilege, so every instance
        /// shares it.
        /// </summary>
        public string VisibilityPersistenceString => BeamDisplayPrivileges.CURSOR_RIBBONBAR_PRIVILEGE.ToString();

        /// <summary>
        /// A new GUID is made per instance, so two ribbon bars never share this key.
        /// </summary>
        public string UniqueKey => _uniqueKey;
        private string _uniqueKey = Guid.NewGuid().ToString();

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the culture and loads the XAML only; no cursor or translator is connected here.
        /// </summary>
        public CursorRibbonBar()
        {
            SetCulture();
            InitializeComponent();
        }

        /// <summary>
        /// Each lookup or registration that fails throws InvalidOperationException, so a partly
        /// connected bar is never returned.
        /// </summary>
        public CursorRibbonBar(ICoreLogicTrunk beamDisplayTrunk)
        {
            _cursorChangeRouter = new CursorChangeRouter();
            _uniqueKey = Guid.NewGuid().ToString();
            SetCulture();
            InitializeComponent();

            //Step One: Get an ISupportGetInterfaceX for the ResultEngine
            var supportGetInterfaceXCursor = beamDisplayTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;
            if (supportGetInterfaceXCursor == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the ResultEngine from the BeamDisplayTrunk");
            }

            IResultTranslator translator = beamDisplayTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as IResultTranslator;
            _translatorState = (ITranslatorState)translator.GetInterfaceX(ResultTranslatorInterfaces.STATE.ToString());

            if (_translatorState == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the TranslatorState from the ResultTranslatorCLT");
            }

            _translatorStateRouter = new TranslatorStateRouter();
            // The handler is attached before the router is registered and before the EventRefresh
            // call below, so the first refresh already reaches it.
            _translatorStateRouter.BeamWidthUnitsChange += new Fenreria.Interfaces.Events.Void_Object(_translatorStateRouter_BeamWidthUnitsChange);
            if (!_translatorState.AddCallback(_translatorStateRouter))
            {
                throw new InvalidOperationException("CursorRibbonBar was uanble to register for TranslatorState changes");
            }

            // One router is registered with both the X and Y translators, so a change in either
            // one redraws both coordinates through TranslatorStateChanged.
            _translatorRouter = new TranslatedResultStateChangeRouter();
            _xCoordTranslator = translator.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_xCoordTranslator == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the XCoord Translator from the ResultTranslator");
            }
            if (!_xCoordTranslator.AddCallback(_translatorRouter))
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to register for XCoordTranslator change events");
            }

            _yCoordTranslator = translator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString()) as ITranslateResults;
            if (_yCoordTranslator == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the YCoord Translator from the ResultTranslator");
            }

            if (!_yCoordTranslator.AddCallback(_translatorRouter))
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to register for XCoordTranslator change events");
            }

            _translatorRouter.StateChange += new Fenreria.Interfaces.Events.Void_Object(TranslatorStateChanged);

            //Step Two: Get the cursor from the ResultEngine
            _cursor = supportGetInterfaceXCursor.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString()) as ICursor;
            if (_cursor == null)
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to get the Crosshair object from the ResultEngine");
            }

            //Step Three: Register for events
            //For changes from Core
            if (!_cursor.AddCallback(_cursorChangeRouter))
            {
                throw new InvalidOperationException("CursorRibbonBar was unable to register for Crosshair change events");
            }

            // Both handlers are attached before the EventRefresh calls below; attaching them
            // afterwards would mean nothing reaches the controls until the next real change.
            _cursorChangeRouter.CursorTrackingChange += new Fenreria.Interfaces.Events.Void_Object(_cursorChangeRouter_CursorTrackingChange);
            _cursorChangeRouter.CursorPositionChange += new Fenreria.Interfaces.Events.Void_PointDouble(_cursorChangeRouter_CursorPositionChange);

            //Step Four: Get the current data and send it to the controls
            _cursor.EventRefresh(_cursorChangeRouter);
            _translatorState.EventRefresh(_translatorStateRouter);


            //Step Five: Set the visibility of the controls according to the privileges
            var privilegeObj = ((ISupportGetInterfaceX)beamDisplayTrunk).GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as IPrivilege;
            // Without a privilege object the controls keep the visibility set in the XAML.
            if (privilegeObj != null)
            {
                _cursorTrackingButton.Visibility = privilegeObj.GetEnabled(BeamDisplayCursorPrivileges.CURSORTRACKING_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;

                // The X privilege controls the spinner, its label and its units label together;
                // the Y privilege below does the same for the Y controls.
                var privilegeValue = privilegeObj.GetEnabled(BeamDisplayCursorPrivileges.CURSORX_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;
                _cursorXPos.Visibility = privilegeValue;
                Label_1.Visibility = privilegeValue;
                Label_Units_1.Visibility = privilegeValue;

                privilegeValue = privilegeObj.GetEnabled(BeamDisplayCursorPrivileges.CURSORY_PRIVILEGE.ToString()) ? Visibility.Visible : Visibility.Collapsed;
                _cursorYPos.Visibility = privilegeValue;
                Label_2.Visibility = privilegeValue;
                Label_Units_2.Visibility = privilegeValue;
            }
            // Redraws the position whenever the bar is shown or hidden.
            IsVisibleChanged += CursorRibbonBar_IsVisibleChanged;
        }

        private void _translatorStateRouter_BeamWidthUnitsChange(object sender)
        {
            // The unit string is built on the calling thread. Both unit labels get the same text
            // because X and Y share BeamWidthUnits.
            string units = UnitHelper.GetLengthUnitString(_translatorState.BeamWidthUnits);
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                Label_Units_1.Content = units;
                Label_Units_2.Content = units;
            }));

            // Redraws the numbers together with the new unit labels.
            positionToUI();
        }

        /// <summary>
        /// The point and angle passed in are ignored; positionToUI reads _cursor.Center itself.
        /// </summary>
        private void _cursorChangeRouter_CursorPositionChange(Point p, double angle)
        {
            positionToUI();
        }

        private void TranslatorStateChanged(object sender)
        {
            positionToUI();
        }

        /// <summary>
        /// Reads the center on the calling thread and captures it in the closure. Translation and
        /// the control writes happen later on the dispatcher. The translated doubles are cast to
        /// decimal for the spin controls.
        /// </summary>
        private void positionToUI()
        {
            Point center = _cursor.Center;
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                // The flag wraps both Value assignments, so neither write is sent back to the
                // cursor as a user edit.
                _firedFromCore = true;
                _cursorXPos.Value = (decimal) _xCoordTranslator.Translate(center.X);
                _cursorYPos.Value = (decimal) _yCoordTranslator.Translate(center.Y);
                _firedFromCore = false;
            }));
        }

        private void _cursorChangeRouter_CursorTrackingChange(object sender)
        {
            string cursorTrackingText;
            // Peak, Manual and Centroid get their own resource text. Disabled and any other value
            // fall through to the Disabled text.
            switch (_cursor.Tracking)
            {
                case CrosshairTracking.Peak:
                    cursorTrackingText = Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingPeak;
                    break;
                case CrosshairTracking.Manual:
                    cursorTrackingText = Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingManual;
                    break;
                case CrosshairTracking.Centroid:
                    cursorTrackingText = Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingCentroid;
                    break;
                default:
                    cursorTrackingText = Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingDisabled;
                    break;
            }

            Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                _firedFromCore = true;
                _cursorTrackingButton.Header = cursorTrackingText;
                // Both spinners are disabled only when tracking is Disabled; every other mode
                // leaves them editable.
                _cursorXPos.IsEnabled = (_cursor.Tracking != CrosshairTracking.Disabled);
                _cursorYPos.IsEnabled = (_cursor.Tracking != CrosshairTracking.Disabled);
                _firedFromCore = false;
            }));
        }

        /// <summary>
        /// The mode is chosen by comparing the clicked item's header text with the resource
        /// strings. For example, a header equal to cursorTrackingCentroid gives Centroid, and a
        /// header matching none of the three leaves Disabled.
        /// </summary>
        private void CursorTracking_Click(object sender, RoutedEventArgs e)
        {
            ButtonDropDown clickedItem = sender as ButtonDropDown;
            Debug.Assert(clickedItem != null, "clickedItem != null");
            CrosshairTracking newTracking = CrosshairTracking.Disabled;
            if (clickedItem.Header.ToString() == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingManual)
            {
                newTracking = CrosshairTracking.Manual;
            }
            else if (clickedItem.Header.ToString() == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingCentroid)
            {
                newTracking = CrosshairTracking.Centroid;
            }
            else if (clickedItem.Header.ToString() == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingPeak)
            {
                newTracking = CrosshairTracking.Peak;
            }

            // The assignment runs on a new thread, so the click handler returns without waiting
            // for the cursor to apply it.
            new Thread(() =>
            {
                _cursor.Tracking = newTracking;
            }).Start();
        }

        /// <summary>
        /// Checks only the item whose header matches the current tracking mode and unchecks every
        /// other item, so at most one mode shows as checked.
        /// </summary>
        private void _cursorTrackingButton_PopupOpened(object sender, RoutedEventArgs e)
        {
            CrosshairTracking currentTracking = _cursor.Tracking;

            foreach (ButtonDropDown item in _cursorTrackingButton.Items)
            {
                string itemHeader = item.Header.ToString();
                if ((currentTracking == CrosshairTracking.Manual && (itemHeader == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingManual))
                    || (currentTracking == CrosshairTracking.Centroid && (itemHeader == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingCentroid))
                    || (currentTracking == CrosshairTracking.Peak && (itemHeader == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingPeak))
                    || (currentTracking == CrosshairTracking.Disabled && (itemHeader == Fenreria.BeamDisplay.UI.Properties.Resources.cursorTrackingDisabled)))
                {
                    item.IsChecked = true;
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }

        private void _cursorSpin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Skips changes raised while positionToUI or the tracking handler write the controls.
            if (_firedFromCore)
            {
                return;
            }

            // Both spinner values are converted back to base units, even if only one spinner
            // changed.
            Point p = new Point(_xCoordTranslator.TranslateToBase((double)_cursorXPos.Value),
                                _yCoordTranslator.TranslateToBase((double)_cursorYPos.Value));

            new Thread(() =>
            {
                // Centroid or Peak tracking is switched to Manual before the new center is
                // assigned, so a typed position always leaves the cursor in Manual mode.
                if (_cursor.Tracking == CrosshairTracking.Centroid ||
                    _cursor.Tracking == CrosshairTracking.Peak)
                {
                    _cursor.Tracking = CrosshairTracking.Manual;
                }
                _cursor.Center = p;
            }).Start();
        }

        private void CursorRibbonBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            positionToUI();
        }

        /// <summary>
        /// Sets the culture of the Resources lookups used for the tracking texts; both constructors
        /// call it before InitializeComponent.
        /// </summary>
        private void SetCulture()
        {
            Fenreria.BeamDisplay.UI.Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
        }
        #endregion
    }
}
