/*
 * Keeps a frame-count spin edit and a memory spin edit in step with the frame buffer's NumFrames
 * and the capture's buffered frame size. A user change to either control writes a new NumFrames
 * back to the frame buffer. Buffer-size events and start/stop status events queue a rebuild of
 * both controls on the dispatcher. Value-changed handlers are detached while values are set in
 * code, so those assignments do not write back. Two reset events let InitializeDone wait until the
 * frame-count setup and the buffer-size update have each run once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Capture.UI.Properties;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Math = System.Math;

namespace Fenreria.Capture.UI
{
    public partial class FrameBufferSizeUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Queried on every access of FB and Capture, and by the background registration thread.
        /// </summary>
        private ICoreLogicTrunk _coreObjs;
        private readonly string _uniqueKey;
        /// <summary>
        /// True only inside the constructor; while it is set, MaxFrames returns 1 and both
        /// value-changed handlers do nothing.
        /// </summary>
        private bool _constructing;

        /// <summary>
        /// Written by frameSize on each successful read; when the read fails, frameSize returns 0,
        /// not this value.
        /// </summary>
        private ulong _oldFrameSize;
        /// <summary>
        /// Fallback that MaxFrames returns when MaxBufferedFrames throws; starts at 1.
        /// </summary>
        private ulong _oldMaxFrames;
        private readonly RawDataSourceRouter _frameFormatChangedRouter;
        /// <summary>
        /// Set by InitializeNumFrameSpinEdit; InitializeDone waits on it.
        /// </summary>
        private readonly ManualResetEvent _frameSpinEditInit;
        /// <summary>
        /// Set by SetBufferSize; InitializeDone waits on it.
        /// </summary>
        private readonly ManualResetEvent _bufferSizeInit;

        public FrameBufferSizeUI(ICoreLogicTrunk dataSourceTrunk)
        {
            _uniqueKey = Guid.NewGuid().ToString();
            _constructing = true;
            _oldMaxFrames = 1;
            _frameSpinEditInit = new ManualResetEvent(false);
            _bufferSizeInit = new ManualResetEvent(false);
            // Sets the culture for the Properties.Resources strings used later in this class.
            Fenreria.Capture.UI.Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();
            _coreObjs = dataSourceTrunk;
            // Not registered here; DataSourceValid registers it on a background thread with the
            // consumer's raw data source trunk.
            _frameFormatChangedRouter = new RawDataSourceRouter("FrameBufferSizeUI");
            _frameFormatChangedRouter.FrameFormatChange += FrameFormatChanged;
            var frameBufferRouter = new FrameBufferRouter();
            // Buffer-size events and frame-format events both lead to FrameFormatChanged.
            frameBufferRouter.BufferSize += FrameFormatChanged;
            if (!dataSourceTrunk.AddCallback(frameBufferRouter))
            {
                throw new InvalidOperationException(
                    "No data source objects registered the callback for a FrameFormatRouter");
            }
            dataSourceTrunk.EventRefresh(frameBufferRouter);
            var eventRouter = new SourceStartStopChangeRouter();
            eventRouter.SourceStatusChange += UpdateStatus;
            var source =
                dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as
                ISourceStartStop;
            if (!source.AddCallback(eventRouter))
            {
                throw new InvalidOperationException("Unable to register the callback for Data Source Status");
            }
            source.EventRefresh(eventRouter);
            numFrameSpinEdit.RolloverChange = false;
            // Runs while _constructing is true, so the frame maximum starts at 1 until a status
            // event runs this method again.
            InitializeNumFrameSpinEdit();
            _constructing = false;
        }

        public void InitializeNumFrameSpinEdit()
        {
            // Handlers come off first so the Minimum, Value and Maximum assignments below do not
            // write back to FB.NumFrames; they are reattached at the end.
            memorySizeSpinEdit.ValueChanged -= memorySizeSpinEditValueChanged;
            numFrameSpinEdit.ValueChanged -= numFrameSpinEditValueChanged;
            numFrameSpinEdit.Minimum = 1;
            numFrameSpinEdit.Value = FB.NumFrames;
            // Enables the controls and starts the background registration before the limits are
            // read; a failure below disables them again.
            DataSourceValid(true);
            try
            {
                numFrameSpinEdit.Maximum = MaxFrames();
                InitializeMemorySpinEdit();
            }
            catch(InvalidDataSourceException)
            {
                DataSourceValid(false);
            }
            memorySizeSpinEdit.ValueChanged += memorySizeSpinEditValueChanged;
            numFrameSpinEdit.ValueChanged += numFrameSpinEditValueChanged;
            _frameSpinEditInit.Set();
        }

        private void InitializeMemorySpinEdit()
        {
            memorySizeSpinEdit.RolloverChange = false;
            try
            {
                // BufferedFrameSize is a ulong, so this divides as integers before the decimal
                // conversion: a 2500 frame size gives 2, and anything under 1000 gives 0, which
                // the check below raises to 1.
                decimal newMin = (Capture.BufferedFrameSize / 1000);

                if (newMin < 1)
                {
                    newMin = 1;
                }
                memorySizeSpinEdit.Minimum = Math.Round(newMin);
                // The value uses the truncated frame size, for example 2 × 4 frames = 8, while the
                // maximum below keeps the fraction: 120 × 2500 / 1000 = 300.
                memorySizeSpinEdit.Value = (decimal)(Capture.BufferedFrameSize / 1000) * FB.NumFrames;
                memorySizeSpinEdit.Maximum = (numFrameSpinEdit.Maximum * Capture.BufferedFrameSize) / 1000;
                // The step equals the minimum, so each click moves about one frame's worth of
                // memory.
                memorySizeSpinEdit.Change = memorySizeSpinEdit.Minimum;
                SetPercentString();
            }
            catch
            {
                // Any failure while reading Capture, including a null Capture, disables both
                // controls.
                DataSourceValid(false);
            }
        }

        

        private void DataSourceValid(bool valid)
        {
            memorySizeSpinEdit.IsEnabled = valid;
            numFrameSpinEdit.IsEnabled = valid;
            if (valid == false)
            {
                sliderDescription.Content = Properties.Resources.noDataSourceContent;
                return;
            }
            sliderDescription.Content = Properties.Resources.totalMemoryContent;

            // The background thread registers _frameFormatChangedRouter with the consumer's raw
            // data source trunk, so that frame-format changes reach FrameFormatChanged; it stops
            // early when the consumer has no provider.
            var thread = new Thread(() =>
                {
                    //This is for show of a long file load when a controller is not attached.
                    var source = _coreObjs.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
                    if (source.Provider == null)
                    {
                        return;
                    }
                    // Tries at most twice. Success or a NullReferenceException leaves the loop,
                    // and any other exception retries once.
                    var triesLeft = 2;
                    while (triesLeft-- > 0)
                    {
                        try
                        {
                            source.RawDataSourceTrunk.AddCallback(_frameFormatChangedRouter);
                        }
                        catch (NullReferenceException)//During shutdown, this gets null references sometimes.
                        {}
                        catch
                        {
                            continue;
                        }

                        break;
                    }
                }){Name = "FrameBufferSizeUI's DataSourceValid() " + DateTime.Now.ToString("o")};

             thread.Start();
        }


        private void SetPercentString()
        {
            // The percent is truncated twice. For example, 37 frames against a maximum of 120
            // gives 3700 / 120 = 30.8, shown as 30%.
            double percent = (int) (100 * (double) numFrameSpinEdit.Value);
            percent /= MaxFrames();
            var i = (int) percent;
            textBlockPercent.Text = i + "%";

        }

        /// <summary>
        /// A return value of 0 means the size could not be read: memorySizeSpinEditValueChanged
        /// skips its update, and SetBufferSize sets the memory value to 0.
        /// </summary>
        private ulong frameSize()
        {
            try
            {
                _oldFrameSize = Capture.BufferedFrameSize;
            }
            catch (Exception)
            {
                return 0; // no point in continuing
            }

            return _oldFrameSize;
        }

        private ulong MaxFrames()
        {
            ulong maxFrames = 1;
            // During construction it returns 1 without reading Capture or updating the cache.
            if (_constructing)
                return maxFrames;
            try
            {
                maxFrames = Capture.MaxBufferedFrames;
            }
            catch (Exception)
            {
                return _oldMaxFrames;
            }
            _oldMaxFrames = maxFrames;
            return _oldMaxFrames;
        }

        private void numFrameSpinEditValueChanged(object sender,
                                                  RoutedPropertyChangedEventArgs<decimal> args)
        {
            if (_constructing)
                return;
            // The cast truncates the decimal spin value.
            FB.NumFrames = (int) numFrameSpinEdit.Value;
        }

        private void memorySizeSpinEditValueChanged(object sender,
                                                    RoutedPropertyChangedEventArgs<decimal> args)
        {
            if (_constructing) { return;  }

            // Turns memory back into a frame count, for example 8 × 1000 / 2500 = 3.2, rounded to
            // 3. While the frame size cannot be read (0), the frame count is left as it is.
            var size = frameSize();
            if (size == 0) { return; }
            FB.NumFrames = (int)Math.Round((double)memorySizeSpinEdit.Value * 1000d / size);
        }

        /// <summary>
        /// Status events may come from another thread, so the rebuild is queued on the dispatcher
        /// at Render priority.
        /// </summary>
        public void UpdateStatus(Object sender)
        {
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                        new UpdatePercentItems(InitializeNumFrameSpinEdit)
                        );
        }


        private delegate void UpdateBufferSize(int totalNumber);
        private delegate void UpdatePercentItems();

        /// <summary>
        /// Both operations share a priority, so SetBufferSize runs before
        /// InitializeNumFrameSpinEdit rereads the limits.
        /// </summary>
        private void UpdateSize(int numFrames)
        {
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new UpdateBufferSize(SetBufferSize), numFrames);
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new UpdatePercentItems(InitializeNumFrameSpinEdit));
        }

        private void SetBufferSize(int size)
        {
            memorySizeSpinEdit.ValueChanged -= memorySizeSpinEditValueChanged;
            numFrameSpinEdit.ValueChanged -= numFrameSpinEditValueChanged;
            numFrameSpinEdit.Value = size;
            // Divides before multiplying, the same truncation as InitializeMemorySpinEdit: 4
            // frames × (2500 / 1000 = 2) = 8.
            memorySizeSpinEdit.Value = (ulong)size * (frameSize() / 1000);
            SetPercentString();
            memorySizeSpinEdit.ValueChanged += memorySizeSpinEditValueChanged;
            numFrameSpinEdit.ValueChanged += numFrameSpinEditValueChanged;
            _bufferSizeInit.Set();
        }

        public void FrameFormatChanged(Object sender)
        {
            // The sender is not used; the current FB.NumFrames drives the refresh.
            UpdateSize(FB.NumFrames);
        }

        /// <summary>
        /// Each access asks the trunk again; the result is null if the interface does not implement
        /// IFrameBuffer.
        /// </summary>
        private IFrameBuffer FB => _coreObjs.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;

        private ICapture Capture => _coreObjs.GetInterfaceX(DataSourceInterfaces.CAPTURE.ToString()) as ICapture;

        public string VisibilityPersistenceString => CapturePrivileges.FRAMEBUFFERSIZE_PRIVILEGE.ToString();

        /// <summary>
        /// Waits up to 10 seconds on each event, so up to 20 seconds in total, and returns even if
        /// neither event is signalled.
        /// </summary>
        public void InitializeDone()
        {
            _frameSpinEditInit.WaitOne(10000);
            _bufferSizeInit.WaitOne(10000);
        }

    }
}
