/*
 * Names the result manager's interfaces; its only member, RESULT_MANAGER, is 0.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultManagerInterfaces
    {
        RESULT_MANAGER
    }
}
