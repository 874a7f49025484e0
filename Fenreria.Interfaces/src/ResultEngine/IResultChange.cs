/*
 * IResult change callbacks: value (numeric or object overload), name, ISO, type, pass/fail
 * verdict, min and max. Every one is OneWay, so remoting callers do not wait for the handler.
 */
using System.Windows;
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IResultChange : IServerChange
    {
        [OneWay]
        void ResultChanged(double? value);

        [OneWay]
        void ResultChanged(object value);

        [OneWay]
        void NameChanged(object sender);

        [OneWay]
        void IsoChanged(object sender);

        [OneWay]
        void TypeChanged(object sender);

        [OneWay]
        void PassedChanged(object sender);

        [OneWay]
        void MinChanged(object sender);

        [OneWay]
        void MaxChanged(object sender);
    }
}
