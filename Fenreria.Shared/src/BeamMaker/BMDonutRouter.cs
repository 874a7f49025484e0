/*
 * Passes donut change notifications on to subscribers: a call to ThinChanged raises ThinChange
 * with the same sender. Each instance keeps the client name it was built with and its own random
 * key.
 */
using System;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.BeamMaker
{
	public class BMDonutRouter : SingletonRefObject, IDonutChange, IServerChange, IUniqueKey, IRouterChange
	{
		public event Void_Object ThinChange;

		private string _callbackKey;
		private string _clientName;

		public BMDonutRouter(string name)
		{
			_clientName = name;
			// A new GUID for each instance, so two routers built with the same name still have
			// different keys.
			_callbackKey = Guid.NewGuid().ToString();
		}

		#region IDonutChange Members

		public void ThinChanged(object sender)
		{
			if (ThinChange != null)
				ThinChange(sender);
		}

		#endregion

		#region IUniqueKey Members

		public string UniqueKey => _callbackKey;

		#endregion

		#region IRouterChange Members

		public string ClientName => _clientName;

		#endregion
	}
}
