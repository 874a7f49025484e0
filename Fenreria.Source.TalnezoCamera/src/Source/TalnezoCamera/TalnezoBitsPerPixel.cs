/*
 * Reports a fixed 12 bits per pixel and lets IBitsPerPixelChange listeners register for
 * notifications. Nothing here reads hardware: the setter discards its value, SyncToHardware does
 * nothing, and the supported list holds only 12. EventRefresh is the only code in the class that
 * notifies listeners.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
	public class TalnezoBitsPerPixel : SingletonRefObject, IBitsPerPixel, IHardwareSync, ISupportServerChange
	{
        private readonly ServerChangeCollection<IBitsPerPixelChange> _callbackImp;
	    
		public TalnezoBitsPerPixel()
		{
			_callbackImp = new ServerChangeCollection<IBitsPerPixelChange>();
		}

		public List<int> GetSupportedBitsPerPixel()
		{
		    return new List<int> {12};
		}

	    public int BitsPerPixel
	    {
	        get { return 12; }
	        // Assignments are silently dropped, so BitsPerPixel keeps returning 12 whatever is
	        // written.
	        set { }
	    }

        public void SyncToHardware()
		{
		}

		#region ISupportServerChange Members

		public bool AddCallback( IServerChange callback )
		{
			if( callback == null )
				throw new ArgumentException( "Null callback type was passed in to TalnezoBitsPerPixel.AddCallback() " );

			// The type test comes first and && short-circuits, so a callback of another change
			// type returns false and never reaches the collection.
			lock( _callbackImp )
                return (callback is IBitsPerPixelChange && _callbackImp.AddCallback(callback as IBitsPerPixelChange));
		}

		public bool RemoveCallback( IServerChange callback )
		{
			if( callback == null )
				throw new ArgumentException( "Null callback type was passed in to TalnezoBitsPerPixel.RemoveCallback() " );

			lock( _callbackImp )
                return (callback is IBitsPerPixelChange && _callbackImp.RemoveCallback(callback as IBitsPerPixelChange));
        }

        public void EventRefresh(IServerChange callback)
        {
            if( callback == null )
                throw new Exception( "Null callback type was passed in to TalnezoBitsPerPixel.EventRefresh()" );

            var change = callback as IBitsPerPixelChange;
            if ( change == null ) return;

            // Both notifications fire, so a refreshed listener learns the current depth and the
            // supported list together.
            change.BitsPerPixelChanged(this);
            change.SupportedBitsPerPixelChanged(this);
        }

		#endregion
	}
}
