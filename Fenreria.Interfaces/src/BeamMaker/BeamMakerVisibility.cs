namespace Fenreria.Interfaces.BeamMaker
{
    /// <summary>
    /// Sections of the beam maker whose visibility can be controlled.
    /// </summary>
    public enum BeamMakerVisibility
    {
        MODEGENERATOR,
        FRAMEFORMAT,
        FRAMERATE,
        BEAMSIZE,
        NOISEGENERATOR,
        // ReSharper disable once InconsistentNaming
        LAGUERREVC,
        // ReSharper disable once InconsistentNaming
        HERMITEVC,
        DONUTVC,
        BEAMSELECTION,
        // The beam's phase panel of the simulated beam source's user interface (097).
        BEAMADVANCED
    }
}
