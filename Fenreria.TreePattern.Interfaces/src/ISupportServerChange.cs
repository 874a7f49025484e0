using System;

namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Events for server information change
    /// </summary>
    [Serializable]
    public sealed class ServerChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Value is set once here and has no setter, so handlers cannot replace what the server
        /// reported.
        /// </summary>
        public ServerChangeEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// Events for server information change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    [Serializable]
    public delegate void ServerChangeEventHandler<T>(object sender, ServerChangeEventArgs<T> e);

    /// <summary>
    /// Support Server change status information callback interface
    /// </summary>
    public interface ISupportServerChange
    {
        /// <summary>
        /// Add a listener for the server side change event - call if supported
        /// </summary>
        /// <param name="callback">implemented following interface</param>
        /// <returns>true if success</returns>
        bool AddCallback(IServerChange callback);

        /// <summary>
        /// Remove a listener for the server side change event
        /// </summary>
        /// <param name="callback">implemented following interface</param>
        /// <returns>true if success</returns>
        bool RemoveCallback(IServerChange callback);

        /// <summary>
        /// As per the character of the callback, refresh the status immediately through the callback
        /// </summary>
        void EventRefresh(IServerChange callback);

    }

    /// <summary>
    /// All three helpers return false or do nothing when the server does not implement
    /// ISupportServerChange, so callers may pass any object, including null.
    /// </summary>
    public static class ServerChangeExtensions
    {
        /// <summary>
        /// try to add a callback
        /// </summary>
        public static bool TryAddCallback(this IServerChange callback, object server)
        {
            // The as cast yields null both for a null server and for one without change support;
            // neither case throws.
            ISupportServerChange object_server = server as ISupportServerChange;
            if (object_server != null)
            {
                return object_server.AddCallback(callback);
            }
            return false;
        }

        /// <summary>
        /// Unlike add and remove, this gives no result, so a caller cannot tell whether a refresh
        /// was sent.
        /// </summary>
        public static void TryEventRefresh(this IServerChange callback, object server)
        {
            ISupportServerChange object_server = server as ISupportServerChange;
            if (object_server != null)
            {
                object_server.EventRefresh(callback);
            }
        }

        /// <summary>
        /// try to remove a callback
        /// </summary>
        public static bool TryRemoveCallback(this IServerChange callback, object server)
        {
            ISupportServerChange object_server = server as ISupportServerChange;
            if (object_server != null)
            {
                return object_server.RemoveCallback(callback);
            }
            return false;
        }
    }

    /// <summary>
    /// Servers that being copied to network servers should support this interface
    /// </summary>
    public interface ICallbackCopyable
    {
        /// <summary>
        /// Copy all the callbacks, if any
        /// </summary>
        void CopyCallbacks(ISupportServerChange supportServerChange);
    }

    /// <summary>
    /// ClientName is the only member, and nothing here reads it.
    /// </summary>
    public interface IRouterChange
    {
        /// <summary>
        /// Who is talking
        /// </summary>
        string ClientName { get; }

    }
}
