/*
 * Forwards OnOfflineChange notifications from one IADataSource to this object's own
 * OnOfflineChange event. It subscribes in the constructor and unsubscribes in the finalizer.
 */
using System;
using Fenreria.TreePattern;
using Fenreria.Interfaces;

namespace Fenreria.Automation
{
	/// <summary>
	/// Class that iterfaces with event delegates, which are declared in AutomationInterface.cs
	/// </summary>
	public class AutomationDataSourceEvents : SingletonRefObject
	{
		private readonly IADataSource _dataSource;

		public event EventHandler<OnOfflineEventArgs> OnOfflineChange;

		public AutomationDataSourceEvents(IADataSource dataSource)
		{
			this._dataSource = dataSource;
			this._dataSource.OnOfflineChange += this._runManager_OnStatusChange;
		}

		public void _runManager_OnStatusChange(object sender, OnOfflineEventArgs e)
		{
			if (this.OnOfflineChange != null)
			{
				// The sender and event arguments received from the data source are passed on
				// unchanged.
				this.OnOfflineChange(sender, e);
			}
		}

		~AutomationDataSourceEvents()
		{
			try
			{
				// Any exception from unsubscribing is swallowed, so the finalizer does not throw.
				this._dataSource.OnOfflineChange -= this._runManager_OnStatusChange;
			}
			catch
			{
			}
		}
	}
}
