namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Axis along which data is compressed; NONE means no compression.
    /// </summary>
    public enum CompressionAxis
    {
        X,
        Y,
        NONE,

        // The names that 033's processor uses: compressing vertically removes columns (along X),
        // horizontally rows (along Y).
        Vertical = X,
        Horizontal = Y,
        None = NONE,
    }
}
