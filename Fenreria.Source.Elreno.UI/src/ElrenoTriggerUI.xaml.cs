/*
 * Binds a camera trigger selector to the trigger interface found through the raw data source
 * trunk. Server trigger changes arrive through a router and are applied to the selection on the UI
 * thread under the _firedFromCore flag, so the selection handler does not write them back. A user
 * selection or the trigger button writes TriggerIn directly on the UI thread.
 */
using System;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern.Interfaces;
using System.Threading;
using System.Windows;

namespace Fenreria.Source.Elreno.UI
{
    /// <summary>
    /// Interaction logic for ElrenoTriggerUI.xaml
    /// </summary>
    public partial class ElrenoTriggerUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly ITrigger _trigger;
        /// <summary>
        /// True only while a server update sets the selection; both user handlers return early
        /// while it is set.
        /// </summary>
        private bool _firedFromCore;
        /// <summary>
        /// Auto-reset: a Set releases one wait and resets, so a wait after an earlier update has
        /// been consumed blocks until the next update or the timeout.
        /// </summary>
        private readonly AutoResetEvent _triggerChangedEvent = new AutoResetEvent(false);

        public ElrenoTriggerUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            var rds = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _trigger = (ITrigger) rds.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
            if (_trigger == null) throw new InvalidOperationException(GetType().Name+" was unable to get the trigger from the raw data source");

            var triggerRouter = new TriggerRouter(GetType().Name);

            if(! ((ISupportServerChange) _trigger).AddCallback(triggerRouter))
                throw new InvalidOperationException(GetType().Name+" is unable to register for trigger change events");

            // Attached before EventRefresh, so a value the refresh delivers through the router is
            // handled; SelectionChanged is attached only after it.
            triggerRouter.TriggerInChange += triggerRouter_TriggerInChange;
            ((ISupportServerChange) _trigger).EventRefresh(triggerRouter);
            _cameraTriggerSelection.SelectionChanged += SelectionChanged;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_firedFromCore) return;

            // Index 1 turns trigger in on; any other index, including -1 for no selection, turns
            // it off.
            _trigger.TriggerIn = (_cameraTriggerSelection.SelectedIndex == 1);
        }

        private void triggerRouter_TriggerInChange(object sender)
        {
            var trig = sender as ITrigger;
            if(trig == null) throw new InvalidOperationException("Expected an ITrigger here");

            _cameraTriggerSelection.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
                                                                                                         {
                _firedFromCore = true;
                // Maps back the same way: true selects index 1, false index 0.
                _cameraTriggerSelection.SelectedIndex = trig.TriggerIn ? 1:0;
                _firedFromCore = false;
                _triggerChangedEvent.Set();
            });

        }

        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// Unused for now
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return PleoraPrivileges.TRIGGER.ToString(); }
        }

        #endregion

        public void InitializeDone()
        {
            // Waits up to 10 s for a trigger update; a timeout is ignored.
            _triggerChangedEvent.WaitOne(10000);
        }

        private void Click_Trigger(object t, RoutedEventArgs e)
        {
            if (_firedFromCore) return;

            // Toggles from the value read from the interface, not from the selection.
            _trigger.TriggerIn = !_trigger.TriggerIn;
        }
    }
}
