namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// How Save treats a file that already exists; NONE means no choice has been made.
    /// </summary>
    public enum AppendOverwrite
    {
        NONE,
        APPEND,
        OVERWRITE,

        // The names that the data manager (041) uses; Configuration writes the settings and no frames.
        Append = APPEND,
        Overwrite = OVERWRITE,
        Configuration,
    }
}
