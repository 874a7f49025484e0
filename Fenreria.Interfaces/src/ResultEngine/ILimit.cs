/*
 * Exposes a read-only ILimitingFormat. IManualAperture, IAutoAperture, ICursor, IPartition and
 * INamedPartition all extend it.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ILimit
    {
        ILimitingFormat LimitingFormat { get; }
    }
}
