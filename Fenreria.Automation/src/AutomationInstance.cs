using System;
using System.Threading;
using Fenreria.TreePattern;

namespace Fenreria.Automation
{
	/// <summary>
	/// Instance identity and a shutdown hook for an automation client.
	/// </summary>
	public class AutomationInstance : SingletonRefObject, IAutomationInstance
	{
		public AutomationInstance()
		{
		}

		public string ID { get; set; } = string.Empty;

		/// <summary>
		/// Only code inside the assembly sets this. Until it is set, Shutdown throws.
		/// </summary>
		public ManualResetEvent ShutdownEvent { get; internal set; }

		public void Shutdown()
		{
			if (ShutdownEvent == null)
			{
				throw new InvalidOperationException("No shutdown event given to the automation instance");
			}

			// Only signals the event. Whoever waits on the event does the actual shutdown.
			this.ShutdownEvent.Set();
		}
	}

	/// <summary>
	/// Defines the injection-time parameters used by BeamGageR2 automation.
	/// </summary>
	public class AutomationLabViewInjector
	{
		/// <summary>
		/// Short name for the instance of BeamGageR2's Automation interface exposed by the injector.
		/// This short name will be the ID for the IAutomationInstance reference.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Boolean that determines whether BeamGageR2 is launched with its user interface displayed after injection.
		/// </summary>
		public bool LaunchUI { get; set; }

		/// <summary>
		/// Create an injector that specifies BeamGageR2 to show its user interface.
		/// </summary>
		public AutomationLabViewInjector()
		{
			// The default name is "AutomationClient" and the UI is shown.
			SetProps("AutomationClient", true);
		}

		/// <summary>
		/// Create an injector that specifies whether or not BeamGageR2 will show its user interface.
		/// </summary>
		/// <param name="instanceName">Short name for the instance of BeamGageR2's Automation
		/// interface exposed by the injector.</param>
		/// <param name="showGUI">True to show BeamGageR2's user interface after injection;
		/// False to keep it hidden.</param>
		public AutomationLabViewInjector(string instanceName, bool showGUI)
		{
			SetProps(instanceName, showGUI);
		}

		/// <summary>
		/// Sets the properties of an injector.
		/// </summary>
		/// <param name="name">Short name for the instance of BeamGageR2's Automation
		/// interface exposed by the injector.</param>
		/// <param name="showGUI">True to show BeamGageR2's user interface after injection;
		/// False to keep it hidden.</param>
		private void SetProps(string name, bool showGUI)
		{
			Name = name;
			LaunchUI = showGUI;
		}
	}
}
