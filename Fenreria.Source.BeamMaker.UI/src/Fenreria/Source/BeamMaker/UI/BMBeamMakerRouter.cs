/*
 * Relays beam setting changes: each ...Changed method raises its matching event, so code
 * subscribed to this router is told of the change and gets the original sender unchanged. A router
 * carries a client name given at construction and a key made once per instance, and it exposes
 * both read-only as ClientName and UniqueKey. The router holds no beam values itself; it only
 * forwards notifications.
 */
using System;


using Fenreria.TreePattern;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker.UI
{
	public class BMBeamMakerRouter : SingletonRefObject, IBeamMakerChange
	{
		/// <summary>
		/// Set once in the constructor from a new GUID, so two routers built with the same client
		/// name still have different keys.
		/// </summary>
		string _callbackKey;    // unique key used with master -> instance
		string _clientName;


		public BMBeamMakerRouter( string name )
																: base()
		{
			_clientName = name;

			// Guid.ToString() with no format string gives the 36-character hyphenated form, and
			// this key never changes afterwards.
			_callbackKey = Guid.NewGuid().ToString();
		}

		// Event take place in on server to move to all instances on client
		public event Void_Object BeamTypeChange;
		public event Void_Object BeamAngleChange;
		public event Void_Object BeamWidthXChange;
		public event Void_Object BeamWidthYChange;
		public event Void_Object PixelBitsChange;
		public event Void_Object BeamToFrameScaleXChange;
		public event Void_Object BeamToFrameScaleYChange;
		public event Void_Object BeamIntensityScaleChange;
		public event Void_Object PixelScaleXChange;
		public event Void_Object PixelScaleYChange;
		public event Void_Object BeamSelectedChange;
		public event Void_Object BeamPhaseChange;
		public event Void_Object BeamPowerChange;
		public event Void_Object BeamLocationChange;

		public void BeamTypeChanged( object sender ) 
		{
			// The null test skips raising the event when no handler is attached, because invoking
			// an event with no subscribers would throw NullReferenceException; each method below
			// uses the same pattern.
			if (BeamTypeChange != null)
				BeamTypeChange( sender );
		}

		public void BeamAngleChanged( object sender ) 
		{
			if (BeamAngleChange != null)
				BeamAngleChange( sender );
		}

		public void BeamWidthXChanged( object sender ) 
		{
			if (BeamWidthXChange != null)
				BeamWidthXChange( sender );
		}

		public void BeamWidthYChanged( object sender ) 
		{
			if (BeamWidthYChange != null)
				BeamWidthYChange( sender );
		}

		public void PixelBitsChanged( object sender )
		{
			if (PixelBitsChange != null)
				PixelBitsChange( sender );
		}

		public void BeamToFrameScaleXChanged( object sender )
		{
			if (BeamToFrameScaleXChange != null)
				BeamToFrameScaleXChange( sender );
		}

		public void BeamToFrameScaleYChanged( object sender )
		{
			if (BeamToFrameScaleYChange != null)
				BeamToFrameScaleYChange( sender );
		}

		public void BeamIntensityScaleChanged( object sender )
		{
			if (BeamIntensityScaleChange != null)
				BeamIntensityScaleChange( sender );
		}

		public void PixelScaleXChanged( object sender )
		{
			if( PixelScaleXChange != null )
				PixelScaleXChange( sender );
		}

		public void PixelScaleYChanged( object sender )
		{
			if (PixelScaleYChange != null)
				PixelScaleYChange( sender );
		}

		public void BeamSelectedChanged( object sender )
		{
			if (BeamSelectedChange != null)
				BeamSelectedChange( sender );
		}

		public void BeamPhaseChanged( object sender )
		{
			if (BeamPhaseChange != null)
				BeamPhaseChange( sender );
		}

		public void BeamPowerChanged( object sender )
		{
			if (BeamPowerChange != null)
				BeamPowerChange( sender );
		}

		/// <summary>
		/// This method raises BeamLocationChange, so its name and the event's name differ; search
		/// for both when tracing location updates.
		/// </summary>
		public void BeamMakerLocationChanged( object sender )
		{
			if (BeamLocationChange != null)
				BeamLocationChange( sender );
		}

		#region IRouterChange Members

		//-----------------------------------------------------------------------
		public string UniqueKey
		{
			get { return _callbackKey; }
		}
		//-----------------------------------------------------------------------
		public string ClientName
		{
			// Returns the name passed to the constructor, which is stored without any check and so
			// may be null or empty.
			get { return _clientName; }
		}
		#endregion
	}
}
