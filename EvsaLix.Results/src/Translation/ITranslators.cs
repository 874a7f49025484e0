namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Turns base values (pixels, counts, fractions) into the units the user chose, and back.
    /// </summary>
    public interface IResultValueTranslator
    {
        string DefaultFormat { get; }

        string Units { get; }

        double Translate(double value);

        double TranslateToBase(double value);
    }

    public interface IScaleTranslator : IResultValueTranslator
    {
        double OpticalScaleMultiplier { get; }

        double Translate(double value, double opticalScaleMultiplier);

        double TranslateToBase(double value, double opticalScaleMultiplier);
    }

    public interface ILengthTranslator : IScaleTranslator
    {
        LengthUnits LengthUnits { get; }

        LengthUnits DefaultUnits { get; }

        double PixelPitch { get; }

        double Translate(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null);

        double TranslateToBase(double value, LengthUnits lengthUnits, double? pixelPitch = null, double? opticalScaleMultiplier = null);
    }

    public interface IXCoordTranslator : ILengthTranslator
    {
        double OriginCenterX { get; }

        double Translate(double value, double originCenterX, LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null);

        double TranslateToBase(double value, double originCenterX, LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null);
    }

    public interface IYCoordTranslator : ILengthTranslator
    {
        double OriginCenterY { get; }

        double Translate(double value, double originCenterY, LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null);

        double TranslateToBase(double value, double originCenterY, LengthUnits? lengthUnits = null, double? pixelPitch = null, double? opticalScaleMultiplier = null);
    }

    public interface IDistanceTranslator : IResultValueTranslator
    {
        LengthUnits DistanceUnits { get; }

        LengthUnits DefaultUnits { get; }

        double Translate(double value, LengthUnits distanceUnits);

        double TranslateToBase(double value, LengthUnits distanceUnits);
    }

    public interface IIntensityTranslator : IResultValueTranslator
    {
        int Shift { get; }
    }

    public interface IPETranslator : IResultValueTranslator
    {
        EnergyUnitQuantifier Quantifier { get; }

        bool ApplyEnergyMultiplier { get; set; }

        double TranslateToBase(double value, EnergyUnitQuantifier energyUnitQuantifier);
    }

    /// <summary>
    /// A power or energy translator whose prefix can be set apart from the shared one.
    /// </summary>
    public interface IPEQuantifierTranslator : IPETranslator
    {
        EnergyUnitQuantifier? QuantifierOverride { get; set; }
    }

    /// <summary>
    /// Power or energy per area.
    /// </summary>
    public interface IFluenceTranslator : IPEQuantifierTranslator
    {
    }
}
