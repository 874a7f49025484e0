/*
 * Key for the factory controls ribbon.
 */
namespace Fenreria.Interfaces.Factory
{
    public enum FactoryUIInterfaces
    {
        CONTROLS_RIBBON_FACTORY
    }
}
