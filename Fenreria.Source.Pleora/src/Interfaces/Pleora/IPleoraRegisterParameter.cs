namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Interface to set/get Pleora register data.
    /// </summary>
    public interface IPleoraRegisterParameter
    {
        /// <summary>
        /// Read the register
        /// </summary>
        void Get(byte[] buffer, int length);

        /// <summary>
        /// Write the register
        /// </summary>
        void Set(byte[] buffer, int length);

        /// <summary>
        /// How many bytes are there in the register?
        /// </summary>
        int Length { get; }
    }
}
