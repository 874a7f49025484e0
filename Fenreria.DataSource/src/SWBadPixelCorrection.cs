/*
 * Keeps a software list of bad pixels for a raw data source and switches a processor's software
 * bad-pixel correction on and off, saving and restoring the camera's hardware correction setting
 * as it does. Pixels can be edited one at a time or as a whole row or column of the current frame.
 * The constructor finds its collaborators in the trunk by string keys and subscribes to trigger,
 * data-source and hardware on/off events. Frame-format and trigger changes reload the list from
 * the hardware correction. Every list change raises DataChanged on the registered callbacks,
 * PersistPixelList pushes the list to hardware, and Read/Write store it as "x,y" text lines.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using IRawDataSource = Fenreria.Interfaces.RawDataSource.IRawDataSource;
using IBadPixelCorrection = Fenreria.Interfaces.RawDataSource.IBadPixelCorrection;
using ISWBC = Fenreria.Interfaces.DataSource.ISWBadPixelCorrection;
using ISWBPCC = Fenreria.Interfaces.DataSource.ISWCorrectionChange;
using SWBadPixelCorrectionMode = Fenreria.Interfaces.DataSource.SWBadPixelCorrectionMode;
using IProcessor = Fenreria.Interfaces.DataSource.IProcessor;
using ISC = Fenreria.TreePattern.Interfaces.ISupportServerChange;
using Fenreria.Shared;

namespace Fenreria.DataSource
{
    public class SWBadPixelCorrection : ISWBC, ISupportServerChange
    {
        /// <summary>
        /// PROCESSOR is required. When RAW_DATA_SOURCE_TRUNK is absent, no events are subscribed at
        /// all. When it is present, TRIGGER and SOURCE_SELECT_CONNECT are required, and
        /// BAD_PIXEL_CORRECTION is optional.
        /// </summary>
        public SWBadPixelCorrection(ICoreLogicTrunk dataSourceTrunk)
        {
            if (dataSourceTrunk == null)
            {
                throw new ArgumentNullException("dataSourceTrunk");
            }

            _dataSourceTrunk = dataSourceTrunk;
            _callbacks = new ServerChangeCollection<ISWBPCC>();
            _processor = (IProcessor)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("PROCESSOR");
            if (_processor == null)
            {
                throw new InvalidOperationException("SWBadPixelCorrection was unable to find the processor in the trunk");
            }

            var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            if (rdsTrunk != null)
            {
                var ts = (ISupportServerChange)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("TRIGGER");
                if (ts == null)
                {
                    throw new InvalidOperationException("SWBadPixelCorrection unable to find Trigger in RawDataSourceTrunk");
                }

                var tr = new TriggerRouter("SWBadPixelCorrection");
                tr.TriggerTypeChange += TriggerTypeChange;
                if (!ts.AddCallback(tr))
                {
                    throw new InvalidOperationException("SWBadPixelCorrection unable to register for Trigger change events");
                }

                var dscr = new DataSourceChangeRouter();
                dscr.DSChanged += DataSourceChanged;
                var sscc = (ISupportServerChange)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("SOURCE_SELECT_CONNECT") ?? throw new InvalidOperationException("Processor unable to register for Data Source Change events");
                if (!sscc.AddCallback(dscr))
                {
                    throw new InvalidOperationException("Processor failed to register for Data Source Change events");
                }

                // The router is refreshed right after it is registered, so it can receive the
                // present data-source state without waiting for a later change.
                sscc.EventRefresh(dscr);

                var bpc = (ISupportServerChange)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("BAD_PIXEL_CORRECTION");
                if (bpc != null)
                {
                    var router = new BadPixelCorrectionRouter("SWBadPixelCorrection");
                    router.OnOffChange += OnOffChange;
                    if (!bpc.AddCallback(router))
                    {
                        throw new InvalidOperationException("SWBadPixelCorrection unable to register for BadPixelCorrection on of change events");
                    }
                }
            }

        }

        /// <summary>
        /// Write-only; list edits, reloads and persists all pass through here, so setting it is
        /// what notifies callbacks with DataChanged.
        /// </summary>
        private bool Current
        {
            set
            {
                if (SWBadPixCorrect)
                {
                    _processor.BadPixelCorrection = true;
                }

                _isCurrent = value;
                _callbacks.CallAll(cb => cb.DataChanged(this));
            }
        }

        /// <summary>
        /// In ColumnMode p.Y is ignored and (p.X, y) is added for every y in [0, Height); RowMode
        /// does the same along the row. For example, in ColumnMode with height 4, p = (7,2) and
        /// (7,1) already listed, the pixels (7,0), (7,2) and (7,3) are added. Duplicates are
        /// skipped through Contains, so this relies on Pixel equality.
        /// </summary>
        public void Add(IPixel p)
        {
            var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            var ds = (IRawDataSource)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("RAW_DATA_SOURCE");
            if (ds == null)
            {
                throw new InvalidOperationException("Unable to find RawDataSource in RDSTrunk");
            }

            var listChanged = false;
            switch (_correctionMode)
            {
                case SWBadPixelCorrectionMode.ColumnMode:
                    {
                        var height = ds.CurrentFrameFormat.Height;
                        for (var y = 0; y < height; ++y)
                        {
                            if (!_badPixels.Contains(new Pixel(p.X, y)))
                            {
                                _badPixels.Add(new Pixel(p.X, y));
                                listChanged = true;
                            }
                        }

                        break;
                    }

                case SWBadPixelCorrectionMode.RowMode:
                    {
                        var width = ds.CurrentFrameFormat.Width;
                        for (var x = 0; x < width; ++x)
                        {
                            if (!_badPixels.Contains(new Pixel(x, p.Y)))
                            {
                                _badPixels.Add(new Pixel(x, p.Y));
                                listChanged = true;
                            }
                        }

                        break;
                    }

                default:
                    if (_badPixels.Contains(p))
                    {
                        return;
                    }

                    _badPixels.Add(p);
                    listChanged = true;
                    break;
            }

            // Callbacks are told only when at least one pixel was really added, so repeated clicks
            // on listed pixels cause no notification.
            if (listChanged)
            {
                Current = false;
            }
        }

        /// <summary>
        /// Mirrors Add: |= keeps listChanged true once any removal succeeds. For example, in
        /// RowMode with width 3 and p = (5,1), this removes (0,1), (1,1) and (2,1), and ignores
        /// p.X.
        /// </summary>
        public void Remove(IPixel p)
        {
            var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            var ds = (IRawDataSource)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("RAW_DATA_SOURCE") ?? throw new InvalidOperationException("Unable to find RawDataSource in RDSTrunk");

            var listChanged = false;
            switch (_correctionMode)
            {
                case SWBadPixelCorrectionMode.ColumnMode:
                    {
                        var height = ds.CurrentFrameFormat.Height;
                        for (var y = 0; y < height; ++y)
                        {
                            listChanged |= _badPixels.Remove(new Pixel(p.X, y));
                        }

                        break;
                    }

                case SWBadPixelCorrectionMode.RowMode:
                    {
                        var width = ds.CurrentFrameFormat.Width;
                        for (var x = 0; x < width; ++x)
                        {
                            listChanged |= _badPixels.Remove(new Pixel(x, p.Y));
                        }

                        break;
                    }

                default:
                    listChanged = _badPixels.Remove(p);
                    break;
            }

            if (listChanged)
            {
                Current = false;
            }
        }

        /// <summary>
        /// An empty list returns at once without notifying.
        /// </summary>
        public void ClearList()
        {
            if (_badPixels.Count == 0)
            {
                return;
            }

            // Software correction must be switched off before the clear, because the
            // SWBadPixCorrect setter does nothing on an empty list. Clearing first would leave the
            // processor correcting and the hardware setting unrestored.
            SWBadPixCorrect = false;
            _badPixels.Clear();
            Current = false;
        }

        /// <summary>
        /// The assigned value is ignored: any assignment reloads the list from the hardware
        /// correction and marks it current. The list is cleared first, so it stays empty when the
        /// hardware correction cannot be found.
        /// </summary>
        public bool IsCurrent
        {
            set
            {

                _badPixels.Clear();
                var rds = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
                // The null-conditional lets a missing raw data source trunk yield null here
                // instead of throwing.
                var hwBadPixelCorr = (IBadPixelCorrection)((ISupportGetInterfaceX)rds)?.GetInterfaceX("BAD_PIXEL_CORRECTION");
                if (hwBadPixelCorr != null)
                {
                    _badPixels = hwBadPixelCorr.PixelList;
                }

                Current = true;
            }
            get => _isCurrent;
        }

        /// <summary>
        /// Hands the software list to the hardware correction, then marks it current.
        /// HwBadPixelCorrection throws InvalidOperationException when either lookup fails.
        /// </summary>
        public void PersistPixelList()
        {
            HwBadPixelCorrection.PixelList = _badPixels;
            Current = true;
        }

        public IList<IPixel> PixelList => _badPixels;

        /// <summary>
        /// A missing file returns with the list untouched. Otherwise the list is replaced line by
        /// line: fields after the second are ignored, a line without a comma throws
        /// IndexOutOfRangeException, and non-numeric or empty text throws FormatException, after
        /// earlier lines were already added.
        /// </summary>
        public void Read(string fileName)
        {
            var file = new FileInfo(fileName);
            if (!file.Exists)
            {
                return;
            }

            _badPixels.Clear();
            var separator = new[] { ',' };
            var streamReader = new StreamReader(fileName);
            while (!streamReader.EndOfStream)
            {
                var items = streamReader.ReadLine().Split(separator);
                _badPixels.Add(new Pixel(int.Parse(items[0]), int.Parse(items[1])));
            }

            streamReader.Close();
            Current = false;
        }

        /// <summary>
        /// Overwrites the file in the same "x,y" format that Read parses. Each entry is cast to
        /// Pixel, so an IPixel of another type throws InvalidCastException.
        /// </summary>
        public void Write(string fileName)
        {
            var streamWriter = new StreamWriter(fileName, false);
            foreach (Pixel pixel in _badPixels)
            {
                streamWriter.WriteLine(pixel.X + "," + pixel.Y);
            }

            streamWriter.Flush();
            streamWriter.Close();
        }

        /// <summary>
        /// The getter reflects the processor directly. The setter does nothing when the value is
        /// unchanged or the list is empty, so correction can be neither enabled nor disabled with
        /// no pixels listed.
        /// </summary>
        public bool SWBadPixCorrect
        {
            get => _processor.BadPixelCorrection;
            set
            {
                if (_processor.BadPixelCorrection == value)
                {
                    return;
                }

                if (_badPixels.Count == 0)
                {
                    return;
                }

                _processor.BadPixelCorrection = value;
                // Enabling saves the hardware correction state and turns the hardware off, so both
                // do not correct at once; disabling restores that saved state.
                if (value)
                {
                    _cameraBadPixCorrection = HwBadPixelCorrection.CorrectionEnabled;
                    HwBadPixelCorrection.SetBadPixelCorrection(false);
                }
                else
                {
                    HwBadPixelCorrection.SetBadPixelCorrection(_cameraBadPixCorrection);
                }

                _callbacks.CallAll(cb => cb.SWCorrectionChanged(this));
            }
        }

        /// <summary>
        /// When the hardware reports no row/column support, any value is stored as PixelMode. For
        /// example, setting ColumnMode while already in PixelMode then leaves the mode unchanged
        /// and raises no SWModeChanged.
        /// </summary>
        public SWBadPixelCorrectionMode BadPixelCorrectionMode
        {
            get => _correctionMode;
            set
            {
                var correctionMode = _correctionMode;
                _correctionMode = HwBadPixelCorrection.SupportsRowColumnBadPixCorrection ? value : SWBadPixelCorrectionMode.PixelMode;
                if (correctionMode != _correctionMode)
                {
                    _callbacks.CallAll(cb => cb.SWModeChanged(this));
                }
            }
        }

        /// <summary>
        /// Looked up again on each access. It throws InvalidOperationException when either the raw
        /// data source trunk or its bad-pixel correction is missing.
        /// </summary>
        private IBadPixelCorrection HwBadPixelCorrection
        {
            get
            {
                var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
                var badPixCorr = rdsTrunk == null ? throw new InvalidOperationException("SWBadPixelCorrection unable to get raw data source trunk in the trunk") : (IBadPixelCorrection)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("BAD_PIXEL_CORRECTION");
                return badPixCorr ?? throw new InvalidOperationException("Unable to find the bad pixel correction in raw data source trunk");
            }
        }

        /// <summary>
        /// A callback that is not an ISWBPCC is passed to the collection as null.
        /// </summary>
        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ISWBPCC);

        /// <summary>
        /// Sends a newly interested callback the full state in a fixed order: data, correction
        /// on/off, then mode. Other callback types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (!(callback is ISWBPCC swbpcc))
            {
                return;
            }

            swbpcc.DataChanged(this);
            swbpcc.SWCorrectionChanged(this);
            swbpcc.SWModeChanged(this);
        }

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ISWBPCC);

        /// <summary>
        /// Each data-source change registers a new router for frame-format changes on the raw data
        /// source trunk; the result of AddCallback is not checked.
        /// </summary>
        private void DataSourceChanged(object sender)
        {
            var rv = new RawDataSourceRouter("Processor");
            rv.FrameFormatChange += FrameFormatChanged;
            var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
            if (rdsTrunk != null)
            {
                ((ISupportServerChange)rdsTrunk).AddCallback(rv);
            }
        }

        /// <summary>
        /// A new frame format reloads the list through the IsCurrent setter, whatever value is
        /// assigned.
        /// </summary>
        private void FrameFormatChanged(object sender)
        {
            IsCurrent = false;
        }

        /// <summary>
        /// A trigger type change reloads the list in the same way as a frame-format change.
        /// </summary>
        private void TriggerTypeChange(object sender)
        {
            IsCurrent = false;
        }

        /// <summary>
        /// The sender must be an IBadPixelCorrection, otherwise this throws ArgumentException.
        /// Nothing changes unless hardware correction is now on while software correction is also
        /// on.
        /// </summary>
        private void OnOffChange(object sender)
        {
            if (!(sender is IBadPixelCorrection badPixCorr))
            {
                throw new ArgumentException("Expecting an IBadPixelCorrection here");
            }

            if (!badPixCorr.CorrectionEnabled || !SWBadPixCorrect)
            {
                return;
            }

            // Turning software correction off directly, not through SWBadPixCorrect, leaves the
            // hardware and the saved _cameraBadPixCorrection untouched.
            _processor.BadPixelCorrection = false;
            _callbacks.CallAll(cb => cb.SWCorrectionChanged(this));
        }

        /// <summary>
        /// While editing, the raw data source's lens is disabled. Entering editing also forces
        /// PixelMode and reloads the list from hardware; leaving only re-enables the lens. Without
        /// a raw data source trunk, only the flag changes.
        /// </summary>
        public bool Editing
        {
            get => _editing;
            set
            {
                var rdsTrunk = (ICoreLogicTrunk)((ISupportGetInterfaceX)_dataSourceTrunk).GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
                if (rdsTrunk != null)
                {
                    var rds = (IRawDataSource)((ISupportGetInterfaceX)rdsTrunk).GetInterfaceX("RAW_DATA_SOURCE");
                    if (rds != null)
                    {
                        rds.LensEnabled = !value;
                    }

                    if (value)
                    {
                        BadPixelCorrectionMode = SWBadPixelCorrectionMode.PixelMode;
                        IsCurrent = true;
                    }
                }

                _editing = value;
            }
        }

        private readonly ICoreLogicTrunk _dataSourceTrunk;
        private readonly IProcessor _processor;
        private readonly ServerChangeCollection<ISWBPCC> _callbacks;
        /// <summary>
        /// Hardware correction state saved when software correction is enabled, and restored when
        /// it is disabled.
        /// </summary>
        private bool _cameraBadPixCorrection;
        private bool _isCurrent;
        private bool _editing;
        private SWBadPixelCorrectionMode _correctionMode;
        /// <summary>
        /// May be replaced by the hardware correction's own PixelList when the IsCurrent setter
        /// runs.
        /// </summary>
        private IList<IPixel> _badPixels = new List<IPixel>();
    }
}
