/*
 * Reports a read-only on-axis flag and is told each time an off-axis result is created or removed.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IIndicateOnAxis : ISupportServerChange
    {
        bool OnAxis { get;  }

        void OffAxisResultCreated();
        void OffAxisResultRemoved();
    }
}
