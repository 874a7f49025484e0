namespace Fenreria.Interfaces.Factory
{
    /// <summary>
    /// Key for the factory ribbon.
    /// </summary>
    public enum FactoryUIInterfaces
    {
        CONTROLS_RIBBON_FACTORY,

        // The name that the factory manager (089's copy, built in 010) loads its user interface under.
        FACTORY_V1 = CONTROLS_RIBBON_FACTORY
    }
}
