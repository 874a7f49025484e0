/*
 * Follows the active partition and keeps registered aperture-change callbacks attached to that
 * partition's auto aperture. On each partition change the callbacks move from the old aperture to
 * the new one. The old aperture is disabled and its enabled state is carried over.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
	public class AutoApertureManager : SingletonRefObject, IManageAutoApertures, ISupportServerChange
	{
		private readonly ISupportGetInterfaceX _engine;

		private ISupportServerChange _currAperture;

		private readonly List<IApertureChange> _callbacks = new List<IApertureChange>();

		public AutoApertureManager(ISupportGetInterfaceX resultEngine)
		{
			_engine = resultEngine;
			if (_engine == null)
			{
				throw new ArgumentNullException("resultEngine");
			}
			IPartitionManager partitionManager = _engine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
			if (partitionManager == null)
			{
				throw new InvalidOperationException("AutoApertureManager failed to locate the PartitionManager");
			}
			PartitionsChangeRouter partitionsChangeRouter = new PartitionsChangeRouter();
			if (!partitionManager.AddCallback(partitionsChangeRouter))
			{
				throw new InvalidOperationException("AutoApertureManager failed to register for partition change events");
			}
			// The handler is attached before EventRefresh, so any event the refresh raises reaches
			// ActivePartitionChange.
			partitionsChangeRouter.ActivePartitionChange += ActivePartitionChange;
			partitionManager.EventRefresh(partitionsChangeRouter);
		}

		private void ActivePartitionChange(object sender)
		{
			IPartitionManager partitionManager = sender as IPartitionManager;
			if (partitionManager == null)
			{
				throw new InvalidOperationException("Expecting a IPartitionManager here");
			}
			bool isEnabled = false;
			if (_currAperture != null)
			{
				IAperture aperture = _currAperture as IAperture;
				isEnabled = aperture.IsEnabled;
				foreach (IApertureChange callback in _callbacks)
				{
					_currAperture.RemoveCallback(callback);
				}
				if (isEnabled)
				{
					// The old aperture is disabled so only the new one stays active, and it then
					// receives the same state.
					aperture.IsEnabled = false;
				}
			}
			_currAperture = (_engine.GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE.ToString() + "." + partitionManager.ActiveID) as ISupportServerChange);
			if (_currAperture == null)
			{
				throw new InvalidOperationException("AutoApertureManager cannot find the active Auto Aperture");
			}
			foreach (IApertureChange callback2 in _callbacks)
			{
				_currAperture.AddCallback(callback2);
			}
			(_currAperture as IAperture).IsEnabled = isEnabled;
		}

		public IManualAperture CurrentAutoAperture
		{
			get
			{
				return _currAperture as IManualAperture;
			}
		}

		public bool AddCallback(IServerChange callback)
		{
			// Rejects callbacks that are not IApertureChange. A repeat returns true without
			// registering again, and a callback is stored only if the current aperture accepts it,
			// so the list always matches what is registered.
			IApertureChange apertureChange = callback as IApertureChange;
			if (apertureChange == null)
			{
				return false;
			}
			if (_callbacks.Contains(apertureChange))
			{
				return true;
			}
			if (!_currAperture.AddCallback(apertureChange))
			{
				return false;
			}
			_callbacks.Add(apertureChange);
			return true;
		}

		public bool RemoveCallback(IServerChange callback)
		{
			IApertureChange apertureChange = callback as IApertureChange;
			if (apertureChange == null)
			{
				return false;
			}
			if (!_callbacks.Contains(apertureChange))
			{
				// A callback that was never stored counts as removed.
				return true;
			}
			if (!_currAperture.RemoveCallback(apertureChange))
			{
				return false;
			}
			_callbacks.Remove(apertureChange);
			return true;
		}

		public void EventRefresh(IServerChange callback)
		{
			// Forwards to whichever aperture is currently active.
			_currAperture.EventRefresh(callback);
		}
	}
}
