namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// For getting server instance
    /// </summary>
    public enum ServerTypes
    {
        /// <summary>
        /// BGP
        /// </summary>
        BGP_=0,
        /// <summary>
        /// BGE
        /// </summary>
        BGE_=1,
        /// <summary>
        /// Beam Maker
        /// </summary>
        BM_=2,
        /// <summary>
        /// The product that the automation client (075) looks for before BGP
        /// </summary>
        BSTONE=3,
    }
}
