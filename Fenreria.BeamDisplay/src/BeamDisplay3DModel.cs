/*
 * Turns incoming beam frames into a frozen WPF height-map mesh, and exports a rendered 3D view as
 * an image. ReceiveFrame only stores the latest frame and rescales it. The mesh is rebuilt from
 * that frame when the model becomes Active, when the 2D display reports an image change, or when
 * Resolution changes. Point, texture-coordinate and triangle lists are reused across rebuilds
 * under lock(this), and the triangles are regenerated only when the frame size or resolution
 * changes. Export raises a callback that is expected to assign LayoutRoot, waits for that, then
 * renders and encodes the grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Image = System.Drawing.Image;

namespace Fenreria.BeamDisplay
{
    public sealed class BeamDisplay3DModel : IBeamDisplay3D, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, ISupportServerChange, IPersistent, IBeamDisplay2DChange, IBeamDisplayExport, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// The frame size for which the texture coordinates and triangle indices were last built.
        /// An empty Size never matches a real frame, so assigning it forces the next CreateMesh to
        /// rebuild them.
        /// </summary>
        private Size _previousFrameSize = new Size();
        private IFrame _currentFrame;
        /// <summary>
        /// The edge length, in pixels, of the square pixel block averaged into one mesh vertex. It
        /// is kept between 1 and 10 by the Resolution setter.
        /// </summary>
        private int _resolution = 3;
        private double _xyScale = 1;
        private const double SCALE_Z = 1.5e-9;
        private readonly ServerChangeCollection<IBeamDisplay3DChange> _beamDisplay3DChangeCallbacks = new ServerChangeCollection<IBeamDisplay3DChange>();
        private readonly ServerChangeCollection<IBeamDisplayExportChange> _beamDisplay3DExportCallbacks = new ServerChangeCollection<IBeamDisplayExportChange>();
        private readonly IManageFrameComputers _frameComputerManager;
        private readonly PanZoomRotate3D _panZoomRotate3D;
        private bool _show2DElements;
        private bool _show3DBackplanes;
        private readonly IBeamDisplay2D _beamDisplay2DModel;
        private ImageFormat _currentFormatType;
        private ImageFormat _previousFormatType;
        private Grid _layoutRoot;
        /// <summary>
        /// Signalled by the LayoutRoot setter. Nothing in this class resets it, so once a layout
        /// has been assigned, later waits in ExportImage complete immediately.
        /// </summary>
        private readonly ManualResetEvent _layoutSetEvent = new ManualResetEvent(false);
        private bool _imageExported;
        private bool _active;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers this model with the frame computer manager reached through the data source
        /// trunk, if one is found. It then publishes one PanZoomRotate3D instance under the pan,
        /// zoom, rotate and tilt interface names, and looks up the 2D display, whose palette range
        /// later scales the heights.
        /// </summary>
        public BeamDisplay3DModel(ICoreLogicTrunk beamDisplayTrunk)
        {
            var key = Guid.NewGuid();
            UniqueKey = key.ToString();

            var frameComputeTrunk = beamDisplayTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
            _frameComputerManager = frameComputeTrunk?.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
            _frameComputerManager?.AddFrameComputer(this);

            beamDisplayTrunk.AddCallback(this);

            _panZoomRotate3D = new PanZoomRotate3D(beamDisplayTrunk);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.PAN3D.ToString(), _panZoomRotate3D);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.ZOOM3D.ToString(), _panZoomRotate3D);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.ROTATE3D.ToString(), _panZoomRotate3D);
            beamDisplayTrunk.AddInterfaceX(BeamDisplayInterfaces.TILT3D.ToString(), _panZoomRotate3D);
            _beamDisplay2DModel = beamDisplayTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as IBeamDisplay2D;
        }

        #endregion

        #region Public Properties
        public string UniqueKey { get; }

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.DISPLAY;
        #endregion

        #region ReceiveFrames

        /// <summary>
        /// The scale is recomputed for the first frame, or when a frame with positive size differs
        /// from the size the triangles were last built for. The mesh is not built here. Clearing
        /// _imageExported lets the next ExportImage proceed.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            if (_currentFrame == null || frame.Width > 0 && frame.Height > 0 && _previousFrameSize != new Size(frame.Width, frame.Height)) CalculateScale(frame);
            _currentFrame = frame;
            _imageExported = false;
        }

        private void CalculateScale(IFrame frame)
        {
            // Scales the frame so its diagonal spans 8 units. For example, 640x480 has a diagonal
            // of 800, giving a scale of 0.01 and a 6.4 by 4.8 mesh. Max(1, …) keeps a 0x0 frame
            // from dividing by zero.
            _xyScale = 8 / Math.Max(1, Math.Sqrt(frame.Width * frame.Width + frame.Height * frame.Height));
        }

        #endregion

        #region ComputeFrame

        /// <summary>
        /// Intentionally empty; mesh building is driven by Active, ImageChanged and Resolution
        /// instead.
        /// </summary>
        public void ComputeFrame()
        {
        }

        private List<Point3D> _pointsCollectionList;
        private List<int> _trianglesList;
        private List<Point> _texturePointsList;

        /// <summary>
        /// When inactive, this returns without notifying listeners. When active, MeshChanged is
        /// raised even if the frame is null or has no data and Mesh was left unchanged.
        /// </summary>
        private void CreateMesh(IFrame frame)
        {
            lock (this)
            {
                if(!Active) return;
                if (frame != null && frame.HasData)
                {
                    int res = _resolution;
                    ConstructPointCollection(frame, res, _xyScale);

                    int pointscount = _pointsCollectionList.Count;

                    var framesize = new Size(frame.Width, frame.Height);
                    if (_previousFrameSize != framesize)
                    {
                        if (_texturePointsList == null)
                            _texturePointsList = new List<Point>(pointscount);
                        else
                            _texturePointsList.Clear();
                        for (int k = 0; k < pointscount; k++)
                            _texturePointsList.Add(new Point(_pointsCollectionList[k].X, _pointsCollectionList[k].Y));

                        if (_trianglesList == null)
                            _trianglesList = new List<int>(pointscount * 6);
                        else
                            _trianglesList.Clear();
                        // Width is a double here, so the ceiling counts every sampled column. For
                        // example, width 640 at resolution 3 gives 214, which matches j = 0, 3, …,
                        // 639 in ConstructPointCollection.
                        int cols = (int)Math.Ceiling(framesize.Width / res);
                        int rows = (int)Math.Ceiling(framesize.Height / res);
                        for (int i = 0; i < rows - 1; i++)
                            for (int j = 0; j < cols - 1; j++)
                            {
                                // Each grid cell is split into two triangles over its four corner
                                // vertices. With cols = 214, cell (0,0) uses pi=0, p1=1, p2=214
                                // and p3=215, giving the triangles (1,0,214) and (214,215,1).
                                int pi = (i * cols + j), p1 = pi + 1, p2 = pi + cols, p3 = p2 + 1;

                                _trianglesList.Add(p1);
                                _trianglesList.Add(pi);
                                _trianglesList.Add(p2);

                                _trianglesList.Add(p2);
                                _trianglesList.Add(p3);
                                _trianglesList.Add(p1);
                            }
                        _previousFrameSize = framesize;
                    }

                    Mesh = FillMesh(_pointsCollectionList, _texturePointsList, _trianglesList);
                }
            }

            _beamDisplay3DChangeCallbacks.CallAll(cb => cb.MeshChanged(this));
        }

        /// <summary>
        /// Builds the WPF mesh through DispatcherTaskScheduler.Run and blocks until it returns. The
        /// collections copy the reused lists, so clearing those lists on the next rebuild does not
        /// touch this mesh.
        /// </summary>
        private MeshGeometry3D FillMesh(List<Point3D> points, List<Point> texturePoints, List<int> trianglePoints)
        {
            return DispatcherTaskScheduler.Run(() =>
            {
                var mesh = new MeshGeometry3D();
                var pointsCollection = new Point3DCollection(points);
                var texturePointsCollection = new PointCollection(texturePoints);
                var triangleCollection = new System.Windows.Media.Int32Collection(trianglePoints);

                mesh.Positions = pointsCollection;
                mesh.TextureCoordinates = texturePointsCollection;
                mesh.TriangleIndices = triangleCollection;

                pointsCollection.Freeze();
                texturePointsCollection.Freeze();
                triangleCollection.Freeze();
                // Freezing makes the mesh and its collections read-only, which lets WPF share them
                // across threads.
                mesh.Freeze();

                return mesh;
            }).GetAwaiter().GetResult();
        }

        private void ConstructPointCollection(IFrame frame, int resolution, double xyScale)
        {
            // npts is only a capacity hint. Integer division leaves out the partial edge blocks
            // that the loops still sample.
            int rows = frame.Height, cols = frame.Width, npts = cols / resolution * (rows / resolution);

            if (_pointsCollectionList == null)
                _pointsCollectionList = new List<Point3D>(npts);
            else
                _pointsCollectionList.Clear();

            var p = new Point3D();

            // Height scale is inversely proportional to the 2D palette range. With a range of 100,
            // zscale equals SCALE_Z.
            double zscale = SCALE_Z * (100D / (_beamDisplay2DModel.MaxPaletteScale - _beamDisplay2DModel.MinPaletteScale));

            for (int i = 0; i < rows; i += resolution)
            {
                for (int j = 0; j < cols; j += resolution)
                {
                    // Point3D is a struct, so each Add stores a copy and reusing p is harmless.
                    p.X = j * xyScale; p.Y = i * xyScale;
                    int n0 = i * cols + j;
                    // Blocks on the right and bottom edges are clipped. For example, at j=639 with
                    // cols=640 and resolution 3, w becomes 1.
                    int w = Math.Min(resolution, cols - j), hgt = Math.Min(resolution, rows - i);

                    long s = 0;
                    for (int k = 0; k < hgt; k++)
                        for (int l = 0; l < w; l++)
                        {
                            s += frame.Data[n0 + k * cols + l];
                        }

                    // Each Z is the negated block average times zscale. For example, a 3x3 block
                    // summing to 900 averages 100, giving Z = -100 * zscale.
                    p.Z = -s / (double)(w * hgt) * zscale;

                    _pointsCollectionList.Add(p);
                }
            }
        }

        public MeshGeometry3D Mesh { get; private set; }

        public int Resolution
        {
            get { return _resolution; }
            set
            {
                lock (this)
                {
                    // Clamps input, so 0 becomes 1 and 25 becomes 10. The size reset forces new
                    // triangles, because the column count depends on the resolution.
                    _resolution = Math.Min(Math.Max(1, value), 10);
                    _previousFrameSize = new Size();
                }
                CreateMesh(_currentFrame);
                _beamDisplay3DChangeCallbacks.CallAll(cb => cb.ResolutionChanged(this));
            }
        }

        public bool ShowBackplanes
        {
            get { return _show3DBackplanes; }
            set
            {
                _show3DBackplanes = value;
                _beamDisplay3DChangeCallbacks.CallAll(cb => cb.ShowBackplanesChanged(this));
            }
        }

        public bool Show2DElements
        {
            get { return _show2DElements; }
            set
            {
                _show2DElements = value;
                _beamDisplay3DChangeCallbacks.CallAll(cb => cb.Show2DElementsChanged(this));
            }
        }


        /// <summary>
        /// Setting true immediately builds a mesh from the latest received frame.
        /// </summary>
        public bool Active
        {
            get => _active;
            set
            {
                _active = value;
                if (value) CreateMesh(_currentFrame);
            }
        }
        #endregion

        #region Implement IState

        /// <summary>
        /// Retrieves the persistent properties of this model.
        /// </summary>
        /// <returns>The persistent properties of this model</returns>
        /// <seealso cref="SetState"/>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary snapshot = new PersistentStateDictionary();

            snapshot.Add(BeamDisplay3DState.RESOLUTION.ToString(), _resolution);
            snapshot.Add(BeamDisplay3DState.PAN_ZOOM_ROTATE.ToString(), _panZoomRotate3D.GetState());
            snapshot.Add(BeamDisplay3DState.SHOW_2D_ELEMENTS.ToString(), _show2DElements);
            snapshot.Add(BeamDisplay3DState.SHOW_3D_BACKPLANE.ToString(), _show3DBackplanes);

            return snapshot;
        }

        /// <summary>
        /// Assigns a snapshot of the state of this model.
        /// </summary>
        /// <param name="nodes">A snapshot of the state of this model</param>
        /// <seealso cref="GetState"/>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Resolution is applied only when stored as an int. Setting it through the property
            // rebuilds the mesh and notifies listeners.
            if (nodes[BeamDisplay3DState.RESOLUTION.ToString()] is int)
                Resolution = (int)nodes[BeamDisplay3DState.RESOLUTION.ToString()];

            var panZoomState = nodes[BeamDisplay3DState.PAN_ZOOM_ROTATE.ToString()] as IPersistentStateDictionary;
            if (panZoomState != null)
                _panZoomRotate3D.SetState(panZoomState);

            // A missing or non-bool entry is skipped by the empty catch, leaving the current
            // value. A successful set raises the matching change callback.
            try { Show2DElements = (bool)nodes[BeamDisplay3DState.SHOW_2D_ELEMENTS.ToString()]; } catch { }
            try { ShowBackplanes = (bool)nodes[BeamDisplay3DState.SHOW_3D_BACKPLANE.ToString()]; } catch { }
        }

        #endregion


        #region Implement IServerChange & IUniqueKey
        /// <summary>
        /// The first interface match wins, so a callback implementing both change interfaces joins
        /// only the 3D change collection. RemoveCallback follows the same order, so removal stays
        /// consistent.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            var cb = callback as IBeamDisplay3DChange;
            if (cb != null)
                return _beamDisplay3DChangeCallbacks.AddCallback(cb);

            var exportCb = callback as IBeamDisplayExportChange;
            return exportCb != null && _beamDisplay3DExportCallbacks.AddCallback(exportCb);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var cb = callback as IBeamDisplay3DChange;
            if (cb != null)
                return _beamDisplay3DChangeCallbacks.RemoveCallback(cb);

            var exportCb = callback as IBeamDisplayExportChange;
            return exportCb != null && _beamDisplay3DExportCallbacks.RemoveCallback(exportCb);
        }

        /// <summary>
        /// Replays the current resolution and visibility flags to one 3D listener. Mesh state is
        /// not replayed.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var cb = callback as IBeamDisplay3DChange;
            if (cb != null)
            {
                cb.ResolutionChanged(this);
                cb.Show2DElementsChanged(this);
                cb.ShowBackplanesChanged(this);
            }
        }
        #endregion

        #region Public Methods
        public void PaletteChanged(object sender)
        {
        }

        public void ImageChanged(object sender)
        {
            // The 2D image change may carry a new palette range, which feeds the height scale.
            CreateMesh(_currentFrame);
        }

        public void ShowDisplayProfilesChanged(object sender)
        {
        }

        public void ShowReferenceProfilesChanged(object sender)
        {
        }

        #endregion

        #region Export Image 
        public async Task<Image> ExportImage()
        {
            // Returns null when this frame was already exported in the same format. A new frame or
            // a different FormatType allows another export.
            if (_imageExported && Equals(_previousFormatType, _currentFormatType))
            {
                return null;
            }
            // Listeners are expected to respond by assigning LayoutRoot, which signals
            // _layoutSetEvent.
            _beamDisplay3DExportCallbacks.CallAll(cb => cb.Get3DExportImage(this));
            TimeSpan timeout = TimeSpan.FromSeconds(1);
            var doesExist = await _layoutSetEvent.WaitOneAsync(timeout);
            if (!doesExist)
            {
                return null;
            }
            // The frame is marked exported before the null layout check, so a null layout still
            // blocks retries until a new frame or format arrives.
            _imageExported = true;
            _previousFormatType = _currentFormatType;
            if (_layoutRoot == null)
            {
                return null;
            }
            return await ConvertLayoutRootToImage();
        }

        public ImageFormat FormatType
        {
            set
            {
                _currentFormatType = value;
            }
        }

        public Grid LayoutRoot
        {
            set
            {
                _layoutRoot = value;
                _layoutSetEvent.Set();
            }
        }

        private async Task<Image> ConvertLayoutRootToImage()
        {
            var bitmapEncoder = GetImageFromControl();
            byte[] bytes = BitmapToArray(bitmapEncoder);
            return await ConvertByteArrayToImage(bytes);
        }

        private static byte[] BitmapToArray(BitmapEncoder bitmapEncoder)
        {
            BitmapEncoder encoder = bitmapEncoder;
            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            return stream.ToArray();
        }

       
        private BitmapEncoder GetImageFromControl()
        {
            // Lays the grid out again at its current actual size before rendering, so
            // RenderTargetBitmap captures an up-to-date arrangement at 96 DPI.
            var control = new Size(_layoutRoot.ActualWidth, _layoutRoot.ActualHeight);
            _layoutRoot.Measure(control);
            _layoutRoot.Arrange(new System.Windows.Rect(control));
            var rtb1 = new RenderTargetBitmap((int)control.Width, (int)control.Height, 96, 96, PixelFormats.Pbgra32);
            rtb1.Render(_layoutRoot);
            var encoderPng = GetNewBitmapEncoder();
            encoderPng.Frames.Add(BitmapFrame.Create(rtb1));
            return encoderPng;
        }

        private static Task<Image> ConvertByteArrayToImage(byte[] bytes)
        {
            return DispatcherTaskScheduler.Run(() =>
            {
                var stream = new MemoryStream(bytes);
                // The stream is not disposed here. A GDI+ image read from a stream needs that
                // stream open for the image's lifetime.
                return Image.FromStream(stream);
            });
        }

        private BitmapEncoder GetNewBitmapEncoder()
        {
            // JPEG is the fallback for a null format and for any format other than BMP, GIF, PNG
            // or TIFF, for example ImageFormat.Icon.
            BitmapEncoder encoder = new JpegBitmapEncoder();
            if (_currentFormatType != null)
            {
                if (Equals(_currentFormatType, ImageFormat.Bmp)) encoder = new BmpBitmapEncoder();
                if (Equals(_currentFormatType, ImageFormat.Gif)) encoder = new GifBitmapEncoder();
                if (Equals(_currentFormatType, ImageFormat.Png)) encoder = new PngBitmapEncoder();
                if (Equals(_currentFormatType, ImageFormat.Tiff)) encoder = new TiffBitmapEncoder();
            }
            return encoder;
        }

        #endregion

        /// <summary>
        /// Releases the layout event and withdraws from the frame computer manager that the
        /// constructor registered with.
        /// </summary>
        public void Dispose()
        {
            _layoutSetEvent?.Dispose();
            _frameComputerManager?.RemoveFrameComputer(this);
        }
    }
}
