/*
 * The method DataSourceStatusChange raises StatusChange with the sender; UniqueKey is a
 * per-instance Guid string.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class SourceStartStopMonitorChangeRouter : ISourceStartStopMonitorChange
    {
        public event Void_Object StatusChange;

        public void DataSourceStatusChange(object sender)
        {
            StatusChange?.Invoke(sender);
        }

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
