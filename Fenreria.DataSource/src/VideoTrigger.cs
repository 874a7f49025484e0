/*
 * Tracks the video trigger level of whichever raw data source is current, presents it as one of
 * five display strings, and relays level changes to its own subscribers. Construction sets
 * privileges, registers a data-source change router with SOURCE_SELECT_CONNECT and refreshes it.
 * DSChanged hooks a VideoTriggerRouter to the current RawDataSource, and DSChanging unhooks it and
 * clears _rds. Level reports from the source arrive in VideoTriggerChange, which stores the index
 * and notifies callbacks. Setting VideoTriggerLevel maps a string back to its index and writes it
 * to the source. GetState and UpdateState persist the level as its display string.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource.Properties;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
	public class VideoTrigger : TreePattern.SingletonRefObject, Interfaces.RawDataSource.Config.IVideoTrigger
	{
		private readonly ICoreLogicTrunk _dataSourceCoreLogicTrunk;
		private int _videoTriggerLevel;
		private List<string> _videoTriggerLevelList;
		private readonly ServerChangeCollection<Interfaces.RawDataSource.Config.IVideoTriggerChange> _callbacks;
		private readonly VideoTriggerRouter _vidTrigRouter;
		private IPrivilegeDictionary _userPrivilege;
		private IPrivilegeDictionary _appPrivilege;
		private Interfaces.RawDataSource.IRawDataSource _rds = null;

		public VideoTrigger(ICoreLogicTrunk trunk)
		{
			// The trunk must be assigned first because SetPrivilege, called next, looks up the
			// privilege helper in it.
			_dataSourceCoreLogicTrunk = trunk ?? throw new InvalidOperationException("Invalid trunk used to construct VideoTrigger");
			// Resources.Off, later placed in the level list, is read in this culture.
			Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
			SetPrivilege(new PrivilegeDictionary());

            _callbacks = new ServerChangeCollection<Interfaces.RawDataSource.Config.IVideoTriggerChange>();

			DataSourceChangeRouter dscRouter = new DataSourceChangeRouter();
			dscRouter.DSChanging += new Fenreria.Interfaces.Events.Void_Object(DSChanging);
			dscRouter.DSChanged += new Fenreria.Interfaces.Events.Void_Object(DSChanged);

			ISupportServerChange iPC = (ISupportServerChange)_dataSourceCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString());

			if (iPC == null)
			{
				throw new InvalidOperationException("No SourceSelectConnect found in the trunk");
			}
			
			// A refused registration throws, since without it the object would never learn of a
			// data source switch.
			if (!iPC.AddCallback(dscRouter))
			{
				throw new InvalidOperationException("VideoTrigger is unable to register for DataSourceChange events");
			}

			// _vidTrigRouter must exist before the refresh below, because DSChanged, which a
			// refresh of dscRouter can raise, registers it with the new source.
			_vidTrigRouter = new VideoTriggerRouter("VideoTrigger router to RawDataSource");
			_vidTrigRouter.VideoTriggerChange += new Fenreria.Interfaces.Events.Void_Object(VideoTriggerChange);
			iPC.EventRefresh(dscRouter);

			CalculateSupportedVideoTriggerLevels();
		}

		#region Callbacks
		/// <summary>
		/// No RAW_DATA_SOURCE_TRUNK returns quietly, but a trunk without a source that supports
		/// callbacks, or a refused registration, throws. EventRefresh then pulls the new source's
		/// current level through VideoTriggerChange.
		/// </summary>
		private void DSChanged(Object sender)
		{
			ICoreLogicTrunk korTrk = (ICoreLogicTrunk)_dataSourceCoreLogicTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
			if (korTrk == null) return;

			// dig through the trunk and find the RawDataSource
			_rds = (Interfaces.RawDataSource.IRawDataSource)korTrk.GetInterfaceX("RAW_DATA_SOURCE");
			ISupportServerChange dSource = _rds as ISupportServerChange;
			if (dSource == null)
			{
				throw new InvalidOperationException("VideoTrigger is unable to find new RawDataSource");
			}

			//register for VideoTrigger changes
			if (!dSource.AddCallback(_vidTrigRouter))
			{
				throw new InvalidOperationException("VideoTrigger failed to register for VideoTrigger change events");
			}

			dSource.EventRefresh(_vidTrigRouter);
		}

		/// <summary>
		/// Clearing _rds makes the VideoTriggerLevel setter ignore writes until DSChanged connects
		/// a new source.
		/// </summary>
		private void DSChanging(Object sender)
		{
			this._rds?.RemoveCallbackSafe(_vidTrigRouter);
			_rds = null;
		}

		/// <summary>
		/// The getter and GetState use the stored value as an index into the five-entry list, so
		/// they expect 0 to 4.
		/// </summary>
		private void VideoTriggerChange(Object sender)
		{
			Interfaces.RawDataSource.IRawDataSource iRDS = sender as Interfaces.RawDataSource.IRawDataSource;
			if (iRDS == null) throw new InvalidOperationException("Expected an IRawDataSource here");

			_videoTriggerLevel = iRDS.VideoTriggerLevel;
			_callbacks.CallAll(cb => cb.VideoTriggerChanged(this));
		}

		#endregion

		/// <summary>
		/// A string's position in this list is the level number sent to the source; for example
		/// "1/8" sits at index 2, so selecting it writes 2.
		/// </summary>
		private void CalculateSupportedVideoTriggerLevels()
		{
			_videoTriggerLevelList = new List<string>
										 {
											Resources.Off,
											"1/16",
											"1/8",
											"1/4",
											"1/2"
										 };
		}

		public string VideoTriggerLevel
		{
			get { return _videoTriggerLevelList[_videoTriggerLevel]; }
			// Looks for an exact, case-sensitive match; a null or unmatched string, or no current
			// source, does nothing. The field is not updated here; it changes when the source
			// reports back through VideoTriggerChange. Remoting and socket failures go to
			// PublishException, and any other exception is dropped.
			set
			{
				if (_rds == null) return;

				for (int i = 0; i < _videoTriggerLevelList.Count; i++)
				{
					if (value == _videoTriggerLevelList[i])
					{
						try
						{
							_rds.VideoTriggerLevel = i;
						}
						catch (Exception e)
						{
							if (e is System.Runtime.Remoting.RemotingException || e is System.Net.Sockets.SocketException)
							{
								PublishException(e);
							}
						}
						break;
					}
				}
			}
		}

		public int VideoTriggerLevelIndex => _videoTriggerLevel;

		/// <summary>
		/// Returns the internal list itself, not a copy.
		/// </summary>
		public List<string> GetSupportedVideoTriggerLevels()
		{
			return _videoTriggerLevelList;
		}

		public bool AddCallback(IServerChange callback)
		{
			// A callback that is not an IVideoTriggerChange reaches the collection as null.
			return _callbacks.AddCallback(callback as Interfaces.RawDataSource.Config.IVideoTriggerChange);
		}

		public bool RemoveCallback( IServerChange callback )
		{
			return _callbacks.RemoveCallback(callback as Interfaces.RawDataSource.Config.IVideoTriggerChange);
		}

		// give the client our current video trigger level
		public void EventRefresh(IServerChange yourRouter )
		{
			(yourRouter as Interfaces.RawDataSource.Config.IVideoTriggerChange)?.VideoTriggerChanged(this);
		}

		#region IPersistent Members

		/// <summary>
		/// Level 0 is saved as the localized Off text, so restoring it matches only while the same
		/// text is current.
		/// </summary>
		public IPersistentStateDictionary GetState()
		{
			return new PersistentStateDictionary
					   {
						   {VideoTriggerState.VIDEOTRIGGERLEVEL.ToString(), _videoTriggerLevelList[_videoTriggerLevel]}
					   };
		}

		/// <summary>
		/// Any exception from the key lookup or the setter is swallowed, and a non-string value
		/// becomes null and matches nothing.
		/// </summary>
		public void UpdateState(IPersistentStateDictionary nodes)
		{
			try
			{
				VideoTriggerLevel = (nodes[VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()] as string);
			}
			catch { }
		}

		#endregion

		#region IPrivilege Members
		/// <summary>
		/// Builds the user dictionary on first use and returns that same instance afterwards.
		/// </summary>
		public IPrivilegeDictionary GetPrivilege()
		{
			MakeUserPrivilege();
			return _userPrivilege;
		}
		
		private void MakeAppPrivilege()
		{
			if (_appPrivilege == null)
			{
				_appPrivilege = new PrivilegeDictionary();
			}
		}
		
		/// <summary>
		/// The user dictionary is created once, with one empty sub-dictionary per panel key that
		/// the application dictionary holds at that moment.
		/// </summary>
		private void MakeUserPrivilege()
		{
			MakeAppPrivilege();
			if (_userPrivilege == null)
			{
				_userPrivilege = new PrivilegeDictionary();
				foreach (string panel in _appPrivilege.Keys)
				{
					_userPrivilege[panel] = new PrivilegeDictionary();
				}
			}
		}
		
		/// <summary>
		/// For each application panel that the argument also contains, the argument's entry
		/// replaces the user entry; a null argument keeps the current entries. If a privilege
		/// helper exists, InProcess and Remote authorization is then computed per panel and stored
		/// in the trunk under the application type name followed by _key.
		/// </summary>
		public void SetPrivilege(IPrivilegeDictionary privilege)
		{
			MakeUserPrivilege();
			
			if (privilege != null)
			{
				foreach (string panel in _appPrivilege.Keys)
				{
					if (privilege.ContainsKey(panel))
					{
						try
						{
							_userPrivilege.Remove(panel);
						}
						catch
						{ }
						_userPrivilege[panel] = privilege[panel];
					}
				}
			}

			IPrivilegeHelper ph = _dataSourceCoreLogicTrunk.GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
			if (ph != null)
			{
				foreach (string panel in _appPrivilege.Keys)
				{
					bool enabled;
					enabled = ph.IsAuthorized(ApplicationTypes.InProcess, _appPrivilege[panel] as IPrivilegeDictionary, _userPrivilege[panel] as IPrivilegeDictionary);
					_dataSourceCoreLogicTrunk.AddInterfaceX(string.Format("{0}_key", ApplicationTypes.InProcess), enabled);
					
					enabled = ph.IsAuthorized(ApplicationTypes.Remote, _appPrivilege[panel] as IPrivilegeDictionary, _userPrivilege[panel] as IPrivilegeDictionary);
					_dataSourceCoreLogicTrunk.AddInterfaceX(string.Format("{0}_key", ApplicationTypes.Remote), enabled);
				}
			}
		}

		#endregion

		/// <summary>
		/// Hands the error to the consumer's CoreErrorHandler; with no consumer it throws, naming a
		/// remoting exception or, for anything else, a socket exception.
		/// </summary>
		private void PublishException(Exception e)
		{
			IConsumer iC = (IConsumer)_dataSourceCoreLogicTrunk.GetInterfaceX("CONSUMER");
			if (iC == null)
			{
				string exMessage = "Unable to find the consumer to handle a ";
				if (e is System.Runtime.Remoting.RemotingException)
				{
					exMessage += "remoting exception";
				}
				else
				{
					exMessage += "socket exception";
					
				}
				throw new InvalidOperationException(exMessage);
			}
			iC.CoreErrorHandler(e);
		}

		/// <summary>
		/// Same assignment as UpdateState, but any exception from the lookup or the setter
		/// propagates to the caller.
		/// </summary>
		public void SetState(IPersistentStateDictionary nodes)
		{
			VideoTriggerLevel = (nodes[VideoTriggerState.VIDEOTRIGGERLEVEL.ToString()] as string);
		}
	}
}
