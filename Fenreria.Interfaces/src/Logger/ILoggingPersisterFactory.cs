/*
 * Returns a persister for a log type, optionally per partition (null by default).
 */
namespace Fenreria.Interfaces.Logger
{
    public interface ILoggingPersisterFactory
    {
        ILoggingPersister GetPersister(LogType t, string partition = null);
    }
}
