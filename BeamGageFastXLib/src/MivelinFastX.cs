using System.Runtime.InteropServices;

namespace BeamGageFastXLib
{
	/// <summary>
	/// The control's class interface: its dispatch interface, created as MivelinFastXClass.
	/// </summary>
	[ComImport]
	[Guid("190B5349-135F-4274-9DC7-A6CEB5B936FC")]
	[CoClass(typeof(MivelinFastXClass))]
	public interface MivelinFastX : _DMivelinFastX, _DMivelinFastXEvents_Event
	{
	}

	/// <summary>
	/// The control's events as .NET subscribes to them: _DMivelinFastXEvents_EventProvider joins
	/// each handler to the control's connection point (its add_ and remove_ methods).
	/// </summary>
	[ComVisible(false)]
	[ComEventInterface(typeof(_DMivelinFastXEvents), typeof(_DMivelinFastXEvents_EventProvider))]
	public interface _DMivelinFastXEvents_Event
	{
	}
}
