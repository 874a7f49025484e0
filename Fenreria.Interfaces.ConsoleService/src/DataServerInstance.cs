using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Details a specific data server instance
    /// </summary>
    [Serializable]
    public class DataServerInstance
    {
        /// <summary>
        /// Creates a new instance of <see cref="DataServerInstance"/>
        /// </summary>
        /// <param name="request">The original data server request for this instance</param>
        /// <param name="serverId">The id of the running server</param>
        /// <param name="processId">The id of the process running the server</param>
        /// <param name="dataServer">The data server in this instance</param>
        public DataServerInstance(DataServerRequest request, string serverId, int processId, object dataServer)
        {
            // The class is marked Serializable, but DataServer is an object, so serializing an
            // instance needs that object to be serializable or marshal-by-reference.
            Request = request;
            ServerId = serverId;
            ProcessId = processId;
            DataServer = dataServer;
        }

        /// <summary>
        /// The original request for this data server instance
        /// </summary>
        public DataServerRequest Request { get; }

        /// <summary>
        /// The Id of the running server
        /// </summary>
        public string ServerId { get; }

        /// <summary>
        /// The Id of the process running the server
        /// </summary>
        public int ProcessId { get; }

        /// <summary>
        /// The data server in this instance
        /// </summary>
        public object DataServer { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            // ServerId is not part of this text; two instances differ here only by request and
            // process id.
            return $"{Request} with process id {ProcessId}";
        }
    }
}
