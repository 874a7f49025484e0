/*
 * Relays data-source start/stop status and source exceptions, each through its own event raised
 * with the caller's sender; with no subscribers, a call does nothing. The GUID key is fixed per
 * instance.
 */
using System;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class SourceStartStopChangeRouter :
        SingletonRefObject,
        ISourceStartStopChange
    {
        public event Void_Object SourceStatusChange;

        public void SourceStatusChanged(object sender)
        {
            SourceStatusChange?.Invoke(sender);
        }

        public event Void_Object SourceExcepted;

        public void DataSourceExcepted(object sender)
        {
            SourceExcepted?.Invoke(sender);
        }

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
