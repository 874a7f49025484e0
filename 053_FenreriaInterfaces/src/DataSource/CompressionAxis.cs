namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Axis along which data is compressed; NONE means no compression.
    /// </summary>
    public enum CompressionAxis
    {
        X,
        Y,
        NONE
    }
}
