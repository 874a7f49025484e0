using System;
using System.Collections.Generic;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera
{
    /// <summary>
    /// The camera's frame format (QUABEVEL_FRAMESETTER): the frame that it delivers, in binned pixels,
    /// and the camera's format that gives it. A format's name is "width,height,x offset,y offset,
    /// binning,bin type", all in binned pixels, as the raw data source builds it from a region of
    /// interest and the binning rewrites it; the camera takes the region in sensor pixels.
    /// </summary>
    [Serializable]
    public class QuabevelFrameSetter : RawFrame, IQuabevelFrameSetter
    {
        private readonly ICoreLogicTrunk _trunk;

        public QuabevelFrameSetter(ICoreLogicTrunk trunk)
            : base(0, 0, DataEncoding.L8, 1, 1, BinType.Sample)
        {
            _trunk = trunk ?? throw new ArgumentNullException(nameof(trunk));

            // The format is the camera's as soon as it is connected.
            var rdsRouter = new RawDataSourceRouter(nameof(QuabevelFrameSetter));
            rdsRouter.CameraOnlineChange += sender =>
            {
                if ((sender as IRawDataSource)?.IsOnline == true)
                {
                    ReadFromCamera();
                }
            };
            (_trunk.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange)?.AddCallback(rdsRouter);
        }

        private IQuabevelAPI API => (IQuabevelAPI)_trunk.GetInterfaceX("LUCAM_CAMERA_API");

        public int MaxRoiWidth
        {
            get => _maxWidth;
            set => _maxWidth = value;
        }

        public int MaxRoiHeight
        {
            get => _maxHeight;
            set => _maxHeight = value;
        }

        public LucamFrameFormat QuabevelFrameFormat => new LucamFrameFormat
        {
            xOffset = (uint)(_offsetX * _binningX),
            yOffset = (uint)(_offsetY * _binningY),
            width = (uint)(_width * _binningX),
            height = (uint)(_height * _binningY),
            pixelFormat = _bitEncoding == DataEncoding.L8 ? LucamPixelFormat.LUCAM_PF_8 : LucamPixelFormat.LUCAM_PF_16,
            binningX = (ushort)_binningX,
            binningY = (ushort)_binningY,
            flagsX = SumFlag,
            flagsY = SumFlag,
        };

        /// <summary>
        /// The format's flag that the camera sums the binned pixels rather than skips them.
        /// </summary>
        private ushort SumFlag => (ushort)(_binType == BinType.Binning && _binningX > 1 ? 1 : 0);

        public IRawFrameFormat CurrentFrameFormat => this;

        public string CurrentFrameFormatName => FrameFormatToString(this);

        /// <summary>
        /// Gives the camera this format at the frame rate it has; when the camera refuses it, the
        /// format is the camera's again.
        /// </summary>
        public bool SetFormat()
        {
            var api = API;
            var current = new LucamFrameFormat();
            api.LucamGetFormat(ref current, out var frameRate);
            var result = api.LucamSetFormat(QuabevelFrameFormat, frameRate);
            ReadFromCamera();
            return result;
        }

        public bool SetFormat(int width, int height, int offsetX, int offsetY, int binningX, int binningY, BinType binType)
        {
            _width = width;
            _height = height;
            _offsetX = offsetX;
            _offsetY = offsetY;
            _binningX = binningX;
            _binningY = binningY;
            _binType = binType;
            return SetFormat();
        }

        public string FrameFormatToString(IRawFrameFormat fs)
        {
            return string.Join(",", fs.Width, fs.Height, fs.OffsetX, fs.OffsetY, fs.BinningX, fs.BinningType);
        }

        public bool StringToFrameFormat(string str)
        {
            var fields = str?.Split(',');
            if (fields == null || fields.Length != 6
                || !int.TryParse(fields[0], out var width) || !int.TryParse(fields[1], out var height)
                || !int.TryParse(fields[2], out var offsetX) || !int.TryParse(fields[3], out var offsetY)
                || !int.TryParse(fields[4], out var binning) || binning < 1
                || !Enum.TryParse(fields[5], out BinType binType))
            {
                return false;
            }

            return SetFormat(width, height, offsetX, offsetY, binning, binning, binType);
        }

        public IList<string> GetSupportedFrameFormats()
        {
            return QuabevelPresetFrameFormats.GetFrameFormats(API.GetLucamModel());
        }

        public bool SetFrameFormatByName(string strFormatName)
        {
            return StringToFrameFormat(strFormatName);
        }

        /// <summary>
        /// The camera's format as it has it, and its sensor's size.
        /// </summary>
        private void ReadFromCamera()
        {
            var api = API;
            var format = new LucamFrameFormat();
            if (!api.LucamGetFormat(ref format, out _))
            {
                return;
            }

            _binningX = Math.Max((int)format.binningX, 1);
            _binningY = Math.Max((int)format.binningY, 1);
            _binType = (format.flagsX & 1) != 0 ? BinType.Binning : BinType.Sample;
            _width = (int)format.width / _binningX;
            _height = (int)format.height / _binningY;
            _offsetX = (int)format.xOffset / _binningX;
            _offsetY = (int)format.yOffset / _binningY;
            // A 16 bit format carries the camera's true depth, as its bits per pixel (QuabevelBitsPerPixel) maps it.
            _bitEncoding = format.pixelFormat == LucamPixelFormat.LUCAM_PF_8 ? DataEncoding.L8
                : api.LucamGetTruePixelDepth(out var depth) && depth == 14 ? DataEncoding.L16_14 : DataEncoding.L16_12;
            MaxRoiWidth = (int)api.LucamGetProperty(LucamCameraProperties.LUCAM_PROP_MAX_WIDTH);
            MaxRoiHeight = (int)api.LucamGetProperty(LucamCameraProperties.LUCAM_PROP_MAX_HEIGHT);
        }
    }
}
