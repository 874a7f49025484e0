/*
 * Builds the camera's set of UI panels and enables them only while the source is not running. The
 * constructor subscribes to start/stop status changes and refreshes that status at once. It also
 * copies the consumer into the raw data source trunk, where PyrocamIIITriggerMethodUI looks for
 * it. UICollection creates the five panels on first use and returns the same cached list
 * afterwards. UpdateStatus applies the running state to every panel in that list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.III.UI
{
    // ReSharper disable InconsistentNaming
    class PyrocamIIIUI : AbstractGUI
    // ReSharper restore InconsistentNaming
    {
        readonly List<UIElement> _panels;
        private readonly ICoreLogicTrunk _pyrocamIIICoreLogicTrunk;
        readonly SourceStartStopChangeRouter _router;

        public PyrocamIIIUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            // Add a message router incase the camera is started/stopped by an outside source
            var startStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (_router != null)
                startStop.RemoveCallback(_router);
            _router = new SourceStartStopChangeRouter();
            _router.SourceStatusChange += UpdateStatus;
            startStop.AddCallback(_router);
            startStop.EventRefresh(_router);

            // Resolved with as, so a missing or wrong interface leaves this null. UICollection
            // then throws CoreLogicException.
            _pyrocamIIICoreLogicTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            // The panels take the data source's consumer (their error handler) from the camera's trunk.
            _pyrocamIIICoreLogicTrunk?.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));

            _panels = new List<UIElement>();
        }

        /// <summary>
        /// Panels are built once, on the first call; a non-empty list is returned as is. Four
        /// panels get the base CoreLogicTrunk and resolve what they need from it.
        /// PyrocamIIICameraInfoUI gets the raw data source trunk directly.
        /// </summary>
        public override object UICollection
        {
            get
            {
                if (_panels.Count != 0)
                    return _panels;

                if (_pyrocamIIICoreLogicTrunk == null)
                    throw new CoreLogicException("No Core Logic Object has been set");

                _panels.Add(new PyrocamIIITriggerMethodUI(CoreLogicTrunk));
                _panels.Add(new BadPixGainCorrectionUI(CoreLogicTrunk));
                    _panels.Add(new PyrocamIIIEGBUI(CoreLogicTrunk));
                _panels.Add(new PyrocamIIICaptureUI(CoreLogicTrunk));
                _panels.Add(new PyrocamIIICameraInfoUI(_pyrocamIIICoreLogicTrunk));

                return _panels;
            }
        }

        /// <summary>
        /// Panels are disabled while the status is Running and enabled for any other status,
        /// applied on the UI thread. Before UICollection has built the panels the list is empty, so
        /// nothing changes. Without a current Application the update is skipped.
        /// </summary>
        public void UpdateStatus(object sender)
        {
            var bEnabled = ((sender as ISourceStartStop).Status != DataSourceStatus.Running);

            if (Application.Current == null) return;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                                                        (ThreadStart) delegate
                                                                          {
                                                                              _panels.ForEach(delegate(UIElement ui)
                                                                                              {
                                                                                                  ui.IsEnabled = bEnabled;
                                                                                              });
                                                                          });
        }
    }
}
