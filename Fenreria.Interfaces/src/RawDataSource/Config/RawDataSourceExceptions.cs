using System;

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// AutoX Exception describing issues while setting the AutoX modes/exposure levels
    /// </summary>
    public class AutoXException : NullReferenceException
    {
        /// <summary>
        /// Derives from NullReferenceException, so a handler for null-reference errors also catches
        /// AutoX failures. Unlike its siblings, this class lacks [Serializable].
        /// </summary>
        public AutoXException()
        {
        }

        public AutoXException(string message)
            : base(message)
        {
        }

        public AutoXException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Exception describing issues while setting the EGB mode
    /// </summary>
    [Serializable]
    public class SetupEGBException : NullReferenceException
    {
        /// <summary>
        /// Derives from NullReferenceException, so a handler for null-reference errors also catches
        /// EGB setup failures.
        /// </summary>
        public SetupEGBException()
        {
        }

        public SetupEGBException(string message)
            : base(message)
        {
        }

        public SetupEGBException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Exception describing issues while setting the Ultracal mode
    /// </summary>
    [Serializable]
    public class UltracalException : NullReferenceException
    {
        /// <summary>
        /// Derives from NullReferenceException, so a handler for null-reference errors also catches
        /// Ultracal failures.
        /// </summary>
        public UltracalException()
        {
        }

        public UltracalException(string message)
            : base(message)
        {
        }

        public UltracalException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
