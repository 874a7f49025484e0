namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// A helper for building remoting channels for communicating with Fenreria's Console Service process.
    /// </summary>
    public interface IChannelBuilder
    {
        /// <summary>
        /// Creates or retrieves an existing <see cref="IRemotingChannel"/> for communicating with
        /// Fenreria's Console Service process.
        /// </summary>
        /// <param name="channelName">The name of the channel to be created.</param>
        /// <returns>An <see cref="IRemotingChannel"/>.</returns>
        IRemotingChannel BuildChannel(string channelName);

        /// <summary>
        /// Returns a unique port name that can be used with the <see cref="BuildChannel"/>.
        /// </summary>
        string GetUniquePortName();
    }
}
