namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Options for a local data source.
    /// </summary>
    public enum DSOptions
    {
        Local_CCC,
        Local_VCC,
        // None is a source's default (039's DSInfo, DataSourceInfo); Display is what the data
        // server's provider (014) gives back at shut down; ActiveOnNetwork and FILE_FORMAT_V10 put
        // the option in front of a source's text (039).
        None,
        Display,
        ActiveOnNetwork,
        FILE_FORMAT_V10
    }
}
