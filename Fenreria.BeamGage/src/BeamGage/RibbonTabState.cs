/*
 * Names the ribbon tabs, from Source through Results, as enum values.
 */
namespace Fenreria.BeamGage
{
    public enum RibbonTabState
    {
        Source,
        BeamDisplay,
        Capture,
        Computations,
        Aperture,
        BeamProfile,
        Charts,
        Logger,
        Report,
        Results
    }
}
