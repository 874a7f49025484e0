/*
 * Builds the camera's settings panels and enables or disables them to match the source's
 * start/stop status. The constructor registers a status router with the start/stop interface and
 * copies the outer trunk's consumer onto the raw data source trunk, where the panels look for it.
 * UICollection turns on software bad-pixel correction on every read but builds the four panels
 * only on the first read. UpdateStatus then switches whichever panels exist on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Threading;

using System.Windows;
using System.Windows.Threading;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGR2.UI
{
    /// <summary>
    /// This class builds the UI for the PGR Camera video source
    /// </summary>
    public class PGRCameraUI : AbstractGUI
    {
        /// <summary>
        /// Panels in display order, filled once by UICollection and read by UpdateStatus, which
        /// affects only the panels built so far.
        /// </summary>
        readonly List<UIElement> _panels;

        readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        /// <summary>
        /// Receives start/stop status events and forwards them to UpdateStatus.
        /// </summary>
        readonly SourceStartStopChangeRouter _router;

        string _uniqueKey;

        public PGRCameraUI(ICoreLogicTrunk trunk) : base(trunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            var sssc = trunk.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.START_STOP_SOURCE.ToString())
                as ISourceStartStop;
            if (_router != null)
                sssc.RemoveCallback(_router);
            _router = new SourceStartStopChangeRouter();
            _router.SourceStatusChange += UpdateStatus;
            // UpdateStatus is subscribed before the router is registered, so no status event that
            // comes through the router is missed.
            sssc.AddCallback(_router);
            sssc.EventRefresh(_router);

            _pgrCoreLogicTrunk = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            // The outer trunk's consumer is copied onto the raw trunk under the same key.
            // PGRCaptureUI and PGREGBUI look up their error consumer on that raw trunk, so this
            // copy must happen before UICollection builds them.
            _pgrCoreLogicTrunk.AddInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString(),
                trunk.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString()));

            _panels = new List<UIElement>();

            // Set culture for this thread from the application's globalization settings
            CultureInfo cultureInfo = SPGlobalization.GetGlobalization().GetCulture;
            // Only the constructing thread gets this culture; other threads keep their own.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo; 
        }

        // This returns an IList of UIElements
        public override object UICollection
        {
            get
            {
                if (_pgrCoreLogicTrunk == null)
                    throw new CoreLogicException("No Core Logic Object has been set");

                // Software bad-pixel correction is switched on and marked current on every read of
                // this property, not just the read that builds the panels.
                var swc = (ISWBadPixelCorrection)CoreLogicTrunk.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString());
                swc.SWBadPixCorrect = true;
                swc.IsCurrent = true;

                // Panels are created on the first read only. Later reads return the same list, so
                // the trigger choices below are fixed at that point.
                if (_panels.Count == 0)
                {
                    // The EGB, trigger and capture panels receive the outer trunk and resolve the
                    // raw trunk themselves, while the info panel is handed the raw trunk directly.
                    _panels.Add(new PGREGBUI(CoreLogicTrunk));
                    var triggerUI = new PGRTriggerUI(CoreLogicTrunk);

                    // This iterates over the available triggers
                    // and adjusts the trigger settings in
                    // the UI accordingly. Depending on
                    // the model of camera.
                    var privileges =
                        _pgrCoreLogicTrunk.GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as IPrivilege;
                    // Without a privilege interface the trigger list keeps the items it already
                    // has. With one, the list is cleared and refilled with only the enabled modes,
                    // in the order None, Trigger In, Strobe Out.
                    if (privileges != null)
                    {
                        triggerUI._cameraTriggerSelection.Items.Clear();

                        if (privileges.GetEnabled(PGRTriggerPrivileges.TRIGGERNONE_PRIVILEGE.ToString()))
                        {
                            triggerUI._cameraTriggerSelection.Items.Add("None");
                        }

                        if (privileges.GetEnabled(PGRTriggerPrivileges.TRIGGERIN_PRIVILEGE.ToString()))
                        {
                            triggerUI._cameraTriggerSelection.Items.Add("Trigger In");
                        }

                        if (privileges.GetEnabled(PGRTriggerPrivileges.STROBEOUT_PRIVILEGE.ToString()))
                        {
                            triggerUI._cameraTriggerSelection.Items.Add("Strobe Out");
                        }
                    }

                    _panels.Add(triggerUI);
                    _panels.Add(new PGRCaptureUI(CoreLogicTrunk));
                    _panels.Add(new PGRInfoVC(_pgrCoreLogicTrunk));
                }

                return _panels;
            }
        }

        public void UpdateStatus(Object sender)
        {
            // Only the Paused status disables the panels; every other status enables them.
            bool enabled = !((sender as ISourceStartStop).Status == DataSourceStatus.Paused);

            // The change is posted to the application dispatcher at Render priority because the
            // panels are UI elements. When there is no current Application, the update is dropped.
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                    new ThreadStart(delegate
                    {
                        _panels.ForEach(ui => ui.IsEnabled = enabled);
                    }));
        }
    }
}
