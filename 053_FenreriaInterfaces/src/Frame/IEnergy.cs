using System.Collections.Generic;
using EvsaLix.Results.Translation;

namespace Fenreria.Interfaces.Frame
{
    /// <summary>
    /// The numeric order of these members is a contract: ENERGYOFBEAM is pinned to zero and the
    /// rest count up by one, so inserting a member shifts every later value.
    /// </summary>
    public enum EnergyState
    { 
        ENERGYOFBEAM=0, 
        ENERGY_BASE, 
        ENERGY_QUANTIFIER, 
        ENERGYOFFRAME, 
        ENERGYOFBEAMSTATUS,
        POWER_CALIBRATION_MULTIPLIER,
        ENERGYUNITS,

        // The names that 039's energy uses, and those that its raw frame gives the keys of older
        // files (Raw is the beam's energy, IdBadge the units as one string).
        Beam = ENERGYOFBEAM,
        UnitBase = ENERGY_BASE,
        Quantifier = ENERGY_QUANTIFIER,
        Frame = ENERGYOFFRAME,
        Status = ENERGYOFBEAMSTATUS,
        PowerCalibrationMultiplier = POWER_CALIBRATION_MULTIPLIER,
        IdBadge = ENERGYUNITS,
        Raw = ENERGYOFBEAM,
        CalibrationMultiplier = POWER_CALIBRATION_MULTIPLIER,
        Percent = ENERGYUNITS + 1,
        OverExposed,
    }


    /// <summary>
    /// NONE is zero, so a default or uninitialised value reads as having no energy source.
    /// </summary>
    public enum EnergySource { NONE = 0, POWER_METER, INTERPOLATED,
        // The names that 039's energy uses; it reads the upper case ones of older files as these.
        Unknown = NONE, PowerMeter = POWER_METER, UserEntered = INTERPOLATED,
        // The names that a source (033's RawDataSourceBase) stamps its frames with.
        NoPowerMeterReadingAvailable = NONE, PowerMeterReadingAvailable = POWER_METER,
        // The names that the result engine's energy monitor uses for its source: none, a reading
        // that the frame carries, a value the user entered (a calibration); and two sources that
        // it treats apart (a fixed value, a pyroelectric camera that measures energy itself).
        None = NONE, Frame = POWER_METER, User = INTERPOLATED, Calibrated = INTERPOLATED,
        Fixed = INTERPOLATED + 1, PYROELECTRIC,
        // The source that export (088) tells apart from all others: frames from it are not
        // calibrated, so their values are written as counts.
        Analog,
        // Readings that frames played back from a data file carry (050's calibration is off for them).
        FromFile }


    public interface IEnergy
    {
        /// <summary>
        /// Paired with Status, which tells whether this value came from a power meter or was
        /// interpolated.
        /// </summary>
        double Beam { get; set; }
        EnergySource Status { get; set; }
        double PowerCalibrationMultiplier { get; set; }
        IList<string> EnergyUnitStrings { get; }
        EnergyUnitBase UnitBase { get; set; }
        EnergyUnitQuantifier UnitQuantifier { get; set; }
    }
}
