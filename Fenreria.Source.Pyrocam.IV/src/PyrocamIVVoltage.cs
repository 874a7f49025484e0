/*
 * Exposes the camera's VRESET and VTEST float parameters through a Pleora raw data source that is
 * resolved on first use. Writes are clamped to the parameter's Min and Max. Registered
 * IVoltageChange listeners are notified only when the stored value actually changes. While the
 * source is disconnected, reads return 0 and writes are dropped.
 */
using System;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.IV
{
	public class PyrocamIVVoltage : SingletonRefObject, IPyrocamIVVoltage, ISupportServerChange
	{
		private ICoreLogicTrunk _rawDSTrunk;
		private IPleoraRawDataSource _ds;
		/// <summary>
		/// Holds the listeners added through AddCallback; a callback that is not an IVoltageChange
		/// is passed to the collection as null.
		/// </summary>
		private ServerChangeCollection<IVoltageChange> _callbackImp;

		public PyrocamIVVoltage(ICoreLogicTrunk trunk)
		{
			if (trunk == null)
				throw new ArgumentNullException("trunk");

			_callbackImp = new ServerChangeCollection<IVoltageChange>();
			_rawDSTrunk = trunk;
		}

		public float VReset
		{
			get
			{
				if (!DS.IsConnected)
					return 0;

				return DS.UseFloatParameter("VRESET", p => p.Value);
			}
			set
			{
				if (!DS.IsConnected)
					return;

				// Fix the value
				value = Math.Min(value, DS.UseFloatParameter("VRESET", p => p.Max));
				// The clamp applies Max first, then Min. With a range of 0 to 5, a request of 7
				// becomes 5 and -1 becomes 0; if Min exceeds Max, Min wins.
				value = Math.Max(value, DS.UseFloatParameter("VRESET", p => p.Min));

				// Bail if the value didnt' change
				if (VReset == value)
					return;

				// This line is reached only for a new clamped value, so listeners hear only real
				// changes.
				DS.UseFloatParameter("VRESET", p => p.Value = value);
				_callbackImp.CallAll(cb => cb.VResetChanged(this));
			}
		}

		public float VTest
		{
			get
			{
				if (!DS.IsConnected)
					return 0;

				return DS.UseFloatParameter("VTEST", p => p.Value);
			}
			set
			{
				if (!DS.IsConnected)
					return;

				// Fix the value
				value = Math.Min(value, DS.UseFloatParameter("VTEST", p => p.Max));
				value = Math.Max(value, DS.UseFloatParameter("VTEST", p => p.Min));

				// Bail if the value didnt' change
				if (VTest == value)
					return;

				DS.UseFloatParameter("VTEST", p => p.Value = value);
				_callbackImp.CallAll(cb => cb.VTestChanged(this));
			}
		}
		private IPleoraRawDataSource DS
		{
			get
			{
				// The source is looked up here rather than in the constructor and then cached. A
				// null lookup is retried on the next access, and this access throws.
				if (_ds == null)
					_ds = (IPleoraRawDataSource)_rawDSTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

				if (_ds == null)
					throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");

				return _ds;
			}
		}

		public bool AddCallback(IServerChange callback)
		{
			return _callbackImp.AddCallback(callback as IVoltageChange);
		}

		public void EventRefresh(IServerChange callback)
		{
			IVoltageChange cb = callback as IVoltageChange;

			if (cb == null)
				return;

			// Pushes both current values to a newly attached listener, VTest first.
			cb.VTestChanged(this);
			cb.VResetChanged(this);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _callbackImp.RemoveCallback(callback as IVoltageChange);
		}

		public void VResetRange(out float min, out float max, out float incr)
		{
			// All three outputs stay 0 while the camera is disconnected.
			min = 0;
			max = 0;
			incr = 0;

			if (!DS.IsConnected)
				return;

			min = DS.UseFloatParameter("VRESET", p => p.Min);
			max = DS.UseFloatParameter("VRESET", p => p.Max);
			// The step is fixed at 0.1; only Min and Max come from the camera.
			incr = 0.1f;
		}

		public void VTestRange(out float min, out float max, out float incr)
		{
			min = 0;
			max = 0;
			incr = 0;

			if (!DS.IsConnected)
				return;

			min = DS.UseFloatParameter("VTEST", p => p.Min);
			max = DS.UseFloatParameter("VTEST", p => p.Max);
			incr = 0.1f;
		}
	}
}
