/*
 * Registers and unregisters floating result containers.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultManager
    {
        void RegisterFloatingResultContainer(IFloatingResultContainer container);
        void UnregisterFloatingResultContainer(IFloatingResultContainer container);
    }
}
