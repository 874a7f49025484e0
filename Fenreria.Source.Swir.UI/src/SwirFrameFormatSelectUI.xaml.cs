/*
 * Ribbon bar showing the current frame size and the bits-per-pixel setting, with a drop-down to
 * pick from the supported bit depths. The frame size header is read once at construction from the
 * raw data source's frame format name. A bits-per-pixel router registered on the trunk's
 * BITSPERPIXEL object drives two paths: a change of the current value updates the header and check
 * marks, and a change of the supported list rebuilds the drop-down items, both applied through the
 * dispatcher. Clicking an item parses its depth from the header text and sets it on a new
 * background thread. InitializeDone waits for the first current-value update.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir.UI
{
    public partial class SwirFrameFormatSelectUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Fields (6)

        private readonly ISupportGetInterfaceX _swirCoreLogicTrunk;
        private readonly IConsumer _consumer;
        /// <summary>
        /// Required at construction; SupportedBitsPerPixelChange also reads the supported list from
        /// it rather than from the sender.
        /// </summary>
        private IBitsPerPixel _bitsPerPixel;
        /// <summary>
        /// True only while a server value is being applied on the UI thread.
        /// </summary>
        private bool _bitsPerPixelFiredFromServer;
        /// <summary>
        /// Resolved lazily by the RawDataSource property.
        /// </summary>
        private IRawDataSource _rawDataSource;
        private readonly ManualResetEvent _bitsPerPixelEvent = new ManualResetEvent(false);

        #endregion Fields 

        #region Constructors (1) 

        public SwirFrameFormatSelectUI(ISupportGetInterfaceX swirCoreLogicTrunk)
        {
            InitializeComponent();

            _swirCoreLogicTrunk = swirCoreLogicTrunk ?? throw new ArgumentNullException("swirCoreLogicTrunk");
            // Used to report every caught exception in this class.
            _consumer = swirCoreLogicTrunk.GetInterfaceX("CONSUMER") as IConsumer;

            // Runs before the router is registered; it resolves RawDataSource on first use, and a
            // failure there is reported rather than thrown.
            UpdateFrameFormatHeader();

            // Kept only in a local variable; this class holds no reference to the router after the
            // constructor.
            var bitsPerPixelRouter = new BitsPerPixelRouter("SwirFrameFormatSelectUI");
            bitsPerPixelRouter.BitsPerPixelChange += BitsPerPixelChange;
            bitsPerPixelRouter.SupportedBitsPerPixelChange += SupportedBitsPerPixelChange;
            // Throws if the trunk has no BITSPERPIXEL object or it is not an IBitsPerPixel.
            _bitsPerPixel = swirCoreLogicTrunk.GetInterfaceX("BITSPERPIXEL") as IBitsPerPixel ?? throw new ArgumentNullException("SwirFrameFormatSelectUI missing BITSPERPIXEL object");
            (_bitsPerPixel as ISupportServerChange).AddCallback(bitsPerPixelRouter);
            (_bitsPerPixel as ISupportServerChange).EventRefresh(bitsPerPixelRouter);
        }
        #endregion Constructors 

        #region Properties (4)

        // Private Methods (3) 

        private IRawDataSource RawDataSource
        {
            get
            {
                // A failed lookup is not cached, so the next access queries the trunk again.
                if (_rawDataSource != null)
                {
                    return _rawDataSource;
                }
                _rawDataSource =
                    _swirCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as
                    IRawDataSource;
                if (_rawDataSource == null)
                {
                    throw new InvalidOperationException("Unable to get the Raw Data Source");
                }
                return _rawDataSource;
            }
        }

        #endregion Properties

        #region Methods (4)

        #region event handlers
        public void BitsPerPixelChange(object sender)
        {
            // Routers pass the IBitsPerPixel that changed as sender; anything else is rejected.
            if (!(sender is IBitsPerPixel bitsPerPix))
            {
                throw new ArgumentException("IBitsPerPixel Expected!");
            }
            string bitsPerPixString;
            try
            {
                // Converted to text before marshalling, so only the string crosses to the UI
                // thread.
                bitsPerPixString = bitsPerPix.BitsPerPixel.ToString();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            // Header and check marks are updated together under the flag, then the event signals
            // that the first value has been shown.
            BitsPerPixelButton.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                                                new ThreadStart(() =>
                                                {
                                                    _bitsPerPixelFiredFromServer = true;
                                                    UpdateBitsPerPixelHeader(bitsPerPixString);
                                                    CheckSelectedBitsPerPixel(bitsPerPixString);
                                                    _bitsPerPixelFiredFromServer = false;
                                                    _bitsPerPixelEvent.Set();
                                                }));
        }

        // Private Methods (4) 

        private void CheckSelectedBitsPerPixel(string s)
        {
            foreach (ButtonDropDown button in BitsPerPixelButton.Items)
            {
                // An item is checked when its header contains the value text; for "12", with items
                // built as "10 …" and "12 …", only the second is checked.
                button.IsChecked = button.Header.ToString().Contains(s);
            }
        }

        private void UpdateFrameFormatHeader()
        {
            try
            {
                // The name is split on commas and its first two parts form the header, for example
                // "640,512" gives "640 X 512"; fewer than two parts throws and is reported,
                // leaving the XAML header.
                IList<string> val = RawDataSource.CurrentFrameFormatName.Split(',');
                FrameFormatButton.Header = val[0] + " X " + val[1];
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }

        /// <summary>
        /// Builds the same "&lt;value&gt; &lt;suffix&gt;" text that SupportedBitsPerPixelChange
        /// uses for the item headers.
        /// </summary>
        private void UpdateBitsPerPixelHeader(string bitsPerPixel)
        {
            var headerString = new StringBuilder();
            headerString.Append(bitsPerPixel);
            headerString.Append(" ");
            headerString.Append(Properties.Resources.bitsPerPixel);
            BitsPerPixelButton.Header = headerString.ToString();
        }

        /// <summary>
        /// The sender is not used; the list is fetched from _bitsPerPixel directly.
        /// </summary>
        private void SupportedBitsPerPixelChange(object sender)
        {
            IList<int> bitsPerPixelList;
            try
            {
                bitsPerPixelList = _bitsPerPixel.GetSupportedBitsPerPixel();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                // Clearing first makes each notification replace the items rather than append
                // duplicates.
                BitsPerPixelButton.Items.Clear();
                foreach (int bitsPerPixValue in bitsPerPixelList)
                {
                    var button = new ButtonDropDown
                    {
                        Role = eButtonRole.Popup,
                        Header = (bitsPerPixValue + " " + Properties.Resources.bitsPerPixel)
                    };
                    BitsPerPixelButton.Items.Add(button);
                    // Each rebuilt item gets its own click handler.
                    button.Click += BitsPerPixelClicked;
                }
            }));
        }

        private void BitsPerPixelClicked(object sender, EventArgs e)
        {
            // Clicks are ignored while a server update is being applied.
            if (_bitsPerPixelFiredFromServer)
            {
                return;
            }

            if (_bitsPerPixel == null)
            {
                return;
            }

            var button = sender as ButtonDropDown;
            if (button == null)
            {
                return;
            }

            string header = button.Header.ToString();

            int bitsPerPixValue;
            try
            {
                // Recovers the number from the header built in SupportedBitsPerPixelChange by
                // taking the text before the resource suffix, e.g. "12 " parses to 12 because
                // Int32.Parse allows surrounding whitespace; a header without the suffix makes
                // Substring throw, which is reported.
                bitsPerPixValue = Int32.Parse(header.Substring(0, header.IndexOf(Properties.Resources.bitsPerPixel)));
                // The setter runs on a new thread so the UI thread does not wait for the device
                // write; failures there are reported from that thread, while the outer catch
                // covers only parsing and starting the thread.
                new Thread(() =>
                    {
                        try
                        {
                            _bitsPerPixel.BitsPerPixel = bitsPerPixValue;
                        }
                        catch (Exception exception)
                        {
                            _consumer.CoreErrorHandler(exception);
                        }
                    }) { Name = "SwirFrameFormatSelectUI BitsPerPixelClicked() " + DateTime.Now.ToString("o") }.Start();
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

        }
        #endregion event handlers
        #endregion Methods

        #region Properties (1)

        // Public Methods (1) 

        public void InitializeDone()
        {

            // Capped at 10,000 ms; the result is ignored, so a timeout just lets initialisation
            // continue.
            _bitsPerPixelEvent.WaitOne(10000);

        }

        /// <summary>
        /// Persistence key taken from the FORMAT privilege name.
        /// </summary>
        public string VisibilityPersistenceString => PleoraPrivileges.FORMAT.ToString();

        #endregion
    }
}
