/*
 * One callback for changed display names, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOnEnumeratorChange : IServerChange
    {
        void OnDisplayNamesChanged( object sender );
    }
}
