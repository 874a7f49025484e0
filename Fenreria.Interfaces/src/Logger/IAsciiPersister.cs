namespace Fenreria.Interfaces.Logger
{
    /// <summary>
    /// Enables or disables ascii persistence.
    /// </summary>
    public interface IAsciiPersister
    {
        /// <summary>
        /// Write-only flags; true asks for ascii output and false turns it off.
        /// </summary>
        bool Ascii { get; set; }
    }
}
