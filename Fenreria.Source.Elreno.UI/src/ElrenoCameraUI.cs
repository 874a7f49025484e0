/*
 * Builds the camera setting panels for an Elreno source and greys them out while the source is
 * running. The constructor subscribes a start/stop router so that UpdateStatus runs on each status
 * change, and asks for an immediate refresh. It also copies the outer trunk's consumer into the
 * raw data source trunk, which the child panels read later. UICollection creates the five panels
 * on its first read and returns the same list after that.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno.UI
{
    public class ElrenoCameraUI : AbstractGUI
    {
        /// <summary>
        /// The raw data source trunk. Only the info panel receives it directly. The panels built
        /// from CoreLogicTrunk look it up themselves, as the capture and EGB panels do.
        /// </summary>
        private readonly ICoreLogicTrunk _elrenoCoreLogicTrunk;
        /// <summary>
        /// Stays empty until UICollection fills it. UpdateStatus toggles only what the list holds
        /// at that moment.
        /// </summary>
        private readonly List<UIElement> _panels;
        private readonly SourceStartStopChangeRouter _router;

        public ElrenoCameraUI(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            _panels = new List<UIElement>();

            var startStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (_router != null)
            {
                startStop.RemoveCallback(_router);
            }
            _router = new SourceStartStopChangeRouter();
            _router.SourceStatusChange += UpdateStatus;
            // The router is registered before EventRefresh so it is already in place when the
            // refresh delivers the current status.
            startStop.AddCallback(_router);
            startStop.EventRefresh(_router);

            _elrenoCoreLogicTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            // The child panels read CONSUMER from the raw data source trunk and throw if it is
            // missing, so this copy must happen before UICollection builds them.
            _elrenoCoreLogicTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));

            var c = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = c;
            Thread.CurrentThread.CurrentUICulture = c;
        }

        /// <summary>
        /// This can run off the UI thread. The enabled flag is computed here, and the IsEnabled
        /// writes are queued on the application dispatcher at Render priority. When
        /// Application.Current is null, nothing is changed.
        /// </summary>
        public void UpdateStatus(object sender)
        {
            // Panels stay enabled for every status except Running.
            var b = !((sender as ISourceStartStop).Status == DataSourceStatus.Running);

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                                                            System.Windows.Threading.DispatcherPriority.Render,
                                                            new ThreadStart(delegate{_panels.ForEach(ui => ui.IsEnabled = b);})
                                                            );
            }
        }

        public override object UICollection
        {
            get
            {
                // Later reads return the cached list, so each panel and its event registrations
                // are created once.
                if (_panels.Count != 0)
                {
                    return _panels;
                }

                if (_elrenoCoreLogicTrunk == null)
                {
                    throw new CoreLogicException("No Core Logic Object has been set");
                }
                // This order sets the order of panels in the returned list.
                _panels.Add(new ElrenoFrameFormatUI(CoreLogicTrunk));
                _panels.Add(new ElrenoEGBUI(CoreLogicTrunk));
                _panels.Add(new ElrenoTriggerUI(CoreLogicTrunk));
                _panels.Add(new ElrenoCaptureUI(CoreLogicTrunk));
                _panels.Add(new ElrenoInfoUI(_elrenoCoreLogicTrunk));

                return _panels;
            }
        }
    }
}
