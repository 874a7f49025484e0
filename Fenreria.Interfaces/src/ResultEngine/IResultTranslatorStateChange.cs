/*
 * One state-change callback, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultTranslatorStateChange : IServerChange
    {  
        void StateChanged(object sender);
    }
}
