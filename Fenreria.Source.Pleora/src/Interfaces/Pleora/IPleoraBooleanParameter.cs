namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// What are the parameters for a single boolean capable device?
    /// </summary>
    public interface IPleoraBooleanParameter
    {
        /// <summary>
        /// Accessor to on/off values
        /// </summary>
        bool Value { get; set; }
    }
}
