/*
 * Numbers power and energy result privileges from 0 to 9; POWERENERGY_PRIVILEGE is 0 here and in
 * ComputationPrivileges but 3 in ResultGroupPrivileges.
 */
namespace Fenreria.Interfaces.Computations
{
  public enum PowerEnergyResultsPrivileges
  {
    POWERENERGY_PRIVILEGE,
    POWERENERGYDIALOG_PRIVILEGE,
    TOTAL_PRIVILEGE,
    AVGBEAMPOWER_PRIVILEGE,
    PEAK_PRIVILEGE,
    MIN_PRIVILEGE,
    PEAKPULSEPOWER_PRIVILEGE,
    AVGPULSEPOWER_PRIVILEGE,
    EFFICIENCY_PRIVILEGE,
    PERCENTINAPERTURE_PRIVILEGE
  }
}
