using System;

namespace BeamGageFastXLib
{
	// Event Sink Helper class.
	// To connect the implementation object to the connection point
	// this object implements the correct COM interface (created from IDL) in our case it's _DMivelinFastXEvents.
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _DMivelinFastXEvents_SinkHelper : _DMivelinFastXEvents
	{
		/// <summary>
		/// Cookie returned by Advise for this sink. Unadvise needs this exact value to detach the
		/// sink, so it is stored on the helper before the helper joins the list.
		/// </summary>
		public int m_dwCookie;
		/// <summary>
		/// Each add_ call creates its own helper and sets one of these three fields. The other two
		/// stay null, so that helper ignores the other two events.
		/// </summary>
		public _DMivelinFastXEvents_MeasureArrivedEventHandler m_MeasureArrivedDelegate;
		public _DMivelinFastXEvents_TurboCompletedEventHandler m_TurboCompletedDelegate;
		public _DMivelinFastXEvents_DataReadyEventHandler m_DataReadyDelegate;

		/// <summary>
		/// Called by the COM source. With no handler set on this helper the notification is
		/// dropped, so no null delegate is ever invoked.
		/// </summary>
		public void MeasureArrived(ref Object a)
		{
			if (m_MeasureArrivedDelegate != null)
				m_MeasureArrivedDelegate(ref a);
		}

		public void TurboCompleted(Int16 a)
		{
			if (m_TurboCompletedDelegate != null)
				m_TurboCompletedDelegate(a);
		}

		public void DataReady()
		{
			if (m_DataReadyDelegate != null)
				m_DataReadyDelegate();
		}

		/// <summary>
		/// Internal, so only the provider creates sinks. All delegates start null, so an event
		/// reaching a fresh helper is ignored until a handler is assigned.
		/// </summary>
		internal _DMivelinFastXEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_MeasureArrivedDelegate = null;
			m_TurboCompletedDelegate = null;
			m_DataReadyDelegate = null;
		}
	}

	//Event Binder Helper class.
	// The main functionality of this object is to handle the connection/disconnection process
	// between the client's sink object (the object implementing the event interface)
	// and the server's connectionpoint object.
	// When the client asks for a notification on the event, it will create a sink helper instance,
	// call Advise on the connectionpoint, and add the instance to its internal list.
	// The list represent all the objects currently connected to the connectionPoint so disconnection process is simple.
	internal sealed class _DMivelinFastXEvents_EventProvider : _DMivelinFastXEvents_Event, IDisposable
	{
		/// <summary>
		/// One helper per subscribed delegate. It is null before the first add and again after the
		/// last remove, when the connection point is released as well.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Runs lazily on the first subscription. The byte array is the interface id passed to
		/// FindConnectionPoint; it must equal the event interface's IID, or no connection point is
		/// found.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint ConnectionPoint = null;
			Guid riid = new Guid(new byte[] {
				82, 111, 143, 24, 182, 215, 74, 67, 139, 247, 180, 
				174, 29, 144, 114, 151 });

			// Find the connection point using the connectionPointContainer we received upon creation
			m_ConnectionPointContainer.FindConnectionPoint(
				ref riid, out ConnectionPoint);

			m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint) ConnectionPoint;

			// A fresh list is built on each Init, so helpers from before a full release are never
			// reused.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		// Adds the given delegate to the connection point and save it's cookie
		public void add_MeasureArrived(_DMivelinFastXEvents_MeasureArrivedEventHandler h)
		{
			// Locking on the provider keeps a concurrent add and remove from both running Init or
			// touching the list while it is replaced or nulled.
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_DMivelinFastXEvents_SinkHelper helper = new _DMivelinFastXEvents_SinkHelper();

				int cookie = 0;
				// Advise comes before the delegate is set. An event fired in that gap reaches a
				// helper with no handler and is dropped.
				m_ConnectionPoint.Advise(helper, out cookie);
				helper.m_dwCookie = cookie;
				helper.m_MeasureArrivedDelegate = h;
				m_aEventSinkHelpers.Add(helper);
			}
		}

		// Removes the given delegate from the list of the connected delegates.
		public void remove_MeasureArrived(_DMivelinFastXEvents_MeasureArrivedEventHandler h)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					// Count is read once before the loop. Iterating stays valid only because the
					// loop breaks right after RemoveAt.
					int _numConnectedDelegates = m_aEventSinkHelpers.Count;
					for (int i = 0; i < _numConnectedDelegates; i++)
					{
						_DMivelinFastXEvents_SinkHelper eventSinkHelper
							= (_DMivelinFastXEvents_SinkHelper)m_aEventSinkHelpers[i];
						// Only the first matching helper is removed, so a delegate added twice
						// needs two removes. Delegate Equals compares both target and method.
						if (eventSinkHelper.m_MeasureArrivedDelegate != null
							&& eventSinkHelper.m_MeasureArrivedDelegate.Equals(h))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
							// Count was taken before RemoveAt, so a value of 1 means the list is
							// now empty. The connection point is then released and nulled so that
							// the next add runs Init again.
							if (_numConnectedDelegates <= 1)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		// Adds the given delegate to the connection point and save it's cookie
		public void add_TurboCompleted(_DMivelinFastXEvents_TurboCompletedEventHandler h)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_DMivelinFastXEvents_SinkHelper helper = new _DMivelinFastXEvents_SinkHelper();

				int cookie = 0;
				m_ConnectionPoint.Advise(helper, out cookie);
				helper.m_dwCookie = cookie;
				helper.m_TurboCompletedDelegate = h;
				m_aEventSinkHelpers.Add(helper);
			}
		}

		// Removes the given delegate from the list of the connected delegates.
		public void remove_TurboCompleted(_DMivelinFastXEvents_TurboCompletedEventHandler h)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int _numConnectedDelegates = m_aEventSinkHelpers.Count;
					for (int i = 0; i < _numConnectedDelegates; i++)
					{
						_DMivelinFastXEvents_SinkHelper eventSinkHelper
							= (_DMivelinFastXEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (eventSinkHelper.m_TurboCompletedDelegate != null
							&& eventSinkHelper.m_TurboCompletedDelegate.Equals(h))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
							if (_numConnectedDelegates <= 1)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		// Adds the given delegate to the connection point and save it's cookie
		public void add_DataReady(_DMivelinFastXEvents_DataReadyEventHandler h)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_DMivelinFastXEvents_SinkHelper helper = new _DMivelinFastXEvents_SinkHelper();

				int cookie = 0;
				m_ConnectionPoint.Advise(helper, out cookie);
				helper.m_dwCookie = cookie;
				helper.m_DataReadyDelegate = h;
				m_aEventSinkHelpers.Add(helper);
			}
		}

		// Removes the given delegate from the list of the connected delegates.
		public void remove_DataReady(_DMivelinFastXEvents_DataReadyEventHandler h)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int _numConnectedDelegates = m_aEventSinkHelpers.Count;
					for (int i = 0; i < _numConnectedDelegates; i++)
					{
						_DMivelinFastXEvents_SinkHelper eventSinkHelper
							= (_DMivelinFastXEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (eventSinkHelper.m_DataReadyDelegate != null
							&& eventSinkHelper.m_DataReadyDelegate.Equals(h))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
							if (_numConnectedDelegates <= 1)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		// Constructor
		public _DMivelinFastXEvents_EventProvider(object pConnectionPointContainer)
		{
			// Only the container is kept here; the connection point is looked up on the first
			// subscription. The cast throws InvalidCastException when the object is not a
			// connection point container.
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) pConnectionPointContainer;
		}

		#region IDisposable Members

		public void Dispose()
		{
			ReleaseConnectionPoint();
			GC.SuppressFinalize(this);
		}

		~_DMivelinFastXEvents_EventProvider()
		{
			ReleaseConnectionPoint();
		}

		// What Dispose and the finalizer do: every sink still connected is unadvised and the
		// connection point released, as the last remove_ does.
		private void ReleaseConnectionPoint()
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
					return;
				foreach (_DMivelinFastXEvents_SinkHelper helper in m_aEventSinkHelpers)
					m_ConnectionPoint.Unadvise(helper.m_dwCookie);
				System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
				m_ConnectionPoint = null;
				m_aEventSinkHelpers = null;
			}
		}

		#endregion

        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
	}
}
