using System;
using System.Threading;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// The Talnezo camera's trigger input and output: each shows the trigger's state and sets it off
    /// the UI thread.
    /// </summary>
    public class TalnezoTriggerUI : RibbonBar
    {
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly IConsumer _consumer;
        private readonly TriggerRouter _triggerRouter = new TriggerRouter(nameof(TalnezoTriggerUI));
        private readonly CheckBox _triggerIn = new CheckBox { Content = "Trigger in", Margin = new System.Windows.Thickness(4, 2, 4, 2) };
        private readonly CheckBox _triggerOut = new CheckBox { Content = "Trigger out", Margin = new System.Windows.Thickness(4, 2, 4, 2) };
        /// <summary>
        /// True only while Show copies the trigger's state into the check boxes, and Set does
        /// nothing meanwhile, so that updating the boxes never writes the same state back to the
        /// trigger.
        /// </summary>
        private bool _firedFromServer;

        public TalnezoTriggerUI(ICoreLogicTrunk trunk)
        {
            Header = "Trigger";
            // The trigger and the consumer come from the raw data source trunk that the given
            // trunk hands out, not from the given trunk itself.
            _xenTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            // This may be null, in which case errors reported below are dropped.
            _consumer = _xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            var panel = new StackPanel();
            panel.Children.Add(_triggerIn);
            panel.Children.Add(_triggerOut);
            Items.Add(panel);
            // IsChecked is a bool?, so an indeterminate (null) box counts as off.
            _triggerIn.Click += (sender, e) => Set(trigger => trigger.TriggerIn = _triggerIn.IsChecked == true);
            _triggerOut.Click += (sender, e) => Set(trigger => trigger.TriggerOut = _triggerOut.IsChecked == true);
            _triggerRouter.TriggerInChange += Show;
            _triggerRouter.TriggerOutChange += Show;
            // The router is added before the refresh so that whatever the refresh raises reaches
            // Show and the boxes start out matching the trigger.
            _xenTrunk.AddCallback(_triggerRouter);
            _xenTrunk.EventRefresh(_triggerRouter);
        }

        /// <summary>
        /// The write runs on a new thread so the UI thread never waits on the camera. Its
        /// exceptions go to the consumer, because an unhandled exception on that thread would end
        /// the process.
        /// </summary>
        private void Set(Action<ITrigger> set)
        {
            if (_firedFromServer)
                return;
            new Thread(() =>
            {
                try
                {
                    set((ITrigger)_xenTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()));
                }
                catch (Exception ex)
                {
                    _consumer?.CoreErrorHandler(ex);
                }
            }).Start();
        }

        /// <summary>
        /// This may run off the UI thread. The trigger is read where the event is raised, and only
        /// plain values reach the dispatcher.
        /// </summary>
        private void Show(object sender)
        {
            // Only a trigger sender is shown; any other sender is ignored.
            if (!(sender is ITrigger trigger))
                return;
            bool triggerIn, triggerOut, supportsOut;
            // If any of the three reads fails, nothing is shown, so the boxes never mix new and
            // stale values.
            try
            {
                triggerIn = trigger.TriggerIn;
                triggerOut = trigger.TriggerOut;
                supportsOut = trigger.SupportsTriggerOut;
            }
            catch (Exception ex)
            {
                _consumer?.CoreErrorHandler(ex);
                return;
            }

            // BeginInvoke queues the update without waiting for it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _firedFromServer = true;
                _triggerIn.IsChecked = triggerIn;
                _triggerOut.IsChecked = triggerOut;
                _triggerOut.IsEnabled = supportsOut;
                _firedFromServer = false;
            }));
        }
    }
}
