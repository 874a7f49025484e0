/*
 * Keeps a capture panel's lens checkbox and gamma spinner in step with the raw data source, in
 * both directions. The constructor registers a LensRouter and a GammaRouter with the source and
 * requests a refresh, so source-side changes arrive in LensChange and GammaChange. Those handlers
 * read the value from the sender and apply it on the control's dispatcher, raising a flag that
 * stops the control handlers from writing the same value back. User edits reach the source through
 * Control_LensChanged and Control_spinGammaChanged. Each applied source value sets a
 * ManualResetEvent, and InitializeDone waits on these events.
 */
using System.Threading;
using System.Windows;
using Fenreria.Controls;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.UI
{
    public partial class VimbaCaptureUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Assigned only after InitializeComponent, so the null checks in the control handlers skip
        /// any change event raised before the constructor reaches that assignment.
        /// </summary>
        private readonly RawDataSourceBase _rawDataSourceBase;
        private readonly GammaRouter _gammaRouter = new GammaRouter("CaptureUI");
        private readonly LensRouter _lensRouter = new LensRouter("CaptureUI");
        /// <summary>
        /// Receives every exception thrown while reading or writing lens and gamma, through
        /// CoreErrorHandler.
        /// </summary>
        private readonly IConsumer _consumer;

        /// <summary>
        /// True only while a source-pushed value is being assigned to the control on the
        /// dispatcher, so the control's change handler returns without echoing it back.
        /// </summary>
        private bool _bLensFiredFromServer;
        private bool _bGammaFiredFromServer;
        /// <summary>
        /// Set by the first lens value applied from the source and never reset, so later calls to
        /// InitializeDone return at once.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString => VimbaVisibility.CAPTURE.ToString();

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // Each wait lasts up to 10 s, so at most about 20 s in all; the wait results are
            // ignored, and a timeout is not treated as an error.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
        }

        #endregion

        public VimbaCaptureUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            // Anything other than a RawDataSourceBase, including a missing interface, aborts
            // construction with ArgumentNullException.
            _rawDataSourceBase = trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString()) as RawDataSourceBase ?? throw new System.ArgumentNullException("VimbaCLT missing RawDataSourceBase");

            _consumer = trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            // The handlers are attached before the routers are registered and refreshed, so values
            // delivered by the refresh are not missed.
            _lensRouter.LensChange += LensChange;
            _rawDataSourceBase.AddCallback(_lensRouter);

            _gammaRouter.GammaChange += GammaChange;
            _rawDataSourceBase.AddCallback(_gammaRouter);

            // Requests a refresh through each router, which is the path by which the initial lens
            // and gamma values reach the controls.
            _rawDataSourceBase.EventRefresh(_lensRouter);
            _rawDataSourceBase.EventRefresh(_gammaRouter);
        }

        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer) return;
            if (_rawDataSourceBase == null) return;

            try
            {
                // IsChecked is a nullable bool; in the indeterminate (null) state nothing is
                // written.
                if (Lens.IsChecked != null)
                {
                    _rawDataSourceBase.Lens = Lens.IsChecked.Value;
                }
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void LensChange(object sender)
        {
            // The callback only accepts an IRawDataSource sender; anything else throws
            // ArgumentException.
            if (!(sender is IRawDataSource rawDataSource)) throw new System.ArgumentException("IRawDataSource Expected");

            bool lens;
            try
            {
                lens = rawDataSource.Lens;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
            // The value is read on the calling thread, and only the control update is queued on
            // the checkbox's dispatcher at Send priority; the flag is raised and cleared inside
            // that same queued call, so it covers only this assignment.
            Lens.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                (ThreadStart)(() =>
                {
                    _bLensFiredFromServer = true;
                    Lens.IsChecked = lens;
                    _bLensFiredFromServer = false;
                    _lensEvent.Set();
                }));
        }

        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bGammaFiredFromServer) return;
            if (_rawDataSourceBase == null) return;

            try
            {
                // The spinner's decimal is converted to double for the source; GammaChange does
                // the reverse conversion.
                _rawDataSourceBase.Gamma = (double)spinGamma.Value;
            }
            catch (System.Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void GammaChange(object sender)
        {
            if (!(sender is IRawDataSource rawDataSource)) throw new System.ArgumentException("IRawDataSource Expected");

            double gamma;
            try
            {
                gamma = rawDataSource.Gamma;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
            spinGamma.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                (ThreadStart)(() =>
                {
                    _bGammaFiredFromServer = true;
                    spinGamma.Value = (decimal)gamma;
                    _bGammaFiredFromServer = false;
                    _gammaEvent.Set();
                }));
        }
    }
}
