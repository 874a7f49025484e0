using System;

namespace Fenreria.Interfaces.Pleora
{
    ///<summary>
    /// Interface to Pleora UXS: PvU3V and PvIPEngine.
    /// </summary>
    public interface IPleoraSystem : IDisposable
    {
        /// <summary>
        /// Identifies attached interfaces (adaptors) of the given type.
        /// </summary>
        uint GetInterfaceCount();

        /// <summary>
        /// Enumerates all adapters.
        /// </summary>
        IPleoraResult Find();

        /// <summary>
        /// Will find by MAC or IP, could support searching by SN or key-value pairs if needed
        /// </summary>
        /// <param name="deviceToFind"></param>
        /// <returns></returns>
        string FindDevice(string deviceToFind);

        /// <summary>
        /// Returns information about an adapter.
        /// </summary>
        IPleoraInterface GetInterface(uint index);
    }
}
