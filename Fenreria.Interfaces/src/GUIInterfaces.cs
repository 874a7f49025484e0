/*
 * Declares the base GUI contracts that IRibbonDockUI combines: a UI collection with its core
 * trunk, and a visibility string. It also declares a ribbon privilege enum and a UI key enum.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces
{
    public interface IAbstractGUI
    {
        object UICollection { get; }

        ICoreLogicTrunk CoreLogicTrunk { get; }
    }

    public interface IVisibilityPersistence
    {
        string VisibilityPersistenceString { get; }
    }

    public enum RibbonDockUIPrivilege
    {
        DATASOURCE_PRIVILEGE,
        BEAMDISPLAY_PRIVILEGE,
        CAPTURE_PRIVILEGE,
        COMPUTATIONS_PRIVILEGE,
        APERTURE_PRIVILEGE,
        BEAMPROFILE_PRIVILEGE,
        CHARTS_PRIVILEGE,
        LOGGING_PRIVILEGE,
        PRINT_PRIVILEGE,
        FACTORY_PRIVILEGE,
    }

    public enum UIInterfaces
    {
        STATUS_BAR,
    }
}
