/*
 * One-way notification that a reference subtraction was selected.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IReferenceSubtractChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SubtractionSelected(object sender);
    }
}
