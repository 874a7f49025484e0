/*
 * Builds the beam maker panels and enables or disables them according to the source's running
 * status. The constructor swaps a static start/stop router, unregistering the one added by any
 * earlier instance. It then looks up the raw data source trunk, copies the consumer into it so
 * each panel can find it under CONSUMER, and sets the current thread's culture. UICollection
 * creates the seven panels on its first read and returns the same list afterwards. UpdateStatus
 * disables every panel while the source is running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using System.Globalization;
using System.Threading;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    internal class BeamMakerUI : AbstractGUI
    {
        readonly List<UIElement> _panels;
        readonly ICoreLogicTrunk _bmTrunk;
        /// <summary>
        /// Static, so only the most recently constructed instance receives status changes.
        /// </summary>
        static SourceStartStopChangeRouter __router;
        public BeamMakerUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            _panels = new List<UIElement>();

            var sss = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            // check if a router already exists
            if (__router != null)
            {
                sss.RemoveCallback(__router);
            }
            // add a new one
            __router = new SourceStartStopChangeRouter();
            __router.SourceStatusChange += UpdateStatus;
            sss.AddCallback(__router);

            // The refresh can call UpdateStatus while _panels is still empty. Panels created later
            // by UICollection therefore start enabled, whatever the current status.
            sss.EventRefresh(__router);  // refresh the data

            //get the RawDataSource.
            _bmTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            // This must happen before UICollection runs, because every panel constructor looks up
            // CONSUMER on this trunk.
            _bmTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));

            System.Globalization.CultureInfo ci = Shared.SPGlobalization.GetGlobalization().GetCulture;
            // Only the constructing thread's culture is changed.
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }

        #region IGUI Members

        public override Object UICollection
        {
            get
            {
                // The list is built once. If a panel constructor throws partway through, the
                // panels already added remain, and later reads return that partial list.
                if (_panels.Count != 0)
                {
                    return _panels;
                }
                if (_bmTrunk == null)
                {
                    throw new CoreLogicException("No Core Logic Object has been set");
                }

                _panels.Add(new BeamArrayVC(_bmTrunk));
                _panels.Add(new ModeGeneratorVC(_bmTrunk));
                _panels.Add(new FrameFormatSelectVC(_bmTrunk));
                _panels.Add(new FrameRateVC(_bmTrunk));
                _panels.Add(new BeamSizeVC(_bmTrunk));
                _panels.Add(new BeamAdvancedVC(_bmTrunk));
                _panels.Add(new NoiseVC(_bmTrunk));

                return _panels;
            }
        }
        #endregion

        public void UpdateStatus(object sender)
        {
            // Running disables the panels; any other status enables them.
            var enabled = ((sender as ISourceStartStop).Status == DataSourceStatus.Running ? false : true);
            // Without a WPF application there is no dispatcher to use, so the status is not
            // applied.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
                {
                    _panels.ForEach(ui => ui.IsEnabled = enabled);
                }));
            }
        }
    }
}
