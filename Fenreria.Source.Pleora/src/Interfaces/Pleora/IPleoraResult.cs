namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Return the canonical state of an IPleoraXxx interface
    /// </summary>
    public interface IPleoraResult
    {
        /// <summary>
        /// The last operation completed without error
        /// </summary>
        bool OK { get; }

        /// <summary>
        /// Numeric value indicating the outcome of the last operation
        /// </summary>
        uint Code { get; }

        /// <summary>
        /// Description of the last operation's (numeric) outcome / code.
        /// </summary>
        string Desc { get; }
    }
}
