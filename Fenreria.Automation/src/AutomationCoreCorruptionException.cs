using System;

namespace Fenreria.Automation
{
	/// <summary>
	/// Exception thrown when an interface cannot be located in the core trunk.
	/// </summary>
	public class AutomationCoreCorruptionException : Exception
	{
		public AutomationCoreCorruptionException()
			: base()
		{
		}

		/// <summary>
		/// The argument is the interface name, and it is wrapped into the full message.
		/// </summary>
		public AutomationCoreCorruptionException(string message)
			: base("Interface " + message + " was not located in the core trunk")
		{
		}

		/// <summary>
		/// The second argument becomes InnerException.
		/// </summary>
		public AutomationCoreCorruptionException(string message, Exception errorCode)
			: base("Interface " + message + " was not located in the core trunk", errorCode)
		{
		}
	}
}
