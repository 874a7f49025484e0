namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// Selects which part of a setup is loaded or saved.
    /// </summary>
    public enum SetupType
    {    
        ALL,
        BG,
        SOURCE,

        // Where the main application's setup came from, as the setup and data managers (003, 041)
        // set it: the edition's defaults, a user's setup file, or a data file's settings.
        Default,
        UserSaved,
        File,
    }
}
