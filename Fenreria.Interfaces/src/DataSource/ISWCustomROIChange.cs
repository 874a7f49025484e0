/*
 * One-way notifications for the custom ROI switch, the region, and centering on X or Y.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISWCustomROIChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SWCustomROIOnChanged(object sender);

        [OneWay]
        void SWROIChanged(object sender);

        [OneWay]
        void SWROICenterXChanged(object sender);

        [OneWay]
        void SWROICenterYChanged(object sender);
    }
}
