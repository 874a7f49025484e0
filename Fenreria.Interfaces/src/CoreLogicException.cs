/*
 * Declares a serializable exception deriving from InvalidOperationException, so existing catch
 * blocks for that base type also catch it.
 */
using System;


namespace Fenreria.Interfaces
{
    /// <summary>
    /// Handling corelogic exceptions
    /// </summary>
    [Serializable]
	public class CoreLogicException : InvalidOperationException
	{
		public CoreLogicException ()
		{
		}

		public CoreLogicException (string message)
			: base (message)
		{
		}

		public CoreLogicException (string message, Exception inner)
			: base (message, inner)
		{
		}
	}
}
