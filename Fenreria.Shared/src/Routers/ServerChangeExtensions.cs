using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Extends <see cref="IServerChange"/> with some useful methods.
    /// </summary>
    public static class ServerChangeExtensions
    {
        /// <summary>
        /// Triggers an action if cast of this object to type of <typeparamref name="T"/> was successful.
        /// </summary>
        /// <typeparam name="T">Cast target type.</typeparam>
        /// <param name="action">Triggered if cast was successful.</param>
        /// <remarks>
        /// This method is used when accessing the 'server' instance in the interface callbacks is done without a particular type in mind.
        /// Instead of checking cast success with 'if', a call to this method is simpler and takes less loc.
        /// </remarks>
        /// <example>
        /// 
        /// ExecuteOnSuccess((Interfaces.ResultEngine.IPartitionChange partitioningChange) =>
        /// {
        ///     ...some use of the 'partitioningChange' argument...
        /// });
        /// </example>
        /// <example>
        /// 
        /// The call above does the same as the call below:
        /// 
        /// Interfaces.ResultEngine.IPartitionChange partitioningChange = server as Interfaces.ResultEngine.IPartitionChange;
        /// if(partitioningChange != null)
        /// {
        ///     ...some use of the 'partitioningChange' argument...
        /// }
        /// </example>
        public static void TryAs<T>(this IServerChange serverChange, Action<T> action)
            where T : class, IServerChange
        {
            // A null source throws even though an 'as' cast of null would simply fail quietly.
            if (serverChange == null) throw new ArgumentNullException(nameof(serverChange));
            // The action is checked before the type test, so a null action throws even when the
            // cast would not succeed.
            if (action == null) throw new ArgumentNullException(nameof(action));

            // A pattern match is used because T is constrained to a class; when the object is not
            // a T, nothing runs and no error is raised.
            if (serverChange is T instance)
            {
                // The action runs synchronously on the caller's thread and gets the same object,
                // now typed as T.
                action(instance);
            }
        }
    }
}
