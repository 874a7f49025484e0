/*
 * Carries a data source's online state to OnOfflineChange subscribers; the state is set only in
 * the constructor.
 */
using System;

namespace Fenreria.Automation
{
	[Serializable]
	public class OnOfflineEventArgs : EventArgs
	{
		public bool OnLine { get; private set; }

		public OnOfflineEventArgs(bool online)
		{
			this.OnLine = online;
		}
	}
}
