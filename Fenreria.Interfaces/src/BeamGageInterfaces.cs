/*
 * Declares a three-member enum, beginning with BG_LAYOUT and ending with RESULT_WINDOW_MANAGER.
 */
namespace Fenreria.Interfaces
{
    public enum BeamGageInterfaces
    {
        BG_LAYOUT,
        BEAMGAGE_TRUNK,
        RESULT_WINDOW_MANAGER,
    }
}
