/*
 * Takes processors in and out through Register and UnRegister, and reports whether Processing is
 * under way.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IMonitorProcesses : ISupportServerChange
    {
        void Register(ISupportServerChange processor);
        void UnRegister(ISupportServerChange processor);
        bool Processing { get; }
    }
}
