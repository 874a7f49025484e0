/*
 * Keeps a ribbon bar's noise controls (noise type, level in dB, DC offset, and on/off via
 * visibility) in step with the trunk's noise and beam-maker access interfaces, in both directions.
 * User edits to the combo box and spin edits are written straight to the interfaces. Change
 * notifications from routers registered with the trunk are read on the notifying thread and queued
 * to the dispatcher to update the controls. A per-setting FiredByServer flag is raised around each
 * of those programmatic updates so the matching control handler returns without writing the value
 * back. Each router handler also sets a ManualResetEvent, which InitializeDone waits on so the
 * first refresh can reach the controls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Source.BeamMaker.UI.Properties;
using System.Runtime.Remoting;
using System.Net.Sockets;
using Fenreria.Controls;
using Fenreria.Shared;
using DevComponents.WpfRibbon;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
    public partial class NoiseVC : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Source of every interface used here through GetInterfaceX, and where the routers are
        /// registered for notifications.
        /// </summary>
        private readonly ICoreLogicTrunk _bmTrunk;
        /// <summary>
        /// Receives exceptions from control writes and router reads through CoreErrorHandler.
        /// </summary>
        private readonly IConsumer _consumer;

        /// <summary>
        /// Each router raises its change events once registered with the trunk in the constructor.
        /// </summary>
        private readonly BMNoiseRouter _noiseRouter = new BMNoiseRouter("NoiseVC");
        private readonly EGBRouter _egbRouter = new EGBRouter("NoiseVC");
        private readonly BMBeamMakerAccessRouter _accessRouter = new BMBeamMakerAccessRouter("NoiseVC");

        /// <summary>
        /// Unset at start, set the first time the matching router notification has been applied on
        /// the UI thread, and never reset.
        /// </summary>
        private readonly ManualResetEvent _noiseOnEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _noiseTypeEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _noiseDbEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _offsetDcEvent = new ManualResetEvent(false);

        /// <summary>
        /// Maps each combo box item string to its distribution; filled once from
        /// SupportedNoiseTypes and used by Control_NoiseTypeChanged.
        /// </summary>
        private readonly IDictionary<string, NoiseDistribution> _noiseTypes;

        /// <summary>
        /// Each flag is true only while code, not the user, is changing the matching control.
        /// </summary>
        private bool _noiseDbFiredByServer;
        private bool _noiseTypeFiredByServer;
        private bool _offsetDcFiredByServer;
        private bool _visibilityFiredByServer;

        public NoiseVC(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create NoiseVC");
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            Visibility = Visibility.Hidden;
            IsVisibleChanged += NoiseVC_IsVisibleChanged;

            // Guarded so that no selection change raised while items are added is sent back as a
            // user choice.
            _noiseTypeFiredByServer = true;
            var noise = (INoise)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.NOISE.ToString());
            _noiseTypes = noise.SupportedNoiseTypes;
            foreach (var type in _noiseTypes)
            {
                _comboBoxNoiseType.Items.Add(type.Key);
            }
            _noiseTypeFiredByServer = false;


            // Ranges are read once here; later changes to them are not picked up.
            noise.GetNoiseDBRange(out double minNoiseDb, out double maxNoiseDb, out double defaultNoiseDb);
            noise.GetOffsetDCRange(out double minOffsetDC, out double maxOffsetDC, out double defaultOffsetDC);

            _noiseDbFiredByServer = true;
            _spinEditNoiseDB.Minimum = (decimal)minNoiseDb;
            _spinEditNoiseDB.Maximum = (decimal)maxNoiseDb;
            _spinEditNoiseDB.Value = (decimal)defaultNoiseDb;
            _spinEditNoiseDB.Change = 1;
            _noiseDbFiredByServer = false;

            _offsetDcFiredByServer = true;
            // The offset is shown scaled by 100, so a range of -0.5 to 0.5 appears as -50 to 50,
            // and the 0.1 step equals 0.001 in real units.
            _spinEditOffsetDC.Minimum = (decimal)(minOffsetDC * 100);
            _spinEditOffsetDC.Maximum = (decimal)(maxOffsetDC * 100);
            _spinEditOffsetDC.Value = (decimal)(defaultOffsetDC * 100);
            _spinEditOffsetDC.Change = .1M;
            _offsetDcFiredByServer = false;

            // Handlers are attached before the routers are registered and refreshed, so
            // notifications from those calls reach them.
            _accessRouter.NoiseOnChange += _accessRouter_NoiseOnChanged;
            _noiseRouter.NoiseTypeChange += _noiseRouter_NoiseTypeChanged;
            _noiseRouter.NoiseDBChange += _noiseRouter_NoiseDBChanged;
            _noiseRouter.OffsetDCChange += _noiseRouter_OffsetDCChanged;
            _bmTrunk.AddCallback(_accessRouter);
            _bmTrunk.EventRefresh(_accessRouter);
            _bmTrunk.AddCallback(_noiseRouter);
            _bmTrunk.EventRefresh(_noiseRouter);
            // Failure to register the EGB router aborts construction with an exception.
            if (!_bmTrunk.AddCallback(_egbRouter))
            {
                throw new Exception("EGBRouter was not registered in the trunk");
            }
            _bmTrunk.EventRefresh(_egbRouter);
        }

        /// <summary>
        /// Writes a user-entered level to the noise interface; errors go to the consumer instead of
        /// propagating into the WPF event.
        /// </summary>
        private void Control_NoiseDBChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_noiseDbFiredByServer)
            {
                return;
            }

            try
            {
                var noise = (INoise)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.NOISE.ToString());
                noise.NoiseDB = (double)e.NewValue;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Reads the new level on the notifying thread, then applies it at Render priority on the
        /// UI thread.
        /// </summary>
        private void _noiseRouter_NoiseDBChanged(object sender)
        {
            // Any sender other than an INoise throws back to the router's caller.
            if (!(sender is INoise noise))
            {
                throw new ArgumentException("INoise Expected!");
            }

            double noiseDb;

            try
            {
                noiseDb = noise.NoiseDB;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }


            // The value is captured first so the queued UI work never calls the interface itself.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)(() =>
                                                                            {
                                                                                _noiseDbFiredByServer = true;
                                                                                _spinEditNoiseDB.Value = (decimal)noiseDb;
                                                                                _noiseDbFiredByServer = false;

                                                                                // Set only after the control holds the server's
                                                                                // value, so InitializeDone sees a populated control.
                                                                                _noiseDbEvent.Set();
                                                                            }));
        }

        private void Control_OffsetDCChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_offsetDcFiredByServer)
            {
                return;
            }

            // Returning here keeps the user's edit local without sending it.
            if (_bmTrunk == null)
            {
                return;
            }

            try
            {
                var noise = (INoise)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.NOISE.ToString());
                // Undoes the display scaling: a shown 25.0 is sent as 0.25.
                noise.OffsetDC = (double)e.NewValue / 100;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void _noiseRouter_OffsetDCChanged(object sender)
        {
            if (!(sender is INoise noise))
            {
                throw new ArgumentException("INoise Expected!");
            }

            double offsetDC;

            try
            {
                // Scaled for display: an offset of 0.25 is shown as 25.
                offsetDC = noise.OffsetDC * 100;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)(() =>
                                                                            {
                                                                                _offsetDcFiredByServer = true;
                                                                                _spinEditOffsetDC.Value = (decimal)offsetDC;
                                                                                _offsetDcFiredByServer = false;

                                                                                _offsetDcEvent.Set();
                                                                            }));
        }

        /// <summary>
        /// Sends the chosen distribution to the noise interface, looked up by the selected item
        /// string.
        /// </summary>
        private void Control_NoiseTypeChanged(object send, SelectionChangedEventArgs e)
        {
            if (_noiseTypeFiredByServer)
            {
                return;
            }

            if (_bmTrunk == null)
            {
                return;
            }

            // AddedItems holds the newly selected string; a key missing from the map throws inside
            // the try and is reported.
            var key = (string)e.AddedItems[0];
            try
            {
                var noise = (INoise)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.NOISE.ToString());
                noise.NoiseType = _noiseTypes[key];
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Uses Send priority, above the Render priority of the other handlers, so the type update
        /// runs ahead of queued render-priority work.
        /// </summary>
        private void _noiseRouter_NoiseTypeChanged(object sender)
        {
            if (!(sender is INoise noise))
            {
                throw new ArgumentException("INoise Expected!");
            }

            string noiseTypeString;
            NoiseDistribution noiseType;

            try
            {
                // Both reads are done inside the try so a failure in either skips the whole
                // update.
                noiseTypeString = noise.NoiseType.ToString();
                noiseType = noise.NoiseType;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }


            Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)(() =>
                                                                          {
                                                                              _noiseTypeFiredByServer = true;
                                                                              // The enum name is looked up in resources to get the
                                                                              // combo item; the dB spin edit is disabled while the
                                                                              // distribution is None.
                                                                              _comboBoxNoiseType.SelectedValue = Properties.Resources.ResourceManager.GetString(noiseTypeString);
                                                                              _spinEditNoiseDB.IsEnabled = noiseType != NoiseDistribution.None;

                                                                              _noiseTypeFiredByServer = false;

                                                                              _noiseTypeEvent.Set();
                                                                          }));
        }

        /// <summary>
        /// Key under which this bar's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return BeamMakerVisibility.NOISEGENERATOR.ToString(); }
        }

        /// <summary>
        /// Visibility doubles as the noise switch: becoming Visible turns noise on, Hidden or
        /// Collapsed turns it off.
        /// </summary>
        private void NoiseVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_visibilityFiredByServer)
            {
                return; //Do not allow loopback 
            }

            if (_bmTrunk == null)
            {
                return;
            }

            // Read here on the UI thread, since the dependency property can't be read from the
            // worker thread.
            var noiseOn = Visibility == Visibility.Visible;
            // The remote write runs on a new thread so the UI thread never waits on it.
            new Thread(() =>
            {
                try
                {
                    //If NoiseVC is visible then show noise! Else hide noise!
                    var access = (IBeamMakerAccess)_bmTrunk.GetInterfaceX(BeamMakerInterfaces.BEAMMAKERACCESS.ToString());
                    access.NoiseOn = noiseOn;
                }
                //If we don't mount beammaker we will lose this connection; the last result is fine.
                catch (RemotingException) { }
                catch (SocketException) { }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
            })
            { Name = $"NoiseVC_IsVisibleChanged() {DateTime.Now:o}" }.Start();
        }

        /// <summary>
        /// Reflects the server's NoiseOn state by showing or collapsing the bar.
        /// </summary>
        private void _accessRouter_NoiseOnChanged(object sender)
        {
            if (!(sender is IBeamMakerAccess access))
            {
                throw new ArgumentException("IBeamMakerAccess Expected!");
            }

            bool noiseOn;

            try
            { noiseOn = access.NoiseOn; }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }


            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)(() =>
                                                                            {
                                                                                _visibilityFiredByServer = true;
                                                                                // Off maps to Collapsed, not the Hidden set in the
                                                                                // constructor, so the bar also gives up its layout
                                                                                // space.
                                                                                Visibility = noiseOn ? Visibility.Visible : Visibility.Collapsed;
                                                                                _visibilityFiredByServer = false;

                                                                                _noiseOnEvent.Set();
                                                                            }));
        }

        /// <summary>
        /// Waits up to 10 seconds on each event in turn, up to 40 seconds in all, and ignores
        /// timeouts. The events are set only by work queued to this control's dispatcher, so when
        /// called on that dispatcher's thread the queued updates cannot run until it returns.
        /// </summary>
        public void InitializeDone()
        {
            _noiseOnEvent.WaitOne(10000);
            _noiseTypeEvent.WaitOne(10000);
            _offsetDcEvent.WaitOne(10000);
            _noiseDbEvent.WaitOne(10000);
        }
    }
}
