using EvsaLix.Results;
using System;
using System.Windows;

namespace Fenreria.Interfaces
{
    #region Enums/Constants, etc.

    public enum BinType
    {
        Binning,
        Sample,

        // The name that 039's raw frame uses.
        Binary = Binning,

        // The names that the Quabevel plug-in (026) gives a 1x1 format (fast) and a binned one
        // (pixels summed).
        BIN_TYPE_FAST = Sample,
        BIN_TYPE_SUM = Binning,

        // A frame that is not binned (033's capture's default frame).
        None,

        // The names that the SP plug-in (114) gives a format that is not binned, and the binning
        // of its video modes (written "s" in a frame's name, as its format names have it).
        BIN_1x1 = None,
        Adjacent = None + 1,

        // The Talnezo frame setter's (119) binning, set by the user.
        UserSet,
    }

    /// <summary>
    /// Values follow declaration order: L8 = 0, S32 = 10, R16_8 = 11, R16_14 = 14. Inserting before
    /// S32 renumbers every R16 entry.
    /// </summary>
    public enum DataEncoding
    {
        L8,
        L12,
        L16,
        L16_8,
        L16_10,
        L16_12,
        L16_14,
        S16,
        S16_13,
        S16_14,
        S32, // Singned 32 bit format needed for :last frame: functions
             // in BkgdInterfaces and ISubtraction

        R16_8, /*Reformat from 12 camera to 8*/
        R16_10, /*Reformat from 12 camera to 10*/
        R16_12, /*Reformat from 12 camera to 12*/
        R16_14, /*Reformat from 12 camera to 14*/

        // The names that 039's raw frame and frame use: the same encodings, and those that have
        // none above (big-endian, packed 13 bit, 18 bit, floating point).
        Mono8 = L8,
        TenBits = L16_10,
        TwelveBits = L16_12,
        PackedTwelveBits = L12,
        FourteenBits = L16_14,
        MonoSixteenBits = L16,
        ThirtyTwoBits = S32,
        int16 = S16,
        int32 = S32,
        BigEndianTenBits = R16_14 + 1,
        BigEndianTwelveBits,
        BigEndianFourteenBits,
        BigEndianSixteenBits,
        PackedThirteenBits,
        PinnacleEighteenBits,
        float16,
        float32,

        // The names that the Quabevel plug-in (026) uses: a byte, and 12 or 14 bits in a 16 bit
        // word (its 16 bit pixel format holding the camera's 12 bits).
        ENCODING_UINT = L8,
        ENCODING_UINT_LG12 = L16_12,
        ENCODING_UINT_LG14 = L16_14,
        LUCAM_PF_8 = L8,
        LUCAM_PF_16 = L16_12,

        // The names that the SP plug-in (114) uses: a byte, and 12 bits in a 16 bit word, as the
        // camera's packed pixels are unpacked.
        INT08 = L8,
        UnsignedIntegerMsbAligned8Bits = L8,
        UnsignedIntegerMsbAligned12Bits = L16_12,

        // The names that the Talnezo plug-in (119) gives its cameras' raw 12 and 14 bits in a 16 bit
        // word.
        Raw12INSB = L16_12,
        Raw14INSB = L16_14,

        // The names that 033's processor, AutoX, video trigger and reference use. Each switch there
        // takes every name once, so each stands for its own encoding: N bits at the bottom of a 16
        // bit word (Fenreria_ColorMonoN, U16, I16, N16), signed 16 bit ones (ColorMono16,
        // ColorMonoN_16, UInt16), 32 bit ones (Mono32bpp, Int32), and those that have none above:
        // N bits at the top of a 16 bit word (ColorMonoN_GapM), 8 bits in the upper byte (Color15),
        // and one camera's own (SpiricIP).
        U8 = L8,
        ColorRGB_8 = L16_8,
        Fenreria_ColorMono10 = L16_10,
        Fenreria_ColorMono10_Gap6 = L16_10,
        U16 = L16_10,
        Fenreria_ColorMono12 = L16_12,
        Fenreria_ColorMono12_Gap4 = L16_12,
        I16 = L16_12,
        Fenreria_ColorMono14 = L16_14,
        Fenreria_ColorMono14_Gap2 = L16_14,
        N16 = L16_14,
        ColorRGB_16 = L16,
        U12L = L16,
        I12 = L12,
        ColorMono16 = S16,
        SignedInt16 = S16,
        UInt16 = S16,
        ColorMono14_16 = S16_14,
        ColorMono13_16 = S16_13,
        Mono32bpp = S32,
        Int32 = S32,
        ColorMono10 = float32 + 1,
        ColorMono10_Gap6 = ColorMono10,
        ColorMono12,
        ColorMono12_Gap4 = ColorMono12,
        U12 = ColorMono12,
        ColorMono14,
        ColorMono14_Gap2 = ColorMono14,
        Color15,
        SpiricIP,

        // The names that the simulated beam source (021) gives its frame formats and its
        // generator (029) writes by: a byte (U8), 12 and 16 bits at the bottom of a 16 bit word,
        // 8 bits in the upper byte and 12 bits at the top (the normed formats); the generator's
        // left shifts of 8, 6, 4 and 2 are those of 8, 10, 12 and 14 bits at the top of a 16 bit
        // word. Its top hat and signed encodings have none above.
        dencUINT8 = L8,
        dencUINT12 = L16_12,
        dencUINT16 = L16,
        dencUINT12Normed = ColorMono12,
        dencUINT8Norm16 = Color15,
        Grayscale8 = L8,
        Intensity12BitLeftJustified = L16_12,
        Intensity16BitLeftJustified = L16,
        Intensity10BitLeftJustified = Color15,
        Intensity8BitLeftJustified = ColorMono10,
        Intensity6BitLeftJustified = ColorMono12,
        Intensity4BitLeftJustified = ColorMono14,
        TopHatRat1 = SpiricIP + 1,
        TopHatRat2,
        TopHatRat3,
        Signed16Bit31,
        Signed16Bit21,
        Signed16Bit20,

        // The names under which the GigE camera core (108) translates a camera's pixel format: 12
        // bits at the bottom of a 16 bit word, packed 12 bit, 16 bit, and a 16 bit Bayer mosaic,
        // which has none above.
        Mono12 = L16_12,
        Mono12Packed = L12,
        Mono16 = L16,
        BayerRG16 = Signed16Bit20 + 1,

        // The Pyrocam III's (111) frames: 14 bits at the bottom of a 16 bit word.
        UNCALIBRATED_MONO = L16_14,

        // The colour, double and unsigned 32 bit encodings that the simulated beam source's frame format
        // dialog (097) names, which have none above.
        RGB10 = BayerRG16 + 1,
        RGB12,
        RGB14,
        DOUBLE,
        U32,
    }

    /// <summary>
    /// Information = 0, UserInteractionRequired = 1, Critical = 2.
    /// </summary>
    public enum ErrorCriticality
    {
        Information,
        UserInteractionRequired,
        Critical
    }

    /// <summary>
    /// None is 0, so an unset ErrorMessage reads as None.
    /// </summary>
    public enum ErrorMessage
    {
        None,
        BadDataFile,
        CannotCreate,

        SourceStartStopReSelectDS,

        UnableToLoad,
        UnableToPrint,
        UnableToSave,

        ElevatedPrivilegesNeeded,

        // The names that the shared user interface's error display (095) uses: the same message,
        // and its test message.
        StartStopReSelectDS = SourceStartStopReSelectDS,
        SomeTestString = ElevatedPrivilegesNeeded + 1,
    }

    public enum FrameDataType
    {
        IntegerArray, // Native Nightview data type or TIFF converted to Nightview data type.
        Tiff,

        // The names that 039's frame uses: its pixels as ints, or as a TIFF bitmap.
        RawData = IntegerArray,
        // The second program's frame export (018): frames stored as their pixels, not as TIFF.
        Binary = IntegerArray,
        Bitmap = Tiff,
    }

    /// <summary>
    /// Most names mirror IFrame members, for example COMMENT with Comment, HASDATA with HasData and
    /// AUTOX with AutoX.
    /// </summary>
    public enum FrameState
    {
        DATA,
        COMMENT,
        DATASOURCENAME,
        DATASOURCESERIALNUMBER,

        HASDATA,

        ULTRACALED,
        GAMMACORRECTED,
        REFERENCESUBTRACTED,
        GAINCORRECTED,
        AUTOX,
        BADPIXELCORRECTED,
        RAWFRAME,

        METADATA,

        DATA_TYPE,
        MULTITAP,

        SMEAR_CORRECTED,
        SMEAR_CORRECTION_DIRECTION,

        SATURATED,

        BLOOMING_CORRECTED,
        CAMERA_TEMPERATURE,

        // The names that 039's frame and its metadata keys use.
        FrameData = DATA,
        // The names that the second program's frame import (018) uses.
        DataArray = DATA,
        DataType = DATA_TYPE,
        Comment = COMMENT,
        DataSourceName = DATASOURCENAME,
        DataSourceSerialNumber = DATASOURCESERIALNUMBER,
        HasData = HASDATA,
        Ultracaled = ULTRACALED,
        GammaCorrected = GAMMACORRECTED,
        ReferenceSubtracted = REFERENCESUBTRACTED,
        GainCorrected = GAINCORRECTED,
        AutoX = AUTOX,
        BadPixelCorrected = BADPIXELCORRECTED,
        RawFrame = RAWFRAME,
        Metadata = METADATA,
        FrameDataType = DATA_TYPE,
        Multitap = MULTITAP,
        SmearCorrected = SMEAR_CORRECTED,
        SmearCorrectedDirection = SMEAR_CORRECTION_DIRECTION,
        Saturated = SATURATED,
        BloomingCorrected = BLOOMING_CORRECTED,
        CameraTemperature = CAMERA_TEMPERATURE,
    };

    public enum M2FrameState
    {
        CURRENT_Z_LOCATION,
        ULTRACAL_STDDEV,
        MANUAL_APERTURE,

        // The names that 039's metadata keys use.
        ZLocation = CURRENT_Z_LOCATION,
        UltracalStandardDeviation = ULTRACAL_STDDEV,
        ManualAperture = MANUAL_APERTURE,
    }

    /// <summary>
    /// NotOn is 0 and is therefore the value of an unset status. Done is 1. Every later member is a
    /// NotDone form, so a completion test must compare with Done rather than with NotDone alone.
    /// </summary>
    public enum ProcessingStatus
    {
        NotOn,
        Done,
        NotDone,
        NotDoneAutoX,
        NotDoneSize,
        NotDoneLocation,
        NotDoneGain,
        NotDoneExposure,
        NotDoneBlackLevel,
        NotDoneBitsPerPixel,

        NotDoneBinning,
        NotDoneBitEncoding,
        NotDoneFrameRate,
        NotDoneLens,
        NotDonePyrocam,

        // The name that 039's metadata keys use for a step that was not asked for.
        Nothing = NotOn,

        // The names that 033's processor, smear and blooming correction use: a step that was not
        // asked for, one that was applied, and the reason a stored frame (ultracal, reference) did
        // not match the frame and was not applied.
        None = NotOn,
        Applied = Done,
        Completed = Done,
        Processed = Done,
        Ultracaled = Done,
        Ultracal = Done,
        Reference = Done,
        GainCorrect = Done,
        Gamma = Done,
        BadPixelCorrect = Done,
        NotProcessed = NotDone,
        AutoX = NotDoneAutoX,
        FrameSize = NotDoneSize,
        FrameOffset = NotDoneLocation,
        Gain = NotDoneGain,
        Exposure = NotDoneExposure,
        NBB = NotDoneBlackLevel,
        Bpp = NotDoneBitsPerPixel,
        Binning = NotDoneBinning,
        Encoding = NotDoneBitEncoding,
        FrameRate = NotDoneFrameRate,
        Lens = NotDoneLens,

        // What 033's exposure and gain calculator and its AutoX report of a step: the peak is in
        // range, exposure or gain was set, one of them changed, no calculator is there, the black
        // level is being moved.
        Default = NotDonePyrocam + 1,
        Manual,
        ExposureChanged,
        GainChanged,
        NotFullInRange,
        LowLightConditions,
        // The names that the second program's calibration status (018) uses: not run yet, and under way.
        Unknown = NotOn,
        Busy = NotDone,
        // The names that the Pyrocam III (111) gives a frame that its camera is still correcting, and
        // one that it has corrected.
        Underway = NotDone,
        Complete = Done,
    }

    public enum RawFrameOptions
    {
        None,
        FileConsoleFrame,
        // A colour frame of 24 bit pixels, which 033's processor takes as 32 bit data.
        Color24,
    }

    /// <summary>
    /// Names mirror IRawFrame and IRawFrameFormat members, for example WIDTH, OFFSETX, BINNINGX and
    /// BITENCODING.
    /// </summary>
    public enum RawFrameState
    {
        SEQUENCEID,
        HEIGHT,
        WIDTH,
        TIMESTAMP,

        ENERGYOFBEAM,
        ENERGYUNITS,
        ENERGYOFFRAME,
        ENERGYOFBEAMSTATUS,
        ENERGY,
        POWER_CALIBRATION_MULTIPLIER,

        GAINSTAMP,
        EXPOSURESTAMP,
        BLACKLEVELSTAMP,
        PIXELSCALEXUM,
        PIXELSCALEYUM,
        ORIGINALGAMMA,

        MAXWIDTH,
        MAXHEIGHT,
        OFFSETX,
        OFFSETY,
        BINNINGX,
        BINNINGY,
        BINTYPE,
        BITENCODING,

        SUBTRACTION_OFFSET,
        ULTRACAL_OFFSET,

        // The names that 039's raw frame uses; the beam keys, the percent, the over-exposure and
        // the background offset are those of older files, which it reads into its energy.
        SequenceID = SEQUENCEID,
        Height = HEIGHT,
        Width = WIDTH,
        TimeStamp = TIMESTAMP,
        Energies = ENERGY,
        BeamEnergy = ENERGYOFBEAM,
        BeamStatus = ENERGYOFBEAMSTATUS,
        CalibrationMultiplier = POWER_CALIBRATION_MULTIPLIER,
        GainStamp = GAINSTAMP,
        ExposureStamp = EXPOSURESTAMP,
        BlackLevelStamp = BLACKLEVELSTAMP,
        PixelScaleXum = PIXELSCALEXUM,
        PixelScaleYum = PIXELSCALEYUM,
        OriginalGamma = ORIGINALGAMMA,
        MaxWidth = MAXWIDTH,
        MaxHeight = MAXHEIGHT,
        OffsetX = OFFSETX,
        OffsetY = OFFSETY,
        BinningX = BINNINGX,
        BinningY = BINNINGY,
        BinType = BINTYPE,
        BitEncoding = BITENCODING,
        SubtractionOffset = SUBTRACTION_OFFSET,
        BeamPercent = ULTRACAL_OFFSET + 1,
        BeamOverExposed,
        BackgroundOffset,
    };

    public enum SystemInterfaces
    {
        PROCESS
    }

    #endregion

    #region Interfaces
    /// <summary>
    /// Adds per-step ProcessingStatus flags and allocation size on top of the raw frame.
    /// </summary>
    public interface IFrame : IRawFrame
    {
        string Comment { get; set; }

        /// <summary>
        /// OriginalEncoding is settable but OriginalBitsPerPixel is read-only.
        /// </summary>
        DataEncoding OriginalEncoding { get; set; }
        int OriginalBitsPerPixel { get; }
        bool OriginalLens { get; }

        bool HasData { get; set; }

        ProcessingStatus AutoX { get; set; }
        ProcessingStatus GammaCorrected { get; set; }
        ProcessingStatus ReferenceSubtracted { get; set; }
        ProcessingStatus GainCorrected { get; set; }
        ProcessingStatus BadPixelCorrected { get; set; }

        int NormalizedShift { get; }

        bool Signed { get; }

        int AllocatedWidth { get; }
        int AllocatedHeight { get; }

        double Total { get; }

        void CopyFrameHeader(IRawFrame rawFrame);
    }


    public interface IFrameExtended : IFrame, IFrameMetadata
    {
        EvsaLix.Configuration.IPersistentStateDictionary Metadata { get; }
    }
    /// <summary>
    /// Names read return type, then parameters. For example, Void_Bool takes a bool and returns
    /// nothing, while String_Void takes nothing and returns a string.
    /// </summary>
    namespace Events
    {
        public delegate String String_Void();
        public delegate void Void_Bool(Boolean b);
        public delegate void Void_BoolString(Boolean b, String str);
        public delegate void Void_Double(Double dbl);
        public delegate void Void_Error(Exception exception);
        public delegate void Void_Int(Int32 i);
        public delegate void Void_NullableDateTime(DateTime? dt);
        public delegate void Void_NullableDouble(Double? dbl);
        /// <summary>
        /// Same signature as Void_Object, but a separate delegate type. The two are not assignable
        /// to each other.
        /// </summary>
        public delegate void Void_NullableObject(Object sender);
        public delegate void Void_Object(Object sender);
        public delegate void Void_Point(Point p);
        public delegate void Void_PointDouble(Point p, Double angle);
        public delegate void Void_String(String str);
        public delegate void Void_Ulong(UInt64 u);
        public delegate void Void_Void();
    }

    /// <summary>
    /// FrameMetadataKey&lt;T&gt; ties each key to its value type, so reads return T without a cast.
    /// TryGetMetadata suits keys that may be absent.
    /// </summary>
    public interface IFrameMetadata
    {
        T GetMetadata<T>(FrameMetadataKey<T> key);
        bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value);
        void SetMetadata<T>(FrameMetadataKey<T> key, T value);
        void ClearMetadata();
    }
    #endregion
}
