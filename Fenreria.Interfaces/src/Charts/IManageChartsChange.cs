/*
 * Declares one notification, ChartRemoved, with no arguments and not marked [OneWay].
 */
namespace Fenreria.Interfaces.Charts
{
    using Fenreria.TreePattern.Interfaces;

    public interface IManageChartsChange : IServerChange, IUniqueKey
    {
        void ChartRemoved();
    }
}
