namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Non-uniformity correction applied by Talnezo cameras.
    /// </summary>
    public enum CorrectionType
    {
        None,
        TwoPoint
    }
}
