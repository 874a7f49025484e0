using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Source.PGRCamera.Properties;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Text;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// This class describes one image format, either a fixed video mode or a CUSTOM mode with a
    /// region of interest. It also works out pixel and frame byte sizes, and it hands the format to
    /// the frame rate object.
    /// </summary>
    public class PGRFrameSetter : SingletonRefObject, IPGRFrameFormat
    {
        readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        readonly IPGRAPI _pgrCamAPI;

        FlyCaptureVideoMode _flyCaptureVideoMode;
        readonly UInt32 _rawVideoFormat;
        readonly UInt32 _rawVideoMode;

        int _maxWidth;
        int _maxHeight;
        int _offsetX;
        int _offsetY;
        int _width;
        int _height;
        readonly UInt32 _roiPixelUnitHorz;
        readonly UInt32 _roiPixelUnitVert;
        readonly UInt32 _roiOffsetUnitHorz;
        readonly UInt32 _roiOffsetUnitVert;
        DataEncoding _bitEncoding;
        int _bitsPerPixel;
        int _pixelByteSize;
        int _frameByteSize;

        public enum PGRFrameSetterState
        {
            OFFSETX,
            OFFSETY,
            WIDTH,
            HEIGHT,
            CAPTURE_VIDEO_MODE,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PGRFrameSetter"/> class.
        /// </summary>
        /// <param name="trunk">The core logic trunk.</param>
        /// <param name="masterEncoding">The encoding used for modes above 8 bits.</param>
        /// <param name="rawVideoformat">The raw videoformat.</param>
        /// <param name="rawVideomode">The raw videomode.</param>
        public PGRFrameSetter(ICoreLogicTrunk trunk, DataEncoding masterEncoding, UInt32 rawVideoformat, UInt32 rawVideomode)
        {
            Guid guid = System.Guid.NewGuid();
            UniqueKey = guid.ToString();
            _pgrCoreLogicTrunk = trunk;
            _pgrCamAPI = _pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGRAPI;
            _rawVideoFormat = rawVideoformat;
            _rawVideoMode = rawVideomode;

            if (_rawVideoFormat < 7)
            {
                // V_MODE_INQ is indexed by format and then by mode. Item 0 is the video mode,
                // items 1 and 2 are the width and height, item 3 is the CUSTOM binning, and item 4
                // is the bit depth.
                _flyCaptureVideoMode = (FlyCaptureVideoMode)PGRDef.V_MODE_INQ[_rawVideoFormat][_rawVideoMode][0];
                _width = PGRDef.V_MODE_INQ[_rawVideoFormat][_rawVideoMode][1];
                _height = PGRDef.V_MODE_INQ[_rawVideoFormat][_rawVideoMode][2];
            }
            else
            {
                // Any format of 7 or higher uses the row for format 7. _rawVideoFormat still keeps
                // the value the caller gave.
                rawVideoformat = 7;
                _flyCaptureVideoMode = (FlyCaptureVideoMode)PGRDef.V_MODE_INQ[rawVideoformat][_rawVideoMode][0];
                // Only CUSTOM formats get their ROI units from the camera. For fixed formats the
                // units stay at 0.
                _pgrCamAPI.FlycaptureQueryCustomImageEx(FlyCaptureContext, _rawVideoMode, out _, out uint wid, out uint hei,
                    out _roiPixelUnitHorz, out _roiPixelUnitVert,
                    out _roiOffsetUnitHorz, out _roiOffsetUnitVert, out _);
                _width = (int)wid;
                _height = (int)hei;
            }

            _pgrCamAPI.FlycaptureGetCameraRegister(FlyCaptureContext, 0x2E0u, out uint iniImagePos);
            // Register 0x2E0 holds a quadlet address. Four times that value, minus 0xF00000, gives
            // the register offset.
            uint regOffset = iniImagePos * 4 - 0xF00000;
            _pgrCamAPI.FlycaptureGetCameraRegister(FlyCaptureContext, regOffset, out uint size);
            // The sensor size register holds the width in its upper 16 bits and the height in its
            // lower 16 bits.
            _maxWidth = (int)(size >> 16) & 0xffff;
            _maxHeight = (int)size & 0xffff;

            BinningType = BinType.Binning;

            if (_flyCaptureVideoMode != FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
            {
                // A fixed mode that is at most half the sensor width is treated as 2x2 binning.
                // For example, 640 against 1280 gives 2.
                int b = (_width * 2 <= _maxWidth) ? 2 : 1;
                BinningX = b;
                BinningY = b;
            }
            else
            {
                BinningX = PGRDef.V_MODE_INQ[rawVideoformat][_rawVideoMode][3];
                BinningY = PGRDef.V_MODE_INQ[rawVideoformat][_rawVideoMode][3];
            }

            // This centres the binned image on the sensor. For example, a 1280 sensor with a width
            // of 640 at binning 2 gives an offset of 0.
            _offsetX = (_maxWidth - _width * BinningX) / 2;
            _offsetY = (_maxHeight - _height * BinningY) / 2;
            // Modes of 8 bits or fewer always use one byte per pixel. Deeper modes take the
            // encoding the caller supplies.
            BitEncoding = PGRDef.V_MODE_INQ[rawVideoformat][_rawVideoMode][4] <= 8 ?
                DataEncoding.L8 : masterEncoding;
        }

        IntPtr FlyCaptureContext
        {
            get { return (IntPtr)_pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()); }
        }
        #region IPGRFrameFormat
        /// <summary>
        /// Gets the video mode.
        /// </summary>
        public FlyCaptureVideoMode VideoMode
        {
            get { return _flyCaptureVideoMode; }
        }
        /// <summary>
        /// Gets the raw video format.
        /// </summary>
        /// <value>
        /// The raw video format.
        /// </value>
        public UInt32 RawVideoFormat
        {
            get { return _rawVideoFormat; }
        }
        /// <summary>
        /// Gets the raw video mode.
        /// </summary>
        /// <value>
        /// The raw video mode.
        /// </value>
        public UInt32 RawVideoMode
        {
            get { return _rawVideoMode; }
        }
        /// <summary>
        /// Sets the maximum width.
        /// </summary>
        public int MaxWidth
        {
            get { return _maxWidth; }
            set
            {
                if (value > 0)
                {
                    _maxWidth = value;
                }
            }
        }

        /// <summary>
        /// Sets the maximum height.
        /// </summary>
        public int MaxHeight
        {
            get { return _maxHeight; }
            set
            {
                if (value > 0)
                {
                    _maxHeight = value;
                }
            }
        }

        /// <summary>
        /// Sets the offset X.
        /// </summary>
        public int OffsetX
        {
            get { return _offsetX; }
            set { _offsetX = value > 0 ? value : 0; }
        }
        /// <summary>
        /// Sets the offset Y.
        /// </summary>
        public int OffsetY
        {
            get { return _offsetY; }
            set { _offsetY = value > 0 ? value : 0; }
        }
        /// <summary>
        /// Sets the width.
        /// </summary>
        public int Width
        {
            get { return _width; }
            set
            {
                if (value > 0)
                {
                    _width = value;
                    // The frame byte size depends on the current _pixelByteSize, so the encoding
                    // should be set before these sizes are used.
                    _frameByteSize = _width * _height * _pixelByteSize;
                }
            }
        }
        /// <summary>
        /// Sets the height.
        /// </summary>
        public int Height
        {
            get { return _height; }
            set
            {
                if (value > 0)
                {
                    _height = value;
                    _frameByteSize = _width * _height * _pixelByteSize;
                }
            }
        }
        /// <summary>
        /// Gets the roi pixel unit horz.
        /// </summary>
        /// <value>
        /// The roi pixel unit horz.
        /// </value>
        public int ROIPixelUnitHorz
        {
            get { return (int)_roiPixelUnitHorz; }
        }
        /// <summary>
        /// Gets the roi pixel unit vert.
        /// </summary>
        /// <value>
        /// The roi pixel unit vert.
        /// </value>
        public int ROIPixelUnitVert
        {
            get { return (int)_roiPixelUnitVert; }
        }
        /// <summary>
        /// Gets the roi offset unit horz.
        /// </summary>
        /// <value>
        /// The roi offset unit horz.
        /// </value>
        public int ROIOffsetUnitHorz
        {
            get { return (int)_roiOffsetUnitHorz; }
        }
        /// <summary>
        /// Gets the roi offset unit vert.
        /// </summary>
        /// <value>
        /// The roi offset unit vert.
        /// </value>
        public int ROIOffsetUnitVert
        {
            get { return (int)_roiOffsetUnitVert; }
        }
        /// <summary>
        /// Sets the bit encoding.
        /// </summary>
        public DataEncoding BitEncoding
        {
            get { return _bitEncoding; }
            set
            {
                _bitEncoding = value;
                // An encoding not handled here keeps the old bit depth and pixel size, and the
                // frame byte size is worked out again from them.
                switch (_bitEncoding)
                {
                    case DataEncoding.L8:
                        _bitsPerPixel = 8; _pixelByteSize = 1;
                        break;
                    case DataEncoding.L16_10:
                        _bitsPerPixel = 10; _pixelByteSize = 2;
                        break;
                    case DataEncoding.L16_12:
                        _bitsPerPixel = 12; _pixelByteSize = 2;
                        break;
                    case DataEncoding.L16_14:
                        _bitsPerPixel = 14; _pixelByteSize = 2;
                        break;
                }
                _frameByteSize = _width * _height * _pixelByteSize;
            }
        }
        /// <summary>
        /// Gets the bits per pixel.
        /// </summary>
        /// <value>
        /// The bits per pixel.
        /// </value>
        public int BitsPerPixel
        {
            get { return _bitsPerPixel; }
        }
        /// <summary>
        /// Gets the size of the pixel byte.
        /// </summary>
        /// <value>
        /// The size of the pixel byte.
        /// </value>
        public int PixelByteSize
        {
            get { return _pixelByteSize; }
        }
        /// <summary>
        /// Gets the size of the frame int.
        /// </summary>
        /// <value>
        /// The size of the frame int.
        /// </value>
        public int FrameIntSize
        {
            get
            {
                // This rounds up to whole 4-byte words. For example, 10 bytes give 3 words.
                int s = _frameByteSize / 4;
                if (s * 4 != _frameByteSize)
                {
                    s++;
                }
                return s;
            }
        }
        /// <summary>
        /// Gets the size of the extra buffer bytes.
        /// </summary>
        /// <value>
        /// The size of the extra buffer bytes.
        /// </value>
        public int ExtraBufferBytes
        {
            get { return 8192; }
        }
        /// <summary>
        /// Gets or sets the binning x.
        /// </summary>
        /// <value>
        /// The binning x.
        /// </value>
        public int BinningX { get; set; }
        /// <summary>
        /// Gets or sets the binning y.
        /// </summary>
        /// <value>
        /// The binning y.
        /// </value>
        public int BinningY { get; set; }
        /// <summary>
        /// Gets or sets the type of the binning.
        /// </summary>
        /// <value>
        /// The type of the binning.
        /// </value>
        public BinType BinningType
        {
            get;
            set;
        }
        #endregion
        #region IRawFrameFormat
        /// <summary>
        /// Toes the format string.
        /// </summary>
        /// <returns>System.String</returns>
        public string ToFormatString()
        {
            StringBuilder s = new StringBuilder();
            if (_rawVideoFormat != 7)
            {
                s.Append(_width.ToString());
                s.Append(" x ");
                s.Append(_height.ToString());
                s.Append(" ");
                s.Append(BinningX.ToString());
                s.Append("x");
                s.Append(BinningX.ToString());
                s.Append(" Binning");
                s.Append(" x ");
                s.Append(_bitsPerPixel.ToString());
            }
            else
            {
                s.Append(Resources.CustomROI);
                s.Append(" x ");
                s.Append(_bitsPerPixel.ToString());
                s.Append(" ");
                s.Append(BinningX.ToString());
                s.Append("x");
                s.Append(BinningY.ToString());
            }
            return s.ToString();
        }

        /// <summary>
        /// Toes the string.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append(_width.ToString());
            s.Append(" x ");
            s.Append(_height.ToString());
            s.Append(" ");
            s.Append(BinningX.ToString());
            s.Append("x");
            s.Append(BinningX.ToString());
            s.Append(" Binning");

            return s.ToString();
        }

        #endregion
        #region IFrameSetter
        /// <summary>
        /// Sets the format.
        /// </summary>
        /// <returns>bool</returns>
        public bool SetFormat()
        {
            if (_flyCaptureVideoMode != FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM) // FORMAT_SCALABLE
            {
                // The format and mode are written into the top three bits of registers 0x608 and
                // 0x604. The start and stop that follow let the camera apply them.
                uint rvf = _rawVideoFormat << 29;
                uint rvm = _rawVideoMode << 29;

                _pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, PGRDef.CURRENT_VIDEO_FORMAT, rvf);
                _pgrCamAPI.FlycaptureSetCameraRegister(FlyCaptureContext, PGRDef.CURRENT_VIDEO_MODE, rvm);

                _pgrCamAPI.FlycaptureStart(FlyCaptureContext, _flyCaptureVideoMode, FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_ANY);
                _pgrCamAPI.FlycaptureStop(FlyCaptureContext);
            }
            else
            {
                IPGRRawDataSource rds = _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString()) as IPGRRawDataSource;
                if (rds == null) throw new InvalidOperationException("No Raw data source available");
                _pgrCamAPI.Fc2GetFormat7Configuration(rds.DataSourceInfo.SerialNumber,
                    out FlyCapture2ImageSettings imageSettings, out _, out _);
                // The mode held in _rawVideoMode is written. Offset and size are sent exactly as
                // stored.
                imageSettings.mode = (int)_rawVideoMode;
                imageSettings.pixelFormat = (int)PixelFormat(rds);
                imageSettings.offsetX = (uint)_offsetX;
                imageSettings.offsetY = (uint)_offsetY;
                imageSettings.width = (uint)_width;
                imageSettings.height = (uint)_height;
                _pgrCamAPI.Fc2SetFormat7Configuration(rds.DataSourceInfo.SerialNumber, ref imageSettings);
            }

            // The frame rate list depends on the format set above, so it has to be rebuilt after
            // the camera registers change.
            IPGRFrameRate fr = _pgrCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPGRFrameRate;
            fr.SetFormat(this);

            return true;
        }
        /// <summary>
        /// Pixels the format.
        /// </summary>
        /// <param name="rds">The raw data source.</param>
        /// <returns>FlyCapturePixelFormat</returns>
        FlyCapturePixelFormat PixelFormat(IPGRRawDataSource rds)
        {
            if (_bitsPerPixel == 8)
            {
                return FlyCapturePixelFormat.FLYCAPTURE_MONO8;
            }
            else
            {
                // Formats deeper than 8 bits use MONO16 on non-USB3 connections and MONO12 on
                // USB3.
                if (!rds.IsUSB3)
                {
                    return FlyCapturePixelFormat.FLYCAPTURE_MONO16;
                }
                else
                {
                    return FlyCapturePixelFormat.FLYCAPTURE_MONO12;
                }
            }
        }
        public string UniqueKey { get; }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // This is a shallow copy, so the clone shares the trunk, the API object and UniqueKey
            // with this instance.
            return MemberwiseClone();
        }

        /// <summary>
        /// IPersistant Interface
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary nodes = new PersistentStateDictionary();
            var key = PGRFrameSetterState.OFFSETX.ToString();
            nodes[key] = _offsetX;
            key = PGRFrameSetterState.OFFSETY.ToString();
            nodes[key] = _offsetY;
            key = PGRFrameSetterState.WIDTH.ToString();
            nodes[key] = _width;
            key = PGRFrameSetterState.HEIGHT.ToString();
            nodes[key] = _height;
            key = PGRFrameSetterState.CAPTURE_VIDEO_MODE.ToString();
            nodes[key] = _flyCaptureVideoMode;
            return nodes;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // All four values are read before any field is assigned. If one entry is missing
                // or has the wrong type, none of the region fields change.
                int offx = (int)nodes[PGRFrameSetterState.OFFSETX.ToString()];
                int offy = (int)nodes[PGRFrameSetterState.OFFSETY.ToString()];
                int wid = (int)nodes[PGRFrameSetterState.WIDTH.ToString()];
                int hei = (int)nodes[PGRFrameSetterState.HEIGHT.ToString()];

                _offsetX = offx;
                _offsetY = offy;
                _width = wid;
                _height = hei;
                _frameByteSize = _width * _height * _pixelByteSize;
            }
            catch { }


            try
            {
                // The video mode is restored on its own, so a failure above does not stop it.
                var vm = nodes[PGRFrameSetterState.CAPTURE_VIDEO_MODE.ToString()];
                _flyCaptureVideoMode = (FlyCaptureVideoMode)vm;
            }
            catch { }
        }
        #endregion
    }
}
