/*
 * Forwards the control's event callbacks to the parent wrapper: each method packs its arguments
 * into an event object and raises the matching event on the parent, passing the parent as sender.
 */
using System;
using System.Runtime.InteropServices;

namespace AxBeamGageFastXLib
{
	[ClassInterface(ClassInterfaceType.None)]
	public class AxMivelinFastXEventMulticaster : BeamGageFastXLib._DMivelinFastXEvents
	{
		private AxMivelinFastX parent;

		public AxMivelinFastXEventMulticaster(AxMivelinFastX parent)
		{
			this.parent = parent;
		}

		public virtual void MeasureArrived(ref object parrMeasurement)
		{
			_DMivelinFastXEvents_MeasureArrivedEvent e = new _DMivelinFastXEvents_MeasureArrivedEvent(parrMeasurement);
			parent.RaiseOnMeasureArrived(parent, e);
			// Copy the value back so any measurement a handler assigns reaches the by-ref caller.
			parrMeasurement = e.parrMeasurement;
		}

		public virtual void TurboCompleted(short nDeviceHandle)
		{
			_DMivelinFastXEvents_TurboCompletedEvent e = new _DMivelinFastXEvents_TurboCompletedEvent(nDeviceHandle);
			parent.RaiseOnTurboCompleted(parent, e);
		}

		public virtual void DataReady()
		{
			EventArgs e = new EventArgs();
			parent.RaiseOnDataReady(parent, e);
		}

	}
}
