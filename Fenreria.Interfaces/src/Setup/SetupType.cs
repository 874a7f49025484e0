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

        // A setup that restores the data source and no screens' state, after which the main
        // program's core (004) skips the display, profile, result, chart and report parts.
        HeadlessResults,

        // The names that the data source manager (086) reads: a setup of all parts restores the
        // source, one of the source part keeps crop and capture, one without it (BG) no source state.
        NORMAL = ALL,
        MINIMAL = SOURCE,
        STANDALONE = BG,
    }
}
