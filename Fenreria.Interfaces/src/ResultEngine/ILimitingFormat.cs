/*
 * Read-only, persistent limiting-region geometry: major and minor sizes, center, integer offsets,
 * rotation and an on-axis flag, plus type and shape from ILimitingProperties.
 */
using System.Windows;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ILimitingFormat : ILimitingProperties, IPersistent
    {
        double Major { get; }
        double Minor { get; }
        Point Center { get; }
        int OffsetX { get; }
        int OffsetY { get; }
        double Rotation { get; }
        bool OnAxis { get; }
    }
}
