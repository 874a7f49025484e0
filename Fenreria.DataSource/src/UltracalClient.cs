/*
 * Mirrors the Ultracal calibration state of the current raw data source and republishes it to its
 * own subscribers. The constructor registers a data-source change router with
 * SOURCE_SELECT_CONNECT, so a source switch first unhooks the Ultracal router from the old
 * EGB_SERVER and then hooks it to the new one. Router events copy status, SNR, frame and percent
 * into fields, then notify subscribers under a lock on the callback collection. When calibration
 * ends with a frame holding data, the frame goes into the frame buffer and Ultracal subtraction is
 * turned on in the processor.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Net.Sockets;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces;

namespace Fenreria.DataSource
{
	public class UltracalClient : IUltracalNotification, ISupportServerChange
	{
		private ICoreLogicTrunk _coreObs = null;
		private readonly String _uniquekey;
        private double _SNR;
		private IFrame _ultracalFrame;
		private bool _calibrating = false;
		private int _percentComplete = 0;
		private readonly UltracalSingleInstanceRouter _uRouter;
		private readonly ServerChangeCollection<IUltracalChange> _callbackImp;

		public UltracalClient(ICoreLogicTrunk coreObs)
		{
			// A fresh GUID per instance gives each client its own Uniquekey.
			Guid g = Guid.NewGuid();
			_uniquekey = g.ToString();

            _callbackImp = new ServerChangeCollection<IUltracalChange>();

			_coreObs = coreObs;

			// Without this interface the client could not follow a data source switch, so
			// construction fails instead.
			ISupportServerChange iPC = _coreObs.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange;
			if (iPC == null)
			{
				throw new UltracalException("UltracalClient is unable to register for Data Source changes");
			}

			DataSourceChangeRouter dscRouter = new DataSourceChangeRouter();
			dscRouter.DSChanged += new Fenreria.Interfaces.Events.Void_Object(DataSourceChanged);
			dscRouter.DSChanging += new Fenreria.Interfaces.Events.Void_Object(DataSourceChanging);

			iPC.AddCallback(dscRouter);

			_uRouter = new UltracalSingleInstanceRouter();
			_uRouter.StatusChanged += new Fenreria.Interfaces.Events.Void_Object(_uRouter_StatusChanged);
			_uRouter.FiveFrames += new Fenreria.Interfaces.Events.Void_Object(_uRouter_FiveFrames);
			_uRouter.UltracalFailure += new Fenreria.Interfaces.Events.Void_Object(_uRouter_UltracalFailure);

			// Hooks up to whichever source is current now; later sources are reached through
			// DataSourceChanged.
			ConnectToServer();
		}

		/// <summary>
		/// Walks CONSUMER, its RawDataSourceTrunk and EGB_SERVER; if any link is missing it returns
		/// without registering. EventRefresh after AddCallback asks the server to push its current
		/// state to the router.
		/// </summary>
		private void ConnectToServer()
		{
			IConsumer consumer = _coreObs.GetInterfaceX("CONSUMER") as IConsumer;
			ICoreLogicTrunk rdsTrunk = (consumer != null) ? consumer.RawDataSourceTrunk : null;
			ISupportServerChange iPC = rdsTrunk?.GetInterfaceX("EGB_SERVER") as ISupportServerChange;

			if (iPC == null) return;
			
			iPC.AddCallback(_uRouter);
			iPC.EventRefresh(_uRouter);
		}

		/// <summary>
		/// Looked up from the trunk on every use rather than cached.
		/// </summary>
		private IFrameBuffer FB
		{
			get { return _coreObs.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer; }
		}

		#region Callbacks
		/// <summary>
		/// Fields are updated before subscribers are called, so a callback reading this object's
		/// properties sees the new status, SNR and frame.
		/// </summary>
		protected void _uRouter_StatusChanged(Object sender)
		{
			_calibrating = (sender as IUltracalNotification).UltracalInProcess;
            _SNR = (sender as IUltracalNotification).SNR;
			_ultracalFrame = (sender as IUltracalNotification).UltracalFrame;

			lock (_callbackImp)
			{
				_callbackImp.CallAll(cb => cb.StatusChange(this));
			}

			// The frame buffer stays write-protected for as long as calibration runs and is
			// released when it stops.
			FB.WriteProtect = _calibrating;
			
			// Only a finished calibration with a frame that has data stores the frame and enables
			// subtraction; a finished run without data leaves the processor setting as it was.
			if (!_calibrating && (_ultracalFrame != null) && (_ultracalFrame.HasData))
			{
				FB.SetSpecialFrame(SpecialFrame.Ultracal, _ultracalFrame);

				IProcessor proc = _coreObs.GetInterfaceX("PROCESSOR") as IProcessor;
				if (proc == null)
				{
					throw new UltracalException("No Processor found in the trunk");
				}
				proc.UltracalSubtractionOn = ((_ultracalFrame != null) && (_ultracalFrame.HasData));
			} // if not calibrating and ultracal frame
		}

		public void DataSourceChanged(Object sender)
		{
			ConnectToServer();
		}

		/// <summary>
		/// Removes the router from the old server before the switch; the remoting and socket
		/// failures caught below arise when that server cannot be reached.
		/// </summary>
		public void DataSourceChanging(Object sender)
		{
			IConsumer consumer = _coreObs.GetInterfaceX("CONSUMER") as IConsumer;
			ICoreLogicTrunk rdsTrunk = (consumer != null) ? consumer.RawDataSourceTrunk : null;
			if (rdsTrunk == null) return;

			try
			{
				ISupportServerChange iPC = rdsTrunk.GetInterfaceX("EGB_SERVER") as ISupportServerChange;
				iPC?.RemoveCallbackSafe(_uRouter);
			}
			catch (RemotingException)
			{
				// ignore - we're stopping
			}
			catch (SocketException)
			{
				// ignore - we're stopping
			}
		}
		#endregion

		#region ISupportServerChange Members

		/// <summary>
		/// Before a new UltracalSingleInstanceRouter is added, every one already registered is
		/// removed, so the collection holds at most one of them; other callback types are added
		/// alongside. The result is the collection's own AddCallback result.
		/// </summary>
		public bool AddCallback( IServerChange callback )
		{
			lock (_callbackImp)
			{
				// remove any callback that is in process of going away
				if (callback is UltracalSingleInstanceRouter)
				{
					foreach (var ptr in _callbackImp.GetCallbacks().OfType<UltracalSingleInstanceRouter>())
					{
						_callbackImp.RemoveCallback(ptr);
					}
				}
				return _callbackImp.AddCallback(callback as IUltracalChange);
			}
		}

		public bool RemoveCallback( IServerChange callback )
		{
			lock (_callbackImp)
			{
				return _callbackImp.RemoveCallback(callback as IUltracalChange);
			}
		}

		// give the client our current ultracal state
		public void EventRefresh(IServerChange callback)
		{
			// Sends the averaging progress before the status, so a new subscriber receives both
			// current values without waiting for a change.
			IUltracalChange ful = callback as IUltracalChange;
			if (ful == null) return;

			ful.FiveFramesAveraged(this);
			ful.StatusChange(this);
		}

		#endregion

		#region IUltracalNotifications Members

		public bool UltracalInProcess => _calibrating;

		/// <summary>
		/// Changes only when the router reports five frames averaged.
		/// </summary>
		public int PercentAveraged => _percentComplete;

		public double SNR => _SNR;

		public IFrame UltracalFrame => _ultracalFrame;

		public string Uniquekey => _uniquekey;

		/// <summary>
		/// Throws unless sender supplies the notification interface; otherwise stores its percent
		/// and tells every subscriber.
		/// </summary>
		private void _uRouter_FiveFrames(object sender)
		{
			IUltracalNotification ucn = sender as IUltracalNotification;
			if (ucn == null)
			{
				throw new UltracalException("UltracalNotification expected an IUltracalNotification");
			}

			_percentComplete = ucn.PercentAveraged;

			lock (_callbackImp)
			{
				_callbackImp.CallAll(cb => cb.FiveFramesAveraged(this));
			}
		}

		/// <summary>
		/// A failure is only relayed to subscribers; none of the stored fields change.
		/// </summary>
		private void _uRouter_UltracalFailure(object sender)
		{
			lock (_callbackImp)
			{
				_callbackImp.CallAll(cb => cb.UltracalFailed(this));
			}
		}
		#endregion	
	}
}
