/*
 * Numbers result groups in declaration order, from DIVERGENCE_PRIVILEGE = 0 to TOPHAT_PRIVILEGE =
 * 5.
 */
namespace Fenreria.Interfaces.Computations
{
    public enum ResultGroupPrivileges
    {
        DIVERGENCE_PRIVILEGE,
        FRAMEINFO_PRIVILEGE,
        GAUSSIAN_PRIVILEGE,
        POWERENERGY_PRIVILEGE,
        SPATIAL_PRIVILEGE,
        TOPHAT_PRIVILEGE
    }
}
