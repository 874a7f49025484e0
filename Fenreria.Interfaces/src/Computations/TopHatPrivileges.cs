/*
 * Numbers tophat result privileges from 0 to 8; TOPHAT_PRIVILEGE is 0 here but 5 in
 * ResultGroupPrivileges.
 */
namespace Fenreria.Interfaces.Computations
{
    public enum TopHatPrivileges
    {
        TOPHAT_PRIVILEGE,
        FLATNESS_PRIVILEGE,
        AREA_PRIVILEGE,
        POWER_PRIVILEGE,
        FRACTIONAL_PRIVILEGE,
        AVERAGE_PRIVILEGE,
        UNIFORMITY_PRIVILEGE,
        PLATEAU_PRIVILEGE,
        STEEPNESS_PRIVILEGE
    }
}
