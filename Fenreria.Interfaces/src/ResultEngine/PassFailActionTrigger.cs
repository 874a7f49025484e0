/*
 * The value of IMasterPassFail.ActionTrigger: act on a pass or on a fail.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PassFailActionTrigger
    {
        Pass,
        Fail
    }
}
