namespace Fenreria.Remoting
{
    /// <summary>
    /// Channel mode that will be used for communication between the data server and the SvAgent.
    /// </summary>
    public enum ChannelMode
    {
        /// <summary>
        /// TCP/IP
        /// </summary>
        Tcp,

        /// <summary>
        /// Interprocess Communication - faster interprocess communication.
        /// </summary>
        Ipc
    }
}
