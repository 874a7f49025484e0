/*
 * ReceiveData takes a frame together with its line collection; Calculate takes no arguments and
 * returns nothing.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICalculate : IServerChange
    {
        void ReceiveData(IFrame frame, ILineCollection lines);
        void Calculate();
    }
}
