/*
 * Shows camera information (pixel scale and firmware) read once from the raw data source at
 * construction, and keeps this control's visibility in step with the LucamInfoOn flag held behind
 * the trunk. Local visibility changes are written to the server on a background thread. Server
 * changes arrive through _accessRouter and are applied on the dispatcher while
 * _visibilityFiredByServer blocks the write-back. InitializeDone waits up to 10 s for the first
 * server value.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera.UI
{
    public partial class QuabevelInfoUI : IVisibilityPersistence, IInitialized
    {
        private QuabevelAccessRouter _accessRouter = new QuabevelAccessRouter("QuabevelInfoUI");
        private ICoreLogicTrunk _dsTrunk;
        // ReSharper disable once ArrangeTypeMemberModifiers
        ICoreLogicTrunk _lucamTrunk;

        // ReSharper disable once ArrangeTypeMemberModifiers
        Fenreria.Interfaces.DataServer.IConsumer _consumer;

        private bool _visibilityFiredByServer;
        // ReSharper disable once ArrangeTypeMemberModifiers
        System.Threading.ManualResetEvent _infoOnEvent = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Each required object is checked and a missing one throws, so construction fails rather
        /// than leaving a null trunk, raw trunk or consumer behind.
        /// </summary>
        public QuabevelInfoUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _dsTrunk = trunk;
            if (_dsTrunk == null)
                throw new ArgumentException("A null trunk was passed to QuabevelInfoUI");

            _lucamTrunk = (ICoreLogicTrunk)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            if (_lucamTrunk == null)
                throw new InvalidOperationException("QuabevelInfoUI was unable to get the RawDataSource Trunk out of the trunk");

            _consumer = (Fenreria.Interfaces.DataServer.IConsumer)_dsTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());
            if (_consumer == null)
                throw new InvalidOperationException("QuabevelInfoUI was unable to get the Consumer out of the trunk");

            this.IsVisibleChanged += QuabevelInfoUI_IsVisibleChanged;

            _accessRouter.LucamInfoOnChange += _accessRouter_LucamInfoOnChange;

            // PopulateTab is called only here, before the router is registered, so the displayed
            // information is not refreshed later.
            PopulateTab();

            try
            {
                // Registration errors are reported, not thrown, so the control is still built, but
                // _infoOnEvent may then never be set and InitializeDone waits the full 10 s.
                _lucamTrunk.AddCallback(_accessRouter);
                _lucamTrunk.EventRefresh(_accessRouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void QuabevelInfoUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_visibilityFiredByServer)
                return;

            if (_lucamTrunk == null)
                return;

            var visible = Visibility == System.Windows.Visibility.Visible;
            // The server write runs on its own thread so a slow remote call does not hold the UI
            // thread; remoting and socket errors are dropped, and others are reported.
            Thread t = new Thread(() =>
            {
                try
                {
                    var lucamAccess = (IQuabevelAccess)_lucamTrunk.GetInterfaceX(QuabevelInterfaces.QUABEVEL_ACCESS.ToString());
                    lucamAccess.LucamInfoOn = visible;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                catch (Exception exception)
                {
                    _consumer.CoreErrorHandler(exception);
                }
            });

            // The name carries a round-trip timestamp, so each visibility-change thread can be
            // told apart.
            t.Name = "QuabevelInfoUI_IsVisibleChanged() " + System.DateTime.Now.ToString("o");
            t.Start();
        }

        private void _accessRouter_LucamInfoOnChange(object sender)
        {
            // A wrong sender type throws; a failed read is reported and leaves both the visibility
            // and _infoOnEvent unchanged.
            if (!(sender is IQuabevelAccess))
                throw new ArgumentException("IQuabevelAccess Expected here");

            bool visible;

            try
            {
                visible = (sender as IQuabevelAccess).LucamInfoOn;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // This suppresses QuabevelInfoUI_IsVisibleChanged while the server-driven change
                // is applied, so the state is not written back.
                _visibilityFiredByServer = true;
                Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                _visibilityFiredByServer = false;

                _infoOnEvent.Set();
            }));
        }

        private void PopulateTab()
        {
            var rawDataSource = (IRawDataSource)_lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            if (rawDataSource == null)
                throw new InvalidOperationException("Unable to get RawDataSource out of RawDataSoruceTrunk");

            // If the source does not implement IQuabevelInfo, the fields keep their default values
            // and those defaults are what gets displayed.
            LucamFormattedVersion version = new LucamFormattedVersion();

            if (rawDataSource is IQuabevelInfo)
                version = ((IQuabevelInfo)rawDataSource).LucamInfo;

            // Concatenation formats the value with ToString, so a value of 5.2 shows as "5.2 µm";
            // the firmware label below gets a "v: " prefix the same way.
            string xPixelString = version.pixelScaleX + " µm";
            _pixelScaleXString.Text = xPixelString;

            string yPixelString = version.pixelScaleY + " µm";
            _pixelScaleYString.Text = yPixelString;

            _firmwareVersion.Content = "v: " + version.firmware;
        }

        /// <summary>
        /// Identifies this control to IVisibilityPersistence by the info privilege name.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return QuabevelPrivileges.INFO_PRIVILEGE.ToString(); }
        }

        #region IInitialized Members

        public void InitializeDone()
        {
            _infoOnEvent.WaitOne(10000);                // don't declare done until state has been rx't from server
        }
        #endregion
    }
}
