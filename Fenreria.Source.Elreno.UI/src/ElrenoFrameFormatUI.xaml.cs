/*
 * Builds ribbon drop-downs for a camera's frame format, frame rate and bits per pixel, and keeps
 * their headers and check marks in step with values pushed from the raw data source trunk. The
 * constructor looks up that trunk and the consumer, then registers routers whose change events are
 * applied on the UI thread through Dispatcher.BeginInvoke. A user click writes the new value on a
 * new thread and leaves the headers alone; headers change only when the server's change event
 * comes back. Each applied server update sets a manual-reset event that InitializeDone waits on,
 * and caught failures go to the consumer's CoreErrorHandler.
 */
using DevComponents.WpfRibbon;
using Fenreria.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Pleora;
using Fenreria.Source.Elreno.UI.Properties;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Source.Elreno.UI
{
    /// <summary>
    /// A UI for Elreno digital cameras which allows frame format changes
    /// </summary>
    public partial class ElrenoFrameFormatUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Each of these three events starts unset and is set once a server update of its value has
        /// been applied on the UI thread; being manual-reset, it then stays set, so later waits
        /// return at once.
        /// </summary>
        private readonly ManualResetEvent _frameFormatEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _bitsPerPixelEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _frameRateEvent = new ManualResetEvent(false);
        /// <summary>
        /// The raw data source trunk, not the trunk passed to the constructor; every later
        /// interface lookup goes through it.
        /// </summary>
        private readonly ICoreLogicTrunk _elrenoTrunk;
        /// <summary>
        /// Receives caught exceptions through CoreErrorHandler, so it has to be assigned before
        /// InitFrameFormat runs.
        /// </summary>
        private readonly IConsumer _consumer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trunk"></param>
        public ElrenoFrameFormatUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            // Throws if the passed trunk yields no raw data source trunk; the frame format and
            // bits-per-pixel setup below depend on both lookups.
            _elrenoTrunk = (ICoreLogicTrunk) trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            if (_elrenoTrunk == null) throw new InvalidOperationException("No Raw Data Source Trunk found");

            _consumer = _elrenoTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            if (_consumer == null) throw new InvalidOperationException("Unable to find the consumer");

            // Frame format setup also builds the frame rate buttons and registers the rate router.
            InitFrameFormat();
            InitializeBitsPerPixel();
        }

        /// <summary>
        /// Each flag is true only while a dispatched server update is being applied; the matching
        /// click handler returns early while it is set, so a click raised during that update is not
        /// written back to the camera.
        /// </summary>
        private bool _frameFormatFiredFromServer;
        private bool _bitsPerPixelFiredFromServer;
        private bool _frameRateFiredFromServer;

        /// <summary>
        /// Reads the supported frame formats, registers the format and rate routers, builds one
        /// format button per entry, builds the rate buttons and then asks both sources for a
        /// refresh through their routers. If reading the formats or any registration fails, the
        /// error is reported and no buttons are built.
        /// </summary>
        private void InitFrameFormat()
        {
            var rds = (IRawDataSource)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            var rateConfig = (IFrameRate) _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());

            var rdsrouter = new RawDataSourceRouter(GetType().Name);
            var ratesrouter = new FrameRateRouter(GetType().Name);

            IList<string> frameFormats;
            try
            {
                frameFormats = rds.GetSupportedFrameFormats();

                rdsrouter.FrameFormatChange += r_FrameFormatChange;
                if (!((ISupportServerChange)rds).AddCallback(rdsrouter)) throw new InvalidOperationException(GetType().Name+" was unable to register for frame format changes");

                ratesrouter.FrameRateChange += rateRouter_FrameRateChange;
                ratesrouter.SupportedFrameRatesChange += rateRouter_SupportedFrameRatesChange;
                if (!((ISupportServerChange)rateConfig).AddCallback(ratesrouter)) throw new InvalidOperationException(GetType().Name+" was unable to register for frame rat changes");
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // Suffix counter: the Nth format gets " NxN" after its size, e.g. format "640,480" at
            // index 2 becomes "640 x 480 2x2". Control_FrameFormatChanged strips the last three
            // characters again, and UpdateFrameFormatHeader compares against the whole text.
            int index = 1;
            foreach (string format in frameFormats)
            {
                var button = new ButtonDropDown{Role = eButtonRole.Button, Header = WidthByHeight(format) + " " + index + "x" + index};
                index++;
                FrameFormatButton.Items.Add(button);
                button.Click += Control_FrameFormatChanged;
            }

            // Looks up the frame rate interface again rather than reusing rateConfig; both come
            // from the same key.
            InitRateButton((IFrameRate)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()));

            // Requested after the buttons are built, so the header updates queued by the routers
            // find the items they mark as checked.
            try
            {
                ((ISupportServerChange)rateConfig).EventRefresh(ratesrouter);
                ((ISupportServerChange)rds).EventRefresh(rdsrouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        /// <summary>
        /// Rebuilds the rate buttons and header on the UI thread when the supported rates change. A
        /// sender that is not an IFrameRate throws on the calling thread before anything is queued.
        /// </summary>
        private void rateRouter_SupportedFrameRatesChange(object sender)
        {
            var frameRate = (sender as IFrameRate);
            if (frameRate == null) throw new InvalidOperationException("Expected an IFrameRate here");

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart) delegate
            {
                InitRateButton(frameRate);
                UpdateFrameRateHeader(frameRate);
            });
        }

        /// <summary>
        /// Replaces all rate items. Rates above 15 are labelled with the maxRate resource instead
        /// of a number; each button's Tag keeps the raw double that Control_FrameRateChanged writes
        /// back.
        /// </summary>
        private void InitRateButton(IFrameRate frameRate)
        {
            FrameRateButton.Items.Clear();

            var supportFrameRates = frameRate.GetSupportedFrameRates();
            foreach (double rate in supportFrameRates)
            {
                var button = new ButtonDropDown
                                 {
                                     Role = eButtonRole.Button,
                                     Header = rate > 15 ? Fenreria.Source.Elreno.UI.Properties.Resources.maxRate : rate + " " + Fenreria.Source.Elreno.UI.Properties.Resources.hertz,
                                     Tag = rate
                                 };
                FrameRateButton.Items.Add(button);
                button.Click += Control_FrameRateChanged;
            }
        }

        /// <summary>
        /// Queued on the UI thread; also used as the rate refresh after a frame format change, and
        /// sets _frameRateEvent every time it runs.
        /// </summary>
        private void rateRouter_FrameRateChange(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
                                                                                                         {           
                _frameRateFiredFromServer = true;
                UpdateFrameRateHeader(sender as IFrameRate);
                _frameRateFiredFromServer = false;
                _frameRateEvent.Set();
            });
        }


        /// <summary>
        /// Shows the current rate rounded to two places, e.g. 29.9712 becomes "29.97" plus a space
        /// and the hertz text, or the maxRate text above 15, and checks only the items whose header
        /// equals that exact string.
        /// </summary>
        private void UpdateFrameRateHeader(IFrameRate rate)
        {
            if(rate == null) _consumer.CoreErrorHandler(new InvalidOperationException("Expected an IFrameRate here"));

            var finalRate = Math.Round(rate.FrameRate,2);
            try
            {
                var header = finalRate + " " + Fenreria.Source.Elreno.UI.Properties.Resources.hertz;
                if (finalRate > 15)
                {
                    header = Fenreria.Source.Elreno.UI.Properties.Resources.maxRate;
                }
                FrameRateButton.Header = header;

                foreach (var item in FrameRateButton.Items)
                {
                    var button = item as ButtonDropDown;
                    button.IsChecked = (button.Header.ToString() == header);
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        /// <summary>
        /// Writes the rate from the clicked button's Tag on a new thread, so the UI thread is not
        /// held while the camera is set; failures are reported, and the header waits for the
        /// server's change event.
        /// </summary>
        private void Control_FrameRateChanged(object sender, RoutedEventArgs args)
        {
            if (_frameRateFiredFromServer) return;
            if (_elrenoTrunk == null) return;

            var rate = (double) (sender as ButtonDropDown).Tag;
            // Looked up at click time rather than cached.
            var rateConfig = (IFrameRate)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());

            new Thread(() =>
            {
                try
                {
                    rateConfig.FrameRate = rate;
                }
                catch (Exception e)
                {
                    _consumer.CoreErrorHandler(e);
                }
            }).Start();
        }

        /// <summary>
        /// Turns the clicked header back into a comma form: "640 x 480 2x2" loses its last three
        /// characters to "640 x 480 ", splits on 'x' into "640 " and " 480 ", and is joined as "640
        /// , 480 " for SetFrameFormatByName.
        /// </summary>
        private void Control_FrameFormatChanged(object sender, RoutedEventArgs args)
        {
            if (_frameFormatFiredFromServer) return;
            if (_elrenoTrunk == null) return;

            var newFormat = (sender as ButtonDropDown).Header.ToString();
            newFormat = newFormat.Substring(0, newFormat.Length - 3);
            var split = newFormat.Split('x');
            var newWidthByHeight = split[0] + "," + split[1];
            
            var ds = (IRawDataSource)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

            // A false return from SetFrameFormatByName and any exception are both passed to the
            // error handler; the call runs on its own thread.
            new Thread(() => { try { if(!ds.SetFrameFormatByName(newWidthByHeight)) _consumer.CoreErrorHandler(new InvalidOperationException("Failed to set format: "+newWidthByHeight)); } catch (Exception e) { _consumer.CoreErrorHandler(e); } }).Start();
        }

        /// <summary>
        /// Applies a server frame format change on the UI thread. The nested rate call queues its
        /// own delegate, so the rate header is updated after this one finishes and after the flag
        /// is cleared.
        /// </summary>
        private void r_FrameFormatChange(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart) delegate
                                                                                                         {
                _frameFormatFiredFromServer = true;
                UpdateFrameFormatHeader(sender as IRawDataSource);
                rateRouter_FrameRateChange(_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()));
                _frameFormatFiredFromServer = false;
                _frameFormatEvent.Set();
            });
        }

        /// <summary>
        /// Turns "W,H" into "W x H"; a string without a comma throws IndexOutOfRangeException.
        /// </summary>
        private string WidthByHeight(string format)
        {
            var split = format.Split(',');
            return (split[0] + " x " + split[1]);
        }

        /// <summary>
        /// Sets the format header to the current format name plus the binning value, then checks
        /// the items whose full text matches it, so an item is checked only when its " NxN" suffix
        /// equals the binning text.
        /// </summary>
        private void UpdateFrameFormatHeader(IRawDataSource ds)
        {
            if(ds == null) _consumer.CoreErrorHandler(new InvalidOperationException("Expected an IRawDataSource here"));

            try
            {

                // Get the binning, we may need it below
                var binningConfig = _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as IBinning;
                // Thrown into the catch below, so a missing binning interface leaves the header
                // unchanged and is reported.
                if (binningConfig == null) throw new InvalidOperationException("Unable to get binning for updating frame format string");

                // Format the binning to be formatted for a button label
                FrameFormatButton.Header = WidthByHeight(ds.CurrentFrameFormatName) + " " + binningConfig.Binning;
                // Set the button states to un checked/checked
                foreach (var de in FrameFormatButton.Items)
                {
                    var button = de as ButtonDropDown;
                    button.IsChecked = (button.Header.ToString() == FrameFormatButton.Header.ToString());
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        /// <summary>
        /// Builds one item per supported bits-per-pixel value, labelled with the number and the
        /// bitsPerPixel resource text, then registers the router and requests a refresh;
        /// registration errors are reported here rather than thrown.
        /// </summary>
        private void InitializeBitsPerPixel()
        {
            var bitsPerPixel = (IBitsPerPixel) _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString());

            var bitsPerPixSupported = bitsPerPixel.GetSupportedBitsPerPixel();

            BitsPerPixelButton.Items.Clear();
            foreach (var i in bitsPerPixSupported)
            {
                var button = new ButtonDropDown
                                 {
                                     Role = eButtonRole.Button,
                                     Header = i + " " + Fenreria.Source.Elreno.UI.Properties.Resources.bitsPerPixel
                                 };
                BitsPerPixelButton.Items.Add(button);
                button.Click += Control_BitsPerPixelClicked;
            }

            var bitsPerPixelRouter = new BitsPerPixelRouter(GetType().Name);
            bitsPerPixelRouter.BitsPerPixelChange += BitsPerPixelChange;
            try
            {
                if (!((ISupportServerChange) bitsPerPixel).AddCallback(bitsPerPixelRouter))
                    throw new InvalidOperationException("ElrenoFrameFormatUI is unable to register for Bpp change events");
                ((ISupportServerChange) bitsPerPixel).EventRefresh(bitsPerPixelRouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

        }

        /// <summary>
        /// Reads the value on the calling thread, then applies header and check marks on the UI
        /// thread and sets _bitsPerPixelEvent afterwards.
        /// </summary>
        private void BitsPerPixelChange(object sender)
        {
            var bppConfig = sender as IBitsPerPixel;
            if (bppConfig == null)
            {
                _consumer.CoreErrorHandler(new InvalidOperationException("Expected an IBitsPerPixel"));
                return;
            }
            var value = bppConfig.BitsPerPixel;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
                                                                                                         {
                _bitsPerPixelFiredFromServer = true;
                BitsPerPixelButton.Header = value + " " + Fenreria.Source.Elreno.UI.Properties.Resources.bitsPerPixel;
                foreach (var item in BitsPerPixelButton.Items)
                {
                    var button = item as ButtonDropDown;
                    button.IsChecked = (button.Header.ToString() == BitsPerPixelButton.Header.ToString());
                }
                _bitsPerPixelFiredFromServer = false;
                _bitsPerPixelEvent.Set();
            });
        }

        /// <summary>
        /// Parses the number in front of the bitsPerPixel resource text, e.g. a header of "12 "
        /// plus that text gives the substring "12 ", which Int32.Parse accepts with its trailing
        /// space, then writes it on a new thread.
        /// </summary>
        private void Control_BitsPerPixelClicked(object sender, EventArgs e)
        {
            if (_bitsPerPixelFiredFromServer) return;
            if (_elrenoTrunk == null) return;

            var buttonHeader = (sender as ButtonDropDown).Header.ToString();
            try
            {
                var selectedBitsPer = _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IBitsPerPixel;
                var intFormat = Int32.Parse(buttonHeader.Substring(0, buttonHeader.IndexOf(Fenreria.Source.Elreno.UI.Properties.Resources.bitsPerPixel)));
                // If the interface is missing, the click does nothing and no error is reported.
                if(selectedBitsPer != null)
                    new Thread(() =>
                               {
                                   try
                                   {
                                       selectedBitsPer.BitsPerPixel = intFormat;
                                   }
                                   catch (Exception exception)
                                   {
                                       _consumer.CoreErrorHandler(exception);
                                   }
                               }).Start();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }

        #region Implementation of IVisibilityPersistence

        /// <summary>
        /// Unused for now
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return PleoraPrivileges.FORMAT.ToString(); }
        }

        #endregion

        /// <summary>
        /// Blocks until the first format, bits-per-pixel and rate updates have been applied,
        /// waiting up to 10 s for each in turn, so at most about 30 s; a timeout is ignored. If
        /// called on the UI thread, the queued updates cannot run until the waits time out.
        /// </summary>
        public void InitializeDone()
        {
            _frameFormatEvent.WaitOne(10000);
            _bitsPerPixelEvent.WaitOne(10000);
            _frameRateEvent.WaitOne(10000);
            
        }
    }
}
