/*
 * Ties the panel's visibility to the beam maker access flag BeamLocationOn in both directions. The
 * panel starts collapsed, registers a router for BeamLocationOn changes, and refreshes it so it
 * takes on the server's current state. A server change is applied on the dispatcher with
 * _bVisibilityFiredByServer raised, so the IsVisibleChanged handler does not send it back. A local
 * visibility change is written to the server on a new background thread. Remoting and socket
 * errors from that write are dropped, and other errors are reported.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Shared;

using DataSourceInterfaces = Fenreria.Interfaces.DataSource.DataSourceInterfaces;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public partial class BeamLocationVC : IVisibilityPersistence,IInitialized
    {
        private readonly BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter("BeamLocationVC");
        private readonly ICoreLogicTrunk _bmTrunk;
        private readonly IConsumer _consumer;
        /// <summary>
        /// True only while the dispatcher applies a visibility that came from the server.
        /// </summary>
        private bool _bVisibilityFiredByServer;

        public BeamLocationVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            if (trunk == null)
                throw new ArgumentException("Valid trunk object required to create BeamLocationVC");

            _bmTrunk = trunk;

            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;



            // we start hidden
            Visibility = Visibility.Collapsed;

            // set up visibility change callback
            IsVisibleChanged += BeamLocationVC_IsVisibleChanged;

            // for checking BeamLocation enabled status
            _accessRouter.BeamLocationOnChange += _accessRouter_BeamLocationOnChange;
            // The callback is registered before the refresh, so the current value and later
            // changes both reach the handler.
            trunk.AddCallback(_accessRouter);
            trunk.EventRefresh(_accessRouter);  // grab current value
        }

        void BeamLocationVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_bVisibilityFiredByServer)
                return;

            if (_bmTrunk == null)
                return;

            // Read on the UI thread before the worker starts, since the worker thread cannot
            // access this dependency property. Because it uses the panel's own Visibility rather
            // than e.NewValue, hiding a parent still sends true.
            var visible = Visibility == Visibility.Visible;
            // Each change starts its own thread so the remote call does not block the UI. Threads
            // from rapid toggles are not ordered, so their writes can reach the server in any
            // order.
            var immediateSetVisible = new Thread(delegate()
            {
                try
                {
                    var bmAccess = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
                    if (visible)
                    {
                        bmAccess.BeamLocationOn = true;
                    }
                    else
                    {
                        bmAccess.BeamLocationOn = false;
                    }
                }
                catch (RemotingException) // ignore
                {
                }
                catch (SocketException) // ignore
                {
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
            });
            // The round-trip timestamp gives each worker thread a distinct name.
            immediateSetVisible.Name = "BeamLocationVC_IsVisibleChanged() " + (DateTime.Now.ToString("o"));
            immediateSetVisible.Start();
        }

        void _accessRouter_BeamLocationOnChange(object sender)
        {
            
            if (!(sender is IBeamMakerAccess))
            {
                throw new ArgumentException("IBeamMakerAccess Expected!");
            }
            bool beamLocationOn;
            try
            {
                // The value is read before dispatching, so a failing read is reported and
                // visibility is left unchanged.
                beamLocationOn = (sender as IBeamMakerAccess).BeamLocationOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                                   new ThreadStart(delegate
                                   {
                                       _bVisibilityFiredByServer = true;
                                       if (beamLocationOn == true)
                                       {
                                           Visibility = Visibility.Visible;
                                       }
                                       else
                                       {
                                           Visibility = Visibility.Collapsed;
                                       }
                                       _bVisibilityFiredByServer = false;
                                   }));
        }

        #region IVisibilityPersistence Members
        public string VisibilityPersistenceString { get { throw new NotSupportedException(); } }
        #endregion

        #region IInitialized Members
        public void InitializeDone()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
