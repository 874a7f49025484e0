using Fenreria.TreePattern;
using Fenreria.Interfaces;

namespace Fenreria.Automation
{
	/// <summary>
	/// Class that iterfaces with event delegates, which are declared in AutomationInterface.cs
	/// </summary>
	public class AutomationFrameEvents : SingletonRefObject
	{
		/// <summary>
		/// This relays OnNewFrame from the frame object to local subscribers.
		/// </summary>
		private readonly IAFrame _priorityObj;

		public event newFrame OnNewFrame;

		public AutomationFrameEvents(IAFrame priorityObj)
		{
			this._priorityObj = priorityObj;
			this._priorityObj.OnNewFrame += this.capture_OnNewFrame;
		}

		public void capture_OnNewFrame()
		{
			if (this.OnNewFrame != null) this.OnNewFrame();
		}

		/// <summary>
		/// Unlike the other event relays, this detach is not wrapped in try/catch.
		/// </summary>
		~AutomationFrameEvents()
		{
			this._priorityObj.OnNewFrame -= this.capture_OnNewFrame;
		}
	}
}
