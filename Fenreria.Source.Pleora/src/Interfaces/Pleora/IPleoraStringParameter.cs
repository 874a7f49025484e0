namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// What are the parameters for a single string capable device?
    /// </summary>
    public interface IPleoraStringParameter
    {
        /// <summary>
        /// Access string value
        /// </summary>
        string Value { set; get; }
    }
}
