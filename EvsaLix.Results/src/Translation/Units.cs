namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Units of lengths. The values are saved with the setup: add new units at the end.
    /// </summary>
    public enum LengthUnits
    {
        Pixels = 1,
        Microns,
        Millimeters,
        Centimeters,
        Meters,
        Inches,
        Mils,
        Nanometer,

        // The area units of the fixed area translator (011): square millimetres and microns; a beam
        // width in microns gives its areas in square microns.
        mm2 = 100,
        um2,
    }

    /// <summary>
    /// Units of divergence angles; saved with the setup.
    /// </summary>
    public enum AngleUnits
    {
        Milliradians = 1,
        Degrees,

        MilliRad = Milliradians,
        Degree = Degrees,
    }

    /// <summary>
    /// SI prefixes of power units; no prefix is the watt itself.
    /// </summary>
    public enum PowerUnits
    {
        None,
        Mega,
        Kilo,
        Milli,
        Micro,
        Nano,
        Pico,
    }

    /// <summary>
    /// SI prefix of power and energy values; saved with the setup. None is no prefix.
    /// </summary>
    public enum EnergyUnitQuantifier
    {
        None,
        Mega,
        Kilo,
        Milli,
        Micro,
        Nano,
        Pico,
    }

    /// <summary>
    /// Whether a power meter reads power or energy; saved with the setup.
    /// </summary>
    public enum EnergyUnitBase
    {
        None,
        Energy,
        Power,
    }

    /// <summary>
    /// What the energy monitor measures: nothing (values stay in counts), energy (J) or power (W).
    /// Beam, Energy and Power are the same under the names of the older result engine.
    /// </summary>
    public enum EnergyMonitorType
    {
        None,
        Joules,
        Watts,

        Beam = None,
        Energy = Joules,
        Power = Watts,
        // The same under the names of the result engine's contracts and translators.
        NONE = None,
        ENERGY = Joules,
        POWER = Watts,
    }
}
