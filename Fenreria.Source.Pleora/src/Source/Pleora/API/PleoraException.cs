using PvDotNet;
using System;
using System.Runtime.Serialization;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This class wraps the PvDotNet.PvException class for use in the API, since the type of that class is torn out
    /// from within a method when calls are abstracted with a serializable boundry between layers
    /// </summary>
    [Serializable]
    public class PleoraException : Exception
    {
        /// <summary>
        /// The result that this wraps
        /// </summary>
        public PvResult Result { get; }

        /// <summary>Initializes a new instance of the <see cref="T:System.Exception" /> class.</summary>
        public PleoraException(PvResult result)
        {
            // The message stays the base default; only the SDK result is kept.
            Result = result;
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.Exception" /> class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="result">the result from the wrapped method.</param>
        public PleoraException(string message, PvResult result) : base(message)
        {
            // The message is normally the SDK result description, as PleoraErrorHelper passes it.
            Result = result;
        }
        
        /// <summary>Initializes a new instance of the <see cref="T:System.Exception" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="result">the result from the wrapped method.</param>
        /// <param name="innerException"> The exception that is the cause of the current exception. If the <paramref name="innerException" /> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public PleoraException(string message, PvResult result, Exception innerException) : base(message, innerException)
        {
            // The inner exception keeps the original PvException and its stack.
            Result = result;
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.Exception" /> class with serialized data.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult" /> is zero (0).</exception>
        protected PleoraException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The result is rebuilt from the code and text that GetObjectData wrote.
            var code = info.GetValue(nameof(Result) + "Code", typeof(object));
            if (code != null)
            {
                Result = new PvResult((PvResultCode)code, info.GetString(nameof(Result) + "Description"));
            }
        }

        /// <summary>Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception, the wrapped result included.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The SDK result is written as its code and text, which rebuild it on the other side.
            info.AddValue(nameof(Result) + "Code", Result?.Code);
            info.AddValue(nameof(Result) + "Description", Result?.Description);
        }
    }
}
