namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Non-uniformity correction applied by Talnezo cameras.
    /// </summary>
    public enum CorrectionType
    {
        None,
        TwoPoint,
        // The correction that the Talnezo plug-in (119) loads from a correction pack file.
        NUCPack,
        // The correction that the Talnezo user interface (120) sets when two-point correction is off.
        Uniformity,
    }
}
