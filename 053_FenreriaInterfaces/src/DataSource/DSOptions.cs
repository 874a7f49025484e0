namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Options for a local data source.
    /// </summary>
    public enum DSOptions
    {
        Local_CCC,
        Local_VCC
    }
}
