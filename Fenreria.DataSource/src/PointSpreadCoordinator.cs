using System;

using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
	/// <summary>
	/// Coordinates the blooming correction and its enabler with the point spread
	/// and the blooming correction capability provided by the data sources.
	/// </summary>
	public class PointSpreadCoordinator : IPointSpreadCoordinator
	{
		public IPointSpreadError? Error { get; private set; }

		private readonly ISupportGetInterfaceX _dsTrunk;

		private readonly ServerChangeCollection<IPointSpreadErrorChange> _callbacks = new();

		private readonly IBloomingCorrector _bloomingCorrector;

		private readonly IBloomingCorrection _bcEnabler;
		private IPointSpread? _ps;

		private ushort[]? _pointSpread;

		private bool _correctionEnabled;

		private IProcessor? _processor;

		private int WaveLength { get; set; }
		
		#region Constructors

		/// <summary>
		/// Constructor. Requires a data source trunk capable of providing blooming correction
		/// and point spread interfaces. This class will register appropriately
		/// for events from the dsCLT and related data sources.
		/// </summary>
		/// <param name="dsCLT">This _ds is to do be a CLT.</param>
		/// <exception cref="ArgumentNullException">dsCLT is null.</exception>
		/// <exception cref="InvalidOperationException">dsCLT does not support
		/// blooming correction interfaces.</exception>
		public PointSpreadCoordinator
		(
			ISupportGetInterfaceX	dsCLT)
		{
			// All interfaces are looked up and routers registered here; any missing one throws, so
			// a constructed coordinator always has an enabler and a corrector.
			_dsTrunk = dsCLT ?? throw new ArgumentNullException( nameof(dsCLT));

			#region Blooming Correction

			// find and connect to the _bloomingCorrection
			_bcEnabler = _dsTrunk.GetInterfaceX( "BLOOMING_CORRECTION") as IBloomingCorrection;
			if ( _bcEnabler == null)
			{
				throw new InvalidOperationException( "PointSpreadCoordinator is unable to find the BloomingCorrection");
			}
			// create a change router to connect the events
			var bloomingCoorectChangeRouter = new BloomingCorrectionChangeRouter();
			// be sure to register the router
			if ( !_bcEnabler.AddCallback( bloomingCoorectChangeRouter))
			{
				throw new InvalidOperationException( "PointSpreadCoordinator is unable to register for WaveLength change events");
			}
			
			#endregion Blooming Correction

			// Find the _bloomingCorrector which will complete the connection
			// between the blooming correction enabler and the bloomins
			// correction correction... corrector.
			_bloomingCorrector = dsCLT.GetInterfaceX( "BLOOMING_CORRECTOR") as IBloomingCorrector;
			if ( _bloomingCorrector == null)
			{
				throw new InvalidOperationException( "PointSpreadCoordinator could not find the blooming corrector");
			}

			// notifications
			bloomingCoorectChangeRouter.EnableChange += BloomingCorrectEnableChange;
			bloomingCoorectChangeRouter.WaveLengthChange += BloomingCorrectWaveLengthChanged;

			#region CLT

			// find and connect to the SSC
			var ssc = dsCLT.GetInterfaceX( "SOURCE_SELECT_CONNECT") as ISourceSelectConnect;
			if ( ssc == null)
			{
				throw new InvalidOperationException( "PointSpreadCoordinater could not find the SourceSelectConnect");
			}
			// crate a change router to router the ds change events
			var dsChangeRouter = new DataSourceChangeRouter();
			// be sure to register the router
			if ( !ssc.AddCallback( dsChangeRouter))
			{
				throw new InvalidOperationException( "PointSpreadCoordinator is unable to register for ds change events");
			}

			// connect to the change router
			dsChangeRouter.DSChanged += DataSourceChanged;

			#endregion CLT

		}

		#endregion Constructors

		private void DataSourceChanged(object sender)
		{
			// Runs on every source change and rebuilds support, error and point spread from the
			// current raw source.
			if( !( _dsTrunk.GetInterfaceX( "RAW_DATA_SOURCE_TRUNK") is ISupportGetInterfaceX rawTrunk))
			{
				throw new InvalidOperationException( "need to be connected to a data source");
			}

			var oldBlooming = BloomingCorrectionIsSupported;

			_ps = rawTrunk.GetInterfaceX( "POINT_SPREAD") as IPointSpread;
			BloomingCorrectionIsSupported =  _ps != null;

			if ( BloomingCorrectionIsSupported)
			{
				_pointSpread = _ps!.PointSpread;
				Error = _ps.Error;
				var hasError = Error.Error != 0;
				// Support also requires no error and a nonzero first point spread entry.
				BloomingCorrectionIsSupported = !hasError && _pointSpread[0] != 0;

				// Listeners hear about availability only when it actually flips.
				if ( oldBlooming != BloomingCorrectionIsSupported)
				{
					_callbacks.CallAll( cb => cb.AvailabilityChanged( this));
				}

				if ( hasError == true)
				{
					_callbacks.CallAll( cb => cb.ErrorOccurred( this));
					// On error the wavelength limits and correction state are left as they were.
					return;
				}
				else
				{
					var (min, max) = _ps.WaveLengthLimits;
					_bcEnabler.WavelengthLimits = new ValueTuple<int, int>( min, max);
				}
			}
			else if ( oldBlooming != BloomingCorrectionIsSupported)
			{
				_callbacks.CallAll( cb => cb.AvailabilityChanged( this));
			}

			// Reapplies the requested state so correction follows the new source's support.
			BloomingCorrect = _bcEnabler.Enabled;
		}

		private void BloomingCorrectWaveLengthChanged( object sender)
		{
			if ( !( sender is IBloomingCorrection blooming))
			{
				throw new InvalidOperationException( "Expecting an IBloomingCorrection here");
			}

			WaveLength = blooming.Wavelength;

			// The wavelength is recorded even while disabled so enabling later uses the current
			// value.
			if ( !_correctionEnabled || !BloomingCorrectionIsSupported)
			{
				return;
			}

			// Reached only with correction enabled and a supported source, and so a
			// point spread set.
			_bloomingCorrector.SetPointSpread( _pointSpread!, WaveLength);
		}

		private void BloomingCorrectEnableChange( object sender)
		{
			if ( !( sender is IBloomingCorrection blooming))
			{
				throw new InvalidOperationException( "Expecting an IBloomingCorrection here");
			}

			WaveLength = blooming.Wavelength;
			_correctionEnabled = blooming.Enabled;

			BloomingCorrect = _correctionEnabled;
		}

		private bool BloomingCorrect
		{
			set
			{
				// we need to turn on the correction if it is supported AND
				// we have been asked for it.
				value = value && BloomingCorrectionIsSupported;

				if ( !value)
				{
					Processor.PostProcessor = null;
					return;
				}
				// The point spread must be set before the corrector is attached so it never runs
				// with stale data.
				_bloomingCorrector.SetPointSpread( _pointSpread!, WaveLength);
				Processor.PostProcessor = _bloomingCorrector;
			}
		}

		private IProcessor Processor 
		{
			get
			{
				// Looked up lazily on first use and cached; a missing processor throws then, not
				// at construction.
				if ( _processor == null)
				{
					_processor = _dsTrunk.GetInterfaceX( "PROCESSOR") as IProcessor;
					if ( _processor == null)
					{
						throw new InvalidOperationException( "PointSpreadCoordinator failed to find the Processor");
					}
				}
				return _processor;
			}
		}

		public bool BloomingCorrectionIsSupported { get; private set; }

		public bool AddCallback( IServerChange callback)
		{
			// Callbacks not implementing IPointSpreadErrorChange are passed as null.
			return _callbacks.AddCallback( callback as IPointSpreadErrorChange);
		}

		public bool RemoveCallback( IServerChange callback)
		{
			return _callbacks.RemoveCallback( callback as IPointSpreadErrorChange);
		}

		public void EventRefresh( IServerChange callback)
		{
			if ( !( callback is IPointSpreadErrorChange cb))
			{
				throw new InvalidOperationException(
					"PointSpreadCoordinator's EventRefresh did not get the correct sender type (IPointSpreadErrorChange)");
			}
			// Availability is always reported; an error only when one is set and nonzero.
			cb.AvailabilityChanged( this);
			if ( Error == null || Error.Error == 0)
			{
				return;
			}
			cb.ErrorOccurred( this);
		}
	}
}
