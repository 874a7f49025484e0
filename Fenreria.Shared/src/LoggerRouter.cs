/*
 * Relays logger notices to subscribers, covering logging state, partition, logging name and
 * errors. Each method raises its own event with the sender. The events are declared ahead of their
 * raising methods, which has no effect on behavior.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class LoggerRouter : SingletonRefObject, ILoggerChange, IServerChange, IUniqueKey
    {
        public void LoggingChanged(object sender)
        {
            LoggingChange?.Invoke(sender);
        }

        public string UniqueKey => _uniqueKey;

        public event Void_Object LoggingChange;

        public event Void_Object PartitionChange;

        public event Void_Object LoggingNameChange;

        public event Void_Object LoggingErred;

        public void PartitionChanged(object sender)
        {
            PartitionChange?.Invoke(sender);
        }

        public void LoggingNameChanged(object sender)
        {
            LoggingNameChange?.Invoke(sender);
        }

        public void LoggingError(object sender)
        {
            // LoggingError raises LoggingErred, so errors reach handlers as events, not as
            // exceptions.
            LoggingErred?.Invoke(sender);
        }

        private readonly string _uniqueKey = Guid.NewGuid().ToString();
    }
}
