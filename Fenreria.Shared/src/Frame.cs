/*
 * Turns a raw camera frame into a working frame. The frame always reports a 32-bit signed
 * encoding, and the source frame's encoding and lens flag are kept as "original" values. Build one
 * from an IRawFrame or from a size, then refresh it with CopyFrameData or CopyFrameHeader. Both of
 * those go through CopyAttributes, which rejects any source whose size differs from the allocated
 * size. Processing flags, comment and metadata are saved to a state dictionary by GetState and
 * restored by SetState. The pixels are stored either as raw ints or as TIFF bytes.
 */
using System;
using System.Windows.Media.Imaging;
using Fenreria.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using static Fenreria.Interfaces.FrameConstants;

namespace Fenreria.Shared
{
    [Serializable]
    public class Frame : RawFrame, IFrameExtended
    {
        /// <summary>
        /// The allocated size is fixed when the frame is built or restored, and CopyAttributes
        /// checks every later source against it.
        /// </summary>
        private int _allocatedWidth = 1;
        private int _allocatedHeight = 1;

        public Frame(IRawFrame rawFrame)
        {
            // Geometry and stamps are copied, but pixel values are not; the buffer allocated below
            // starts zero-filled until CopyFrameData fills it.
            _maxWidth = rawFrame.MaxWidth;
            _maxHeight = rawFrame.MaxHeight;

            _allocatedWidth = rawFrame.Width;
            _allocatedHeight = rawFrame.Height;
            _offsetX = rawFrame.OffsetX;
            _offsetY = rawFrame.OffsetY;

            _width = rawFrame.Width;
            _height = rawFrame.Height;
            _binType = rawFrame.BinningType;
            _binningX = rawFrame.BinningX;
            _binningY = rawFrame.BinningY;

            _bitEncoding = rawFrame.BitEncoding;
            _lens = rawFrame.Lens;

            // When the source is already a processed frame, its BitEncoding would report S32, so
            // its original encoding and lens are taken instead. This keeps the first source's
            // values through a chain of copies.
            if (rawFrame is IFrame frame)
            {
                _bitEncoding = frame.OriginalEncoding;
                _lens = frame.OriginalLens;
            }

            _data = new int[Width * Height];

            _sequenceID = rawFrame.SequenceID;
            _timeStamp = rawFrame.TimeStamp;
            _gainStamp = rawFrame.GainStamp;
            _exposureStamp = rawFrame.ExposureStamp;
            _blacklevelStamp = rawFrame.BlacklevelStamp;
            _pixelScaleXum = rawFrame.PixelScaleXum;
            _pixelScaleYum = rawFrame.PixelScaleYum;
            _gamma = rawFrame.Gamma;
            _comment = string.Empty;
        }

        /// <summary>
        /// Only size and buffer are set; encoding, binning, stamps and processing flags keep their
        /// default values.
        /// </summary>
        public Frame(Int32 Width, Int32 Height)
        {
            _allocatedWidth = Width;
            _allocatedHeight = Height;
            _width = Width;
            _height = Height;

            _data = new int[Width * Height];

            _sequenceID = 0;
            _comment = string.Empty;
        }

        /// <summary>
        /// For example, if BytesPerPixel were 4, a 640×480 frame would give 1,228,800.
        /// </summary>
        public override int FrameIntSize
        {
            get { return _width * _height * BytesPerPixel; }
        }

        public override DataEncoding BitEncoding
        {
            get
            {
                return DataEncoding.S32;
            }
            // The stored source encoding is changed through OriginalEncoding instead, which writes
            // through base.BitEncoding.
            set
            {
                throw new FieldAccessException("BitEncoding is constant for Frames and can not be set");
            }
        }

        public override void CopyFrameData(IRawFrame source)
        {
            // The header copy comes first because it validates the source size and takes HasData
            // from an IFrame source. A size mismatch throws before any pixel is touched.
            CopyFrameHeader(source);

            // A frame without data keeps its old pixels and its old cached total.
            if (!_hasData)
                return;

            // CopyAttributes has already checked that the source width and height match the
            // allocated size, so this length fits a buffer of that size.
            var length = source.Height * source.Width;

            if (_data == null)
                _data = new int[length];

            for (int i = 0; i < length; i++)
                _data[i] = source.Data[i];

            // Clear out the totals since they are totally wrong now
            _total = 0;
        }
        /// <summary>
        /// Source width and height must equal these, or CopyAttributes throws. They are set again
        /// from the restored size in SetState.
        /// </summary>
        public int AllocatedWidth
        {
            get { return _allocatedWidth; }
        }

        public int AllocatedHeight
        {
            get { return _allocatedHeight; }
        }

        public override bool Lens
        {
            get { return true; }
        }

        public string Comment
        {
            get { return _comment; }
            set
            {
                // Assigning null is ignored, so the previous comment stays.
                if (value == null)
                    return;

                _comment = value;
            }
        }

        public DataEncoding OriginalEncoding
        {
            // Reads and writes the base class's encoding, which this class hides behind its
            // constant S32 override.
            get { return base.BitEncoding; }
            set { base.BitEncoding = value; }
        }
        public int OriginalBitsPerPixel
        {
            get { return BPP(OriginalEncoding); }
        }

        public bool OriginalLens
        {
            get { return _lens; }
        }
        public bool HasData
        {
            get { return _hasData; }
            set { _hasData = value; }
        }

        public ProcessingStatus AutoX
        {
            get { return _autoX; }
            set { _autoX = value; }
        }
        public ProcessingStatus GammaCorrected
        {
            get { return _gammaCorrected; }
            set { _gammaCorrected = value; }
        }
        public ProcessingStatus ReferenceSubtracted
        {
            get { return _referenceSubtracted; }
            set { _referenceSubtracted = value; }
        }
        public ProcessingStatus GainCorrected
        {
            get { return _gainCorrected; }
            set { _gainCorrected = value; }
        }
        public ProcessingStatus BadPixelCorrected
        {
            get { return _badPixelCorrected; }
            set { _badPixelCorrected = value; }
        }
        // Binning is not done in the same way as Normalization/Expansion
        // For a 16 bit image, binning by 2 generates a 15 bit image, binning by 4 a 14 bit
        public int NormalizedShift
        {
            get
            {
                // _bitEncoding holds the source encoding here. For S32 and S16 the shift is the
                // plain depth difference; every other encoding subtracts one more. For example, a
                // 12-bit source that is neither S32 nor S16 gives BitsPerPixel − 13.
                if ((_bitEncoding == DataEncoding.S32) || (_bitEncoding == DataEncoding.S16))
                {
                    return BitsPerPixel - OriginalBitsPerPixel;
                }
                else
                {
                    return BitsPerPixel - OriginalBitsPerPixel - 1;
                }
            }
        }

        public bool Signed
        {
            get
            {
                // Decided from the source encoding, not from the constant S32 reported by
                // BitEncoding.
                return (
                    _bitEncoding == DataEncoding.S16) ||
                    (_bitEncoding == DataEncoding.float16) ||
                    (_bitEncoding == DataEncoding.float32) ||
                    (_bitEncoding == DataEncoding.S32);
            }
        }

        public void CopyFrameHeader(IRawFrame rawFrame)
        {
            // CopyAttributes runs first, so a null or wrongly sized source throws before any flag
            // changes.
            CopyAttributes(rawFrame);

            // With a source that is not an IFrame, HasData, the processing flags and the
            // subtraction offset all keep their previous values.
            if (rawFrame is IFrame frame)
            {
            _hasData = frame.HasData;
            _ultracaled = frame.Ultracaled;
                _autoX = frame.AutoX;
                _gammaCorrected = frame.GammaCorrected;
                _referenceSubtracted = frame.ReferenceSubtracted;
                _gainCorrected = frame.GainCorrected;
                _badPixelCorrected = frame.BadPixelCorrected;
            _subtractionOffset = rawFrame.SubtractionOffset;
        }
        }

        public override void CopyAttributes(IRawFrame source)
        {
            if (source == null)
                throw new InvalidOperationException("Null source");

            // Only width and height are compared, against the allocated size rather than the
            // current one.
            if (source.Width != _allocatedWidth || source.Height != _allocatedHeight)
                throw new InvalidOperationException("Source must be the same size and encoding");

            if (source is IFrame frame)
            {
                _bitEncoding = frame.OriginalEncoding;
                _lens = frame.OriginalLens;
            }
            else
            {
                _bitEncoding = source.BitEncoding;
                _lens = source.Lens;
            }

            _sequenceID = source.SequenceID;
            _timeStamp = source.TimeStamp;
            _gainStamp = source.GainStamp;
            _exposureStamp = source.ExposureStamp;
            _blacklevelStamp = source.BlacklevelStamp;

            _pixelScaleXum = source.PixelScaleXum;
            _pixelScaleYum = source.PixelScaleYum;

            _offsetX = source.OffsetX;
            _offsetY = source.OffsetY;

            _binningX = source.BinningX;
            _binningY = source.BinningY;
            _binType = source.BinningType;

            _gamma = source.Gamma;
            _originalGamma = source.OriginalGamma;

            _frameRate = source.FrameRate;

            // Metadata is replaced only by an IRawFrameExtended source; otherwise the previous
            // value stays.
            if (source is IRawFrameExtended copyFrom)
            {
                //copy the standard attributes
                _metadata = copyFrom.Metadata;
            }
        }

        /// <summary>
        /// Bitmap makes GetState store the pixels as LZW-compressed TIFF bytes; any other value
        /// stores the int array.
        /// </summary>
        public FrameDataType FrameDataStorageType { get; set; }

        public override IPersistentStateDictionary GetState()
        {
            var retval = new PersistentStateDictionary();
            // basenode and retval are the same dictionary, so DATA ends up alongside the other
            // keys.
            IPersistentStateDictionary basenode = retval;
            if (FrameDataStorageType != FrameDataType.Bitmap)
            {
                basenode[FrameState.DATA.ToString()] = _data;
            }
            else
            {
                basenode[FrameState.DATA.ToString()] = SaveAsTiff();
            }

            // DATA_TYPE is saved so that ReadDataFromState knows whether DATA holds an int array
            // or TIFF bytes.
            retval[FrameState.DATA_TYPE.ToString()] = FrameDataStorageType;
            retval[FrameState.COMMENT.ToString()] = _comment;
            retval[FrameState.DATASOURCENAME.ToString()] = _dataSourceName;
            retval[FrameState.HASDATA.ToString()] = _hasData;
            retval[FrameState.ULTRACALED.ToString()] = _ultracaled;
            retval[FrameState.AUTOX.ToString()] = _autoX;
            retval[FrameState.GAMMACORRECTED.ToString()] = _gammaCorrected;
            retval[FrameState.REFERENCESUBTRACTED.ToString()] = _referenceSubtracted;
            retval[FrameState.GAINCORRECTED.ToString()] = _gainCorrected;
            retval[FrameState.BADPIXELCORRECTED.ToString()] = _badPixelCorrected;
            retval[FrameState.METADATA.ToString()] = _metadata;//copy the metadata dictionary

            // The base class state is nested under RAWFRAME rather than merged, and SetState reads
            // it back from that key.
            var baseState = base.GetState();
            retval.Add(FrameState.RAWFRAME.ToString(), baseState);

            return retval;
        }

        public static int[] ReadDataFromState(IPersistentStateDictionary state, int[] possibleBuffer = null)
        {
            // A state without DATA_TYPE is read as raw data.
            if (!state.TryGetValue(FrameState.DATA_TYPE.ToString(), out FrameDataType dataType))
            {
                dataType = FrameDataType.RawData;
            }

            if (dataType == FrameDataType.RawData)
            {
                // The stored array is returned as it is, and possibleBuffer is not used on this
                // path.
                if (state.TryGetValue(FrameState.DATA.ToString(), out int[] data))
                {
                    return data;
                }
            }
            else if (dataType == FrameDataType.Bitmap)
            {
                // Only the TIFF path can reuse possibleBuffer, and only when its length equals the
                // decoded pixel count.
                if (state.TryGetValue(FrameState.DATA.ToString(), out byte[] data))
                {
                    return ReadTiff(data, possibleBuffer);
                }
            }

            // Reached when the expected DATA entry is missing or has the wrong type, or when the
            // storage type is neither RawData nor Bitmap.
            return null;
        }

        // The TIFF forms stand apart, so that a frame of raw data keeps and reads its state where
        // the imaging types are not there (Mono has no WPF).
        private byte[] SaveAsTiff() => this.FillBitmapWithFrame().SaveAsTiffRaw(TiffCompressOption.Lzw);

        private static int[] ReadTiff(byte[] data, int[] possibleBuffer)
        {
            // The stream is disposed once the pixel ints have been extracted.
            using (var ms = new System.IO.MemoryStream(data))
            {
                var frame = ms.ReadTiffFrame(0);
                return frame.GetFrameData(possibleBuffer);
            }
        }

        public override void SetState(IPersistentStateDictionary nodes)
        {
            // Any other dictionary implementation leaves the frame unchanged.
            if (nodes is PersistentStateDictionary)
            {
                var basenode = (IPersistentStateDictionary)nodes[FrameState.RAWFRAME.ToString()];
                // The base state must be restored first: the allocated size is taken from the
                // _width and _height it sets.
                base.SetState(basenode);

                _allocatedHeight = _height;
                _allocatedWidth = _width;

                // The current buffer is offered for reuse. If DATA is absent, _data becomes null.
                _data = ReadDataFromState(nodes, _data);

                // Each optional entry sits in its own try, so a missing key or a wrong type leaves
                // that field unchanged. A missing comment is the one exception: it falls back to
                // an empty string.
                try { _comment = (string)nodes[FrameState.COMMENT.ToString()]; } catch { _comment = string.Empty; }
                try { _dataSourceName = (string)nodes[FrameState.DATASOURCENAME.ToString()]; } catch { }
                try { _hasData = (bool)nodes[FrameState.HASDATA.ToString()]; } catch { }
                try { _ultracaled = (ProcessingStatus)nodes[FrameState.ULTRACALED.ToString()]; } catch { }
                try { _autoX = (ProcessingStatus)nodes[FrameState.AUTOX.ToString()]; } catch { }
                try { _gammaCorrected = (ProcessingStatus)nodes[FrameState.GAMMACORRECTED.ToString()]; } catch { }
                try { _referenceSubtracted = (ProcessingStatus)nodes[FrameState.REFERENCESUBTRACTED.ToString()]; } catch { }
                try { _gainCorrected = (ProcessingStatus)nodes[FrameState.GAINCORRECTED.ToString()]; } catch { }
                try { _badPixelCorrected = (ProcessingStatus)nodes[FrameState.BADPIXELCORRECTED.ToString()]; } catch { }

                if (!nodes.TryGetValue(FrameState.METADATA.ToString(), out _metadata))
                {
                    _metadata = null;
                }
                _total = 0; //null the total!
            }
        }

        public override void UpdateState(IPersistentStateDictionary nodes)
        {
        }

        //keep track of the current total as has data is toggled
        double _total;
        /// <summary>
        /// A positive cached value is returned as it is. Otherwise, for a frame with data, the
        /// width×height pixels are summed in a long; for example, a 2×2 frame holding 10, 20, 30
        /// and 40 gives 100.
        /// </summary>
        public double Total
        {
            get
            {
                if (_total > 0)
                    return _total;
                if (!HasData)
                    return 0;
                else
                {
                    long result = 0;

                    var count = _width * _height;
                    for (int i = 0; i < count; i++)
                        result += Data[i];

                    return result;
                }
            }
        }

        private string _comment;
        /// <summary>
        /// These flags are copied only from IFrame sources in CopyFrameHeader and are written to
        /// and read from state.
        /// </summary>
        private bool _hasData;
        private ProcessingStatus _autoX;
        private ProcessingStatus _gammaCorrected;
        private ProcessingStatus _referenceSubtracted;
        private ProcessingStatus _gainCorrected;
        private ProcessingStatus _badPixelCorrected;
    }
}
