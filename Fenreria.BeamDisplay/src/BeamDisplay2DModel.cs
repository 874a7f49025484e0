/*
 * Turns raw integer frames into a palette-colored WPF bitmap, and exports either that bitmap or a
 * rendered layout grid as a System.Drawing image. The constructor registers the model with a frame
 * computer manager. New frames arrive through ReceiveFrame, and ComputeFrame requests rendering;
 * these, GetImage and every palette or scale change all lead to ConstructImage, which rebuilds
 * _image under _imageLock. Each new frame clears _imageUpToDate and _imageExported, so the next
 * build and the next export run again, while palette and scale changes force a rebuild. Callbacks
 * are split into two lists: 2D-change listeners hear palette, profile and image changes, and
 * export listeners are asked to supply the grid that ExportImage renders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Size = System.Windows.Size;

namespace Fenreria.BeamDisplay
{
    public sealed class BeamDisplay2DModel : IBeamDisplay2D, IBeamDisplayExport, IDisposable
    {
        private const int MAX_VALUE = 2139095040;
        /// <summary>
        /// Listeners for palette, profile-visibility and image changes; AddCallback puts here any
        /// callback that implements IBeamDisplay2DChange.
        /// </summary>
        private readonly ServerChangeCollection<IBeamDisplay2DChange> _beamDisplay2DChangeCallbacks = new ServerChangeCollection<IBeamDisplay2DChange>();
        /// <summary>
        /// Listeners asked for an export layout through Get2DExportImage; AddCallback sends every
        /// other callback here.
        /// </summary>
        private readonly ServerChangeCollection<IBeamDisplayExportChange> _beamDisplayExportChangeCallbacks = new ServerChangeCollection<IBeamDisplayExportChange>();
        /// <summary>
        /// Format for the next export; while it is null, GetNewBitmapEncoder falls back to JPEG.
        /// </summary>
        private ImageFormat _currentFormatType;
        /// <summary>
        /// Latest frame; written under _imageLock in ReceiveFrame and read by ConstructImage,
        /// PaletteValues and GetPixelValue.
        /// </summary>
        private IFrame _currentFrame;
        private readonly DispatcherTaskScheduler _dispatcherScheduler = new DispatcherTaskScheduler(1);
        
        private readonly IManageFrameComputers _frameComputerManager;
        private BitmapSource _image;
        /// <summary>
        /// Set once ExportImage gets past its layout wait, cleared by each new frame.
        /// </summary>
        private bool _imageExported = false;
        /// <summary>
        /// Single-entry lock that keeps the frame swap in ReceiveFrame from interleaving with an
        /// image rebuild in ConstructImage.
        /// </summary>
        private readonly SemaphoreSlim _imageLock = new SemaphoreSlim(1, 1);

        // Tracks if the image is up to date with the current frame
        private bool _imageUpToDate = false;
        private Grid _layoutRoot;
        /// <summary>
        /// Signalled by the LayoutRoot setter and never reset here, so once a grid has been
        /// supplied every later ExportImage wait returns at once.
        /// </summary>
        private readonly ManualResetEvent _layoutSetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Palette window in the 0..100 range; the property setters keep the maximum at least
        /// 100/16 = 6.25 above the minimum.
        /// </summary>
        private double _maxPaletteScale = 100.0;
        private double _minPaletteScale = 0.0;
        private Color[] _palette;
        private readonly PanZoom2D _panZoom2D;
        /// <summary>
        /// Empty and readonly, so HandleCreateImage allocates a fresh width * height buffer for
        /// each non-empty frame.
        /// </summary>
        private readonly int[] _pixels = new int[0];
        /// <summary>
        /// Format of the last export; a change of format lets ExportImage export the same frame
        /// again.
        /// </summary>
        private ImageFormat _previousFormatType;
        private bool _showDisplayProfiles;
        private bool _showReferenceProfiles;

        /// <summary>
        /// Finds the frame computer manager through two lookups: first the data source trunk from
        /// the given trunk, then the manager from that trunk. If either lookup yields null, the
        /// model is not registered. The single PanZoom2D instance is published under both the PAN2D
        /// and ZOOM2D keys.
        /// </summary>
        public BeamDisplay2DModel(ICoreLogicTrunk beamDisplayTrunk)
        {
            var x = Guid.NewGuid();
            UniqueKey = x.ToString();
            var frameComputerManager = (beamDisplayTrunk as ISupportGetInterfaceX)?.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            _frameComputerManager = (frameComputerManager as ISupportGetInterfaceX)?.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
            // Dispose removes this registration.
            _frameComputerManager?.AddFrameComputer(this);
            // The Palette getter and PaletteValues read _palette without a null check, so it is
            // filled before any other member can run.
            SetFarBeamColors45();
            _panZoom2D = new PanZoom2D(beamDisplayTrunk);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.PAN2D.ToString(), _panZoom2D);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.ZOOM2D.ToString(), _panZoom2D);
        }

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.DISPLAY;

        /// <summary>
        /// Holds _imageLock while swapping the frame, so it cannot change partway through
        /// ConstructImage. Clearing both flags makes the next ComputeFrame rebuild and the next
        /// ExportImage run again; no image is built here.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            var disposable = _imageLock.WaitAsDisposable();
            using (disposable)
            {
                _currentFrame = frame;
                _imageUpToDate = false;
                _imageExported = false;
            }
        }

        public void ComputeFrame()
        {
            // Passes true, so a frame already rendered (for example by an earlier GetImage call)
            // is not rebuilt.
            UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(true));
        }

        public Color[] Palette
        {
            get
            {
                // Returns a copy so callers cannot change the stored colors; the setter, by
                // contrast, keeps the array it is given.
                var palette = new Color[_palette.GetLength(0)];
                _palette.CopyTo(palette, 0);
                return palette;
            }
            set
            {
                _palette = value;
                // Passes false because the frame is unchanged but its colors are not, so the
                // up-to-date shortcut must be bypassed.
                UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(false));
                _beamDisplay2DChangeCallbacks.CallAll(cb => cb.PaletteChanged(this));
            }
        }

        public double MaxPaletteScale
        {
            get => _maxPaletteScale;
            set
            {
                // Clamps to [min + 6.25, 100]: with min 20, a request of 22 becomes 26.25 and a
                // request of 150 becomes 100. The float literals are widened to double.
                _maxPaletteScale = Math.Min(100.0F, Math.Max(_minPaletteScale + 100.0F / 16, value));
                UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(false));
                _beamDisplay2DChangeCallbacks.CallAll(cb => cb.PaletteChanged(this));

            }
        }

        public double MinPaletteScale
        {
            get => _minPaletteScale;
            set
            {
                // Clamps to [0, max - 6.25]: with max 50, a request of 48 becomes 43.75 and a
                // request of -5 becomes 0.
                _minPaletteScale = Math.Max(0.0F, Math.Min(_maxPaletteScale - 100.0F / 16, value));
                UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(false));
                _beamDisplay2DChangeCallbacks.CallAll(cb => cb.PaletteChanged(this));
            }
        }

        /// <summary>
        /// Shifts the whole window by value and clamps each end on its own, without the 6.25 gap
        /// the setters keep, so the window narrows at the limits: min 10 and max 95 shifted by +10
        /// give min 20 and max 100.
        /// </summary>
        public void ScaleBy(double value)
        {
            _maxPaletteScale = Math.Min(100.0F, _maxPaletteScale + value);
            _minPaletteScale = Math.Max(0.0F, _minPaletteScale + value);
            UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(false));
            _beamDisplay2DChangeCallbacks.CallAll(cb => cb.PaletteChanged(this));
        }

        /// <summary>
        /// Builds the image only if the current frame has not been rendered yet. Returns null when
        /// there is no frame with data or when the bitmap could not be built.
        /// </summary>
        public async Task<BitmapSource> GetImage()
        {
            await ConstructImage(true);
            return _image;
        }

        /// <summary>
        /// Lists, index for index, the raw value range each palette entry covers, using the same
        /// PaletteScale bounds as HandleCreateImage. Entry 0 spans the SubtractionOffset values
        /// just below the minimum, the middle entries split the window into numLevels - 2 equal
        /// steps, and the last entry is open-ended upward.
        /// </summary>
        public List<Range> PaletteValues
        {
            get
            {
                var so = 0;
                if (_currentFrame != null)
                {
                    so = _currentFrame.SubtractionOffset;
                }

                var numLevels = (double)_palette.Length;
                var minScalePlusOffset = PaletteScale.Minimum(_minPaletteScale);
                var maxScalePlusOffset = PaletteScale.Maximum(_maxPaletteScale, so);
                // With 4 levels, a minimum of 0 and a maximum of 100, the step is 50 and the
                // ranges are [-1 - so, -1], [0, 49], [50, 99] and [100, int.MaxValue].
                var stepValue = (maxScalePlusOffset - minScalePlusOffset) / (numLevels - 2);


                var temp = new List<Range>((int)numLevels);
                temp.Add(new Range((int)(minScalePlusOffset - 1.0 - so), (int)(minScalePlusOffset - 1.0)));

                for (var i = 1; i < (numLevels - 1.0); ++i)
                {
                    temp.Add(new Range((int)(((i - 1) * stepValue) + minScalePlusOffset), (int)((i * stepValue) + minScalePlusOffset - 1)));
                }

                // A one-entry palette gets only the first range, because the loop above does not
                // run either.
                if (numLevels > 1)
                {
                    temp.Add(new Range((int)maxScalePlusOffset, int.MaxValue));
                }

                return temp;
            }
        }

        /// <summary>
        /// Reads the value at column x, row y of the row-major Data array, so x 3, y 2 in a
        /// 640-wide frame is index 1283. Returns 0 with no frame, outside the frame, or if the read
        /// throws; callers cannot tell that from a real 0. The read does not take _imageLock.
        /// </summary>
        public int GetPixelValue(int x, int y)
        {
            var res = 0;
            if (_currentFrame == null)
            {
                return 0;
            }

            try
            {
                if (x > (_currentFrame.Width - 1) || y > (_currentFrame.Height - 1) || x < 0 || y < 0)
                {
                    return res;
                }

                res = _currentFrame.Data[_currentFrame.Width * y + x];
            }
            catch
            {
                // ignored
            }

            return res;
        }

        public bool ShowDisplayProfiles
        {
            get => _showDisplayProfiles;

            set
            {
                _showDisplayProfiles = value;
                // Listeners are notified on every set, even when the value is unchanged.
                _beamDisplay2DChangeCallbacks.CallAll(cb => cb.ShowDisplayProfilesChanged(this));
            }
        }

        public bool ShowReferenceProfiles
        {
            get => _showReferenceProfiles;

            set
            {
                _showReferenceProfiles = value;
                _beamDisplay2DChangeCallbacks.CallAll(cb => cb.ShowReferenceProfilesChanged(this));
            }
        }

        public string UniqueKey { get; }

        /// <summary>
        /// A callback that implements IBeamDisplay2DChange goes only to the 2D list, even if it
        /// also implements IBeamDisplayExportChange. Anything else is cast with as, so a callback
        /// of neither kind reaches the export list as null.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (!(callback is IBeamDisplay2DChange beamDisplay2DChange))
            {
                return _beamDisplayExportChangeCallbacks.AddCallback(callback as IBeamDisplayExportChange);
            }

            return _beamDisplay2DChangeCallbacks.AddCallback(beamDisplay2DChange);
        }

        /// <summary>
        /// Routes by the same test as AddCallback, so removal targets the list the callback was
        /// added to.
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            if (!(callback is IBeamDisplay2DChange beamDisplay2DChange))
            {
                return _beamDisplayExportChangeCallbacks.RemoveCallback(callback as IBeamDisplayExportChange);
            }

            return _beamDisplay2DChangeCallbacks.RemoveCallback(beamDisplay2DChange);
        }

        /// <summary>
        /// Replays the current state to one subscriber only. Unlike AddCallback, an object
        /// implementing both interfaces gets both the 2D notifications and the export request.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IBeamDisplay2DChange beamDisplayChangeSubscriber)
            {
                beamDisplayChangeSubscriber.PaletteChanged(this);
                beamDisplayChangeSubscriber.ShowDisplayProfilesChanged(this);
                beamDisplayChangeSubscriber.ShowReferenceProfilesChanged(this);
            }

            if (callback is IBeamDisplayExportChange beamDisplayExportChangeSubscriber)
            {
                beamDisplayExportChangeSubscriber.Get2DExportImage(this);
            }
        }

        /// <summary>
        /// The pan-zoom state is nested as its own dictionary, which SetState hands back to
        /// PanZoom2D.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary
            {
                { BeamDisplay2DSate.PALETTE.ToString(), _palette },
                { BeamDisplay2DSate.MAX_PALETTE_SCALE.ToString(), _maxPaletteScale },
                { BeamDisplay2DSate.MIN_PALETTE_SCALE.ToString(), _minPaletteScale },
                { BeamDisplay2DSate.PAN_ZOOM.ToString(), _panZoom2D.GetState() },
                { BeamDisplay2DSate.SHOW_DISPLAY_PROFILES.ToString(), _showDisplayProfiles },
                { BeamDisplay2DSate.SHOW_REFERENCE_PROFILES.ToString(), _showReferenceProfiles }
            };
            return state;
        }

        /// <summary>
        /// Each palette and scale entry is applied only if it has the expected type; otherwise the
        /// current value stays. The scales are written straight to the fields, so the 6.25 gap and
        /// the 0..100 limits enforced by the setters do not apply to restored values.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes[BeamDisplay2DSate.PALETTE.ToString()] is Color[])
            {
                _palette = nodes[BeamDisplay2DSate.PALETTE.ToString()] as Color[];
            }

            if (nodes[BeamDisplay2DSate.MAX_PALETTE_SCALE.ToString()] is double)
            {
                _maxPaletteScale = (double)nodes[BeamDisplay2DSate.MAX_PALETTE_SCALE.ToString()];
            }

            if (nodes[BeamDisplay2DSate.MIN_PALETTE_SCALE.ToString()] is double)
            {
                _minPaletteScale = (double)nodes[BeamDisplay2DSate.MIN_PALETTE_SCALE.ToString()];
            }

            // One rebuild and one PaletteChanged cover all three restored values.
            UserInterfaceTask.OnMain.Invoke(async () => await ConstructImage(false));
            _beamDisplay2DChangeCallbacks.CallAll(cb => cb.PaletteChanged(this));

            // Goes through the property so listeners hear the flag; an entry that cannot be cast
            // to bool is swallowed and the flag keeps its value.
            try
            {
                ShowDisplayProfiles = (bool)nodes[BeamDisplay2DSate.SHOW_DISPLAY_PROFILES.ToString()];
            }
            catch
            {
                // ignored
            }

            try
            {
                ShowReferenceProfiles = (bool)nodes[BeamDisplay2DSate.SHOW_REFERENCE_PROFILES.ToString()];
            }
            catch
            {
                // ignored
            }

            // Pan and zoom are restored last, after the image rebuild has been queued.
            if (nodes[BeamDisplay2DSate.PAN_ZOOM.ToString()] is IPersistentStateDictionary panZoom2DState)
            {
                _panZoom2D.SetState(panZoom2DState);
            }
        }

        /// <summary>
        /// Returns null without work when this frame was already exported in the same format.
        /// Otherwise it asks export listeners for a layout, then waits up to one second for
        /// LayoutRoot to have been set. On timeout it returns null, and because the flag is still
        /// clear, a later call tries again.
        /// </summary>
        public async Task<Image> ExportImage()
        {
            const int MAX_SECONDS_TO_EXPORT = 1;
            if (_imageExported && Equals(_previousFormatType, _currentFormatType))
            {
                return null;
            }

            _beamDisplayExportChangeCallbacks.CallAll(cb => cb.Get2DExportImage(this));

            var haveLayoutRoot =  await _layoutSetEvent.WaitOneAsync(TimeSpan.FromSeconds(MAX_SECONDS_TO_EXPORT));
            if (!haveLayoutRoot)
            {
                return null;
            }

            // Set before the conversion, so a conversion that throws still counts as exported for
            // this frame and format.
            _imageExported = true;
            _previousFormatType = _currentFormatType;
            
            // With no grid, or a hidden one, only the palette bitmap is encoded; a visible grid is
            // rendered with all of its visual content.
            if (_layoutRoot == null || !_layoutRoot.IsVisible)
            {
                return await ConvertBitmapSourceToImage();
            }
            return await ConvertLayoutRootToImage();
        }

        public ImageFormat FormatType
        {
            set => _currentFormatType = value;
        }

        public Grid LayoutRoot
        {
            set
            {
                // Setting null still signals the event; ExportImage then falls back to the bitmap.
                _layoutRoot = value;
                _layoutSetEvent.Set();
            }
        }

        public void Dispose()
        {
            _layoutSetEvent?.Dispose();
            _dispatcherScheduler?.Dispose();
            // Undoes the registration made in the constructor.
            _frameComputerManager?.RemoveFrameComputer(this);
        }

        /// <summary>
        /// Fills _palette from a table of R, G, B rows, one entry per row in table order, each made
        /// fully opaque. The row count becomes the number of levels used by PaletteValues and
        /// PaletteScale.Index.
        /// </summary>
        private void SetFarBeamColors45()
        {
            var far_color = new[,]
                {
                    {64, 64, 64}, {40, 0, 60}, {50, 0, 70}, {60, 0, 80},
                    {70, 0, 85}, {80, 0, 90}, {95, 0, 100}, {105, 0, 110},
                    {115, 0, 115}, {125, 0, 115}, {140, 0, 115},
                    {155, 0, 115}, {170, 0, 115},
                    {185, 0, 115}, {200, 0, 125}, {210, 0, 135},
                    {220, 0, 150}, {220, 0, 180}, {205, 0, 200},
                    {205, 0, 230}, {190, 0, 255},
                    {170, 0, 255}, {150, 0, 255}, {130, 0, 255}, {110, 0, 255},
                    {80, 0, 255}, {40, 0, 255},
                    {0, 0, 255}, {0, 0, 245}, {0, 0, 235}, {0, 0, 225}, {0, 0, 215},
                    {0, 0, 205}, {0, 35, 205}, {0, 50, 205}, {0, 65, 205}, {0, 80, 205},
                    {0, 95, 205},
                    {0, 105, 210}, {0, 115, 220}, {0, 125, 225},
                    {0, 125, 235},
                    {0, 135, 240}, {0, 145, 250}, {0, 155, 255},
                    {0, 170, 255},
                    {0, 185, 255}, {0, 195, 255}, {0, 210, 255},
                    {0, 230, 255},
                    {0, 245, 255}, {0, 255, 235}, {0, 255, 220},
                    {0, 255, 180},
                    {0, 255, 140}, {0, 255, 80}, {0, 255, 0},
                    {0, 240, 0},
                    {0, 235, 0}, {0, 230, 0},
                    {0, 225, 0}, {0, 220, 0},
                    {0, 215, 0}, {0, 210, 0},
                    {0, 205, 0}, {0, 200, 0},
                    {0, 195, 0}, {0, 190, 0},

                    {30, 195, 0}, {35, 200, 0},
                    {40, 205, 0}, {50, 210, 0},
                    {70, 215, 0}, {90, 220, 0},
                    {118, 225, 0}, {137, 230, 0},
                    {156, 234, 0}, {174, 238, 0},
                    {191, 241, 0}, {207, 245, 0},
                    {221, 248, 0},
                    {233, 250, 0}, {242, 252, 0},
                    {249, 254, 0},
                    {254, 255, 0}, {255, 255, 0}, {255, 254, 0},

                    {255, 252, 0}, {255, 249, 0},
                    {255, 244, 0}, {255, 238, 0},
                    {255, 231, 0}, {255, 223, 0},
                    {255, 215, 0}, {255, 206, 0},
                    {255, 196, 0}, {255, 187, 0},
                    {255, 177, 0}, {255, 168, 0},
                    {255, 160, 0}, {255, 152, 0},
                    {255, 145, 0}, {255, 139, 0},
                    {255, 134, 0}, {255, 131, 0},
                    {255, 129, 0}, {255, 128, 0},
                    {255, 127, 0}, {255, 125, 0},
                    {255, 122, 0},
                    {255, 117, 0}, {255, 111, 0},
                    {255, 104, 0}, {255, 96, 0},
                    {255, 87, 0}, {255, 78, 0},
                    {255, 69, 0}, {255, 59, 0},
                    {255, 50, 0}, {255, 41, 0},
                    {255, 32, 0}, {255, 24, 0},
                    {255, 17, 0}, {255, 11, 0},
                    {255, 6, 0}, {255, 3, 0}, {255, 1, 0}, {255, 0, 0},
                    {255, 0, 1},
                    {255, 255, 255},
                };
            var numLevels = far_color.GetLength(0);
            _palette = new Color[numLevels];
            for (var i = 0; i < numLevels; ++i)
            {
                var color = new Color
                {
                    R = (byte)far_color[i, 0],
                    G = (byte)far_color[i, 1],
                    B = (byte)far_color[i, 2],
                    A = 255
                };

                _palette[i] = color;
            }
        }

        /// <summary>
        /// Maps raw frame values to 32-bit pixels through the palette's entries as PaletteScale
        /// picks them.
        /// </summary>
        private static unsafe BitmapSource ConstructDisplayBitmap32(int* src,
            int* dest,
            int height,
            int width,
            Color[] palette,
            double minval,
            double maxval)
        {
            var numPaletteLevels = palette.Length;
            var pSrc = src;
            var pDest = dest;
            var endsrc = height * width;
            // Walks all height * width source values. Each is mapped to a palette index and
            // written as the int 0x00RRGGBB, which in little-endian memory is the B, G, R, unused
            // byte order Bgr32 expects.
            while (pSrc - src < endsrc)
            {
                var color = palette[PaletteScale.Index(*(pSrc++), numPaletteLevels, minval, maxval)];

                *(pDest++) = (color.R << 16) + (color.G << 8) + color.B;
            }

            // Bgr32 uses 4 bytes per pixel and no row padding is added, so a 100-pixel row is 400
            // bytes and the buffer passed is height * 400 bytes.
            var stride = width * 4;

            return BitmapSource.Create(width, height, 96.0, 96.0, PixelFormats.Bgr32, null, (IntPtr)dest, height * stride, stride);
        }

        /// <summary>
        /// Rebuilds _image under _imageLock, so it never overlaps ReceiveFrame swapping the frame.
        /// When doNotConstructIfImageUpToDate is true, an image already built for the current frame
        /// is reused. Palette and scale changes pass false to force a rebuild.
        /// </summary>
        private async Task ConstructImage(bool doNotConstructIfImageUpToDate = false)
        {
            await _imageLock.WaitAsync();
            try
            {
                // Checked under the lock, so a frame swapped in by ReceiveFrame cannot be marked
                // up to date without being built.
                if (doNotConstructIfImageUpToDate && _imageUpToDate)
                {
                    return;
                }
                
                // Snapshots taken under the lock and passed to HandleCreateImage.
                var currentFrame = _currentFrame;
                var pixels = _pixels;
                BitmapSource image = null;
                var palette = _palette;

                if (currentFrame != null &&
                    currentFrame.HasData &&
                    pixels != null && palette != null)
                {
                    var bitmapSource = await HandleCreateImage(currentFrame, pixels, palette);
                    image = bitmapSource;
                }
                
                // With no frame data, _image becomes null and is still marked up to date, so
                // GetImage keeps returning null until a new frame or a forced rebuild.
                _image = image;

                _imageUpToDate = true;
            }
            finally
            {
                _imageLock.Release();
            }
            
            // Listeners are notified after the lock is released and on a pool thread, so an
            // ImageChanged handler that calls GetImage does not wait on this semaphore.
            await Task.Run(() =>
            {
                _beamDisplay2DChangeCallbacks.CallAll(cb => { cb.ImageChanged(this); });
            });
        }

        /// <summary>
        /// Runs the pixel mapping through DispatcherTaskScheduler.Run and yields a frozen bitmap,
        /// or null if building fails twice. The scale bounds are read inside the delegate, when it
        /// runs.
        /// </summary>
        private unsafe Task<BitmapSource> HandleCreateImage(IFrame frame, int[] pixels, Color[] palette)
        {
            // Snapshot these like this so there's no locking and they can only change for the next frame
            return DispatcherTaskScheduler.Run(() =>
            {
                var minPaletteScale = _minPaletteScale;
                var maxPaletteScale = _maxPaletteScale;
                var width = frame.Width;
                var height = frame.Height;

                // The bitmap is created from this buffer; with the empty _pixels, any frame with
                // at least one pixel gets a new buffer here.
                if (pixels.Length != width * height)
                {
                    pixels = new int[width * height];
                }

                var minscalePlusOffset = PaletteScale.Minimum(minPaletteScale);
                var maxscalePlusOffset = PaletteScale.Maximum(maxPaletteScale, frame.SubtractionOffset);

                var rawArray = frame.Data;

                // fixed pins both arrays, so the garbage collector cannot move them while raw
                // pointers into them are read and written.
                fixed (int* rawPtr = rawArray, outPtr = pixels)
                {
                    BitmapSource bitmap;
                    try
                    {
                        bitmap = ConstructDisplayBitmap32(rawPtr,
                            outPtr,
                            height,
                            width,
                            _palette,
                            minscalePlusOffset,
                            maxscalePlusOffset);
                        // Nearest-neighbor scaling and aliased edges keep each frame value a sharp
                        // block when the display is zoomed in, instead of blending neighboring
                        // values.
                        RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.NearestNeighbor);
                        RenderOptions.SetEdgeMode(bitmap, EdgeMode.Aliased);
                    }
                    catch
                    {
                        // OutOfMemory most likely, free up as much as we can and try gracefully
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        try
                        {
                            bitmap = ConstructDisplayBitmap32(rawPtr, outPtr, height, width, palette, minscalePlusOffset, maxscalePlusOffset);
                        }
                        catch
                        {
                            // A second failure yields null, which ConstructImage stores as the
                            // image.
                            bitmap = null;
                        }
                    }

                    if (bitmap != null)
                    {
                        RenderOptions.SetBitmapScalingMode(bitmap, BitmapScalingMode.NearestNeighbor);
                        RenderOptions.SetEdgeMode(bitmap, EdgeMode.Aliased);
                        // Freezing makes the bitmap immutable, so it can be used from threads
                        // other than the one that built it.
                        bitmap.Freeze();
                    }
                    return bitmap;
                }
            });
        }

        /// <summary>
        /// Renders the layout grid, encodes it in the current format, then decodes the bytes back
        /// into a System.Drawing image.
        /// </summary>
        private async Task<Image> ConvertLayoutRootToImage()
        {
            byte[] imageBytes = EncodeToArray(GetImageFromControl());
            return await ConvertByteArrayToImage(imageBytes);
        }

        private static byte[] EncodeToArray(BitmapEncoder bitmapEncoder)
        {
            return BitmapToArray(bitmapEncoder);
        }

        /// <summary>
        /// Encodes the palette bitmap from GetImage, which builds it first if the current frame has
        /// not been rendered.
        /// </summary>
        private async Task<Image> ConvertBitmapSourceToImage()
        {
            var bitmapEncoder = GetNewBitmapEncoder();
            var memoryStream = CreateMemoryStream();
            
            bitmapEncoder.Frames.Add(BitmapFrame.Create(await GetImage()));
            bitmapEncoder.Save(memoryStream);
            var bytes = memoryStream.ToArray();

            return await ConvertByteArrayToImage(bytes);
        }

        private static MemoryStream CreateMemoryStream()
        {
            return new MemoryStream();
        }

        private static byte[] BitmapToArray(BitmapEncoder bitmapEncoder)
        {
            var result = new MemoryStream();
            bitmapEncoder.Save(result);
            return result.ToArray();
        }

        private BitmapEncoder GetImageFromControl()
        {
            // Get image from the Grid
            var size = new Size(_layoutRoot.ActualWidth, _layoutRoot.ActualHeight);
            // Measuring and arranging at the current on-screen size completes layout before
            // rendering, so the capture matches what is shown.
            _layoutRoot.Measure(size);
            _layoutRoot.Arrange(new Rect(size));

            // At 96 DPI one device-independent unit is one pixel; fractional sizes are truncated,
            // and Pbgra32 keeps transparency for encoders that support it.
            var renderBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
            renderBitmap.Render(_layoutRoot);

            var rtBitmap = GetNewBitmapEncoder();
            rtBitmap.Frames.Add(BitmapFrame.Create(renderBitmap));

            return rtBitmap;
        }

        private static Task<Image> ConvertByteArrayToImage(byte[] bytes)
        {
            return DispatcherTaskScheduler.Run(() =>
            {
                // The stream is left open because an image made by Image.FromStream keeps reading
                // from its stream for its whole lifetime.
                var memoStream = new MemoryStream(bytes);
                return Image.FromStream(memoStream);
            });
        }

        private BitmapEncoder GetNewBitmapEncoder()
        {
            // JPEG is the default for a null format and for any format other than BMP, GIF, PNG or
            // TIFF. The checks are independent, and at most one of them can match.
            BitmapEncoder encoder = new JpegBitmapEncoder();
            if (_currentFormatType != null)
            {
                if (Equals(_currentFormatType, ImageFormat.Bmp))
                {
                    encoder = new BmpBitmapEncoder();
                }

                if (Equals(_currentFormatType, ImageFormat.Gif))
                {
                    encoder = new GifBitmapEncoder();
                }

                if (Equals(_currentFormatType, ImageFormat.Png))
                {
                    encoder = new PngBitmapEncoder();
                }

                if (Equals(_currentFormatType, ImageFormat.Tiff))
                {
                    encoder = new TiffBitmapEncoder();
                }
            }

            return encoder;
        }
    }
}
