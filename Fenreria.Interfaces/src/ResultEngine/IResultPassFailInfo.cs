namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A result that says why it failed its limits (018's result listeners show it).
    /// </summary>
    public interface IResultPassFailInfo
    {
        string FailureMessage { get; }
    }
}
