/*
 * Numbers computation privileges, computation UI interfaces and aperture shapes from 0 in
 * declaration order, so POWERENERGY_PRIVILEGE here is 0 and SCALING_PRIVILEGE is 4.
 */
namespace Fenreria.Interfaces.Computations
{
    public enum ComputationPrivileges
    {
        POWERENERGY_PRIVILEGE,
        BEAMWIDTH_PRIVILEGE,
        __DIVERGENCE_PRIVILEGE,
        STATISTICS_PRIVILEGE,
        SCALING_PRIVILEGE
    }

    public enum ComputationUIInterfaces
    {
        COMPUTATION_UI,
        APERTURE_UI,
        COMPUTATIONS_QAT,
        UI_SETTINGS,
    }

    /// <summary>
    /// CIRCLE is 2 and ELLIPSE 3; the trailing comma adds no member.
    /// </summary>
    public enum EApertureShapes
    {
        SQUARE,
        RECTANGLE,
        CIRCLE,
        ELLIPSE,
    }
}
