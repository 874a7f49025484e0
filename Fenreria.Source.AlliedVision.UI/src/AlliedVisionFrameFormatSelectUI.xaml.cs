/*
 * Builds a ribbon bar that shows the camera's frame format, frame rate and bits per pixel, and
 * lets the user pick a bits-per-pixel value. The constructor reads the frame format name once. It
 * then registers a FrameRateRouter with the trunk's FRAMERATE object and a BitsPerPixelRouter with
 * its BITSPERPIXEL object, and calls EventRefresh on each. Notifications are read on the calling
 * thread and applied on the UI thread through Dispatcher.BeginInvoke; each callback sets a wait
 * handle. InitializeDone waits on those handles. Supported-value notifications rebuild the
 * drop-down items, and clicking one parses its header and writes the value on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.AlliedVision.UI.Properties;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.Source.AlliedVision.UI
{
    public partial class AlliedVisionFrameFormatSelectUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly ISupportGetInterfaceX _alliedVisionCoreLogicTrunk;
        private readonly IConsumer _consumer;
        private AlliedVisionBitsPerPixel _bitsPerPixel;
        /// <summary>
        /// True only while BitsPerPixelChange's dispatcher callback updates the header and checks,
        /// so BitsPerPixelClicked ignores those changes.
        /// </summary>
        private bool _bitsPerPixelFiredFromServer;
        private IRawDataSource _rawDataSource;
        private readonly ManualResetEvent _frameRateEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _bitsPerPixelEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set as soon as the constructor has tried to read the frame format, whether or not the
        /// read worked.
        /// </summary>
        private readonly ManualResetEvent _frameFormatOnEvent = new ManualResetEvent(false);

        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public AlliedVisionFrameFormatSelectUI(ISupportGetInterfaceX alliedVisionCoreLogicTrunk)
        {
            InitializeComponent();

            _alliedVisionCoreLogicTrunk = alliedVisionCoreLogicTrunk ?? throw new ArgumentNullException("alliedVisionCoreLogicTrunk");
            // The result is not checked for null, unlike in AlliedVisionEGBUI.
            _consumer = alliedVisionCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            // Runs before any callbacks are registered, so the frame format is read once and never
            // refreshed by this class.
            UpdateFrameFormatHeader();
            _frameFormatOnEvent.Set();

           

            var router = new FrameRateRouter("AlliedVisionFrameFormatSelectUI");
            router.FrameRateChange += FrameRateChange;
            var client =
                alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as
                    ISupportServerChange
                ?? throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing FRAMERATE object");

            // Registration must succeed before EventRefresh, so a refused callback aborts
            // construction.
            if (!client.AddCallback(router))
                throw new InvalidOperationException("AlliedVisionFrameFormatSelectUI was unable to register for frame rate change events");

            client.EventRefresh(router);

            var bitsPerPixelRouter = new BitsPerPixelRouter("AlliedVisionFrameFormatSelectUI");
            bitsPerPixelRouter.BitsPerPixelChange += BitsPerPixelChange;
            bitsPerPixelRouter.SupportedBitsPerPixelChange += SupportedBitsPerPixelChange;
            // Cast to the concrete AlliedVisionBitsPerPixel, because SupportedBitsPerPixelChange
            // and BitsPerPixelClicked use its GetSupportedBitsPerPixel and settable BitsPerPixel.
            _bitsPerPixel = alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as AlliedVisionBitsPerPixel ?? throw new ArgumentNullException("alliedVisionCoreLogicTrunk missing BITSPERPIXEL object");
            _bitsPerPixel.AddCallback(bitsPerPixelRouter);
            _bitsPerPixel.EventRefresh(bitsPerPixelRouter);
        }


        /// <summary>
        /// Fetched from the trunk on first use and cached; a missing source throws
        /// InvalidOperationException, which UpdateFrameFormatHeader reports.
        /// </summary>
        private IRawDataSource RawDataSource
        {
            get
            {
                if (_rawDataSource != null)
                    return _rawDataSource;

                _rawDataSource = _alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                if (_rawDataSource == null)
                    throw new InvalidOperationException("Unable to get the Raw Data Source");

                return _rawDataSource;
            }
        }

        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void UpdateFrameFormatHeader()
        {
            try
            {
                // A name such as "640,480" splits into "640" and "480", and the header becomes
                // "640 X 480". A name without a comma has one part, so splitted[1] throws and the
                // error goes to the consumer.
                IList<string> splitted = RawDataSource.CurrentFrameFormatName.Split(new char[] { ',' });
               FrameFormatButton.Header = splitted[0]+" X " +splitted[1];
              
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
         
        }

        private string GetFrameRateFormattedString(double rate)
        {
            return GetFrameRateValueString(rate) + " Hz";
        }

        private string GetFrameRateValueString(double rate)
        {
            // At least one decimal place and at most two: 30 gives "30.0", 29.976 gives "29.98",
            // and 7.5 gives "7.5".
            return rate.ToString("0.0#");
        }
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        public void BitsPerPixelChange(object sender)
        {
            var bitsPerPixel = sender as IBitsPerPixel;
            if (bitsPerPixel == null)
                throw new ArgumentException("IBitsPerPixel Expected!");

            string bitsPerPixString;
            try
            {
                // Read on the notifying thread; only the string is passed to the UI thread.
                bitsPerPixString = bitsPerPixel.BitsPerPixel.ToString();
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // Queued at Render priority, below the Send used for frame rate updates.
            BitsPerPixelButton.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bitsPerPixelFiredFromServer = true;
                UpdateBitsPerPixelHeader(bitsPerPixString);
                // Checks items only if SupportedBitsPerPixelChange has already built them; if not,
                // nothing is checked.
                CheckSelectedBitsPerPixel(bitsPerPixString);
                _bitsPerPixelFiredFromServer = false;
                _bitsPerPixelEvent.Set();
            }));
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void CheckSelectedBitsPerPixel(string s)
        {
            foreach (ButtonDropDown dropDown in BitsPerPixelButton.Items)
            {
                // Compares by substring, so the item whose header contains the value text is
                // checked and the others are unchecked.
                dropDown.IsChecked = dropDown.Header.ToString().Contains(s);
            }
        }


        private void UpdateBitsPerPixelHeader(string bitsPerPixel)
        {
            var strb = new StringBuilder();
            strb.Append(bitsPerPixel);
            strb.Append(" ");
            // The header reads as the number, a space, and the resource text, the same form the
            // drop-down items use.
            strb.Append(Properties.Resources.bitsPerPixel);
            BitsPerPixelButton.Header = strb.ToString();
        }


        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private void SupportedBitsPerPixelChange(object sender)
        {
            IList<int> bitsPerPixelList;
            try
            {
                // The list is read off the UI thread and captured; the items are rebuilt on the UI
                // thread.
                bitsPerPixelList = _bitsPerPixel.GetSupportedBitsPerPixel();
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
                
                
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // The items are replaced, not merged, so after the list [8, 12] the drop-down
                // holds exactly two checkable items.
                BitsPerPixelButton.Items.Clear();

                foreach (int bitsPerPix in bitsPerPixelList)
                {
                    var buttonDropDown = new ButtonDropDown
                        {
                            Role = eButtonRole.Checkable,
                            Header =
                                bitsPerPix.ToString() +" "+ Properties.Resources.bitsPerPixel,
                        };
                    BitsPerPixelButton.Items.Add(buttonDropDown);

                    // Each rebuilt item gets a handler; the cleared items are no longer in the
                    // drop-down.
                    buttonDropDown.Click += BitsPerPixelClicked;
                }
            }));
        }
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void BitsPerPixelClicked(object sender, EventArgs e)
        {
            if (_bitsPerPixelFiredFromServer)
                return;

            if (_bitsPerPixel == null)
                return;

            // Uses the same header text that SupportedBitsPerPixelChange built.
            var str = (sender as ButtonDropDown).Header.ToString();
            try
            {
                var bitsPerPixValue =
                    int.Parse(str.Substring(0, str.IndexOf(Properties.Resources.bitsPerPixel)));
                // The setter runs on a new thread, so the UI thread does not wait on the camera;
                // its errors go to the consumer from that thread.
                new Thread(() =>
                {
                    try
                    {
                        _bitsPerPixel.BitsPerPixel = bitsPerPixValue;
                    }
                    catch (Exception ex)
                    {
                        _consumer.CoreErrorHandler(ex);
                    }
                })
                { Name = "AlliedVisionFrameFormatSelectUI BitsPerPixelClicked() " + DateTime.Now.ToString("o") }.Start();
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        public void FrameRateChange(object sender)
        {
            var frameRateObj = sender as IFrameRate;
            if (frameRateObj == null)
                throw new ArgumentException(@"Expecting an IFrameRate here");

            double rate;
            try
            {
                // Read on the notifying thread before dispatch; a failed read reports the error
                // and leaves the header and _frameRateEvent unchanged.
                rate = frameRateObj.FrameRate;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                UpdateFrameRateHeader(rate);
                _frameRateEvent.Set();
            }));
        }

        private void UpdateFrameRateHeader(double frameRate)
        {
            StringBuilder strb = new StringBuilder();
            strb.Append(GetFrameRateFormattedString(frameRate));
            // For a rate of 25, the header becomes "25.0 Hz".
            _frameRateButton.Header = strb.ToString();
        }

        public string VisibilityPersistenceString =>
            PleoraPrivileges.FORMAT.ToString();

        #region IInitialized Members

        /// <summary>
        /// Waits up to 10 s per handle, so up to 20 s in all (the frame format handle is set once
        /// the constructor has read the header), and returns whether or not they were signalled.
        /// </summary>
        public void InitializeDone()
        {
            _frameRateEvent.WaitOne(10000);
            _bitsPerPixelEvent.WaitOne(10000);
            _frameFormatOnEvent.WaitOne(10000);

        }

        #endregion
    }
}
