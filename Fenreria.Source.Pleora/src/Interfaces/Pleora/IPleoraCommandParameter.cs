namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Interface for command (button) type parameters
    /// </summary>
    public interface IPleoraCommandParameter
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        IPleoraResult Execute();
    }
}
