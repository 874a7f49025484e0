/*
 * Builds the SP camera ribbon panels and keeps them enabled only while the data source is not
 * paused. The constructor subscribes a start/stop router to the source status, copies the consumer
 * interface from the main trunk into the raw-data-source trunk, and sets the current thread's
 * culture. The panels are created on the first read of UICollection, and UpdateStatus toggles
 * whichever panels exist at that moment.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace Fenreria.Source.SPCamera.UI
{
    public class SPCameraUI : AbstractGUI
    {
        private readonly List<UIElement> _panels = null;

        private readonly ICoreLogicTrunk _spTrunk = null;

        private readonly SourceStartStopChangeRouter _router = null;

        private string _uniqueKey = null;

        public override object UICollection
        {
            get
            {
                // The panels are built only once; every later read returns the same list.
                if (_panels.Count > 0)
                {
                    return _panels;
                }
                if (_spTrunk == null)
                {
                    throw new CoreLogicException("No Core Logic Object has been set");
                }
                // The first three panels receive the main trunk, while the info panel receives the
                // raw-data-source trunk.
                _panels.Add(new SPEGBUI(base.CoreLogicTrunk));
                _panels.Add(new SPTriggerUI(base.CoreLogicTrunk));
                _panels.Add(new SPCaptureUI(base.CoreLogicTrunk));
                _panels.Add(new SPInfoUI(_spTrunk));
                return _panels;
            }
        }

        public SPCameraUI(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            Guid guid = Guid.NewGuid();
            _uniqueKey = guid.ToString();
            ISourceStartStop sourceStartStop = base.CoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (_router != null)
            {
                sourceStartStop.RemoveCallback(_router);
            }
            _router = new SourceStartStopChangeRouter();
            _router.SourceStatusChange += UpdateStatus;
            sourceStartStop.AddCallback(_router);
            // Asks the source to refresh this router right after registration, so the current
            // status can arrive without waiting for the next change.
            sourceStartStop.EventRefresh(_router);
            _spTrunk = (base.CoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk);
            // Panels such as SPCaptureUI look up the consumer on the raw-data-source trunk, so it
            // has to be registered there before UICollection builds them.
            _spTrunk.AddInterfaceX(DataSourceInterfaces.CONSUMER.ToString(), base.CoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()));
            _panels = new List<UIElement>();
            CultureInfo getCulture = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = getCulture;
            Thread.CurrentThread.CurrentUICulture = getCulture;
        }

        public void UpdateStatus(object sender)
        {
            // Only Paused disables the panels; every other status enables them.
            bool enabled = ((sender as ISourceStartStop).Status == DataSourceStatus.Paused) ? false : true;
            // Without a WPF application there is no dispatcher, so the update is dropped. If
            // UICollection has not been read yet, the list is empty and nothing changes.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
                {
                    _panels.ForEach(delegate (UIElement ui)
                    {
                        ui.IsEnabled = enabled;
                    });
                }));
            }
        }
    }
}
