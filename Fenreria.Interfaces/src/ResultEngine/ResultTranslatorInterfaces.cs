namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Keys for result translator services; each *_TRANSLATOR entry converts a result into one kind
    /// of unit.
    /// </summary>
    public enum ResultTranslatorInterfaces
    {
        /// <summary>
        /// Entries are identified by name and position, so new members belong at the end.
        /// </summary>
        ENUMERATOR,
        RESULT,
        ORIGIN,
        STATISTIC,
        STATE,
        OPTICAL_SCALE,
        LENGTH_TRANSLATOR,
        XCOORD_TRANSLATOR,
        YCOORD_TRANSLATOR,
        AREA_TRANSLATOR,
        POWER_TRANSLATOR,
        PE_TRANSLATOR,
        FLUENCE_TRANSLATOR,
        PERCENTAGE_TRANSLATOR,
        PE_PERCENTAGE_TRANSLATOR,
        BASE_TRANSLATOR,
        DEGREE_TRANSLATOR,
        ANGLE_TRANSLATOR,
        SCALE_TRANSLATOR,
        INT_TRANSLATOR,
        STERADIAN_TRANSLATOR,
        RESULT_ENGINE,
        PARTITION_DELTA_RESULT,
        FIXED_AREA_TRANSLATOR,
        BPP_TRANSLATOR,
        DISTANCE_TRANSLATOR,
        INTENSITY_TRANSLATOR,
        EXPOSURE_TRANSLATOR,
        GAIN_TRANSLATOR,
        BLACKLEVEL_TRANSLATOR,
        WAVELENGTH_TRANSLATOR,
        TEMPERATURE_TRANSLATOR,
        OBJECT_TRANSLATOR,

        // Names that the result translator hands out under and no member had: results shown in a
        // results window, text of ellipse results, and the translators of the kinds of object
        // results.
        DISPLAYEDRESULT,
        ELLIPSE_STRING,
        IntASNUMBER, DblASNUMBER, CmplxASNUMBER, DipoleASNUMBER, PointASNUMBER, RectASNUMBER, SizeASNUMBER,
        BoolASNUMBER, IntASINT, DoubleAsInt, RectAsInt, MatrixAsNumber, StringAsString, ColorAsColor,
        IPointAsString, FPointAsString, BoolMatrixAsBool, TimeSpanAsString, DoubleArrayAsNumber,
        IntArrayAsNumber, StringArrayAsString, PointArrayAsNumber, ImageAsNumber,
    }
}
