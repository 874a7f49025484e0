using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Quabevel
{
    public interface IQuabevelAccessChange : IServerChange, IUniqueKey
    {
        /// <summary>
        /// Each flag in IQuabevelAccess has a matching OneWay callback here; adding a flag needs a
        /// callback here too.
        /// </summary>
        [OneWay] void FrameFormatOnChanged(object sender);
        [OneWay] void FrameRateOnChanged(object sender);
        [OneWay] void EGBOnChanged(object sender);
        [OneWay] void TriggerOnChanged(object sender);
        [OneWay] void CaptureOnChanged(object sender);
        [OneWay] void LucamInfoOnChanged(object sender);
        [OneWay] void LucamFWInfoOnChanged(object sender);
    }
}
