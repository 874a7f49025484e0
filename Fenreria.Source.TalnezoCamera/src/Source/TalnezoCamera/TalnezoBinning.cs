/*
 * Models the camera's binning setting, which only ever allows the single mode "1x1". The current
 * mode stays null until SyncToHardware copies the default into it and notifies every registered
 * IBinningChange listener. Listeners are kept in a shared collection, locked while adding or
 * removing, and EventRefresh replays the current mode to one listener on demand.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
	public class TalnezoBinning : SingletonRefObject, IBinning, IHardwareSync, ISupportServerChange
	{
	    private readonly ServerChangeCollection<IBinningChange> _callbacks;

	    public TalnezoBinning( ICoreLogicTrunk b )
	    {
		    _callbacks = new ServerChangeCollection<IBinningChange>();
	    }

	    private string _defaultBin = "1x1";
        /// <summary>
        /// Null until SyncToHardware runs, so Binning reads null before the first sync.
        /// </summary>
        private string _currentBinningMode;

		public string Binning
		{
			get { return _currentBinningMode; }
		    set
		    {
		        // "1x1" is accepted but not stored, and anything else throws; for example, setting
		        // "2x2" raises NotImplementedException.
		        if ( value != _defaultBin )
		        {
		            throw new NotImplementedException( "Talnezo Camera only allows 1x1 binning mode!" );
		        }
		    }
		}

		public IList<string> GetSupportedBinning()
		{
			IList<string> lstBinning = new List<string>();
			lstBinning.Add( "1x1" );
			return lstBinning;
		}

		public void SyncToHardware()
		{
		    // The mode is set before the notification so that listeners reading Binning from
		    // BinningChanged already see "1x1".
		    _currentBinningMode = _defaultBin;
            _callbacks.CallAll(cb => cb.BinningChanged(this));
		}

		#region ISupportServerChange Members

		public bool AddCallback( IServerChange callback )
		{
		    if( callback == null )
		        throw new ArgumentException( "Null callback type was passed in to TalnezoBinning.AddCallback()" );

		    lock( _callbacks ) return _callbacks.AddCallback(callback as IBinningChange);
		}

		public bool RemoveCallback( IServerChange callback )
		{
			if( callback == null )
				throw new ArgumentException( "Null callback type was passed in to TalnezoBinning.RemoveCallback()" );

            lock (_callbacks) return _callbacks.RemoveCallback(callback as IBinningChange);
		}

		public void EventRefresh( IServerChange callback )
		{
			if( callback == null )
				throw new Exception( "Null callback type was passed in to TalnezoBinning.EventRefresh()" );

		    // A callback of another change type is ignored without error, so the trunk can forward
		    // mixed callbacks here.
		    if ( !(callback is IBinningChange change) ) return;

            change.BinningChanged(this);
		}

		#endregion
	}
}
