/*
 * A ribbon bar with a lens check box and a gamma spin box tied to the raw data source in the
 * trunk. User edits are written straight to the source. Server changes come through a LensRouter
 * and a GammaRouter: each value is read on the calling thread, then applied to its control through
 * the dispatcher at Send priority under its own from-server flag, so the control handlers do not
 * write it back. InitializeDone waits for the first lens and gamma updates, up to ten seconds
 * each.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.AlliedVision.UI
{
    public partial class
        CaptureUI : RibbonBar, IInitialized, IVisibilityPersistence
    {

        private readonly LensRouter _lensRouter = new LensRouter("CaptureUI");

        private readonly GammaRouter _gammaRouter = new GammaRouter("CaptureUI");
 
        /// <summary>
        /// Set by LensChange after its first dispatched update and never reset.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);

        /// <summary>
        /// Set by GammaChange after its first dispatched update and never reset.
        /// </summary>
        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);

        private readonly RawDataSourceBase _rawDataSourceBase;

        private readonly IConsumer _consumer;

        /// <summary>
        /// True only while the matching server value is being written into its control; the control
        /// handlers return early while it is set.
        /// </summary>
        private bool _bLensFiredFromServer;
        private bool _bGammaFiredFromServer;

        #region Constructors

        public CaptureUI(ICoreLogicTrunk alliedVisionCoreLogicTrunk)
        {
            InitializeComponent();

            // A trunk without a RawDataSourceBase stops construction with ArgumentNullException.
            _rawDataSourceBase =
                alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as
                    RawDataSourceBase ?? throw new ArgumentNullException("AlliedCoreLogicTrunk missing RawDataSourceBase");

            _consumer =
                alliedVisionCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            _lensRouter.LensChange += LensChange;
            // Both routers are registered on the raw data source itself, not on the trunk.
            _rawDataSourceBase.AddCallback(_lensRouter);

            _gammaRouter.GammaChange += GammaChange;
            _rawDataSourceBase.AddCallback(_gammaRouter);

            _rawDataSourceBase.EventRefresh(_lensRouter);
            _rawDataSourceBase.EventRefresh(_gammaRouter);
        }
        #endregion

        /// <summary>
        /// Only a definite check state is written; an indeterminate (null) IsChecked leaves the
        /// source unchanged.
        /// </summary>
        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer) return;
            if (_rawDataSourceBase == null) return;
            try
            {
                if (Lens.IsChecked != null)
                    _rawDataSourceBase.Lens = Lens.IsChecked.Value;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        /// <summary>
        /// If reading Lens fails, the error is reported and no update is dispatched, so _lensEvent
        /// stays unset and InitializeDone waits its full ten seconds for it.
        /// </summary>
        private void LensChange(object sender)
        {
            if (!(sender is IRawDataSource source))
                throw new ArgumentException("IRawDataSource Expected");
            bool lens;
            try
            {
                lens = source.Lens;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Lens.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                (ThreadStart)delegate
                {
                    _bLensFiredFromServer = true;
                    Lens.IsChecked = lens;
                    _bLensFiredFromServer = false;
                    _lensEvent.Set();
                });
        }

        private void Control_spinGammaChanged(object sender,
            RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bGammaFiredFromServer) return;
            if (_rawDataSourceBase == null) return;
            try
            {
                // The spin box's decimal value is converted to double for the source.
                _rawDataSourceBase.Gamma = (double)spinGamma.Value;
            }
            catch (Exception f)
            {
                _consumer.CoreErrorHandler(f);
            }
        }

        /// <summary>
        /// Same pattern as LensChange: a failed read leaves _gammaEvent unset.
        /// </summary>
        private void GammaChange(object sender)
        {
            if (!(sender is IRawDataSource source))
                throw new ArgumentException("IRawDataSource Expected");

            double gamma;

            try
            {
                gamma = source.Gamma;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            spinGamma.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                (ThreadStart)delegate
                {
                    _bGammaFiredFromServer = true;
                    spinGamma.Value = (decimal)gamma;
                    _bGammaFiredFromServer = false;
                    _gammaEvent.Set();
                });
        }

        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// The visibility persistence key is the CAPTURE member of PleoraPrivileges.
        /// </summary>
        public string VisibilityPersistenceString => Interfaces.Pleora.PleoraPrivileges.CAPTURE.ToString();

        #endregion

        #region Implementation of IInitialized

        public void InitializeDone()
        {
            // The two waits run one after the other, so if neither update ever arrives this
            // returns after about twenty seconds.
            _lensEvent.WaitOne(TimeSpan.FromSeconds(10));  // wait for the gui to get popoulated before persisting
            _gammaEvent.WaitOne(TimeSpan.FromSeconds(10));  // wait for the gui to get popoulated before persisting
        }

        #endregion
    }
}
