namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Marks a listener for server side changes. Each service takes the listeners of its own change
    /// interface, which derives from this one, through ISupportServerChange.AddCallback.
    /// </summary>
    public interface IServerChange
    {
    }
}
