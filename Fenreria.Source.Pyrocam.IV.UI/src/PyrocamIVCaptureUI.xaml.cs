/*
 * Keeps the capture panel's lens checkbox, and whether its panel is enabled, in step with the raw
 * data source. A LensRouter registered through the source's server-change support reports lens and
 * lens-enabled changes. Each value is read on the thread that raised the change and applied to the
 * controls through the UI dispatcher. A user change to the checkbox is written to the source on a
 * new thread, except while a server value is being applied. InitializeDone waits for the first
 * lens update to arrive.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;

using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.Source.Pyrocam.IV.UI
{
    public partial class PyrocamIVCaptureUI : IVisibilityPersistence, IInitialized
    {
        private readonly ICoreLogicTrunk _pyrocamIVCoreLogicTrunk;

        private readonly IConsumer _consumer;

        /// <summary>
        /// True only while a server value is being written into the Lens checkbox;
        /// Control_LensChanged returns early then, so that value is not sent back to the device.
        /// </summary>
        private bool _lensFiredFromServer;

        /// <summary>
        /// Starts unset and is set by each server lens update once it has reached the checkbox;
        /// InitializeDone waits on it.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);

        public PyrocamIVCaptureUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            _pyrocamIVCoreLogicTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString())!;

            
            if (_pyrocamIVCoreLogicTrunk == null)
            {
                throw new ArgumentException("Unable to find Raw Data Source Trunk in the trunk for PyrocamIVCaptureUI");
            }

            _consumer = _pyrocamIVCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString())! as IConsumer;

            if (_consumer == null)
            {
                throw new ArgumentException("Unable to find Consumer in trunk for PyrocamIVCaptureUI");
            }

            //Need server change to regiser a lens state change request from another UI.
            //Local lens checkbox needs to reflect a new lens state change.
            var lensRouter = new LensRouter("PyrocamIVCaptureUI");
            lensRouter.LensChange += LensChanged;
            lensRouter.EnabledChange += lensRouter_EnabledChange;

            var serverChange = (ISupportServerChange)_pyrocamIVCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())!;

            // If AddCallback returns false, the constructor throws rather than leave the checkbox
            // without server updates.
            if (serverChange.AddCallback(lensRouter) == false)
            {
                throw new InvalidOperationException("Unable to register for lens change events for PyrocamIVCaptureUI");
            }

            serverChange.EventRefresh(lensRouter);
        }

        /// <summary>
        /// Sends a user change of the Lens checkbox to the raw data source; a null IsChecked sends
        /// nothing.
        /// </summary>
        void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_lensFiredFromServer || _pyrocamIVCoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                var dataSource = _pyrocamIVCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                if (Lens.IsChecked != null)
                {
                    // The checked state is copied here on the UI thread because WPF controls
                    // cannot be read from the worker thread below.
                    var lensChecked = (bool)Lens.IsChecked;
                    // The lens is set on a new thread so a slow device call does not block the UI
                    // thread; an exception thrown there goes to the error handler from that thread.
                    new Thread(() =>
                    {
                        try
                        {
                            dataSource!.Lens = lensChecked;
                        }
                        catch (Exception ex)
                        {
                            _consumer.CoreErrorHandler(ex);
                        }
                    }).Start();
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        /// <summary>
        /// The sender must be the raw data source. LensEnabled is read on the raising thread, and
        /// only the panel update is posted to the UI thread at Send priority. A failed read is
        /// reported and leaves the panel as it was.
        /// </summary>
        private void lensRouter_EnabledChange(object sender)
        {
            if (sender is not IRawDataSource camera)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            bool enabled;
            try
            {
                enabled = camera.LensEnabled;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Lens.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                                                                                {
                                                                                                    _lensPanel.IsEnabled = enabled;
                                                                                                }));
        }

        /// <summary>
        /// Mirrors the device lens state into the checkbox. The flag is set around the IsChecked
        /// assignment so that the change event it raises is ignored by Control_LensChanged, and
        /// _lensEvent is set only after the checkbox holds the new value.
        /// </summary>
        private void LensChanged(object sender)
        {
            if (sender is not IRawDataSource camera)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            bool lens;
            try
            {
                lens = camera.Lens;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Lens.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                                                                                                {
                                                                                                    _lensFiredFromServer = true;
                                                                                                    Lens.IsChecked = lens;
                                                                                                    _lensFiredFromServer = false;
                                                                                                    _lensEvent.Set();
                                                                                                }));
        }

        public string VisibilityPersistenceString => "Need to implement this";

        /// <summary>
        /// Blocks the caller until a server lens update has reached the checkbox, or for at most
        /// 10000 ms; a timeout also returns normally.
        /// </summary>
        public void InitializeDone()
        {
            _lensEvent.WaitOne(10000);
        }
    }
}
