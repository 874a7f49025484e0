/*
 * Builds and serves the Talnezo camera's components by interface name, creating them lazily the
 * first time any name is asked for or added. Callers reach each component through GetInterfaceX.
 * Change callbacks are routed to every component whose change interface the callback implements.
 * GetState and SetState save and restore the components' settings. SetState stops streaming while
 * it restores and restarts it afterwards if it was running.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.TalnezoCamera
{
	public class TalnezoCoreLogicTrunk : DataServerCoreLogicTrunk
	{
	    /// <summary>
	    /// Guards InitializeMembers so the full set of components is built once.
	    /// </summary>
	    private bool _initialized = false;
	    private bool _wasRunning;
	    /// <summary>
	    /// Only assigned in InitializeMembers, so SetState relies on that having run before it
	    /// reads IsStreaming.
	    /// </summary>
	    private ITalnezoRawCapture _rawcap;

	    private void InitializeMembers()
		{
            // The flag is set before any registration because each AddInterfaceX below re-enters
            // the override; without it every call would start InitializeMembers again.
            _initialized = true;

			AddInterfaceX( TalnezoCameraInterfaces.TALNEZO_API.ToString(), new TalnezoAPI() );

			AddInterfaceX( TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString(), new ServerMessage() ); 

			AddInterfaceX( TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString(), new TalnezoAccess(this) );

			AddInterfaceX( RawDataSourceInterfaces.BINNING.ToString(), new TalnezoBinning(this) );
			AddInterfaceX( RawDataSourceInterfaces.BITS_PER_PIXEL.ToString(), new TalnezoBitsPerPixel() );
			AddInterfaceX( RawDataSourceInterfaces.FRAME_RATE.ToString(), new TalnezoFrameRate(this) );
			AddInterfaceX( RawDataSourceInterfaces.TRIGGER.ToString(), new TalnezoTrigger(this) );

			// One raw capture object serves several keys, its licence under LICENSING, the name that the
			// consumer and the panels' choice read. It is kept in a field so SetState can stop
			// and restart streaming.
			_rawcap = new TalnezoRawDataSource(this);
			AddInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), _rawcap );
			AddInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE_LICENSE_INFO.ToString(), _rawcap ); 
			AddInterfaceX( RawDataSourceInterfaces.LICENSING.ToString(), _rawcap );
			AddInterfaceX( RawDataSourceInterfaces.RAW_DATA_CRITICAL_SECTION.ToString(), _rawcap ); 
			// The raw data source is also the capture, through which the data server's provider and the trigger read frames.
			AddInterfaceX( RawDataSourceInterfaces.RAW_CAPTURE.ToString(), _rawcap );

            AddInterfaceX( TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString(), new TalnezoExControl(this) );

            AddInterfaceX( RawDataSourceInterfaces.EGB.ToString(), new TalnezoEGB(this) );
		}

	    public override void AddInterfaceX( string interfaceX, object o )
		{
            // The first add from outside triggers the full component set before the requested
            // entry is passed to the base class.
            if( !_initialized )
		        InitializeMembers();

			base.AddInterfaceX( interfaceX, o );
		}

	    public override object GetInterfaceX( string interfaceX )
		{
            // The logger is handled before the dictionary lookup, so each request asks the factory
            // for a new logger named "TalnezoDataSource". If the factory is absent or returns
            // null, an EmptyAppLogger is returned, so callers always get a logger.
            if (interfaceX == LoggerInterfaces.APP_LOGGER.ToString() || interfaceX == "IAppLogger")
            {
                var logger = (GetInterfaceX(LoggerInterfaces.APP_LOGGER_FACTORY.ToString()) as IAppLoggerFactory)?.CreateLogger("TalnezoDataSource");
                if (logger == null)
                    logger = new EmptyAppLogger();

                return logger;
            }

			// Entries already registered are returned without triggering initialization.
			if( _interfaceDict.ContainsKey( interfaceX ) )
			{
				return( _interfaceDict[interfaceX] );
			}

		    // Enumeration builds only the API and the enumerator and skips InitializeMembers, so
		    // listing cameras does not create the capture, trigger and other per-camera
		    // components. Once stored, later enumerator requests hit the dictionary lookup above.
		    if( interfaceX == RawDataSourceInterfaces.ENUMERATOR.ToString() )
		    {
                _interfaceDict[TalnezoCameraInterfaces.TALNEZO_API.ToString()] = new TalnezoAPI();
                _interfaceDict[interfaceX] = new TalnezoRawDataSourceEnumerator(this);
                return (_interfaceDict[interfaceX]);
		    }

            // Any other name causes lazy initialization before the base class resolves it.
            if( !_initialized )
		        InitializeMembers();

			return base.GetInterfaceX( interfaceX );
		}

		#region ISupportServerChange Members

        /// <summary>
        /// Fan-out example: a callback implementing both IFrameRateChange and ITriggerChange is
        /// registered with the frame rate and trigger components. The result is true if either
        /// accepted it, and false if no listed interface matched. Each GetInterfaceX call may run
        /// initialization, and a component that does not implement ISupportServerChange makes the
        /// cast throw.
        /// </summary>
        public override bool AddCallback( IServerChange callback )
		{
            if (callback == null)
                throw new ArgumentException("Null callback type was passed in to TalnezoCoreLogicTrunk.AddCallback() ");

            // |= rather than || keeps evaluating every test, so all matching components receive
            // the callback even after one has accepted it.
            var bAdded = false;

            if( callback is ITalnezoAccessChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString() )).AddCallback( callback );

            if (callback is IServerMessageChange)
                bAdded |= ((ISupportServerChange)GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString())).AddCallback(callback);

            // These four callback types all go to the raw data source, which is registered under
            // several keys.
            if( callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange || callback is IRawDataSourceLicenseChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ) ).AddCallback( callback );

            if( callback is IFrameRateChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.FRAME_RATE.ToString() )).AddCallback( callback );

            if( callback is IBitsPerPixelChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.BITS_PER_PIXEL.ToString() )).AddCallback( callback );

            if( callback is IEGBChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.EGB.ToString() ) ).AddCallback( callback );

            if (callback is ITriggerChange)
                bAdded |= ((ISupportServerChange)GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).AddCallback(callback);

            if( callback is IBinningChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.BINNING.ToString() )).AddCallback( callback );

            if( callback is ITalnezoExControlChange )
                bAdded |= ((ISupportServerChange)GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString() )).AddCallback( callback );

            return bAdded;
		}

	    /// <summary>
	    /// Mirrors AddCallback: it removes the callback from every component whose change type it
	    /// implements and reports true if any removal succeeded.
	    /// </summary>
	    public override bool RemoveCallback( IServerChange callback )
		{
            if( callback == null )
		          throw new ArgumentException( "Null callback type was passed in to TalnezoCoreLogicTrunk.RemoveCallback() " );

            bool bRemoved = false;

            if( callback is ITalnezoAccessChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString() )).RemoveCallback( callback );

            if (callback is IServerMessageChange)
                bRemoved |= ((ISupportServerChange)GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString())).RemoveCallback(callback);

            if( callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange || callback is IRawDataSourceLicenseChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ) ).RemoveCallback( callback );

		    if( callback is IFrameRateChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.FRAME_RATE.ToString() )).RemoveCallback( callback );

		    if( callback is IBitsPerPixelChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.BITS_PER_PIXEL.ToString() )).RemoveCallback( callback );

		    if( callback is IEGBChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.EGB.ToString() ) ).RemoveCallback( callback );

		    if (callback is ITriggerChange)
		        bRemoved |= ((ISupportServerChange) GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).RemoveCallback(callback);

		    if( callback is IBinningChange )
		        bRemoved |= ((ISupportServerChange)GetInterfaceX( RawDataSourceInterfaces.BINNING.ToString() )).RemoveCallback( callback );

            if( callback is ITalnezoExControlChange )
                bRemoved |= ((ISupportServerChange)GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString() )).RemoveCallback( callback );

            return bRemoved;
		}

	    /// <summary>
	    /// Each matching component immediately replays its current state to the callback. A
	    /// callback implementing several change types is refreshed by each of them in the order of
	    /// these tests.
	    /// </summary>
	    public override void EventRefresh( IServerChange callback )
		{
            if( callback == null )
                throw new ArgumentException( "Null callback type was passed in to TalnezoCoreLogicTrunk.EventRefresh() " );

            if( callback is ITalnezoAccessChange )
				( ( ISupportServerChange )GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString() ) ).EventRefresh( callback );

            if (callback is IServerMessageChange)
                ((ISupportServerChange)GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString())).EventRefresh(callback);

            if( callback is IRawDataSourceChange || callback is ILensChange || callback is IGammaChange || callback is IRawDataSourceLicenseChange )
				( ( ISupportServerChange )GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ) ).EventRefresh( callback ) ;

            if( callback is IFrameRateChange )
				( ( ISupportServerChange )GetInterfaceX( RawDataSourceInterfaces.FRAME_RATE.ToString() ) ).EventRefresh( callback );

            if( callback is IBitsPerPixelChange )
				( ( ISupportServerChange )GetInterfaceX( RawDataSourceInterfaces.BITS_PER_PIXEL.ToString() ) ).EventRefresh( callback );

            if( callback is IEGBChange )
				( ( ISupportServerChange )GetInterfaceX( RawDataSourceInterfaces.EGB.ToString() ) ).EventRefresh( callback );
			
            if (callback is ITriggerChange)
                ((ISupportServerChange)GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).EventRefresh(callback);
			
            if( callback is IBinningChange )
				( ( ISupportServerChange )GetInterfaceX( RawDataSourceInterfaces.BINNING.ToString() ) ).EventRefresh( callback );

            if( callback is ITalnezoExControlChange )
                ( ( ISupportServerChange )GetInterfaceX( TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString() ) ).EventRefresh( callback );
		}

		#endregion
			
		#region IPersistent Members
		
        /// <summary>
        /// Saves six components under their own state keys, then merges the base class state.
        /// </summary>
        public override IPersistentStateDictionary GetState() 
		{
         var dict = new PersistentStateDictionary();

         // Only the access component's failure is swallowed; its key is then missing from the
         // result. A failure in any later component propagates to the caller.
         try
         {
            dict[TalnezoCoreLogicTrunkState.TALNEZO_ACCESS.ToString()] = ((IPersistent) GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString())).GetState();
         }
         catch ( Exception ) { }
         dict[TalnezoCoreLogicTrunkState.RAW_DATA_SOURCE.ToString()] = ((IPersistent) GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())).GetState();
         dict[TalnezoCoreLogicTrunkState.EGB.ToString()] = ((IPersistent) GetInterfaceX(RawDataSourceInterfaces.EGB.ToString())).GetState();
         dict[TalnezoCoreLogicTrunkState.TRIGGER.ToString()] = ((IPersistent) GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).GetState();
         dict[TalnezoCoreLogicTrunkState.FRAME_RATE.ToString()] = ((IPersistent) GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString())).GetState();
         dict[TalnezoCoreLogicTrunkState.EX_CONTROL.ToString()] = ((IPersistent) GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString())).GetState();
         var parentNodes =   base.GetState();
         // Base entries are copied last, so a base key equal to one of the keys above overwrites
         // the component's entry.
         foreach(string key in parentNodes.Keys)
         {
            dict[key] = parentNodes[key];
         }
         return dict;
		}


        public override void SetState(IPersistentStateDictionary nodes) 
		{
         // A null dictionary returns before streaming is touched, so a running stream keeps
         // running.
         if (nodes == null)
            return;

         // Stored in a field so the end of the method knows whether to restart after all settings
         // are restored.
         _wasRunning = _rawcap.IsStreaming;
         if (_wasRunning)
             _rawcap.SynchronousStop();

		 // Each restore is wrapped on its own, so a missing key or a value that is not a state
		 // dictionary skips only that component. The order is access, extended control, raw data
		 // source, EGB, trigger, frame rate, then base.
		 try
		 {
			((IPersistent) GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString()) ).SetState(         (IPersistentStateDictionary)((IDictionary<string,object> )nodes)[TalnezoCoreLogicTrunkState.TALNEZO_ACCESS.ToString()] );
		 }catch(Exception){}
         try
         {
            ((IPersistent)GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString())).SetState((IPersistentStateDictionary)((IDictionary<string, object>)nodes)[TalnezoCoreLogicTrunkState.EX_CONTROL.ToString()]);
         }
         catch (Exception) { }
         try
         {
            ((IPersistent)GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString())).SetState((IPersistentStateDictionary)((IDictionary<string, object>)nodes)[TalnezoCoreLogicTrunkState.RAW_DATA_SOURCE.ToString()]);
         }
         catch (Exception) { }
         try
         {
			 ((IPersistent)GetInterfaceX(RawDataSourceInterfaces.EGB.ToString())).SetState(         (IPersistentStateDictionary)((IDictionary<string, object>)nodes)[TalnezoCoreLogicTrunkState.EGB.ToString()]);
		 }catch(Exception){}
         try
         {
			 ((IPersistent)GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString())).SetState(      (IPersistentStateDictionary)((IDictionary<string, object>)nodes)[TalnezoCoreLogicTrunkState.TRIGGER.ToString()]);
		 }catch(Exception){}
         try
         {
			 ((IPersistent)GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString())).SetState(      (IPersistentStateDictionary)((IDictionary<string, object>)nodes)[TalnezoCoreLogicTrunkState.FRAME_RATE.ToString()]);
         }catch(Exception){}
         
         base.SetState(nodes);

         // Streaming resumes only after the base state is applied, so frames start with every
         // restored setting in place.
         if (_wasRunning)
             _rawcap.SynchronousStart();
		}
	    #endregion
	}
}
