/*
 * Keeps the lens checkbox and the gamma spinner in step with the raw data source in both
 * directions. User edits go through the Control_ handlers and are written to the source. Source
 * changes arrive through the lens and gamma routers, are read on the calling thread and are
 * applied to the controls on the UI dispatcher. A per-value flag, set during that dispatched
 * assignment, makes the control handler ignore the echo. A reset event signalled at the same point
 * lets InitializeDone wait for the first value from the source.
 */
using System;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Shared;

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGR2.UI
{
    /// <summary>
    /// Interaction logic for PGRCaptureUI.xaml
    /// </summary>
    public partial class PGRCaptureUI : IVisibilityPersistence, IInitialized
    {
        readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        readonly IConsumer _consumer;
        readonly LensRouter _lensRouter = new LensRouter("PGRCaptureUI");
        readonly GammaRouter _gammaRouter = new GammaRouter("PGRCaptureUI");
        /// <summary>
        /// Each event is set once its first value from the source has been shown and is never
        /// reset, so only the first InitializeDone can block on them.
        /// </summary>
        readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);
        /// <summary>
        /// True only while a dispatched source update assigns the control, so the change handler
        /// that the assignment raises synchronously does not write the value back.
        /// </summary>
        bool _bLensFiredFromServer;
        bool _bGammaFiredFromServer;

        public PGRCaptureUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _pgrCoreLogicTrunk =
                (ICoreLogicTrunk)
                    trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            // Read from the raw trunk, where PGRCameraUI has copied the outer trunk's consumer;
            // every error caught below is reported to it.
            _consumer =
                _pgrCoreLogicTrunk.GetInterfaceX(
                    Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            _lensRouter.LensChange += LensChanged;
            _pgrCoreLogicTrunk.AddCallback(_lensRouter);
            _gammaRouter.GammaChange += GammaChanged;
            _pgrCoreLogicTrunk.AddCallback(_gammaRouter);

            // Refreshes are requested only after both routers are registered, so each router is
            // already subscribed when it is refreshed.
            _pgrCoreLogicTrunk.EventRefresh(_lensRouter);
            _pgrCoreLogicTrunk.EventRefresh(_gammaRouter);
        }

        /// <summary>
        /// This is the lens checkbox changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer) return;
            if (_pgrCoreLogicTrunk == null) return;
            try
            {
                var rawUI =
                    _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as
                        IRawDataSource;

                // IsChecked is nullable, and an indeterminate (null) state sends nothing to the
                // source.
                if (Lens.IsChecked != null && rawUI != null)
                    rawUI.Lens = Lens.IsChecked.Value;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

        }

        private void LensChanged(Object sender)
        {
            bool val;
            // The sender is the source that raised the change. The value is read here on the
            // caller's thread, and only the control update is marshalled to the UI thread.
            var raw = sender as IRawDataSource;
            if (raw == null)
                throw new ArgumentException("IRawDataSource Expected");

            try
            {
                val = raw.Lens;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // Send is the highest dispatcher priority, so the checkbox update runs ahead of other
            // queued UI work.
            Lens.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                              new ThreadStart(() =>
                                              {
                                                  _bLensFiredFromServer = true;
                                                  Lens.IsChecked = val;
                                                  _bLensFiredFromServer = false;
                                                  _lensEvent.Set();
                                              }));

        }


        /// <summary>
        /// This is the gamma spinner changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bGammaFiredFromServer) return;
            if (_pgrCoreLogicTrunk == null) return;
            try
            {
                var rawUI =
                    _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as
                        IRawDataSource;
                // If the raw source interface is missing, the edit is ignored without any report.
                if (rawUI != null)
                    rawUI.Gamma = (double) spinGamma.Value;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void GammaChanged(Object sender)
        {
            double val;
            var raw = sender as IRawDataSource;
            if (raw == null)
                throw new ArgumentException("IRawDataSource Expected");

            try
            {
                val = raw.Gamma;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            spinGamma.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                              new ThreadStart(() =>
                                              {
                                                  _bGammaFiredFromServer = true;
                                                  // The double from the source is converted to decimal
                                                  // for the spinner, so a gamma of 1.5 becomes 1.5m.
                                                  spinGamma.Value = (decimal) val;
                                                  _bGammaFiredFromServer = false;
                                                  _gammaEvent.Set();
                                              }));

        }


        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString
        {
            get { return PGRPrivileges.CAPTURE_PRIVILEGE.ToString(); }
        }

        #endregion

        public void InitializeDone()
        {
            // Blocks the caller for up to 10 seconds per event, 20 seconds in total. The WaitOne
            // results are ignored, so after a timeout initialization simply continues.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
        }
    }
}
