namespace EvsaLix.Results
{
    /// <summary>
    /// The kind of value a result holds; it picks the translator (units) and the display.
    /// The result engine uses the names after None; the result libraries of the older result
    /// engine use the names that follow them.
    /// </summary>
    public enum ResultType
    {
        NONE,

        PowerEnergy,
        XCoordinate,
        YCoordinate,
        Percentage,
        Bounds,
        BeamWidth,
        OpticalScale,
        Count,
        Qualification,
        File,
        Text,
        Alignment,
        Intensity,

        Angle,
        Area,
        ArrayLine,
        CENTROID,
        CentroidX,
        CentroidY,
        Counts,
        DELTA_RESULT,
        DOUBLE,
        Density2D,
        DisplayablePositionX,
        DisplayablePositionY,
        Distance,
        Distance1D,
        Double,
        DoublePE,
        DoublePower,
        DoubleTotalPE,
        Energy,
        FixedPoints,
        Fluence,
        Fraction,
        Histogram,
        INTEGER,
        Image,
        Interval,
        Length,
        Long,
        LongArray,
        Mm,
        Mm2,
        POINT,
        POLAR,
        POWER,
        Percent,
        Point,
        PositionCoordinateX,
        PositionCoordinateY,
        Power,
        RADIUS,
        RATIO,
        ResultBeamWidth,
        ResultBlackLevel,
        ResultGain,
        ResultInt,
        ResultLines,
        ResultPixel,
        ResultPixelScale,
        ResultTakenExposure,
        ResultTemperature,
        ResultTimestamp,
        Scalar,
        SimpleReadout,
        StatisticReadout,
        StructValue,
        X_COORDINATE,
        Y_COORDINATE,

        /// <summary>
        /// The kinds of the values of object results.
        /// </summary>
        NumberType,
        DoubleType,
        ComplexType,
        DipoleType,
        PointType,
        RectType,
        SizeType,
        BooleanType,
        IntType,
        DoubleIntType,
        RectangleIntType,
        MatrixType,
        StringType,
        ColorType,
        IPointType,
        FPointType,
        BoolMatrixType,
        TimeSpanType,
        DoubleArrayType,
        IntArrayType,
        StringArrayType,
        PointArrayType,
        ImageType,
        DateTimeType,
        ObjectResultType,

        /// <summary>
        /// A result that describes a partition rather than measuring the beam (the automation's results, 075,
        /// read no value of it).
        /// </summary>
        PartitionInfo,

        /// <summary>
        /// An angle shown in degrees (the positional stability's orientation), where Angle follows the
        /// unit chosen for the divergence.
        /// </summary>
        Degrees,
    }
}
