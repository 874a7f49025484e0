/*
 * Top-level GUI for the Allied Vision source: it subscribes to source start/stop status changes,
 * copies the parent trunk's consumer into the raw-data-source trunk, and builds five ribbon panels
 * that all share that raw trunk. The panels are created on the first read of UICollection and
 * reused afterwards. UpdateStatus disables every panel while the source is running and enables
 * them otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision.UI
{

    public class AlliedVisionUI : AbstractGUI
    {
        private readonly List<UIElement> _panels;

        private readonly ICoreLogicTrunk _alliedVisiCoreLogicTrunk;

        /// <summary>
        /// Static, so every instance shares one router; each constructor removes the previous
        /// router from the start/stop interface before registering its own.
        /// </summary>
        private static SourceStartStopChangeRouter _sourceStartStopChangeRouter;

        #region Constructors

        public AlliedVisionUI(ICoreLogicTrunk dataSourcecoreLogicTrunk) : base(dataSourcecoreLogicTrunk)
        {
            var sourceStartStop =
                dataSourcecoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString())
                    as ISourceStartStop;

            if (_sourceStartStopChangeRouter != null)
            {
                sourceStartStop.RemoveCallback(_sourceStartStopChangeRouter);
            }

            _sourceStartStopChangeRouter = new SourceStartStopChangeRouter();

            _sourceStartStopChangeRouter.SourceStatusChange += UpdateStatus;

            sourceStartStop?.AddCallback(_sourceStartStopChangeRouter);

            sourceStartStop?.EventRefresh(_sourceStartStopChangeRouter);

            // The raw trunk is the one handed to every panel.
            _alliedVisiCoreLogicTrunk =
                (ICoreLogicTrunk)dataSourcecoreLogicTrunk.GetInterfaceX(
                    RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            // The panels look up CONSUMER in the trunk they are given, so the consumer is copied
            // from the parent trunk to the raw trunk under the same key.
            _alliedVisiCoreLogicTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(),
                dataSourcecoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));

            _panels = new List<UIElement>();

            // Changes culture only for the thread running this constructor.
            var cultureInfo = SPGlobalization.GetGlobalization().GetCulture;

            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        #endregion

        #region Overriden Public Properties

        /// <summary>
        /// Every read turns software bad pixel correction on and marks it current, even when the
        /// cached panels are returned.
        /// </summary>
        public override object UICollection
        {
            get
            {
                var badPixelCorrection =
                    (ISWBadPixelCorrection)base.CoreLogicTrunk.GetInterfaceX(DataSourceInterfaces
                        .BAD_PIXEL_CORRECTION.ToString());

                badPixelCorrection.SWBadPixCorrect = true;

                badPixelCorrection.IsCurrent = true;

                // Panels are built once; later reads return the same list.
                if (_panels.Count != 0) return _panels;
                
                if (_alliedVisiCoreLogicTrunk == null)
                    throw new CoreLogicException("No Core Logic Object has been set");

                _panels.Add(new AlliedVisionFrameFormatSelectUI(_alliedVisiCoreLogicTrunk));
                _panels.Add(new AlliedVisionEGBUI(_alliedVisiCoreLogicTrunk));
                _panels.Add(new AlliedVisionTriggerUI(_alliedVisiCoreLogicTrunk));
                _panels.Add(new AlliedVisionInfoUI(_alliedVisiCoreLogicTrunk));
                _panels.Add(new CaptureUI(_alliedVisiCoreLogicTrunk));
                return _panels;
            }
        }

        #endregion

        /// <summary>
        /// Enabled is true for any status other than Running; panels are only those in _panels, so
        /// a status change before UICollection is first read changes nothing.
        /// </summary>
        public void UpdateStatus(object sender)
        {
            var enabled = !((sender as ISourceStartStop).Status == DataSourceStatus.Running);

            // Without a WPF Application there is no dispatcher to marshal to, so the update is
            // skipped.
            if (Application.Current == null) return;
            
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                (ThreadStart) (() => 
                        _panels.ForEach(ui => ui.IsEnabled = enabled)));
        }
    }
}
