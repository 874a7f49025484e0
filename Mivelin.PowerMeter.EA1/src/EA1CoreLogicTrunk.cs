/*
 * Serves the EA1 driver's interfaces by string key. The enumerator, select-connect and config
 * objects are built on their first request and cached in the trunk's interface dictionary, so
 * later requests return the same instance until RemoveInterfaceX drops the key.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Mivelin.PowerMeter.EA1
{
	/// <summary>
	/// The EA1CoreLogicTrunk class manages the EA1 Core logic. 
	/// </summary>
	public class EA1CoreLogicTrunk : CoreLogicTrunk, IPowerMeterCoreLogicTrunk
	{
		#region Private Members

		/// <summary>
		/// Static, so every trunk instance shares one enumerator, and it survives RemoveInterfaceX;
		/// each trunk still registers it in its own dictionary.
		/// </summary>
		private static EA1Enumerator Enumerator;

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the specified interface from the data provider's core
		/// </summary>
		/// <param name="interfaceX">Interface type</param>
		/// <returns>Interface X object</returns>
		public override object GetInterfaceX(string interfaceX)
		{
			if (_interfaceDict.ContainsKey(interfaceX))
				return (base.GetInterfaceX(interfaceX));

			if (interfaceX == PowerMeterInterfaces.POWERMETER_ENUMERATOR.ToString())
			{
				// ReSharper disable once HeapView.PossibleBoxingAllocation
				if (Enumerator == null) Enumerator = new EA1Enumerator(this);
				AddInterfaceX(interfaceX, Enumerator);
				return Enumerator;
			}

			if (interfaceX == PowerMeterInterfaces.POWERMETER_SELECT_CONNECT.ToString())
			{
				object selectConnect = new EA1SelectConnect(this);
				AddInterfaceX(interfaceX, selectConnect);
				return selectConnect;
			}

			if (interfaceX == PowerMeterInterfaces.POWERMETER_CONFIG.ToString())
			{
				// EA1Config's constructor throws unless a meter is registered under MIVELIN_EA1.
				// In that case nothing is cached, and the next request tries again.
				_interfaceDict[interfaceX] = new EA1Config(this);
				return _interfaceDict[interfaceX];
			}

			return base.GetInterfaceX(interfaceX);

		}
		#endregion

		#region IDisposable members
		/// <summary>
		/// Dropping a cached key makes the next GetInterfaceX call for it build a new object.
		/// </summary>
		public void RemoveInterfaceX(string interfaceX)
		{
			if (_interfaceDict.ContainsKey(interfaceX))
				_interfaceDict.Remove(interfaceX);
		}

		public new void Dispose()
		{

		}
		#endregion
	}
}
