using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.SP
{
    /// <summary>
    /// An SP camera API call (SPAPIDLL.dll) that returned an error; the message names the call and
    /// its result.
    /// </summary>
    [Serializable]
    public class SPAPIException : Exception
    {
        public SPAPIException(string message)
            : base(message)
        {
        }

        protected SPAPIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An SP camera feature that could not be set up.
    /// </summary>
    [Serializable]
    public class SPCameraException : Exception
    {
        public SPCameraException(string message)
            : base(message)
        {
        }

        protected SPCameraException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
