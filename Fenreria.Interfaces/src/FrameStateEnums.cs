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

        // A frame that is not binned (033's capture's default frame).
        None,

        // The binning of the SP plug-in's (114) video modes (written "s" in a frame's name, as its
        // format names have it).
        Adjacent,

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

        // Encodings that 039's raw frame and frame name, which none above stands for: big-endian,
        // packed 13 bit, 18 bit, floating point.
        BigEndianTenBits = R16_14 + 1,
        BigEndianTwelveBits,
        BigEndianFourteenBits,
        BigEndianSixteenBits,
        PackedThirteenBits,
        PinnacleEighteenBits,
        float16,
        float32,

        // Encodings that 033's processor tells apart, which none above stands for: N bits at the top
        // of a 16 bit word (ColorMonoN), 8 bits in the upper byte (Color15), one camera's own (SpiricIP).
        ColorMono10 = float32 + 1,
        ColorMono12,
        ColorMono14,
        Color15,
        SpiricIP,

        // The simulated beam source's (021) top hat and signed encodings.
        TopHatRat1 = SpiricIP + 1,
        TopHatRat2,
        TopHatRat3,
        Signed16Bit31,
        Signed16Bit21,
        Signed16Bit20,

        // A 16 bit Bayer mosaic, one of the pixel formats that the GigE camera core (108)
        // translates.
        BayerRG16 = Signed16Bit20 + 1,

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

        // The error display (095) shows this one as the plain text "Some Test String".
        SomeTestString,

        // The data source's screens (087): a source that failed while running, and an ultracal
        // that the camera's limits refused.
        TechnicalDifficulty,
        Ultracal,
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
    };

    public enum M2FrameState
    {
        CURRENT_Z_LOCATION,
        ULTRACAL_STDDEV,
        MANUAL_APERTURE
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

        // What 033's exposure and gain calculator and its AutoX report of a step: the peak is in
        // range, exposure or gain was set, one of them changed, no calculator is there, the black
        // level is being moved.
        Default = NotDonePyrocam + 1,
        Manual,
        ExposureChanged,
        GainChanged,
        NotFullInRange,
        LowLightConditions,
    }

    public enum RawFrameOptions
    {
        None,
        FileConsoleFrame,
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

        // The keys of older files that 039's raw frame reads into its energy (the percent and the
        // over-exposure) and its background offset.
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
