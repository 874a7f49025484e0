/*
 * Serializable message-only exception thrown when a result library repeats a registered name.
 */
using System;

namespace Fenreria.Result.Factory
{
    [Serializable]
    public class DuplicateException : Exception
    {
        public DuplicateException(string msg) : base(msg)
        {
        }
    }
}
