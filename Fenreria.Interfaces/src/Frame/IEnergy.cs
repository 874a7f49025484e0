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

        // The keys under which 039's raw frame hands its energy the percent and over-exposure of
        // older files.
        Percent = ENERGYUNITS + 1,
        OverExposed,
    }


    /// <summary>
    /// NONE is zero, so a default or uninitialised value reads as having no energy source.
    /// </summary>
    public enum EnergySource { NONE = 0, POWER_METER, INTERPOLATED,
        // Two sources that the result engine's energy monitor treats apart: a fixed value, and a
        // pyroelectric camera that measures energy itself.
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
