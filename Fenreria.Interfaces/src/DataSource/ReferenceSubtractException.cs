/*
 * Declares a serializable exception derived from NullReferenceException, so a catch for
 * NullReferenceException also catches it, and it adds nothing beyond the standard constructors.
 */
using System;
using System.Xml.Serialization;

namespace Fenreria.Interfaces.DataSource
{
    [Serializable]
    public class ReferenceSubtractException : NullReferenceException
    {
        public ReferenceSubtractException()
            : base()
        {
        }

        public ReferenceSubtractException(string message)
            : base(message)
        {
        }
        public ReferenceSubtractException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
