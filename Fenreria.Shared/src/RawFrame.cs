/*
 * Holds one camera frame as a packed int buffer, together with the stamps that travel with it:
 * sequence, time, gain, exposure, geometry, binning, energy and free-form metadata. The buffer
 * size follows from width, height and encoding through FrameIntSize, and Data allocates the buffer
 * on first use, so geometry and encoding should be set before Data is first read. CopyAttributes
 * and CopyFrameData move stamps and pixels from another frame of equal size. GetState and SetState
 * turn the stamps, but not the pixels, into a PersistentStateDictionary and back, and SetState
 * also reads older key names. Metadata lives in its own dictionary, which callers read through
 * typed keys or as a copy.
 */
namespace Fenreria.Shared
{
    using System;
    using System.Data;
    using System.Configuration;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using Fenreria.Interfaces;
    using System.Text;
    using Fenreria.Interfaces.Frame;
    using EvsaLix.Configuration;
    using static EvsaLix.Configuration.PersistentStateDictionaryExtensions;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;
    using System.Reactive.Subjects;
    using System.Reactive.Linq;

    [Serializable] 
    public class RawFrame:IRawFrameExtended
    {
        #region Variables
        /// <summary>
        /// Packed pixel buffer, null until Data or CopyFrameData allocates it; once allocated it is
        /// not resized when Width, Height or BitEncoding change later.
        /// </summary>
        protected int[] _data;
        protected bool _skipNewData = false;
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        protected string _dataSourceName;
        protected UInt64 _sequenceID = 0;
        protected DateTime _timeStamp;
        protected Interfaces.Frame.EnergySource _energyOfBeamStatus;
        /// <summary>
        /// Written by GetState and read by SetState; nothing else here assigns it, so it only
        /// carries a value loaded from saved state.
        /// </summary>
        double _calibrationMultiplier = 0;
        protected double _gainStamp = 0;
        protected double _exposureStamp = 0;
        protected int _blacklevelStamp = 0;
        protected double _pixelScaleXum = 1;
        protected double _pixelScaleYum = 1;
        protected double _frameRate;
        protected double _gamma = 1;
        protected double _originalGamma = 1;
        protected bool _lens = true;
        /// <summary>
        /// Only SetState assigns these; otherwise they stay 0.
        /// </summary>
        protected int _maxWidth = 0;
        protected int _maxHeight = 0;
        /// <summary>
        /// The defaults of 1 are overwritten by every constructor shown, so the parameterless one
        /// yields a 0 by 0 frame.
        /// </summary>
        protected int _width = 1;
        protected int _height = 1;
        protected int _offsetX = 0;
        protected int _offsetY = 0;
        protected int _binningX = 1;
        protected int _binningY = 1;
        protected Fenreria.Interfaces.BinType _binType;
        protected Fenreria.Interfaces.DataEncoding _bitEncoding;
        protected Fenreria.Interfaces.RawFrameOptions _options;
        /// <summary>
        /// Bytes reserved past the pixel data; Data turns them into whole ints by integer division,
        /// so 10 bytes add 2 ints.
        /// </summary>
        protected int _extraBufferBytes;
        protected Fenreria.Interfaces.ProcessingStatus _ultracaled;
        protected int _subtractionOffset = 0;
        protected IEnergy _energy;
        /// <summary>
        /// Free-form per-frame metadata; it may be null, and the metadata methods then treat it as
        /// empty.
        /// </summary>
        protected IPersistentStateDictionary _metadata;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts as an empty 8 bit frame: FrameIntSize is 0, and the first read of Data allocates
        /// a single int.
        /// </summary>
        public RawFrame()
        {
            _width = 0;
            _height = 0;
            _bitEncoding = DataEncoding.L8;
        }

        /// <summary>
        /// The forms that the camera plug-ins (096, 099, 117) call: an 8 bit, unbinned frame unless they name
        /// the encoding and binning.
        /// </summary>
        public RawFrame(int width, int height, DataEncoding encoding = DataEncoding.L8, int binningX = 1, int binningY = 1)
            : this(width, height, encoding, binningX, binningY, default(BinType))
        {
        }

        /// <summary>
        /// Sets geometry and binning only; offsets, stamps and gamma keep their field defaults, and
        /// ExtraBufferBytes is 0.
        /// </summary>
        public RawFrame(int width, int height, DataEncoding encoding, int binningX, int binningY, BinType binType)
        {
            _width = width;
            _height = height;
            _bitEncoding = encoding;
            _binningX = binningX;
            _binningY = binningY;
            _binType = binType;
        }

        /// <summary>
        /// Same as the constructor above, but also reserves extraBufferBytes after the pixels; it
        /// repeats the assignments rather than chaining, so a field added to one must be added to
        /// both.
        /// </summary>
        public RawFrame(int width, int height, DataEncoding encoding, int binningX, int binningY, BinType binType, int extraBufferBytes)
        {
            _width = width;
            _height = height;
            _bitEncoding = encoding;
            _binningX = binningX;
            _binningY = binningY;
            _binType = binType;
            _extraBufferBytes = extraBufferBytes;
        }
        #endregion

        #region Methods    
        /// <summary>
        /// Builds a short text of size, binning, binning type, depth and offset. A 640 by 480 frame
        /// binned 2 by 2 with BinType.Binning and L16 gives "640X480:2b:16bpp". Binning 1 by 2 of
        /// any other type with L8 gives "640X480:1X2s:8bpp", and a nonzero offset of 10, 20 appends
        /// ":(10X20)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder format = new StringBuilder();
            format.Append(_width.ToString());
            format.Append("X");
            format.Append(_height.ToString());
            format.Append(":");
            if (_binningX == _binningY)
            {
                format.Append(_binningX.ToString());
            }
            else
            {
                format.Append(_binningX.ToString());
                format.Append("X");
                format.Append(_binningY.ToString());
            }
            if (_binType == BinType.Binning)
            {
                format.Append("b:");
            }
            else
            {
                format.Append("s:");
            }
            format.Append(BitsPerPixel.ToString());
            format.Append("bpp");
            if (_offsetX != 0 || _offsetY != 0)
            {
                format.Append(":(");
                format.Append(_offsetX.ToString());
                format.Append("X");
                format.Append(_offsetY.ToString());
                format.Append(")");
            }
            return format.ToString();
        }
        #endregion

        #region Properties
        public Fenreria.Interfaces.ProcessingStatus Ultracaled { 
            get => _ultracaled; 
            set => _ultracaled = value; 
        }

        public int SubtractionOffset
        {
            get => _subtractionOffset; 
            set => _subtractionOffset = value; 
        }
        /// <summary>
        /// Maps an encoding to its significant bits per pixel, which can be fewer than the bits it
        /// takes in memory: L16_12 reports 12 though FrameIntSize gives it two bytes. Any encoding
        /// not listed, L8 among them, counts as 8.
        /// </summary>
        protected int BPP(DataEncoding encoding)
        {
            switch (encoding)
            {
	            case DataEncoding.L16_10:
                case DataEncoding.BigEndianTenBits:
                    return 10;
	            case DataEncoding.L16_12:
                case DataEncoding.BigEndianTwelveBits:
                case DataEncoding.L12:
                    return 12;
	            case DataEncoding.L16_14:
                case DataEncoding.BigEndianFourteenBits:
                    return 14;
	            case DataEncoding.L16:
                    return 16;
	            case DataEncoding.BigEndianSixteenBits:
                    return 16;
	            case DataEncoding.PinnacleEighteenBits:
                    return 14;
	            case DataEncoding.PackedThirteenBits:
                    return 13;
	            case DataEncoding.S32:
                    return 32;
	            default:
                    return 8;
            }
        }

        public int MaxWidth { get { return _maxWidth; } }

        public int MaxHeight { get { return _maxHeight; } }

        public int OffsetX {
            get { return _offsetX;}
            set { _offsetX = value; }
        }

        public int OffsetY {
            get { return _offsetY;}
            set { _offsetY = value; }
        }

        public int Width {
            get { return _width; }
            set { _width = value; }
        }

        public int Height {
            get { return _height; }
            set { _height = value; }
        }

        public int BinningX { get { return _binningX; } }

        public int BinningY { get { return _binningY; } }

        public BinType BinningType { get { return _binType; } }
        public virtual DataEncoding BitEncoding {
            get { return _bitEncoding; }
            set { _bitEncoding = value; }
        }

        /// <summary>
        /// Goes through the virtual BitEncoding, so a subclass that overrides it changes this
        /// value, while FrameIntSize reads the field directly.
        /// </summary>
        public int BitsPerPixel { get { return BPP(BitEncoding); } }

        /// <summary>
        /// Number of ints the pixels occupy. L8 packs four pixels per int, S32 one, and every other
        /// encoding, including the 10 to 14 bit ones, two. A partial int is rounded up: a 3 by 3 L8
        /// frame needs 9 x 0.25 = 2.25, so 3 ints, and a 3 by 3 L16 frame needs 4.5, so 5.
        /// </summary>
        public virtual int FrameIntSize
        {
            get
            {
                int bytesPerPixel = 2;
                switch (_bitEncoding)
                {
                    case DataEncoding.L8:
                        bytesPerPixel = 1;
                        break;
                    case DataEncoding.S32:
                        bytesPerPixel = 4;
                        break;
                    default:
                        break;
                }
                // The fraction here is ints per pixel: 1 byte gives a quarter int per pixel, 4
                // give one whole int.
                double frameSize = (double)bytesPerPixel / 4.0;
                frameSize *= _width * _height;
                int intSize = (int)frameSize;
                frameSize -= intSize;
                if (frameSize > 0)
                {
                    intSize++;
                }
                return intSize;
            }
        }

        /// <summary>
        /// Allocates on first read: FrameIntSize ints, then ExtraBufferBytes / 4, then one more
        /// int. A 3 by 3 L8 frame with 10 extra bytes gets 3 + 2 + 1 = 6. Later reads return the
        /// same array, whatever the geometry has become.
        /// </summary>
        public virtual int[] Data
        {
            get {
                if (_data == null)
                {
                    _data = new int[FrameIntSize + (_extraBufferBytes/4)+1];
                }
                return _data;
            }
        }

        public Fenreria.Interfaces.RawFrameOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        public bool SkipNewData
        {
            get => _skipNewData;
            set => _skipNewData = value;
        }

        public string DataSourceName
        {
            get => _dataSourceName;
            set => _dataSourceName = value;
        }

        public UInt64 SequenceID
        {
            get => _sequenceID;
            set => _sequenceID = value;
        }

        public DateTime TimeStamp
        {
            get => _timeStamp;
            set => _timeStamp = value;
        }

        /// <summary>
        /// Creates an Energy on first read, so this getter never returns null; CopyAttributes may
        /// later replace it with the source's object.
        /// </summary>
        public IEnergy Energy
        {
            get {
                if (_energy == null)
                {
                    _energy = new Energy();
                }
                return _energy;
            }
        }

        public double GainStamp 
        {
	        get { return _gainStamp; }
            set { _gainStamp = value; }
        }

        public double ExposureStamp
        {
            get { return _exposureStamp; }
            set { _exposureStamp = value; }
        }

        public int BlacklevelStamp 
        {
	        get { return _blacklevelStamp; }
            set { _blacklevelStamp = value; }
        }

        public double PixelScaleXum
        {
            get { return _pixelScaleXum; }
            set { _pixelScaleXum = value; }
        }

        public double PixelScaleYum
        {
            get { return _pixelScaleYum; }
            set { _pixelScaleYum = value; }
        }

        /// <summary>
        /// Values outside 0.01 to 10 are dropped silently and the previous gamma stays;
        /// CopyAttributes assigns the field directly and so skips this check.
        /// </summary>
        public double Gamma
        {
            get { return _gamma; }
            set
            {
               if (value >= .01 && value <= 10)
               {
                   _gamma = value;
               }
            }
        }

        public double OriginalGamma
        {
            get { return _originalGamma; }
            set{ _originalGamma = value; }
        }

        public virtual bool Lens
        {
            get { return _lens; }
            set{ _lens = value; }
        }

        /// <summary>
        /// Copies the stamps first, which throws if size or encoding differ, then copies
        /// FrameIntSize ints from the source's Data. The extra buffer and the trailing int are not
        /// copied. A null _data is allocated the same way Data does it.
        /// </summary>
        public virtual void CopyFrameData(IRawFrame source)
        {
            CopyAttributes(source);
            
            if (_data == null)
            {
                _data = new int[FrameIntSize + (_extraBufferBytes / 4) + 1];
            }
            for(int i = 0; i < FrameIntSize; i++)
            {
                _data[i] = source.Data[i];
            }
        }

        /// <summary>
        /// Requires a non-null source with the same width and height and, unless the source is an
        /// IFrame, the same encoding; otherwise it throws InvalidOperationException before changing
        /// anything. Width, height and encoding are therefore not copied. SkipNewData,
        /// DataSourceName, Options, Ultracaled, MaxWidth, MaxHeight and the calibration multiplier
        /// are not copied either.
        /// </summary>
        public virtual void CopyAttributes(IRawFrame source)
        {
            if (source == null)
            {
                throw new InvalidOperationException("Null source");
            }
            if (source.Width != _width || source.Height != _height || (source.BitEncoding != _bitEncoding && !(source is Fenreria.Interfaces.IFrame)))
            {
                throw new InvalidOperationException("Source must be the same size and encoding");
            }
            _sequenceID = source.SequenceID;
            _timeStamp = source.TimeStamp;
            _gainStamp = source.GainStamp;
            _exposureStamp = source.ExposureStamp;
            _blacklevelStamp = source.BlacklevelStamp;
            _pixelScaleXum = source.PixelScaleXum;
            _pixelScaleYum = source.PixelScaleYum;
            // Keeps the reference from source.Energy rather than cloning it; with a RawFrame
            // source, both frames then share one Energy object.
            _energy = source.Energy;
            _offsetX = source.OffsetX;
            _offsetY = source.OffsetY;
            _binningX = source.BinningX;
            _binningY = source.BinningY;
            _binType = source.BinningType;
            _gamma = source.Gamma;
            _originalGamma = source.OriginalGamma;
            _lens = source.Lens;
            _frameRate = source.FrameRate;
            _subtractionOffset = source.SubtractionOffset;

            // When the source is not IRawFrameExtended, this frame keeps its own metadata. With a
            // RawFrame source, Metadata hands back a new dictionary, so later SetMetadata calls on
            // either frame do not reach the other.
            if (source is IRawFrameExtended extSrc)
            {
                _metadata = extSrc.Metadata;
            }
        }

        public double FrameRate { 
            get => _frameRate; 
            set => _frameRate = value; 
        }

        public int ExtraBufferBytes => _extraBufferBytes;

        #endregion

        #region Persistence

        public string UniqueKey { get { return _uniqueKey; } }

        /// <summary>
        /// Saves the stamps and geometry, not the pixel data, keyed by enum member names. The
        /// timestamp is written in the round-trip "O" format and the encoding as its name, while
        /// BinType is stored as the enum value itself. The energy is nested as its own state
        /// dictionary, and an Energy is created first if none exists. The metadata dictionary is
        /// stored by reference and can be null.
        /// </summary>
        public virtual IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary();
            state[RawFrameState.SEQUENCEID.ToString()] = _sequenceID;
            state[RawFrameState.HEIGHT.ToString()] = _height;
            state[RawFrameState.WIDTH.ToString()] = _width;
            state[RawFrameState.TIMESTAMP.ToString()] = _timeStamp.ToString("O");
            state[RawFrameState.ENERGY.ToString()] = (Energy as IPersistent).GetState();
            state[RawFrameState.POWER_CALIBRATION_MULTIPLIER.ToString()] = _calibrationMultiplier;
            state[RawFrameState.GAINSTAMP.ToString()] = _gainStamp;
            state[RawFrameState.EXPOSURESTAMP.ToString()] = _exposureStamp;
            state[RawFrameState.BLACKLEVELSTAMP.ToString()] = _blacklevelStamp;
            state[RawFrameState.PIXELSCALEXUM.ToString()] = _pixelScaleXum;
            state[RawFrameState.PIXELSCALEYUM.ToString()] = _pixelScaleYum;
            state[RawFrameState.ORIGINALGAMMA.ToString()] = _originalGamma;
            state[RawFrameState.MAXWIDTH.ToString()] = _maxWidth;
            state[RawFrameState.MAXHEIGHT.ToString()] = _maxHeight;
            state[RawFrameState.OFFSETX.ToString()] = _offsetX;
            state[RawFrameState.OFFSETY.ToString()] = _offsetY;
            state[RawFrameState.BINNINGX.ToString()] = _binningX;
            state[RawFrameState.BINNINGY.ToString()] = _binningY;
            state[RawFrameState.BINTYPE.ToString()] = _binType;
            state[RawFrameState.BITENCODING.ToString()] = _bitEncoding.ToString();
            state[RawFrameState.SUBTRACTION_OFFSET.ToString()] = _subtractionOffset;
            state[FrameState.METADATA.ToString()] = _metadata;

            return state;
        }

        /// <summary>
        /// Restores whatever keys are present and leaves fields for missing keys unchanged; any
        /// dictionary that is not a PersistentStateDictionary is ignored. Values are unboxed with
        /// direct casts, so each must hold the exact type GetState wrote, such as UInt64 for the
        /// sequence ID and double for the stamps. A boxed int where a double is expected throws
        /// InvalidCastException.
        /// </summary>
        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes is PersistentStateDictionary node)
            {
                if (node.ContainsKey(RawFrameState.SEQUENCEID.ToString()))
                {
                    _sequenceID = (UInt64)node[RawFrameState.SEQUENCEID.ToString()];
                }
                if (node.ContainsKey(RawFrameState.HEIGHT.ToString()))
                {
                    _height = (int)node[RawFrameState.HEIGHT.ToString()];
                }
                if (node.ContainsKey(RawFrameState.WIDTH.ToString()))
                {
                    _width = (int)node[RawFrameState.WIDTH.ToString()];
                }
                if(node.ContainsKey(RawFrameState.TIMESTAMP.ToString()))
                {
                    // Tries the current culture first, then en-US without defaulting to today's
                    // date; as a last resort it stamps the frame with the local time now rather
                    // than failing.
                    var tm = node[RawFrameState.TIMESTAMP.ToString()].ToString();
                    try
                    { 
                        _timeStamp = DateTime.Parse(tm);
                    }
                    catch
                    {
                        try
                        {
                            var ci = new CultureInfo("en-US", true);
                            _timeStamp = DateTime.Parse(tm, ci, DateTimeStyles.NoCurrentDateDefault);
                        }
                        catch
                        {
                            _timeStamp = DateTime.Now;
                        }
                    }
                }
                // The current format nests the energy as a dictionary. Without it, the older flat
                // keys are gathered under their EnergyState names and handed to the energy in one
                // dictionary, which is empty if none of them is present.
                if (node.ContainsKey(RawFrameState.ENERGY.ToString()))
                {
                    (Energy as IPersistent).SetState((IPersistentStateDictionary)node[RawFrameState.ENERGY.ToString()]);
                }
                else
                { 
                    IPersistentStateDictionary p = new PersistentStateDictionary();
                    if (node.ContainsKey(RawFrameState.ENERGYOFBEAM.ToString()))
                    {
                        p[EnergyState.ENERGYOFBEAM.ToString()] = node[RawFrameState.ENERGYOFBEAM.ToString()];
                    }
                    if (node.ContainsKey(RawFrameState.BeamOverExposed.ToString()))
                    {
                        p[EnergyState.OverExposed.ToString()] = node[RawFrameState.BeamOverExposed.ToString()];
                    }
                    if (node.ContainsKey(RawFrameState.POWER_CALIBRATION_MULTIPLIER.ToString()))
                    {
                        p[EnergyState.POWER_CALIBRATION_MULTIPLIER.ToString()] = node[RawFrameState.POWER_CALIBRATION_MULTIPLIER.ToString()];
                    }
                    if (node.ContainsKey(RawFrameState.BeamPercent.ToString()))
                    {
                        p[EnergyState.Percent.ToString()] = node[RawFrameState.BeamPercent.ToString()];
                    }
                    if (node.ContainsKey(RawFrameState.ENERGYOFBEAMSTATUS.ToString()))
                    {
                        p[EnergyState.ENERGYOFBEAMSTATUS.ToString()] = node[RawFrameState.ENERGYOFBEAMSTATUS.ToString()];
                    }
                    (Energy as IPersistent).SetState(p);
                }
                // Read whichever energy branch ran above, so in the older format the multiplier
                // lands both here and in the energy state.
                if (node.ContainsKey(RawFrameState.POWER_CALIBRATION_MULTIPLIER.ToString()))
                {
                    _calibrationMultiplier = (double)node[RawFrameState.POWER_CALIBRATION_MULTIPLIER.ToString()];
                }
                if (node.ContainsKey(RawFrameState.GAINSTAMP.ToString()))
                {
                    _gainStamp = (double)node[RawFrameState.GAINSTAMP.ToString()];
                }
                if (node.ContainsKey(RawFrameState.EXPOSURESTAMP.ToString()))
                {
                    _exposureStamp = (double)node[RawFrameState.EXPOSURESTAMP.ToString()];
                }
                if (node.ContainsKey(RawFrameState.BLACKLEVELSTAMP.ToString()))
                {
                    _blacklevelStamp = (int)node[RawFrameState.BLACKLEVELSTAMP.ToString()];
                }
                if (node.ContainsKey(RawFrameState.PIXELSCALEXUM.ToString()))
                {
                    _pixelScaleXum = (double)node[RawFrameState.PIXELSCALEXUM.ToString()];
                }
                if (node.ContainsKey(RawFrameState.PIXELSCALEYUM.ToString()))
                {
                    _pixelScaleYum = (double)node[RawFrameState.PIXELSCALEYUM.ToString()];
                }
                if (node.ContainsKey(RawFrameState.ORIGINALGAMMA.ToString()))
                {
                    _originalGamma = (double)node[RawFrameState.ORIGINALGAMMA.ToString()];
                }
                if (node.ContainsKey(RawFrameState.MAXWIDTH.ToString()))
                {
                    _maxWidth = (int)node[RawFrameState.MAXWIDTH.ToString()];
                }
                if (node.ContainsKey(RawFrameState.MAXHEIGHT.ToString()))
                {
                    _maxHeight = (int)node[RawFrameState.MAXHEIGHT.ToString()];
                }
                if (node.ContainsKey(RawFrameState.OFFSETX.ToString()))
                {
                    _offsetX = (int)node[RawFrameState.OFFSETX.ToString()];
                }
                if (node.ContainsKey(RawFrameState.OFFSETY.ToString()))
                {
                    _offsetY = (int)node[RawFrameState.OFFSETY.ToString()];
                }
                if (node.ContainsKey(RawFrameState.BINNINGX.ToString()))
                {
                    _binningX = (int)node[RawFrameState.BINNINGX.ToString()];
                }
                if (node.ContainsKey(RawFrameState.BINNINGY.ToString()))
                {
                    _binningY = (int)node[RawFrameState.BINNINGY.ToString()];
                }
                if (node.ContainsKey(RawFrameState.BINTYPE.ToString()))
                {
                    _binType = (BinType)node[RawFrameState.BINTYPE.ToString()];
                }
                // Parsed by name, ignoring case; an unknown name makes Enum.Parse throw and leaves
                // the remaining keys unread.
                if (node.ContainsKey(RawFrameState.BITENCODING.ToString()))
                {
                    string str = (string)node[RawFrameState.BITENCODING.ToString()];
                    _bitEncoding = (DataEncoding)Enum.Parse(typeof(DataEncoding), str, true);
                }
                // Falls back to the older BackgroundOffset key when the newer one is missing.
                if (node.ContainsKey(RawFrameState.SUBTRACTION_OFFSET.ToString()))
                {
                    _subtractionOffset = (int)node[RawFrameState.SUBTRACTION_OFFSET.ToString()];
                }
                else if (node.ContainsKey(RawFrameState.BackgroundOffset.ToString()))
                {
                    _subtractionOffset = (int)node[RawFrameState.BackgroundOffset.ToString()];
                }
                // If the key is absent, a new empty dictionary replaces whatever metadata the
                // frame had, so loading state without metadata clears it.
                if (!node.TryGetValue(FrameState.METADATA.ToString(), out _metadata))
                {
                    _metadata = new PersistentStateDictionary();
                }
            }
        }


        /// <summary>
        /// Leaves the frame unchanged; unlike SetState, it reads no keys.
        /// </summary>
        public virtual void UpdateState(IPersistentStateDictionary nodes)
        {
        }

        #endregion

        #region Metadata Interface

        /// <summary>
        /// Returns key.DefaultValue when the frame has no metadata dictionary; otherwise it looks
        /// up the key's name, passing the same default.
        /// </summary>
        public T GetMetadata<T>(FrameMetadataKey<T> key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (_metadata == null)
            {
                return key.DefaultValue;
            }
            return _metadata.GetValue<T>(key.MetadataName, key.DefaultValue);
        }

        /// <summary>
        /// Creates the dictionary on first use and overwrites any value already stored under the
        /// key's name.
        /// </summary>
        public void SetMetadata<T>(FrameMetadataKey<T> key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (_metadata == null)
            {
                _metadata = new PersistentStateDictionary();
            }
            _metadata[key.MetadataName] = value;
        }

        /// <summary>
        /// Returns false when there is no dictionary, when the name is absent, or when reading the
        /// value as T throws; in those cases value stays key.DefaultValue.
        /// </summary>
        public bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value)
        {
            value = key.DefaultValue;
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (_metadata == null)
            {
                return false;
            }
            if (!_metadata.ContainsKey(key.MetadataName))
            {
                return false;
            }
            try
            {
                value = _metadata.GetValue<T>(key.MetadataName, key.DefaultValue);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Afterwards GetMetadata returns defaults, TryGetMetadata returns false and Metadata
        /// returns an empty dictionary, until SetMetadata or SetState supplies one.
        /// </summary>
        public void ClearMetadata() => _metadata = null;

        /// <summary>
        /// Hands out a new dictionary holding the same keys and values, so callers can add or
        /// remove entries without touching the frame; the value objects themselves are shared.
        /// </summary>
        public IPersistentStateDictionary Metadata {
            get
            {
                if (_metadata == null)
                {
                    return new PersistentStateDictionary();
                }
                var ret = new PersistentStateDictionary();
                foreach (var k in _metadata.Keys)
                {
                    ret[k] = _metadata[k];
                }
                return ret;
            }
        }

        #endregion


    }
}
