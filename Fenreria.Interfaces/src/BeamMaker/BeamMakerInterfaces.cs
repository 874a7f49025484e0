namespace Fenreria.Interfaces.BeamMaker
{
    public enum BeamMakerInterfaces
    {
        // ReSharper disable once InconsistentNaming
        BEAMMAKERACCESS,
        // ReSharper disable once InconsistentNaming
        BEAMMAKER,
        // ReSharper disable once InconsistentNaming
        LAGUERRE,
        // ReSharper disable once InconsistentNaming
        HERMITE,
        DONUT,
        // ReSharper disable once InconsistentNaming
        NOISE
    }
}
