/*
 * Declares one notification per IHistogramViewModel property and action, six in all, each passing
 * the sender; none is [OneWay], so a remote caller waits for each to finish.
 */
namespace Fenreria.Interfaces.Charts
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IHistogramViewModelChange: IServerChange, IUniqueKey
    {
        void AutoScaleChanged(object sender);
        void XZoomChanged(object sender);
        void YZoomChanged(object sender);
        void PanDownChanged(object sender);
        void PanUpChanged(object sender);
        void ResetPanZoomChanged(object sender);
    }
}
