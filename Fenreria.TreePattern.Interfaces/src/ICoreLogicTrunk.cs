namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// A node of the logic tree: it hands out its services by name (AddInterfaceX / GetInterfaceX)
    /// and passes listeners on to the services that support them.
    /// </summary>
    public interface ICoreLogicTrunk : ISupportInterfaceX, ISupportServerChange
    {
    }
}
