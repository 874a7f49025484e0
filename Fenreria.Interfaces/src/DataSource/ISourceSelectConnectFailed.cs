/*
 * Gives the FileManagerStatus explaining why a source selection failed.
 */
using Fenreria.Interfaces.Setup;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISourceSelectConnectFailed
    {
        FileManagerStatus ReasonForFailure { get; }
    }
}
