/*
 * Exposes a persistent result window through a read-only property.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultRibbonDockUI
    {
        EvsaLix.Configuration.IPersistent GetResultWindow { get; }

    }
}
