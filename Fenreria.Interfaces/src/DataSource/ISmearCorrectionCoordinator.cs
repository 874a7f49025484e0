/*
 * Reports whether smear correction is supported, with server change notification.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISmearCorrectionCoordinator : ISupportServerChange
    {
        bool IsSupported { get; }
    }
}
