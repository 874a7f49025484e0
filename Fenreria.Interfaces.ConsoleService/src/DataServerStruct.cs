using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 DataServer struct
    /// </summary>
    [Serializable]
    public struct DataServerStruct
    {
        /// <summary>
        /// To verify compitibility of the DataServer
        /// </summary>
        public string Version;
        /// <summary>
        /// Process ID
        /// </summary>
        public int ProcessID;
        /// <summary>
        /// Shared DataServer
        /// </summary>
        public object Dataserver;
    }
}
