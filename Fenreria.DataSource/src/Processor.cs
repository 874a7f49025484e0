/*
 * Turns raw frames read from a memory-mapped buffer into 32-bit signed pixel frames. The
 * corrections its properties select are ultracal and reference subtraction, gain and gamma,
 * summing or averaging, bad-pixel repair, convolution, offset-angle compression, invert and clip.
 * Process builds the compression list and loop constants, lets WhichProcess validate corrections
 * and pick one DoProcess routine, then runs bad pixels, convolution, invert/clip, post processing
 * and noise filtering in that order. Constructor subscriptions to AutoX, data-source and
 * start/stop events switch corrections off or reset summing and bad-pixel state. Setting changes
 * go to IProcessorChange callbacks and persist through GetState/SetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Fenreria.Shared;

using Fenreria.TreePattern;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.DataSource
{
    #region class Processor
    public class Processor : SingletonRefObject, IProcessor, IPersistent, TreePattern.Interfaces.ISupportServerChange
    {
        #region constructor

        /// <summary>
        /// Looks up each collaborator by name from the trunk and registers a router with it. A
        /// missing interface or a refused AddCallback throws InvalidOperationException, so
        /// construction fails rather than running without these notifications.
        /// </summary>
        public Processor(TreePattern.Interfaces.ICoreLogicTrunk dataSourceTrunk)
        {
        // Sets the culture used for the localized resource strings, such as the convolution names
        // returned by GetConvoltions.
        Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _dataSourceTrunk = dataSourceTrunk;
            // The frame buffer supplies the "Ultracal" and "Reference" special frames; if the cast
            // yields null, WhichProcess returns None and no correction is attempted.
            _frameBuffer = _dataSourceTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer;
    
            _callbackImp = new ServerChangeCollection<IProcessorChange>();
            AutoXRouter autoXRouter = new AutoXRouter();
            autoXRouter.AutoXChanged += new Fenreria.Interfaces.Events.Void_Object(autoXRouter_AutoXChanged);
            TreePattern.Interfaces.ISupportServerChange autoXClient = _dataSourceTrunk.GetInterfaceX("AUTOX_CLIENT") as TreePattern.Interfaces.ISupportServerChange;

            if (autoXClient == null)
                throw new InvalidOperationException("Processor unable to register for AutoX events");
            
            if (autoXClient.AddCallback(autoXRouter) == false)
                throw new InvalidOperationException("Processor failed to register for AutoX events");
            
            // Asks for an immediate refresh right after registering, so the AutoX handler can run
            // with the current state instead of waiting for the next change.
            autoXClient.EventRefresh(autoXRouter);

            DataSourceChangeRouter dataSourceChangeRouter = new DataSourceChangeRouter();
            dataSourceChangeRouter.DSChanging += new Fenreria.Interfaces.Events.Void_Object(DataSourceChanging);
            dataSourceChangeRouter.DSChanged += new Fenreria.Interfaces.Events.Void_Object(DataSourceChanged);
            TreePattern.Interfaces.ISupportServerChange sourceSelectConnect = _dataSourceTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as TreePattern.Interfaces.ISupportServerChange;
            if (sourceSelectConnect == null)
                throw new InvalidOperationException("Processor unable to register for Data Source Change events");
            if (sourceSelectConnect.AddCallback(dataSourceChangeRouter) == false)
                throw new InvalidOperationException("Processor failed to register for Data Source Change events");
            // The refresh lets DataSourceChanged run during construction, hooking up the
            // frame-format router for the source that is already selected.
            sourceSelectConnect.EventRefresh(dataSourceChangeRouter);

            SourceStartStopChangeRouter startStopRouter = new SourceStartStopChangeRouter();
            startStopRouter.SourceStatusChange += new Fenreria.Interfaces.Events.Void_Object(SourceStatusChange);
            ISourceStartStop sourceStartStop = _dataSourceTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop;
            if (sourceStartStop == null)
                throw new InvalidOperationException("Processor unable to register for Source Start Stop events");
            // Registration needs the start/stop source cast to ISupportServerChange; unlike the
            // other two sources it gets no EventRefresh call.
            if (((TreePattern.Interfaces.ISupportServerChange)sourceStartStop).AddCallback(startStopRouter) == false)
                throw new InvalidOperationException("Processor failed to register for Source Start Stop events");
        }

        /// <summary>
        /// Any start or stop of the source restarts summing/averaging: with the count at 0, the
        /// next DoProcessSummingAverage call treats its frame as the first and overwrites the
        /// partial sums.
        /// </summary>
        void SourceStatusChange(object sender)
        {
            _sumAvgFrameCount = 0;
        }

        /// <summary>
        /// Ultracal subtraction is switched off whenever the data source is about to change; going
        /// through the property also notifies callbacks.
        /// </summary>
        void DataSourceChanging(object sender)
        {
            
            UltracalSubtractionOn = false;
        }

        /// <summary>
        /// After a source change, fetches the raw data source trunk and subscribes to its
        /// frame-format changes; if that trunk does not support server change, no subscription is
        /// made.
        /// </summary>
        void DataSourceChanged(object sender)
        {
            RawDataSourceRouter router = new RawDataSourceRouter("Processor");
            router.FrameFormatPostChange += new Fenreria.Interfaces.Events.Void_Object(FrameFormatPostChanged);
            _rawDataSourceTrunk = (TreePattern.Interfaces.ICoreLogicTrunk)_dataSourceTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            TreePattern.Interfaces.ISupportServerChange client = _rawDataSourceTrunk as TreePattern.Interfaces.ISupportServerChange;
            client?.AddCallback(router);
        }

        /// <summary>
        /// A frame format change only raises a flag; the list is reloaded in the next
        /// DoProcessBadPixels, and only if bad pixel correction is on at this moment.
        /// </summary>
        void FrameFormatPostChanged(object sender)
        {
            if (BadPixelCorrection)
            {
                _reloadBadPixelList = true;
            }
        }

        /// <summary>
        /// Tracks whether AutoX is running. When it starts, the AutoX processor is fetched and
        /// gain, ultracal and reference corrections are switched off; when it stops, nothing is
        /// switched back on.
        /// </summary>
        void autoXRouter_AutoXChanged(object sender)
        {
            _AutoXOn = ((IAutoXNotification)sender).AutoXInProcess;
            if (_AutoXOn)
            {
                _autoXProcessor = (IAutoX)_dataSourceTrunk.GetInterfaceX("AUTOX");
                if (_autoXProcessor == null)
                    throw new InvalidOperationException("AutoX processing unavailable");
                // Going through the properties lets callbacks hear that ultracal and reference are
                // off; turning gain off sends no notification.
                GainCorrectionOn = false;
                UltracalSubtractionOn = false;
                ReferenceSubtractionOn = false;
            }
        }

        #endregion constructor

        #region interfaces

        #region IProcessor
        #region Process helpers

        /// <summary>
        /// Sets every correction status on frame and returns the routine Process should run. A
        /// correction is marked Done only when it is switched on, its data exists and the raw frame
        /// matches that data; otherwise the first failing reason is stored. Summing or averaging
        /// wins over everything, gamma or gain forces the general path, and only pure subtraction
        /// cases reach the dedicated loops. It also decides _skipRefData, which tells the loops how
        /// to walk the reference frame.
        /// </summary>
        private ProcessingAlgorithm WhichProcess(IRawFrame rawFrame, IFrame frame)
        {
            ProcessingAlgorithm processingAlgorithm = ProcessingAlgorithm.None;
            // Defaults to a full-size reference; only the compression checks below can set it
            // false.
            _skipRefData = true;
            
            // ============
            // Preprocessing
            // ============
            if (_frameBuffer == null)
                return processingAlgorithm;

            // ============
            // ULTRACAL
            // ============
            IFrame ultracalFrame = _frameBuffer.GetSpecialFrame("Ultracal");
            // Ultracal is only considered when switched on and the special frame holds data. Done
            // is set first and the first mismatch in the chain overwrites it, so later checks do
            // not run.
            if (_ultracalSubtractOn && ultracalFrame.HasData) 
            {
                
                frame.Ultracaled = ProcessingStatus.Done;
                // isFrameRateClose is true when the two rates differ by more than 2 percent: 30
                // against 31 gives a ratio of about 0.968, which selects NotDoneFrameRate.
                bool isFrameRateClose = (rawFrame.FrameRate/ultracalFrame.FrameRate < 0.98) || (rawFrame.FrameRate/ultracalFrame.FrameRate > 1.02);

                if (_AutoXOn)
                    frame.Ultracaled = ProcessingStatus.NotDoneAutoX;
                else if (rawFrame.BitsPerPixel != ultracalFrame.OriginalBitsPerPixel)
                    frame.Ultracaled = ProcessingStatus.NotDoneBitsPerPixel;
                else if (rawFrame.BitEncoding != ultracalFrame.OriginalEncoding)
                    frame.Ultracaled = ProcessingStatus.NotDoneBitEncoding;
                else if (isFrameRateClose)
                    frame.Ultracaled = ProcessingStatus.NotDoneFrameRate;
                else if (rawFrame.BlacklevelStamp != ultracalFrame.BlacklevelStamp)
                    frame.Ultracaled = ProcessingStatus.NotDoneBlackLevel;
                else if (Math.Abs(rawFrame.ExposureStamp - ultracalFrame.ExposureStamp) > 0.01)
                    frame.Ultracaled = ProcessingStatus.NotDoneExposure;
                else if (Math.Abs(rawFrame.GainStamp - ultracalFrame.GainStamp) > 0.01)
                    frame.Ultracaled = ProcessingStatus.NotDoneGain;
                else if (rawFrame.OffsetX != ultracalFrame.OffsetX || rawFrame.OffsetY != ultracalFrame.OffsetY)
                    frame.Ultracaled = ProcessingStatus.NotDoneLocation;
                else if (rawFrame.Width != ultracalFrame.Width || rawFrame.Height != ultracalFrame.Height)
                    frame.Ultracaled = ProcessingStatus.NotDoneSize;
                else if (rawFrame.BinningX != ultracalFrame.BinningX ||
                         rawFrame.BinningY != ultracalFrame.BinningY ||
                         rawFrame.BinningType != ultracalFrame.BinningType)
                    frame.Ultracaled = ProcessingStatus.NotDoneBinning;
                else if (rawFrame.Lens != ultracalFrame.OriginalLens)
                    frame.Ultracaled = ProcessingStatus.NotDoneLens;

                // Only a successful ultracal adds its stored offset to the SubtractionOffset that
                // Process seeded from the raw frame.
                if (frame.Ultracaled == ProcessingStatus.Done)
                    frame.SubtractionOffset += ultracalFrame.SubtractionOffset;
            }

            // ============
            // REFERENCE
            // ============
            IFrame referenceFrame = _frameBuffer.GetSpecialFrame("Reference");


            // The reference is checked against fewer properties than ultracal: only AutoX, bits
            // per pixel and size.
            if (_referenceSubtractOn && referenceFrame.HasData)
            {
                
                frame.ReferenceSubtracted = ProcessingStatus.Done;
                
                if (_AutoXOn)
                    frame.ReferenceSubtracted = ProcessingStatus.NotDoneAutoX;
                else if (rawFrame.BitsPerPixel != referenceFrame.OriginalBitsPerPixel)
                {
                    // File console frames were relabelled S32 by Process, so their real depth
                    // comes from EncodingToBPP, based on the encoding saved before relabelling.
                    if (rawFrame.Options != RawFrameOptions.FileConsoleFrame)
                    {
                        frame.ReferenceSubtracted = ProcessingStatus.NotDoneBitsPerPixel;
                    }
                    else
                    {
                        if (EncodingToBPP != referenceFrame.OriginalBitsPerPixel)
                            frame.ReferenceSubtracted = ProcessingStatus.NotDoneBitsPerPixel;
                    }
                }
                if (frame.ReferenceSubtracted == ProcessingStatus.Done)
                {
                    // With compression the reference may be stored at full size or already
                    // compressed. For vertical compression the heights must match, and the width
                    // must equal the raw width (_skipRefData true) or the raw width minus the
                    // removed columns (false). For example, a 640-wide raw frame with 27 removed
                    // columns accepts a reference 640 or 613 wide.
                    switch (CompressAxis)
                    {
                        case CompressionAxis.Vertical:
                            if (rawFrame.Height != referenceFrame.Height)
                            {
                                frame.ReferenceSubtracted = ProcessingStatus.NotDoneSize;
                                break;
                            }
                            _skipRefData = (rawFrame.Width == referenceFrame.Width);
                            if (!_skipRefData &&
                                rawFrame.Width - _removeForCompression.Count != referenceFrame.Width)
                            {
                                frame.ReferenceSubtracted = ProcessingStatus.NotDoneSize;
                                break;
                            }
                            break;
                        // Same test with rows: widths must match and the reference height must be
                        // the raw height or the raw height minus the removed rows.
                        case CompressionAxis.Horizontal:
                            if (rawFrame.Width != referenceFrame.Width)
                            {
                                frame.ReferenceSubtracted = ProcessingStatus.NotDoneSize;
                                break;
                            }
                            _skipRefData = (rawFrame.Height == referenceFrame.Height);
                            if (!_skipRefData &&
                                rawFrame.Height - _removeForCompression.Count != referenceFrame.Height)
                            {
                                frame.ReferenceSubtracted = ProcessingStatus.NotDoneSize;
                                break;
                            }
                            break;
                        // Covers None, which CompressAxis reports whenever the angle is 0; sizes
                        // must then match exactly.
                        default:
                            if (rawFrame.Width != referenceFrame.Width || rawFrame.Height != referenceFrame.Height)
                                frame.ReferenceSubtracted = ProcessingStatus.NotDoneSize;
                            break;
                    }
                }
            }

            // ============
            // GAIN CORRECTION
            // ============
            if (_gainCorrectOn && _gainCorrectionData != null)
            {
                // Gain needs one factor per raw pixel: a 640 by 480 frame needs exactly 307200
                // entries, otherwise NotDoneSize.
                frame.GainCorrected = ProcessingStatus.Done;
                if ((rawFrame.Width * rawFrame.Height) != _gainCorrectionData.Length)
                    frame.GainCorrected = ProcessingStatus.NotDoneSize;
            }

            // ============
            // GAMMA CORRECTION
            // ============
            // Always needed to convert to needed bpp format 
            frame.GammaCorrected = (rawFrame.Gamma == 1.0) ? ProcessingStatus.NotOn : ProcessingStatus.Done;

            // ===========
            // BadPixel
            // ===========
            frame.BadPixelCorrected = _badPixelCorrection ? ProcessingStatus.Done : ProcessingStatus.NotOn;

            // Summing or averaging is chosen before anything else, so every correction marked Done
            // above is applied inside DoProcessSummingAverage.
            if (_frameSummingCount > 1 || _frameAverageCount > 1)
                return ProcessingAlgorithm.SummingAverage;

            // ============
            // Decide on which processing path
            // ============
            if (frame.GammaCorrected == ProcessingStatus.Done)
                return (ProcessingAlgorithm.Other);
            
            // Gain, like gamma above, needs per-pixel scaling that only DoProcessOther performs,
            // so either one forces the general path even when subtractions are also Done.
            if (frame.GainCorrected == ProcessingStatus.Done)
                return (ProcessingAlgorithm.Other);
            
            // Both subtractions without scaling use the combined loop; a single subtraction goes
            // to DoProcessSubtract with the matching special frame.
            if (frame.Ultracaled == ProcessingStatus.Done && frame.ReferenceSubtracted == ProcessingStatus.Done)
                return ProcessingAlgorithm.UltracalReferenceSubtract;
            
            if (frame.ReferenceSubtracted == ProcessingStatus.Done)
                return (ProcessingAlgorithm.ReferenceSubtract);
            
            if (frame.Ultracaled == ProcessingStatus.Done)
                return (ProcessingAlgorithm.Ultracal);

            // Nothing applicable: plain extraction in DoProcessNone.
            return processingAlgorithm;
        }

        /// <summary>
        /// Gives the bits per pixel implied by the encoding saved in Process before a file console
        /// frame is relabelled S32. It is only compared with a reference frame's original depth.
        /// Encodings not listed, such as L8 and Color15, fall back to 8.
        /// </summary>
        private int EncodingToBPP
        {
            get
            {
                switch (_originalEncoding)
                {
                    case DataEncoding.ColorMono10:
                    case DataEncoding.L16_10:
                        return 10;
                    case DataEncoding.ColorMono12:
                    case DataEncoding.L16_12:
                        return 12;
                    case DataEncoding.ColorMono14:
                    case DataEncoding.L16_14:
                        return 14;
                    case DataEncoding.L16:
                        return 16;
                    case DataEncoding.S16:
                        return 16;
                    case DataEncoding.S16_14:
                        return 14;
                    case DataEncoding.S16_13:
                        return 13;
                    case DataEncoding.S32:
                        return 32;
                    default:
                        return 8;
                }
            }
        }

        /// <summary>
        /// Derives the constants every DoProcess routine uses. _pdataincr is the byte step between
        /// pixels, _mask picks the pixel's bits from a four-byte read, and _shift moves them up so
        /// full scale lands just below bit 31. For L8, 0xff &lt;&lt; 23 gives 0x7F800000, exactly
        /// _maxValue; for L16_10, 0x3ff &lt;&lt; 21 gives 0x7FE00000. An encoding missing from the
        /// switch keeps the values left by the previous frame.
        /// </summary>
        private void SetProcessLoopControls(IRawFrame rawFrame)
        {
            _height = rawFrame.Height;
            _width = rawFrame.Width;
            // if it is the background source, lets look at the shared frame variable
            // if wrong lens is used then subtract wont produce right result
            //frame is a render frame, use OriginalLens 
            if (rawFrame is Fenreria.Shared.Frame)
                _lens = (rawFrame as Fenreria.Shared.Frame).OriginalLens;
            else
                _lens = rawFrame.Lens;
            // _shiftgc defaults to 16 and only the signed 16-bit encodings lower it.
            _shiftgc = 16;
            // -2147483648 is int.MinValue; the two S16 variants with a narrower range raise it to
            // -0x40000000.
            _minValue = -2147483648; //hard coded minimum

            switch (rawFrame.BitEncoding)
            {
                case DataEncoding.L8:
                    _mask = 0x000000ff;
                    _shift = 31 - 8;
                    _pdataincr = 1;
                    _maxValue = 0x7f800000;
                    _gcRound = 4294967296;
                    break;
                // Color15 reads two bytes per pixel but keeps only the upper byte; 0xff00 << 15
                // also ends at 0x7F800000.
                case DataEncoding.Color15:
                    _mask = 0x0000ff00;
                    _shift = 31 - 16;
                    _pdataincr = 2;
                    _maxValue = 0x7f800000;
                    _gcRound = 4294967296;
                    break;
                case DataEncoding.L16_8:
                    _mask = 0x000000ff;
                    _shift = 31 - 8;
                    _pdataincr = 2;
                    _maxValue = 0x7f800000;
                    _gcRound = 4294967296;
                    break;

                // ColorMono variants take left-aligned bits from a 16-bit word and shift by 15,
                // while L16_n variants take right-aligned low bits and shift by 31 - n. Both reach
                // the same _maxValue: 0xffc0 << 15 and 0x3ff << 21 are both 0x7FE00000.
                case DataEncoding.ColorMono10:
                    _mask = 0x0000ffc0;
                    _shift = 31 - 16;
                    _pdataincr = 2;
                    _maxValue = 0x7FE00000;
                    _gcRound = 1073741824;
                    break;
                case DataEncoding.L16_10:
                    _mask = 0x000003ff;
                    _shift = 31 - 10;
                    _pdataincr = 2;
                    _maxValue = 0x7FE00000;
                    _gcRound = 1073741824;
                    break;

                case DataEncoding.ColorMono12:
                    _mask = 0x0000fff0;
                    _shift = 31 - 16;
                    _pdataincr = 2;
                    _maxValue = 0x7FF80000;
                    _gcRound = 268435456;
                    break;
                case DataEncoding.L16_12:
                    _mask = 0x00000fff;
                    _shift = 31 - 12;
                    _pdataincr = 2;
                    _maxValue = 0x7FF80000;
                    _gcRound = 268435456;
                    break;

                case DataEncoding.ColorMono14:
                    _mask = 0x0000fffc;
                    _shift = 31 - 16;
                    _pdataincr = 2;
                    _maxValue = 0x7FFE0000;
                    _gcRound = 67108864;
                    break;
                case DataEncoding.L16_14:
                    _mask = 0x00003fff;
                    _shift = 31 - 14;
                    _pdataincr = 2;
                    _maxValue = 0x7FFE0000;
                    _gcRound = 67108864;
                    break;
                
                case DataEncoding.L16:
                    _mask = 0x0000ffff;
                    _shift = 31 - 16;
                    _pdataincr = 2;
                    _maxValue = 0x7fff0000;
                    _gcRound = 16777216;
                    break;

                // S16 shifts the 16-bit value left by 16, so its sign bit becomes bit 31 of the
                // int and negative pixels stay negative.
                case DataEncoding.S16:
                    _mask = 0x0000ffff;
                    _shift = 31 - 15;
                    _shiftgc = _shift - 1;
                    _pdataincr = 2;
                    _maxValue = 0x7fff0000;
                    _gcRound = 134217728;
                    break;
               
                case DataEncoding.S16_14:
                    _mask = 0x0000ffff;
                    _shift = 31 - 15;
                    _shiftgc = _shift - 1;
                    _pdataincr = 2;
                    _maxValue = 0x7fff0000;
                    _minValue = -0x40000000; 
                    _gcRound = 134217728;
                    break;
                
                case DataEncoding.S16_13:
                    _mask = 0x0000ffff;
                    _shift = 31 - 14;
                    _shiftgc = _shift - 1;
                    _pdataincr = 2;
                    _maxValue = 0x7fff0000;
                    _minValue = -0x40000000;
                    _gcRound = 134217728;
                    break;
                
                // S32 data is already full width: every bit is kept, nothing is shifted, and each
                // pixel is four bytes.
                case DataEncoding.S32:
                    _mask = -1;
                    _shift = 0;
                    _pdataincr = 4;
                    _maxValue = 0x7fffffff;
                    break;
            }

            // A value at or above this limit counts as saturated; a larger SubtractionOffset
            // lowers it. For L8 with offset 0 the limit is 0x7F800000, so only a raw 255 is
            // flagged.
            _saturationLimit = _maxValue - rawFrame.SubtractionOffset;
        }

        /// <summary>
        /// Repairs the listed bad pixels in the working frame, which may be compressed. Sensor
        /// coordinates are converted once into frame coordinates and cached in
        /// _processBadPixelList. The cache is dropped when a reload is flagged, the lens
        /// orientation changes, or the number of removed rows or columns changes. Each pixel then
        /// gets MARKED_PIXEL_VALUE when marking, a gradient-weighted cross average when its four
        /// neighbours are usable, or else the mean of its usable 3x3 neighbours.
        /// </summary>
        private void DoProcessBadPixels(IFrame frame)
        {
            if (_reloadBadPixelList)
            {
                _reloadBadPixelList = false;
                // Setting the property reloads _badPixelList from the bad pixel correction
                // interface. If that interface is missing, correction is left off for later
                // frames, but this frame is rebuilt from the old list.
                BadPixelCorrection = true;
                _processBadPixelList = null;
            }
            // lens changed
            if (_processBadPixelLens != _lens)
            {
                _processBadPixelLens = _lens;
                _processBadPixelList = null;
            }
            //vertical or horizontal changed
            if (_removeForCompressionCount != _removeForCompression.Count)
            {
                _removeForCompressionCount = _removeForCompression.Count;
                _processBadPixelList = null;
            }

            // Frame size after compression: vertical compression narrows rows and horizontal
            // removes rows. A 640-wide frame with 27 removed columns gives ww = 613, and pixel (x,
            // y) sits at y * 613 + x.
            int ww = CompressAxis == CompressionAxis.Vertical ? frame.Width - _removeForCompressionCount : frame.Width;
            int hh = CompressAxis == CompressionAxis.Horizontal ? frame.Height - _removeForCompressionCount : frame.Height;
            if (_processBadPixelList == null)
            {
                //if we change to horizontal axis for compression, we need to adjust x down by the compress count
                _processBadPixelList = CopyBadPixelList(_badPixelList, false, hh);


                for (int j = 0; j < _processBadPixelList.Count; j++)
                {
                    // Counts removed indices below the pixel's coordinate and moves it down by
                    // that many. With removed columns {1, 4, 7}, a bad pixel at x = 5 gets less =
                    // 2 and becomes x = 3. A pixel on a removed index, such as x = 4, lands on the
                    // next kept column.
                    int less = (from a in from remove in _removeForCompression
                                          select new { remove, compare = (CompressAxis == CompressionAxis.Vertical ? _badPixelList[j].X : _badPixelList[j].Y) }
                                where a.remove < a.compare
                                select a.remove).Count();
                    if (CompressAxis == CompressionAxis.Vertical)
                        _processBadPixelList[j].X -= less;
                    else
                        _processBadPixelList[j].Y -= less;

                }

                //if we flip lens we need adjust y coord (height - y)
                //we need to do this after we do the one above
                _processBadPixelList = CopyBadPixelList(_processBadPixelList, !_processBadPixelLens, hh);
            }

            foreach (IPixel p in _processBadPixelList)
            {
                try
                {
                    // Pixels that fall outside the compressed frame after conversion are skipped.
                    if (p.X < 0 || p.X > ww - 1 || p.Y < 0 || p.Y > hh - 1) continue;
                    if (MarkBadPixels)
                    {
                        frame.Data[p.Y * ww + p.X] = MARKED_PIXEL_VALUE;
                    }
                    else
                    {
                        long newValue;
                        if (DoWeightedCorrection(p, ww, hh))
                        {
                            long left = frame.Data[p.Y * ww + p.X - 1];
                            long right = frame.Data[p.Y * ww + p.X + 1];
                            long top = frame.Data[(p.Y - 1) * ww + p.X];
                            long bottom = frame.Data[(p.Y + 1) * ww + p.X];
                            long leftt = Math.Abs(right - left);
                            long topp = Math.Abs(bottom - top);
                            long allp = leftt + topp;
                            // Each pair's average is weighted by the other direction's gradient,
                            // so the smoother direction dominates. With left = right = 100, top =
                            // 0 and bottom = 200, leftt = 0 and topp = 200, giving (200*200/200 +
                            // 0)/2 = 100, the horizontal average. If both gradients are zero, left
                            // equals right and top equals bottom, so left is used.
                            newValue = allp != 0 ? ((((left + right) * topp / allp) + ((top + bottom) * (leftt) / allp))) / 2 : left;
                            frame.Data[p.Y * ww + p.X] = (int)newValue;
                        }
                        else
                        {
                            // Fallback: mean of up to eight neighbours that lie inside the frame
                            // and are not themselves listed as bad. The corner pixel (0, 0) has at
                            // most three; with no usable neighbour the pixel is left as it was.
                            long linearValue = 0;
                            int count = 0;
                            for (int i = p.Y - 1; i <= p.Y + 1; i++)
                            {
                                for (int j = p.X - 1; j <= p.X + 1; j++)
                                {
                                    if (j == p.X && i == p.Y)
                                        continue;
                                    if (j >= 0 && j < ww && i >= 0 && i < hh && !_processBadPixelList.Contains(new Pixel(j, i)))
                                    {
                                        linearValue += frame.Data[i * ww + j];
                                        count++;
                                    }
                                }
                            }
                            if (count <= 0) continue;
                            newValue = linearValue / count;
                            frame.Data[p.Y * ww + p.X] = (int)newValue;
                        }
                    }
                }
                catch { } // so bad pixel picture doesn't stop us as it may occur often

            }
        }

        /// <summary>
        /// The cross interpolation needs all four direct neighbours inside the frame and good.
        /// Border pixels, and pixels with a bad neighbour directly left, right, above or below,
        /// return false; diagonal bad neighbours do not matter.
        /// </summary>
        private bool DoWeightedCorrection(IPixel p, int w, int h)
        {
            if (p.X == 0 || p.X == w - 1 || p.Y == 0 || p.Y == h - 1)
                return false;

            lock (_processBadPixelList)
            {
                foreach (Pixel item in _processBadPixelList)
                {
                    if (item.X == p.X)
                    {
                        if ((item.Y == p.Y - 1) || (item.Y == p.Y + 1))
                            return false;
                    }
                    if (item.Y == p.Y)
                    {
                        if ((item.X == p.X - 1) || (item.X == p.X + 1))
                            return false;
                    }
                }
            }
                      
            return true;
        }

        /// <summary>
        /// Applies the selected kernel from fromFrame into toFrame over the compressed size. Each
        /// kernel list starts with its width and height, followed by the weights row by row.
        /// Interior pixels become the weighted sum divided by the sum of the weights; the outer hs
        /// rows and ws columns are copied unchanged, so a 3x3 kernel copies a one-pixel border.
        /// </summary>
        unsafe private void DoProcessConvolute(IRawFrame fromFrame, IFrame toFrame)
        {
            // Both frames are laid out with the compressed row stride by now, so the kernel walks
            // the compressed dimensions.
            int convWidth = _width, convHeight = _height;
            if (CompressAxis == CompressionAxis.Vertical)
                convWidth -= _removeForCompression.Count;
            else
                convHeight -= _removeForCompression.Count;
    

            var algo = new List<int>();
            switch (_convolution)
            {
                case ConvolutionAlgorithm.LPF1_3X3:
                    algo = ConvolutionAlgorithms.LPF1_3X3;
                    break;
                case ConvolutionAlgorithm.LPF1_5X5:
                    algo = ConvolutionAlgorithms.LPF1_5X5;
                    break;
                case ConvolutionAlgorithm.LPF1_7X7:
                    algo = ConvolutionAlgorithms.LPF1_7X7;
                    break;
                case ConvolutionAlgorithm.LPF2_3X3:
                    algo = ConvolutionAlgorithms.LPF2_3X3;
                    break;
                case ConvolutionAlgorithm.LPF3_3X3:
                    algo = ConvolutionAlgorithms.LPF3_3X3;
                    break;
                default:
                    algo = ConvolutionAlgorithms.COPY;
                    break;
            }
            int w = algo[0];
            int ws = w / 2;
            int h = algo[1];
            int hs = h / 2;

            fixed (int* from = fromFrame.Data)
            {
                fixed (int* to = toFrame.Data)
                {
                    for (int j = 0; j < hs; j++)
                    {
                        int* fp = from + convWidth * j;
                        int* tp = to + convWidth * j;
                        for (int i = 0; i < convWidth; i++)
                            *tp++ = *fp++;
                    }

                    for (int j = hs; j < convHeight - hs; j++)
                    {
                        int* fp = from + convWidth * j;
                        int* tp = to + convWidth * j;

                        for (int i = 0; i < ws; i++)
                            *tp++ = *fp++;

                        for (int i = ws; i < convWidth - ws; i++)
                        {
                            // Points at the top-left of the window centred on the current pixel,
                            // hs rows up and ws columns left; fp advances one pixel per output.
                            int* thisFP = fp++ - convWidth * hs - ws;
                            long sum = 0;
                            int shiftDivisor = 0;
                            for (int j2 = 0; j2 < h; j2++)
                            {
                                for (int i2 = 0; i2 < w; i2++)
                                {
                                    sum += (long)thisFP[i2] * algo[j2 * w + i2 + 2];
                                    shiftDivisor += algo[j2 * w + i2 + 2];
                                }
                                thisFP += convWidth;
                            }

                            *tp++ = (int)(sum / shiftDivisor);
                        }

                        for (int i = convWidth - ws; i < convWidth; i++)
                            *tp++ = *fp++;
                    }

                    for (int j = convHeight - hs; j < convHeight; j++)
                    {
                        int* fp = from + convWidth * j;
                        int* tp = to + convWidth * j;
                        for (int i = 0; i < convWidth; i++)
                            *tp++ = *fp++;
                    }
                }
            }

            toFrame.HasData = true;
        }

        /// <summary>
        /// Plain extraction: each pixel of the memory-mapped raw data is masked and shifted into
        /// frame.Data, with the lens flip and compression applied. Any pixel reaching
        /// _saturationLimit sets the Saturated metadata. No subtraction, gain or gamma is applied.
        /// </summary>
        unsafe private void DoProcessNone(IRawFrame rawFrame, IFrame frame)
        {
            bool saturated = false;
            // Restarts the walk through the removal list. The other routines leave the index where
            // the previous pass ended, which is zero once every listed index has been passed.
            _compressionMapIndex = 0;

            byte* mData;
            IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
            mData = (byte*)mDataPTR.ToPointer();

            fixed (int* ffd = frame.Data)
            {
                int compressionCount = 0;
                for (int j = 0; j < _height; j++)
                {
                    // horizontal compression so lets see if we need to skip a row
                    if (_removeForCompression.Count > 0 && CompressAxis == CompressionAxis.Horizontal)
                    {
                        // Removed rows are matched in order, so the list must be ascending, as
                        // SetCompressionList builds it; compressionCount records how many rows the
                        // output has to move up.
                        if (_removeForCompression[_compressionMapIndex] == j)
                        {
                            compressionCount++;
                            if (++_compressionMapIndex >= _removeForCompression.Count)
                                _compressionMapIndex = 0;
                            continue;
                        }
                    }

                    byte* sp;
                    int rowIncr;

                    // With _lens false the source starts at the last row and steps back one row
                    // per j, flipping the image vertically; pixels within a row are still read
                    // left to right.
                    if (_lens)
                    {
                        sp = mData;
                        rowIncr = _pdataincr;
                    }
                    else
                    {
                        //we do lens flipped by loccating on last row of data and reading backwards
                        sp = mData + (_height - 1) * _width * _pdataincr;
                        rowIncr = -_pdataincr;
                    }
                    byte* thisSP = sp + rowIncr * _width * j;
                    int* thisDP = ffd + _width * j;
                    switch (CompressAxis)
                    {
                        case CompressionAxis.Vertical:
                            // The output is packed: row j starts at j * (_width - Count). Width
                            // 100 with 3 removed columns puts row 2 at offset 194.
                            thisDP -= j * _removeForCompression.Count;
                            break;
                        case CompressionAxis.Horizontal:
                            // Every row skipped above moves the output up one full row.
                            thisDP -= compressionCount * _width;
                            break;
                    }
                    // MEASURE: CHANGED FROM i--, to i++, did not make discernible speed increase, not sure why (5/26/16)
                    for (int i = 0; i < _width; i++)
                    {
                        // vertical compression so lets see if we need to skip a item in the row
                        if (_removeForCompression.Count > 0 && CompressAxis == CompressionAxis.Vertical)
                        {
                            // Removed columns come up in ascending order within a row. After the
                            // last one the index wraps to 0, so each row consumes the whole list
                            // and the next row starts over.
                            if (_removeForCompression[_compressionMapIndex] == i)
                            {
                                if (++_compressionMapIndex >= _removeForCompression.Count)
                                    _compressionMapIndex = 0;
                                thisSP += _pdataincr;
                                continue;
                            }
                        }

                        
                            // Reads four bytes even for one- or two-byte pixels; _mask keeps only
                            // the bits of the current pixel.
                            int* temp = (int*)thisSP;
                            int word = ((*temp) & _mask) << _shift;
                            if (word >= _saturationLimit)
                                saturated = true;

                            *thisDP++ = word;
                        thisSP += _pdataincr;
                    }
                }
            }

            frame.HasData = true;
            // Saturation is reported only on frames that support metadata.
            if (frame is IFrameExtended)
            {
                (frame as IFrameExtended).SetMetadata(FrameMetadataKeys.Saturated, saturated);
            }
        }

        /// <summary>
        /// General path used when gamma or gain correction is needed. Per pixel: extract, subtract
        /// ultracal, multiply by the gain factor, clamp to _minValue.._maxValue, map through the
        /// gamma table keeping the sign, subtract the reference, then clamp again. The table is
        /// rebuilt only when the frame's gamma or _maxValue differs from the last build. The output
        /// then reports Gamma 1 with the old value in OriginalGamma, marking gamma as already
        /// applied.
        /// </summary>
        protected virtual unsafe void DoProcessOther(IRawFrame rawFrame, IFrame frame)
        {
            IFrame referenceFrame = _frameBuffer.GetSpecialFrame("Reference");
            IFrame ultracalFrame = _frameBuffer.GetSpecialFrame("Ultracal");
            bool saturated = false;

            if (_oldGamma != rawFrame.Gamma || _oldMax != _maxValue)
            {
                // 1 / Gamma is the exponent: a frame gamma of 2 gives a square root, so a value at
                // a quarter of full scale maps to half of full scale.
                CalculateGammas(_maxValue, 1.0 / rawFrame.Gamma); //gamma is backwards
                _oldGamma = rawFrame.Gamma;
                _oldMax = _maxValue;
            }

            bool isUltracaled = (frame.Ultracaled == ProcessingStatus.Done);
            bool isGainCorrected = (frame.GainCorrected == ProcessingStatus.Done);
            bool isReferenceSubtracted = (frame.ReferenceSubtracted == ProcessingStatus.Done);

            byte* mData;
            IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
            mData = (byte*)mDataPTR.ToPointer();

            fixed (int* ffd = frame.Data, ff = referenceFrame.Data, fu = ultracalFrame.Data)
            {

                byte* sp = mData;
                int rowIncr;
                if (_lens)
                {
                    rowIncr = _pdataincr;
                }
                else
                {
                    //we do lens flipped by loccating on last row of data and reading backwards
                    sp = mData + (_height - 1) * _width * _pdataincr;
                    rowIncr = -_pdataincr;
                }

                int compressionCount = 0;
                for (int j = 0; j < _height; j++)
                {
                    // horizontal compression so lets see if we need to skip a row
                    if (CompressAxis == CompressionAxis.Horizontal &&
                        _removeForCompression.Count > 0 &&
                        _removeForCompression[_compressionMapIndex] == j)
                    {
                        compressionCount++;
                        if (++_compressionMapIndex == _removeForCompression.Count)
                            _compressionMapIndex = 0;
                        continue;
                    }

                    byte* thisSP = sp + rowIncr * _width * j;
                    int* thisDP = ffd + _width * j;
                    // The reference is addressed with its own width, which is the compressed width
                    // when _skipRefData is false, so vertically compressed references need no
                    // column skipping.
                    int* thisRP = ff + referenceFrame.Width * j;
                    int* thisUP = fu + _width * j;

                    switch (CompressAxis)
                    {
                        case CompressionAxis.Vertical:
                            thisDP -= j * _removeForCompression.Count;
                            break;
                        case CompressionAxis.Horizontal:
                            thisDP -= compressionCount * _width;
                            // A reference stored already compressed has no removed rows, so its
                            // row is j minus the rows skipped so far; a full-size reference keeps
                            // row j.
                            if (!_skipRefData)
                                thisRP = ff + referenceFrame.Width * (j - compressionCount);

                            break;
                    }

                    // MEASURE: CHANGED FROM i--, to i++, did not make discernible speed increase, not sure why (5/26/16)
                    for (int i = 0; i < _width; i++)
                    {
                        // vertical compression so lets see if we need to skip a item in the row
                        if (CompressAxis == CompressionAxis.Vertical &&
                            _removeForCompression.Count > 0 &&
                            _removeForCompression[_compressionMapIndex] == i)
                        {
                            thisSP += _pdataincr;
                            // A full-size reference still has the removed column and must be
                            // stepped past; an already compressed one must not. The ultracal frame
                            // always has the full raw size, so its pointer always advances.
                            if (_skipRefData)
                                thisRP++;
                            
                            thisUP++;
                            if (++_compressionMapIndex == _removeForCompression.Count)
                                _compressionMapIndex = 0;
                            continue;
                        }
                        
                        int* temp = (int*)thisSP;
                        long word = ((*temp) & _mask) << _shift;

                        if (word >= _saturationLimit)
                            saturated = true;

                        if (isUltracaled)
                        {
                            long subtractor = *thisUP++;
                            word -= subtractor;
                        }

                        if (isGainCorrected)
                        {
                            // Gain uses raw coordinates (i, j), not compressed ones, to match the
                            // full-size gain table.
                            word = (long)((double)word*GainCorrectionValue(i, j));
                        }

                        // correct for min and max values
                        // this overrides lens flipping, which also negates
                        /***********/
                        if (word > _maxValue)
                            word = _maxValue;
                        else if (word < _minValue)
                            word = _minValue;
                        /***********/

                        int gammaTable = (int)(Math.Abs(word));

                        // Dropping the low 12 bits turns the clamped magnitude into a table index.
                        // A magnitude up to 2^31 - 1 gives an index below 2^19, inside the
                        // 1024*1024 entries. Entry k was computed for k * 4096, so this is the
                        // gamma of the value rounded down to a multiple of 4096.
                        gammaTable >>= 12;
                        word = (word >= 0) ? _gammas[gammaTable] : -_gammas[gammaTable];
                        // The reference is subtracted after gamma, so it acts on gamma-mapped
                        // values.
                        if (isReferenceSubtracted)
                        {
                            long subtractor = *thisRP++;
                            word -= subtractor;
                        }

                        *thisDP++ = (word > _maxValue) ? (int)_maxValue : (word < _minValue) ? (int)_minValue : (int)word;
                        thisSP += _pdataincr;
                    }
                }
            }

            frame.HasData = true;
            // Gamma is now applied to the data, so the frame records its former gamma and reports
            // 1.
            frame.OriginalGamma = frame.Gamma;
            frame.Gamma = 1;
            if (frame is IFrameExtended)
            {
                (frame as IFrameExtended).SetMetadata(FrameMetadataKeys.Saturated, saturated);
            }
        }

        /// <summary>
        /// Looks up the gain factor for raw column x and row y. With the lens flipped the table row
        /// is mirrored: height 480 and y = 0 read row 479.
        /// </summary>
        private double GainCorrectionValue(int x, int y)
        {
            return _lens ? _gainCorrectionData[y * _width + x] : _gainCorrectionData[(_height - y - 1) * _width + x];
        }

        /// <summary>
        /// Fills all 1,048,576 entries: entry i is _maxValue * (i * 4096 / maxValued) ^
        /// oneOverGamma, the curve evaluated at i * 4096. With oneOverGamma 0.5 and L8's maximum
        /// 0x7F800000, the entry for half the maximum, i = 261120, holds about 0.707 of the
        /// maximum. Entries past the maximum exceed _maxValue, but the clamp before the lookup
        /// keeps indices at or below the maximum's.
        /// </summary>
        protected void CalculateGammas(double maxValued, double oneOverGamma)
        {
            for (int i = 0; i < 1024 * 1024; i++)
            {
                _gammas[i] = (int)(_maxValue * Math.Pow((((double)i) * 4096 / (maxValued)), (double)oneOverGamma));
            }
        }

        /// <summary>
        /// Accumulates _loopCount frames into the long buffer _tempData and returns false until the
        /// last one arrives. The first frame overwrites the buffer and middle frames add to it. The
        /// last adds its own value, divides by the averaging count when above 1, subtracts the
        /// reference, clamps, and writes the compressed result. Ultracal, gain, clamp and gamma are
        /// applied to every frame before accumulating. With summing 1 and averaging 4, frames 1-3
        /// return false and frame 4 outputs (f1+f2+f3+f4)/4.
        /// </summary>
        protected virtual unsafe bool DoProcessSummingAverage(IRawFrame rawFrame, IFrame frame)
        {
            bool saturated = false;
            int numberOfItems = rawFrame.Width * rawFrame.Height;

            // -------
            // Initialize values
            // -------
            if (_sumAvgWidth != rawFrame.Width || _sumAvgHeight != rawFrame.Height)
            {
                _sumAvgWidth = rawFrame.Width;
                _sumAvgHeight = rawFrame.Height;
                _tempData = new long[numberOfItems];
                _sumAvgFrameCount = 0;
            }
            IFrame ultracalFrame = _frameBuffer.GetSpecialFrame("Ultracal");
            IFrame referenceFrame = _frameBuffer.GetSpecialFrame("Reference");

            // Callback for FramesAveraged
            _sumAvgFrameCount++;
            // Counted before the check, so callbacks fire on frames 5, 10 and 15 of a 16-frame
            // cycle.
            if ((_sumAvgFrameCount % 5) == 0)
                _callbackImp.CallAll(cb => cb.FiveFramesAveraged(this));

            bool isUltracaled = (frame.Ultracaled == ProcessingStatus.Done);
            bool isGainCorrected = (frame.GainCorrected == ProcessingStatus.Done);
            bool isGammaCorrect = (frame.GammaCorrected == ProcessingStatus.Done);
            bool isReferenceSubtracted = (frame.ReferenceSubtracted == ProcessingStatus.Done);

            // First frame of a cycle: the buffer is written, not added to, so leftovers from an
            // interrupted cycle are discarded.
            if (_sumAvgFrameCount == 1)
            {
                // -----------
                // First buffer
                // -----------
                double _maxValueE = _maxValue;
                // This routine computes gamma with Math.Pow per pixel instead of using the _gammas
                // table.
                double _oneOverGammaE = 1.0 / rawFrame.Gamma;

                byte* bData;
                IntPtr bDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
                bData = (byte*)bDataPTR.ToPointer();

                fixed (int* ffu = ultracalFrame.Data)
                {
                    fixed (long* fft = _tempData)
                    {
                        byte* sp = bData;
                        int rowIncr;
                        if (_lens)
                        {
                            rowIncr = _pdataincr;
                        }
                        else
                        {
                            sp += (_height - 1) * _width * _pdataincr; 
                            rowIncr = -_pdataincr;
                        }

                        for (int j = 0; j < _height; j++)
                        {
                            byte* thisSP = sp + rowIncr * _width * j;

                            long* thisTP = fft + _width * j;
                            int* thisUH = ffu + _width * j;

                            for (int i = 0; i < _width; i++)
                            {
                                int* temp = (int*)thisSP;
                                long word = ((*temp) & _mask) << _shift;

                                if (word >= _saturationLimit)
                                    saturated = true;

                                if (isUltracaled)
                                {
                                    long subtractor = *thisUH++;
                                    word -= subtractor;
                                }


                                if (isGainCorrected)
                                {
                                    word = (long)(word * GainCorrectionValue(i, j));
                                }


                                /***********/
                                if (word > _maxValue)
                                    word = (int)_maxValue;
                                else if (word < _minValue)
                                    word = (int)_minValue;
                                /***********/

                                if (isGammaCorrect)
                                {
                                    //do gamma here
                                    if (word >= 0)
                                        word = (int)(_maxValue * Math.Pow((word / _maxValueE), _oneOverGammaE));
                                    else
                                        word = -(int)(_maxValue * Math.Pow((Math.Abs(word) / _maxValueE), _oneOverGammaE));
                                }
                                
                                *thisTP++ = word;
                                thisSP += _pdataincr;
                            }
                        }
                    }
                }

                return false;
            }

            // Middle frames add into the buffer at full size; saturation is not checked and no
            // compression happens yet.
            if (_sumAvgFrameCount < _loopCount)
            {
                // -----------
                // any buffer inbetween 1 and the last
                // -----------
                double _maxValueE = _maxValue;
                double _oneOverGammaE = 1.0 / rawFrame.Gamma;

                byte* mData;
                IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
                mData = (byte*)mDataPTR.ToPointer();

                fixed (int* ffu = ultracalFrame.Data)
                {
                    fixed (long* fft = _tempData)
                    {
                        byte* sp = mData;
                        int rowIncr;
                        if (_lens)
                        {
                            rowIncr = _pdataincr;
                        }
                        else
                        {
                            sp += (_height - 1) * _width * _pdataincr;
                            rowIncr = -_pdataincr;
                        }

                        for (int j = 0; j < _height; j++)
                        {
                            byte* thisSP = sp + rowIncr * _width * j;
                            long* thisTP = fft + _width * j;
                            int* thisUH = ffu + _width * j;

                            for (int i = 0; i < _width; i++)
                            {
                                int* temp = (int*)thisSP;
                                long word = ((*temp) & _mask) << _shift;

                                if (isUltracaled)
                                {
                                    long subtractor = *thisUH++;
                                    word -= subtractor;
                                }


                                if (isGainCorrected)
                                {
                                    word = (long)(word * GainCorrectionValue(i, j));
                                }


                                // correct for min and max values - also negates lens flipping
                                if (word > _maxValue)
                                    word = (int)_maxValue;
                                else if (word < _minValue)
                                    word = (int)_minValue;

                                if (isGammaCorrect)
                                {
                                    //do gamma here
                                    if (word >= 0)
                                        word = (int)(_maxValue * Math.Pow((word / _maxValueE), _oneOverGammaE));
                                    else
                                        word = -(int)(_maxValue * Math.Pow((Math.Abs(word) / _maxValueE), _oneOverGammaE));
                                }
                                
                                *thisTP++ += word;
                                thisSP += _pdataincr;
                            }
                        }
                    }
                }

                return false;
            }

            // -----------
            // Last buffer
            // -----------
            _sumAvgFrameCount = 0;

            
            // The count was reset just above, so the next call starts a new cycle; the last frame
            // is read, corrected and combined with the buffer in this single pass.
            double _maxValueL = _maxValue;
            double _oneOverGammaL = 1.0 / rawFrame.Gamma;

            byte* aData;
            IntPtr aDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
            aData = (byte*)aDataPTR.ToPointer();
            
            fixed (int* ffu = ultracalFrame.Data, ff = referenceFrame.Data, fc = frame.Data)
            {
                fixed (long* fft = _tempData)
                {
                    byte* sp = aData;
                    int rowIncr;
                    if (_lens)
                    {
                        rowIncr = _pdataincr;
                    }
                    else
                    {
                        sp += (rawFrame.Height - 1) * rawFrame.Width * _pdataincr;
                        rowIncr = -_pdataincr;
                    }

                    int compressionCount = 0;
                    // The final pass walks frame.Width and frame.Height, which Process set to the
                    // working size before processing. Compression is applied only here, so the
                    // buffer itself always stays full size.
                    for (int j = 0; j < frame.Height; j++)
                    {
                        // horizontal compression so lets see if we need to skip a row
                        if (CompressAxis == CompressionAxis.Horizontal &&
                            _removeForCompression.Count > 0 &&
                            _removeForCompression[_compressionMapIndex] == j)
                        {
                            compressionCount++;
                            if (++_compressionMapIndex == _removeForCompression.Count)
                                _compressionMapIndex = 0;
                            continue;
                        }

                        byte* thisSP = sp + rowIncr * frame.Width * j;
                        long* thisTP = fft + frame.Width * j;
                        int* thisUH = ffu + frame.Width * j;
                        int* thisDP = fc + frame.Width * j;
                        int* thisRP = ff + referenceFrame.Width * j;
                        
                        switch (CompressAxis)
                        {
                            case CompressionAxis.Vertical:
                                thisDP -= j * _removeForCompression.Count;
                                break;
                            case CompressionAxis.Horizontal:
                                thisDP -= compressionCount * _width;
                                if (!_skipRefData)
                                    thisRP = ff + referenceFrame.Width * (j - compressionCount);

                                break;
                        }

                        for (int i = 0; i < frame.Width; i++)
                        {
                            // vertical compression so lets see if we need to skip a item in the row
                            if (CompressAxis == CompressionAxis.Vertical &&
                                _removeForCompression.Count > 0 &&
                                _removeForCompression[_compressionMapIndex] == i)
                            {
                                thisSP += _pdataincr;
                                if (_skipRefData)
                                    thisRP++; //do not do both, there might not be a reference frame
                                // The buffer and the ultracal frame are full size, so both step
                                // past the removed column.
                                thisTP++;
                                thisUH++;

                                if (++_compressionMapIndex == _removeForCompression.Count)
                                    _compressionMapIndex = 0;
                                continue;
                            }

                            int* temp = (int*)thisSP;
                            long word = ((*temp) & _mask) << _shift;

                            if (word >= _saturationLimit)
                                saturated = true;

                            if (isUltracaled)
                            {
                                long subtractor = *thisUH++;
                                word -= subtractor;
                            }

                            if (isGainCorrected)
                            {
                                word = (long)(word * GainCorrectionValue(i, j));
                            }

                            // correct for min and max values - also negates lens flipping
                            if (word > _maxValue)
                                word = (int)_maxValue;
                            else if (word < _minValue)
                                word = (int)_minValue;

                            if (isGammaCorrect)
                            {
                                //do gamma here
                                if (word >= 0)
                                    word = (int)(_maxValue * Math.Pow((word / _maxValueL), _oneOverGammaL));
                                else
                                    word = -(int)(_maxValue * Math.Pow((Math.Abs(word) / _maxValueL), _oneOverGammaL));
                            }
                            
                            word += *thisTP++;

                            // Summing alone leaves the total undivided and bounded only by the
                            // clamp below: three frames at 0x30000000 each total 0x90000000 and
                            // are clamped to _maxValue.
                            if (_frameAverageCount > 1)
                                word /= _frameAverageCount;

                            if (isReferenceSubtracted)
                            {
                                long subtractor = *thisRP++;
                                word -= subtractor;
                            }

                            *thisDP++ = word > _maxValue ? (int)_maxValue : (word < _minValue) ? (int)_minValue : (int)word;
                            thisSP += _pdataincr;
                        }
                    }
                }
            }


            frame.HasData = true;
            // OriginalGamma is overwritten only when the frame still carries a non-unit gamma.
            if (frame.Gamma != 1.0)
                frame.OriginalGamma = frame.Gamma;
            
            frame.Gamma = 1.0;
            if (frame is IFrameExtended)
            {
                (frame as IFrameExtended).SetMetadata(FrameMetadataKeys.Saturated, saturated);
            }

            // Signature frame is good, return to indicate it
            return true;
        }

        /// <summary>
        /// Extracts each pixel, subtracts the matching pixel of subtractFrame, and clamps; serves
        /// both the ultracal-only and reference-only cases. subtractFrame rows use its own width,
        /// and _skipRefData decides whether removed rows and columns are stepped past in it, as in
        /// DoProcessOther.
        /// </summary>
        protected virtual unsafe void DoProcessSubtract(IRawFrame rawFrame, IFrame frame, IFrame subtractFrame)
        {
            bool saturated = false;
            byte* mData;
            IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
            mData = (byte*)mDataPTR.ToPointer();

            fixed (int* ffd = frame.Data, ffs = subtractFrame.Data)
            {
                byte* sp = mData;
                int rowIncr;
                if (_lens)
                {
                    rowIncr = _pdataincr;
                }
                else
                {
                    sp = mData + (_height - 1) * _width * _pdataincr;
                    rowIncr = -_pdataincr;
                }

                int compressionCount = 0;
                for (int j = 0; j < _height; j++)
                {
                    // horizontal compression so lets see if we need to skip a row
                    if (CompressAxis == CompressionAxis.Horizontal &&
                        _removeForCompression.Count > 0 && 
                        _removeForCompression[_compressionMapIndex] == j)
                    {
                        compressionCount++;
                        if (++_compressionMapIndex == _removeForCompression.Count)
                            _compressionMapIndex = 0;
                        continue;
                    }

                    byte* thisSP = sp + rowIncr * _width * j;
                    int* thisDP = ffd + _width * j;
                    int* thisSF = ffs + subtractFrame.Width * j;
                    switch (CompressAxis)
                    {
                        case CompressionAxis.Vertical:
                            thisDP -= j * _removeForCompression.Count;
                            break;
                        case CompressionAxis.Horizontal:
                            thisDP -= compressionCount * _width;
                            if (!_skipRefData)
                                thisSF = ffs + subtractFrame.Width * (j - compressionCount);
                            break;
                    }

                    // MEASURE: CHANGED FROM i--, to i++, did not make discernible speed increase, not sure why (5/26/16)
                    for (int i = 0; i < _width; i++)
                    {
                        // vertical compression so lets see if we need to skip a item in the row
                        if (CompressAxis == CompressionAxis.Vertical &&
                            _removeForCompression.Count > 0 &&
                            _removeForCompression[_compressionMapIndex] == i)
                        {
                            thisSP += _pdataincr;
                            if (_skipRefData)
                                thisSF++;
                            if (++_compressionMapIndex == _removeForCompression.Count)
                                _compressionMapIndex = 0;
                            continue;
                        }

                        int* temp = (int*)thisSP;
                        long word = ((*temp) & _mask) << _shift;

                        if (word >= _saturationLimit)
                            saturated = true;

                        long subtractor = *thisSF++;

                        word -= subtractor;

                        *thisDP++ = (word > _maxValue) ? (int)_maxValue : (word < _minValue) ? (int)_minValue : (int)word;
                        thisSP += _pdataincr;
                    }
                }
            }

            frame.HasData = true;
            if (frame is IFrameExtended)
            {
                (frame as IFrameExtended).SetMetadata(FrameMetadataKeys.Saturated, saturated);
            }
        }

        /// <summary>
        /// Subtracts both the full-size ultracal frame and the reference frame from each extracted
        /// pixel in one pass. There is no clamp in between; the single clamp at the end handles the
        /// combined result.
        /// </summary>
        unsafe private void DoProcessUltracalReferenceSubtract(IRawFrame rawFrame, IFrame frame)
        {
            IFrame referenceFrame = _frameBuffer.GetSpecialFrame("Reference");
            IFrame ultracalFrame = _frameBuffer.GetSpecialFrame("Ultracal");
            bool saturated = false;
            byte* mData;
            IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
            mData = (byte*)mDataPTR.ToPointer();

            fixed (int* ffr = referenceFrame.Data, ffu = ultracalFrame.Data, fc = frame.Data)
            {
                byte* sp = mData;
                int rowIncr;
                if (_lens)
                {
                    rowIncr = _pdataincr;
                }
                else
                {
                    sp += (_height - 1) * _width * _pdataincr;
                    rowIncr = -_pdataincr;
                }

                int compressionCount = 0;
                for (int j = 0; j < _height; j++)
                {
                    // horizontal compression so lets see if we need to skip a row
                    if (CompressAxis == CompressionAxis.Horizontal &&
                        _removeForCompression.Count > 0 && 
                        _removeForCompression[_compressionMapIndex] == j)
                    {
                        compressionCount++;
                        if (++_compressionMapIndex == _removeForCompression.Count)
                            _compressionMapIndex = 0;
                        continue;
                    }

                    byte* thisSP = sp + rowIncr * _width * j;
                    int* thisDP = fc + _width * j;
                    int* thisRP = ffr + referenceFrame.Width * j;
                    int* thisUH = ffu + _width * j;

                    switch (CompressAxis)
                    {
                        case CompressionAxis.Vertical:
                            thisDP -= j * _removeForCompression.Count;
                            break;
                        case CompressionAxis.Horizontal:
                            thisDP -= compressionCount * _width;
                            if (!_skipRefData)
                                thisRP = ffr + referenceFrame.Width * (j - compressionCount);
                            break;
                    }

                    // MEASURE: CHANGED FROM i--, to i++, did not make discernible speed increase, not sure why (5/26/16)
                    for (int i = 0; i < _width; i++)
                    {
                        // vertical compression so lets see if we need to skip a item in the row
                        if (CompressAxis == CompressionAxis.Vertical &&
                            _removeForCompression.Count > 0 && 
                            _removeForCompression[_compressionMapIndex] == i)
                        {
                            thisSP += _pdataincr;
                            if (_skipRefData)
                                thisRP++;
                            thisUH++;
                            if (++_compressionMapIndex == _removeForCompression.Count)
                                _compressionMapIndex = 0;
                            continue;
                        }

                        int* temp = (int*)thisSP;
                        long word = ((*temp) & _mask) << _shift;

                        if (word >= _saturationLimit)
                            saturated = true;

                        long ultracalSubtractor = *thisUH++;

                        word -= ultracalSubtractor;

                        long referenceSubtractor = *thisRP++;

                        word -= referenceSubtractor;

                        *thisDP++ = word > _maxValue ? (int)_maxValue : word < _minValue ? (int)_minValue : (int)word;
                        thisSP += _pdataincr;
                    }
                }
            }

            frame.HasData = true;
            
            if (frame is IFrameExtended)
            {
                (frame as IFrameExtended).SetMetadata(FrameMetadataKeys.Saturated, saturated);
            }
        }

        #endregion Process helpers

        #region Process
        /// <summary>
        /// Turns one raw frame into frame. Returns false while summing/averaging is still
        /// collecting frames or when the chosen routine throws, and true otherwise. Compression
        /// list and loop controls come first, then AutoX, correction selection and the routine,
        /// then bad pixels, convolution, dimension shrink, invert/clip, post processing and
        /// filtering. With convolution on, the routines write into _spare and DoProcessConvolute
        /// produces frame from it.
        /// </summary>
        public bool Process(IRawFrame rawFrame, IFrame frame)
        {
            // A size mismatch is an error for single frames; while summing or averaging it returns
            // true and leaves frame untouched.
            if (rawFrame.Height != frame.AllocatedHeight || rawFrame.Width != frame.AllocatedWidth)
            {
                if (_frameSummingCount == 1 && _frameAverageCount == 1)
                    throw new ArgumentException("rawFrame and frame are different sizes");
                else
                    return true;
            }

            // Statuses start at NotOn each frame, so a correction WhichProcess does not consider
            // stays NotOn.
            frame.Ultracaled = ProcessingStatus.NotOn;
            frame.AutoX = ProcessingStatus.NotOn;
            // Non-S32 frames hold values shifted up by NormalizedShift, so the offset is shifted
            // the same way to stay comparable.
            frame.SubtractionOffset = (frame.BitEncoding != DataEncoding.S32) ? rawFrame.SubtractionOffset << frame.NormalizedShift : rawFrame.SubtractionOffset;
            frame.GainCorrected = ProcessingStatus.NotOn;
            frame.ReferenceSubtracted = ProcessingStatus.NotOn;
            frame.Energy.Status = rawFrame.Energy.Status;
            frame.Energy.PowerCalibrationMultiplier = rawFrame.Energy.PowerCalibrationMultiplier;
            frame.Energy.Beam = rawFrame.Energy.Beam;
            frame.Energy.UnitBase = rawFrame.Energy.UnitBase;
            frame.Energy.UnitQuantifier = rawFrame.Energy.UnitQuantifier;
            frame.HasData = false;
            // The original encoding is saved before a file console frame (027's, one 32-bit int a
            // pixel under the saved frame's encoding) is relabelled as S32, so the bits-per-pixel
            // check for the reference and the OriginalEncoding of the output still refer to the
            // real source format.
            _originalEncoding = rawFrame.BitEncoding;
            if (rawFrame.Options == RawFrameOptions.FileConsoleFrame)
                rawFrame.BitEncoding = DataEncoding.S32;

        

            // turns offset angle into a list of rows or columns which we then want to remove
            if (_offsetAngle != 0)
            {
                // The list is rebuilt only when the relevant dimension differs from the one it was
                // built for. The default branch serves the horizontal axis; OffsetAngle zeroes
                // _compressingForNum to force a rebuild after an angle change.
                switch (_compressionAxis)
                {
                    case CompressionAxis.Vertical:
                        if (_compressingForNum != rawFrame.Width)
                            SetCompressionList(rawFrame.Width);
                        break;
                    default:
                        if (_compressingForNum != rawFrame.Height)
                            SetCompressionList(rawFrame.Height);
                        break;
                }
            }

            // ============
            // Init process loops
            // ============
            SetProcessLoopControls(rawFrame);

            // ============
            // Setup frames
            // ============
            frame.CopyFrameHeader(rawFrame);

            // ============
            // Handle Convolve
            // ============
            IFrameExtended fr = frame as IFrameExtended;

            bool doConvolve = _convolution != ConvolutionAlgorithm.None;
            if (doConvolve)
            {
                if (_spare == null
                    || _spare.Height != frame.Height
                    || _spare.Width != frame.Width)
                {
                    // _spare is reused across frames and reallocated only when its size no longer
                    // matches.
                    _spare = new Frame(rawFrame); //indicate to processprocs they can process to this frame
                }

                fr = _spare as IFrameExtended;
            }

            // ============
            // Process AutoX
            // ============
            if (_AutoXOn)
            {
                // AutoX replaces rawFrame with the frame it returns. The working size then comes
                // from frame's allocated size, overriding what SetProcessLoopControls set.
                rawFrame = DoProcessAutoX(rawFrame, frame, out ProcessingStatus status);
                frame.AutoX = status;
                _width = frame.AllocatedWidth; //set by process loop controls above, but then adjusted by autox
                _height = frame.AllocatedHeight;
            }

            // frame reports the full working size here; the removed rows or columns are subtracted
            // only after processing.
            frame.Width = _width;
            frame.Height = _height;

            // ============
            // Setup Processing
            // ============
            ProcessingAlgorithm which;
            // The CompressAxis and OffsetAngle setters take the same lock when storing their
            // fields, so those writes wait for a frame in progress.
            lock (this)
            {
                which = WhichProcess(rawFrame, frame); //examine for what we need to do

                try
                {
                    switch (which)
                    {
                        case ProcessingAlgorithm.None:

                            DoProcessNone(rawFrame, fr);

                            break;
                        case ProcessingAlgorithm.Other:

                            fr.Ultracaled = frame.Ultracaled; // was processing wrong sometimes without this
                            fr.GainCorrected = frame.GainCorrected;
                            fr.GammaCorrected = frame.GammaCorrected;
                            fr.ReferenceSubtracted = frame.ReferenceSubtracted;
                            
                            DoProcessOther(rawFrame, fr);

                            break;
                        case ProcessingAlgorithm.Ultracal:

                            DoProcessSubtract(rawFrame, fr, _frameBuffer.GetSpecialFrame("Ultracal"));

                            break;
                        case ProcessingAlgorithm.ReferenceSubtract:

                            DoProcessSubtract(rawFrame, fr, _frameBuffer.GetSpecialFrame("Reference"));

                            break;
                        case ProcessingAlgorithm.UltracalReferenceSubtract:

                            DoProcessUltracalReferenceSubtract(rawFrame, fr);

                            break;
                        case ProcessingAlgorithm.SummingAverage:

                            // The summing routine reads these statuses from fr, which is _spare
                            // when convolving, so they are copied over from frame.
                            fr.Ultracaled = frame.Ultracaled;
                            fr.GainCorrected = frame.GainCorrected;
                            fr.GammaCorrected = frame.GammaCorrected;
                            fr.ReferenceSubtracted = frame.ReferenceSubtracted;

                            // if false then we didn't get enough buffers yet, signature frame not present
                            if (!DoProcessSummingAverage(rawFrame, fr))
                                return false;
                            
                            break;
                    }
                }
                catch
                {
                    // Any exception in the chosen routine, index errors included, drops the frame
                    // and returns false; the steps below are skipped.
                    return false; 
                }

                // Bad pixels are repaired on the working frame before convolution, so repaired
                // values feed the kernel.
                if (frame.BadPixelCorrected != ProcessingStatus.NotOn)
                {
                    DoProcessBadPixels(fr);
                }



                // ============
                // Convolve
                // ============
                if (doConvolve)
                {
                    DoProcessConvolute(fr, frame);
                }

                // update the offset height and width values for the compressed data
                switch (_compressionAxis)
                {
                    // Width or height now reports the compressed size, matching the stride the
                    // data was packed with; with no offset angle the list is empty and nothing
                    // changes.
                    case CompressionAxis.Vertical:
                        frame.Width -= _removeForCompression.Count;
                        break;
                    default:
                        frame.Height -= _removeForCompression.Count;
                        break;
                }

                // Invert and Clip must occur last due to Invert & Subtract losing signs
                if (Invert || Clip)
                    DoProcessInvert_Clip(frame);

                // save original encoding
                frame.OriginalEncoding = _originalEncoding;

                // The post processor gets frame by ref and may replace it. The filter test below
                // groups as (FilterNoise && S32 && (convolution, summing/averaging or reference
                // subtraction)) || PostProcessor != null, so whenever a post processor is set its
                // output is filtered regardless of FilterNoise.
                if (PostProcessor != null)
                    PostProcessor.PostProcess(ref frame);

                //filter if needed
                if (FilterNoise &&
                    (frame.BitEncoding == DataEncoding.S32 && (doConvolve || 
                     which == ProcessingAlgorithm.SummingAverage || 
                     which == ProcessingAlgorithm.ReferenceSubtract)) ||
                    PostProcessor != null)
                    FilterIntroducedNoise(frame);
            }

            return true;
        }

        /// <summary>
        /// Number of black level subtracted, results in lsb set to zero and must be filtered out
        /// </summary>
        public static void FilterIntroducedNoise(IFrame frame)
        {
            // Clears the low 8 bits of every value: 0x12345 becomes 0x12300, and negative values
            // move further down, so -1 becomes -256.
            for (int i = 0; i < frame.Data.Length; i++)
                frame.Data[i] &= ~ 0xff; //~255
        }

        /// <summary>
        /// Builds the ascending list of indices to drop so that about dimension * cos(angle)
        /// remain, spreading removals evenly with an integer error term. For dimension 10 at 45
        /// degrees, round(7.07) = 7 are kept. The error starts at 3 and changes by -6 on a kept
        /// index and +12 on a removed one, running 3, -3, 9, 3, -3, 9, ..., so indices 1, 4 and 7
        /// are removed.
        /// </summary>
        private void SetCompressionList(int dimension)
        {
            _removeForCompression.Clear();
            // Records the dimension the list was built for, so Process rebuilds it only when that
            // changes.
            _compressingForNum = dimension;
            // Degrees to radians, pi / 180.
            double DEG2RAD = 0.01745329251994329509;
            double radAngle = DEG2RAD * _offsetAngle;
            double _xRes = Math.Cos(radAngle);
            _xRes *= dimension;

            int _xResI = (int)Math.Round(_xRes, 0);
            
            int xErrInc = _xResI - 1;
            int xErrDec = 1 - dimension;
            int xErrIncDec = 2*(xErrInc + xErrDec);
            int xErrDec2 = 2*xErrInc;

            int pathNodes = 0;
            int xErr = 2 * xErrInc + xErrDec;
            for (int i = 0; i < dimension; i++)
            {
                bool noCompression = (xErr >= 0);
                if (noCompression)
                {
                    pathNodes++;
                    xErr += xErrIncDec;
                }
                else
                    xErr += xErrDec2;

                if (!noCompression)
                    _removeForCompression.Add(i);
            }
        }

        /// <summary>
        /// Copies the raw frame into frame.Data while tracking the minimum, the maximum and the
        /// mean of the four 10 by 10 corner blocks. It then reruns SetProcessLoopControls for frame
        /// and hands all three values to the AutoX processor. The corner mean, which the processor
        /// may change through ref, becomes frame.SubtractionOffset, and the returned raw frame
        /// replaces the input for the rest of Process.
        /// </summary>
        unsafe private IRawFrame DoProcessAutoX(IRawFrame rawFrame, IFrame frame, out ProcessingStatus status)
        {
            int min = int.MaxValue;
            // max starts at 0, so a frame with only negative values reports a maximum of 0.
            int max = 0;
            long avgEdgePixels = 0;
            // w and h mark where the right and bottom 10-pixel strips begin: 640 wide gives w =
            // 630.
            int w = frame.AllocatedWidth - 10;
            int h = frame.AllocatedHeight - 10;
            byte* mData;
                IntPtr mDataPTR = (IntPtr)Shared.MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.FILE_MAP_READ);
                mData = (byte*)mDataPTR.ToPointer();

                fixed (int* ffd = frame.Data)
                {
                    byte* sp = mData;
                    
                    // Rows are read in sensor order, with no lens flip or compression in this
                    // copy.
                    for (int j = 0; j < _height; j++)
                    {
                        byte* thisSP = sp + _pdataincr * _width * j;
                        int* thisDP = ffd + _width * j;
                        for (int i = 0; i < _width; i++)
                        {
                            int temp = *(int*)thisSP;
                            int word = (temp & _mask) << _shift;
                            // A pixel counts only when it lies in a left or right strip and also
                            // in a top or bottom strip, that is in a corner: 4 * 100 = 400 pixels,
                            // matching the divisor below.
                            if ((i < 10 || i >= w) &&
                                (j < 10 || j >= h))
                            {
                                avgEdgePixels += word;
                            }

                            if (word < min)
                                min = word;
                            if (word > max)
                                max = word;

                            *thisDP++ = word;
                            thisSP += _pdataincr;
                        }
                    }
                }
                avgEdgePixels /= 400; //4 corners of 10 by 10 pixels = 400

                //  Auto X
                SetProcessLoopControls(frame);

                int avg = (int)avgEdgePixels;
            IRawFrame rframe = _autoXProcessor.ProcessFrame(frame, min, max, ref avg, out status);
            frame.SubtractionOffset = avg;
            return rframe;
        }

        /// <summary>
        /// Negates, then clips, per pixel: with both on, 5 becomes -5 and then 0, while -5 becomes
        /// 5. Covers the compressed size because Process shrinks Width or Height first.
        /// </summary>
        private void DoProcessInvert_Clip(IFrame frame)
        {
            for (uint i = 0; i < frame.Width * frame.Height; i++)
            {
                if (Invert)
                    frame.Data[i] = frame.Data[i] * -1;
                if (Clip && frame.Data[i] < 0)
                    frame.Data[i] = 0;
            }
        }

        #endregion Process

        #region Convolution methods
        /// <summary>
        /// Maps each convolution choice to its localized display name; a new table is built on
        /// every call.
        /// </summary>
        public Dictionary<ConvolutionAlgorithm, string> GetConvoltions()
        {
            Dictionary<ConvolutionAlgorithm, string> table = new Dictionary<ConvolutionAlgorithm, string>
            {
                { ConvolutionAlgorithm.None, Properties.Resources.convolutionAlgorithmNone },
                {ConvolutionAlgorithm.LPF1_3X3,Properties.Resources.convolutionAlgorithmLPF1_3X3 },
                {ConvolutionAlgorithm.LPF1_5X5, Properties.Resources.convolutionAlgorithmLPF1_5X5},
                {ConvolutionAlgorithm.LPF1_7X7,Properties.Resources.convolutionAlgorithmLPF1_7X7 },
                {ConvolutionAlgorithm.LPF2_3X3,Properties.Resources.convolutionAlgorithmLPF2_3X3 },
                { ConvolutionAlgorithm.LPF3_3X3,Properties.Resources.convolutionAlgorithmLPF3_3X3 }
            };

            return table;
        }
        #endregion Convolution methods

        #region Ultracal methods

        /// <summary>
        /// Ultracal activated
        /// </summary>
        public bool UltracalSubtractionOn 
        {
            get { return _ultracalSubtractOn; }
            // Notifies callbacks on every set, even when the value is unchanged; the new value
            // takes effect at the next WhichProcess.
            set 
            { 
                _ultracalSubtractOn = value;
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.UltracalChanged(this));
            }
        }

        /// <summary>
        /// Reference subtraction activated
        /// </summary>
        public bool ReferenceSubtractionOn
        {
            get { return _referenceSubtractOn; }
            set 
            { 
                _referenceSubtractOn = value;
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.ReferenceChanged(this));
            }
        }

        /// <summary>
        /// Gain correction activated
        /// </summary>
        public bool GainCorrectionOn
        {
            get { return _gainCorrectOn; }
            set
            {
                // Enabling copies the current gain data into a private array, so later changes to
                // the source list are not seen until the flag is set again. A missing interface
                // throws and leaves the flag unchanged, and null data keeps any earlier array.
                // Disabling only clears the flag and sends no notification.
                if (value)
                {
                    // 1 dimensional list of data
                    ISWGainCorrection corrected = _dataSourceTrunk.GetInterfaceX("GAIN_CORRECTION") as ISWGainCorrection;
                    if (corrected == null)
                        throw new InvalidOperationException("Unable to get the gain correction data");
                    IList<Single> floats = corrected.Data;
                    if (floats != null)
                    {
                        int c = floats.Count;
                        _gainCorrectionData = new Single[c];
                        for (int i = 0; i < c; i++)
                            _gainCorrectionData[i] = floats[i];
                    }
                }
                _gainCorrectOn = value;
            }
        }

        #endregion Ultracal methods

        #region Compress Methods
        public CompressionAxis CompressAxis
        {
            get
            {
                // saves the user from going in and out of noncompression mode
                if (_offsetAngle == 0)
                    return CompressionAxis.None;

                return _compressionAxis;
            }
            set
            {
                var oldValue = _compressionAxis;
                lock (this)
                {
                    _compressionAxis = value;
                }
                // Only a real change invalidates the summing buffer and notifies. The stored axis
                // survives an angle of 0, so it applies again once an angle is set.
                if (oldValue != _compressionAxis)
                {
                    _sumAvgWidth = 0;
                    lock (_callbackImp)
                        _callbackImp.CallAll(cb => cb.CompressionAxisChanged(this));
                }
            }
        }

        /// <summary>
        /// Reports the allowed angle range, 0 to 45 degrees in 0.1 steps, which the OffsetAngle
        /// setter enforces.
        /// </summary>
        public void OffSetAngleRange(out double min, out double max, out double increment)
        {
            min = 0;
            max = MAX;
            increment = 0.1;
        }

        const double MIN = 0; //deg
        const double MAX = 45; //deg
        public double OffsetAngle
        {
            get
            {
                return _offsetAngle;
            }
            set
            {
                var oldValue = _offsetAngle;
                // Rounded to one decimal, then clamped: 50.04 becomes 50.0 and then 45, and -3
                // becomes 0.
                value = Math.Round(value, 1);
                value = Math.Max(value, MIN);
                value = Math.Min(value, MAX);
                lock(this)
                {
                    _offsetAngle = value;
                }
                // Angle 0 means no compression, so the removal list is emptied at once and Process
                // shrinks nothing.
                if (_offsetAngle == 0)
                {
                    _removeForCompression.Clear();
                    _compressingForNum = 0;
                }
                
                if (oldValue == _offsetAngle)
                    return;
                // A changed angle forces Process to rebuild the removal list and restarts summing.
                _compressingForNum = 0;
                _sumAvgWidth = 0;
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.OffsetAngleChanged(this));

            }
        }
        #endregion Compress Methods

        #region Sum & Average Methods
        /// <summary>
        /// Summing selection, value from 1 - 256
        /// </summary>
        public ushort FrameSummingCount 
        {
            get { return _frameSummingCount; }
            set
            {
                // Values outside 1..256 are ignored, but callbacks are still notified. _loopCount
                // is the product of both counts: summing 2 with averaging 4 collects 8 frames per
                // output.
                if (value >= 1 && value <= 256)
                {
                    _frameSummingCount = value;
                    _loopCount = _frameAverageCount * _frameSummingCount;
                    _sumAvgFrameCount = 0;
                }
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.SummingChanged(this));
            }
        }

        /// <summary>
        /// Averaging selection, value from 1 - 256
        /// </summary>
        public ushort FrameAverageCount 
        {
            get { return _frameAverageCount; }
            set
            {
                if (value >= 1 && value <= 256)
                {
                    // Same rule as summing: an accepted value recomputes _loopCount and restarts
                    // the cycle.
                    _frameAverageCount = value;
                    _loopCount = _frameAverageCount * _frameSummingCount;
                    _sumAvgFrameCount = 0;
                }
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.AveragingChanged(this));
            }
        }
        #endregion Sum & Average Methods

        #region Bad Pixel Methods

        /// <summary>
        /// Bad Pixel Correction activated
        /// </summary>
        public bool BadPixelCorrection
        {
            get { return _badPixelCorrection; }
            set
            {
                // Enabling reloads the list from the bad pixel correction interface. The flag is
                // cleared first, so when that interface is missing the setter returns with
                // correction off.
                if (value == true)
                {
                    _badPixelCorrection = false;
                    ISWBadPixelCorrection corrected = _dataSourceTrunk.GetInterfaceX("BAD_PIXEL_CORRECTION") as ISWBadPixelCorrection;
                    if (corrected == null)
                        return;
                    
                    _badPixelList = corrected.PixelList;
                    _processBadPixelList = null;
                }
                else
                {
                    // MarkBadPixels is cleared while _badPixelCorrection still holds its old
                    // value, because that setter ignores changes once correction is off.
                    MarkBadPixels = false;
                }

                _badPixelCorrection = value;
            }
        }

        /// <summary>
        /// Returns a list of new Pixel objects, so the coordinate shifts in DoProcessBadPixels
        /// never touch the source list. With invert the row is mirrored: height 480 turns y = 0
        /// into 479.
        /// </summary>
        private IList<IPixel> CopyBadPixelList(IList<IPixel> bpl, bool invert, int height)
        {
            return (from p in bpl select invert ? new Pixel(p.X, height - 1 - p.Y) : new Pixel(p.X, p.Y)).Cast<IPixel>().ToList();
        }

        #endregion Bad Pixels Methods

        #region Miss Marking / Highlight Bad Pixels Methods

        /// <summary>
        /// Mark Bad Pixel Correction activated
        /// </summary>
        public bool MarkBadPixels
        {
            get { return _markBadPixels; }
            set
            {
                // Ignored when unchanged or when correction is off, so marking can be turned on
                // only after BadPixelCorrection; this setter notifies without locking
                // _callbackImp.
                if (value == MarkBadPixels)
                    return;
                if (BadPixelCorrection == false)
                    return;

                _markBadPixels = value;
                _callbackImp.CallAll(cb => cb.BadPixelMarkingChanged(this));
            }
        }

        public const int MARKED_PIXEL_VALUE = 1400000000; //changed to fit in a 32bit signed int
        #endregion Miss Marking of Bad Pixels Methods

        #region Convolution Methods
        public ConvolutionAlgorithm Convolution
        {
            get { return _convolution; }
            set
            {
                // Takes effect on the next Process call; a value without a kernel in
                // DoProcessConvolute falls back to a plain copy.
                _convolution = value;
                lock (_callbackImp)
                    _callbackImp.CallAll(cb => cb.ConvolutionChanged(this));
            }
        }
        #endregion Convolution Methods

        #region Invert & Clip Methods
        /// <summary>
        /// Both flags are read in Process after compression; see DoProcessInvert_Clip.
        /// </summary>
        public bool Invert { get; set; }
        public bool Clip { get; set; }
        #endregion Invert & Clip Specials Methods
        /// <summary>
        /// When set, receives the finished frame by ref and may replace it; its output is then
        /// noise-filtered.
        /// </summary>
        public IPostProcessor PostProcessor { get; set; }

        #region IPersistent
        /// <summary>
        /// Captures the user settings as named entries; the ultracal, reference and gain toggles
        /// and MarkBadPixels are not included.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();

            state.Add("SUMMING_COUNT", _frameSummingCount);

            state.Add("AVERAGING_COUNT", _frameAverageCount);

            state.Add("BAD_PIXEL_CORRECT", _badPixelCorrection);

            state.Add("CONVOLUTION", _convolution);

            state.Add("INVERT", Invert);

            state.Add("CLIPPING", Clip);
            state.Add("OFFSET_ANGLE", _offsetAngle);
            state.Add("OFFSET_AXIS", _compressionAxis);

            return state;
        }

        /// <summary>
        /// Restores through the public properties, so ranges are enforced and callbacks fire;
        /// missing keys keep their current values. Averaging is set before summing, and the angle
        /// before the axis.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (null != nodes)
            {
                if (nodes.ContainsKey("AVERAGING_COUNT"))
                    FrameAverageCount = (ushort)nodes["AVERAGING_COUNT"];
                if (nodes.ContainsKey("CLIPPING"))
                    Clip = (bool)nodes["CLIPPING"];
                if (nodes.ContainsKey("CONVOLUTION"))
                    Convolution = (ConvolutionAlgorithm)nodes["CONVOLUTION"];
                if (nodes.ContainsKey("INVERT"))
                    Invert = (bool)nodes["INVERT"];
                if (nodes.ContainsKey("BAD_PIXEL_CORRECT"))
                    BadPixelCorrection = (bool)nodes["BAD_PIXEL_CORRECT"];
                if (nodes.ContainsKey("SUMMING_COUNT"))
                    FrameSummingCount = (ushort)nodes["SUMMING_COUNT"];
                if (nodes.ContainsKey("OFFSET_ANGLE"))
                    OffsetAngle = (double)(nodes["OFFSET_ANGLE"]);
                if (nodes.ContainsKey("OFFSET_AXIS"))
                    CompressAxis = (CompressionAxis)(nodes["OFFSET_AXIS"]);
            }
        }
        #endregion IPersistent

        #region IProcessorChange
        /// <summary>
        /// Callbacks are stored as IProcessorChange; registration and most notifications lock
        /// _callbackImp.
        /// </summary>
        public bool AddCallback(TreePattern.Interfaces.IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.AddCallback(callback as IProcessorChange);
            }
        }

        public bool RemoveCallback(TreePattern.Interfaces.IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IProcessorChange);
            }
        }

        /// <summary>
        /// Pushes the current value of each listed setting to one callback so a new listener can
        /// sync at once; listeners that are not IProcessorChange are ignored.
        /// </summary>
        public void EventRefresh(TreePattern.Interfaces.IServerChange callback)
        {
            IProcessorChange cb = callback as IProcessorChange;
            if (cb == null)
                return;

            cb.SummingChanged(this);
            cb.AveragingChanged(this);
            cb.ConvolutionChanged(this);
            cb.ReferenceChanged(this);
            cb.UltracalChanged(this);
            cb.OffsetAngleChanged(this);
            cb.CompressionAxisChanged(this);
        }
        #endregion IProcessorChange

        #endregion IProcessor

        #endregion interfaces

        #region fields
        protected TreePattern.Interfaces.ICoreLogicTrunk _dataSourceTrunk;
        protected TreePattern.Interfaces.ICoreLogicTrunk _rawDataSourceTrunk;
        protected IFrameBuffer _frameBuffer;
        protected Fenreria.Interfaces.RawDataSource.Config.IAutoX _autoXProcessor;
        /// <summary>
        /// Raw encoding as it was before any S32 relabelling; Process sets it every frame and
        /// copies it to frame.OriginalEncoding.
        /// </summary>
        protected DataEncoding _originalEncoding = DataEncoding.S32;

        #region loops variable fields
        /// <summary>
        /// Loop controls written by SetProcessLoopControls and read by every DoProcess routine;
        /// they describe the last frame prepared, so a routine must run after it within the same
        /// Process call.
        /// </summary>
        protected int _width, _height, _mask, _shift, _shiftgc, _pdataincr;
        protected long _maxValue, _minValue;
        protected long _gcRound;
        protected long _saturationLimit;
        #endregion loops variable fields

        #region fields processors
        /// <summary>
        /// Gamma lookup indexed by the magnitude shifted right 12, filled by CalculateGammas.
        /// </summary>
        protected long[] _gammas = new long[1024 * 1024];
        /// <summary>
        /// Full-size summing accumulator held as long: 256 frames near 2^31 total about 2^39.
        /// </summary>
        protected long[] _tempData;

        protected int _sumAvgWidth = 0, _sumAvgHeight = 0;
        /// <summary>
        /// Position in the current summing cycle; 0 means the next frame starts a new cycle.
        /// </summary>
        protected int _sumAvgFrameCount = 0;
        /// <summary>
        /// Frames needed per summed or averaged output: averaging count times summing count.
        /// </summary>
        protected int _loopCount = 0;
        #endregion fields processors

        #region fields processing controls/formulas
        #region Ultracal, Ref
        protected bool _ultracalSubtractOn;
        protected bool _referenceSubtractOn;
        #endregion Ultracal, Ref

        #region lens flips
        /// <summary>
        /// True reads rows top to bottom. False flips the image vertically in every routine, the
        /// gain lookup and the bad pixel coordinates.
        /// </summary>
        protected Boolean _lens = true;
        #endregion lens flips

        #region GC
        protected Boolean _gainCorrectOn;
        #endregion GC

        #region gamma
        /// <summary>
        /// Gamma and maximum the table was last built for; both start at zero, so the first
        /// DoProcessOther call with a nonzero gamma builds it.
        /// </summary>
        protected double _oldGamma;
        protected long _oldMax;
        #endregion gamma

        #region Callback
        protected ServerChangeCollection<IProcessorChange> _callbackImp;
        #endregion Callback

        #region autoX
        protected Boolean _AutoXOn;
        #endregion autoX

        #endregion fields processing controls

        #region offset angle fields
        protected double _offsetAngle = 0;
        protected CompressionAxis _compressionAxis;
        /// <summary>
        /// Dimension the removal list was built for; 0 forces a rebuild on the next Process.
        /// </summary>
        protected int _compressingForNum = 0;
        /// <summary>
        /// Cursor into _removeForCompression, shared by all routines across rows and frames.
        /// </summary>
        protected int _compressionMapIndex;
        #endregion offset angle fields

        #region Gain Correction
        protected Single[] _gainCorrectionData;
        #endregion Gain Correction

        #region Sum & Average Fields
        protected UInt16 _frameSummingCount = 1;
        /// <summary>
        /// Non 1 value is dependant upon frameAverageCount being of value 1
        /// </summary>
        protected UInt16 _frameAverageCount = 1;
        #endregion Sum & Average Fields

        #region Bad Pixel Corrections
        protected IList<IPixel> _badPixelList;
        /// <summary>
        /// Raised by frame format changes and consumed by DoProcessBadPixels.
        /// </summary>
        protected Boolean _reloadBadPixelList = false;
        protected Boolean _badPixelCorrection;
        protected Boolean _markBadPixels;
        #endregion Bad Pixel Corrections

        protected ConvolutionAlgorithm _convolution = ConvolutionAlgorithm.None;
        /// <summary>
        /// Intermediate frame the routines write into when convolution is on.
        /// </summary>
        protected IFrame _spare = null;

        #endregion fields

        /// <summary>
        /// Bad pixels in frame coordinates, compressed and lens-adjusted. Null means rebuild on the
        /// next DoProcessBadPixels.
        /// </summary>
        private IList<IPixel> _processBadPixelList;
        /// <summary>
        /// Lens value the cached list was built for.
        /// </summary>
        private bool _processBadPixelLens;
        private int _removeForCompressionCount;

        /// <summary>
        /// True means the reference has the full raw size, so its removed rows and columns are
        /// stepped past; false means it is stored already compressed. WhichProcess sets it for each
        /// frame.
        /// </summary>
        protected bool _skipRefData = true;

        /// <summary>
        /// Ascending row or column indices dropped by offset-angle compression; empty while the
        /// angle is 0.
        /// </summary>
        protected List<int> _removeForCompression = new List<int>();

        /// <summary>
        /// Enables low-bit clearing for S32 results of convolution, summing/averaging or reference
        /// subtraction.
        /// </summary>
        public bool FilterNoise = true;
    }
    #endregion class Processor
}
