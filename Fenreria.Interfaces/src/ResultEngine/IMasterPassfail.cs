/*
 * Master pass/fail control: an enable flag, an ActionTrigger that picks Pass or Fail, TTL, beep
 * and stop toggles, registration of results, and a read-only Passed.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IMasterPassFail : ISupportServerChange
    {
        bool Enabled { get; set;}
        PassFailActionTrigger ActionTrigger { get; set; }
        bool IsTTLEnabled { get; set; }
        bool IsBeepEnabled { get; set; }
        bool IsStopEnabled { get; set; }
        void RegisterResult(IResult result);
        void UnregisterResult(IResult result);
        bool Passed { get; }
    }
}
