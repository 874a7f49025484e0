/*
 * Lifecycle and signalling calls: Initialize, IsOpen, Pulse, Close and Dispose.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IManageTTL
    {
        void Close();
        void Dispose();
        void Initialize();
        bool IsOpen();
        void Pulse();
    }
}
