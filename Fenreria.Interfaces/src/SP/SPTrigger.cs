/*
 * Adds an SP trigger mode to the generic trigger, and a one-way TriggerChanged callback that
 * reports only the sender.
 */
using System;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.SP
{
    public interface ISPTrigger : ITrigger
    {
        SPTriggerMode TriggerMode { get; set; }
    }

    public interface ISPTriggerChange : ITriggerChange, IServerChange, IUniqueKey
    {
        [System.Runtime.Remoting.Messaging.OneWay]
        void TriggerChanged(Object sender);
    }
}
