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
    }
}
