/*
 * One callback for each IMasterPassFail setting: enabled, action trigger, TTL, beep and stop. Each
 * is given only the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IMasterPassFailChange : IServerChange
    {
        void EnableChanged(object sender);
        void ActionTriggerChanged(object sender);
        void IsTTLEnabledChanged(object sender);
        void IsBeepEnabledChanged(object sender);
        void IsStopEnabledChanged(object sender);
    }
}
