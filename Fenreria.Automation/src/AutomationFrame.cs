/*
 * Wraps the frame the data-source core hands over and exposes it to automation clients as raw,
 * scaled and calibrated pixel data plus calibration and unit status. Each instance registers
 * itself with the frame-computer manager when it is built. ReceiveFrame stores the latest frame,
 * and ComputeFrame then runs the subscribed handlers, which read that frame through the accessors.
 * Every accessor first checks that a frame with data is present and returns 0, null or NONE when
 * it is not. The two concrete subclasses differ only in the computing priority they report.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Frame;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	#region AutomationFrame Base Class

	/// <summary>
	/// Base for automation frame views; subclasses supply only ComputingPriority.
	/// </summary>
	public abstract class AutomationFrame : SingletonRefObject, IAFrame, IFrameComputer
	{
		/// <summary>
		/// Top-level trunk, used only to resolve the data-source trunk.
		/// </summary>
		private readonly ICoreLogicTrunk _coreTrunk;
		/// <summary>
		/// Cached data-source trunk, filled on first use of CoreDSTrunk.
		/// </summary>
		private ICoreLogicTrunk _coreDSTrunk;
		/// <summary>
		/// Last frame passed to ReceiveFrame; null until the first one arrives.
		/// </summary>
		private IFrame _frame;

		public AutomationFrame(ICoreLogicTrunk trunk)
		{
			// This must be assigned before CoreDSTrunk is read on the next line, because that
			// property resolves through it.
			_coreTrunk = trunk;
			IManageFrameComputers frameComputerManager = (IManageFrameComputers)CoreDSTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
			if (frameComputerManager == null)
			{
				throw new AutomationCoreCorruptionException(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
			}

			// Registration happens inside the base constructor, so the manager holds this object
			// before any subclass constructor body has run.
			frameComputerManager.AddFrameComputer(this);
		}

		/// <summary>
		/// Resolves the data-source trunk once and caches it, throwing if the trunk does not
		/// provide it.
		/// </summary>
		protected ICoreLogicTrunk CoreDSTrunk
		{
			get
			{
				if (_coreDSTrunk != null) return _coreDSTrunk;
				_coreDSTrunk = (ICoreLogicTrunk)_coreTrunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
				if (_coreDSTrunk == null)
				{
					throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
				}
				return _coreDSTrunk;
			}
		}

		public void ReceiveFrame(IFrame frame)
		{
			_frame = frame;
		}

		public void ComputeFrame()
		{
			// Copying to a local gives a fixed snapshot, so unsubscribing inside the loop does not
			// change the list being walked.
			newFrame handlers = OnNewFrame;
			if (handlers == null) return;
			foreach (newFrame handler in handlers.GetInvocationList())
			{
				try
				{
					handler();
				}
				catch (Exception)
				{
					// A handler that throws is unsubscribed and its exception is swallowed, so the
					// remaining handlers still run and it is not called again.
					OnNewFrame -= handler;
				}
			}
		}

		public event newFrame OnNewFrame;

		public abstract FrameComputingPriority ComputingPriority { get; }

		/// <summary>
		/// Returns the frame's own array rather than a copy.
		/// </summary>
		public int[] FrameData => FrameIsValid ? _frame.Data : null;

		public int SingleFrameData(uint X, uint Y)
		{
			if (!FrameIsValid) return 0;
			ValidateCoordinate(X, Y);

			// Row-major index, for example Width 640 and (3, 2) gives 2 * 640 + 3 = 1283.
			return _frame.Data[(Y * Width) + X];
		}

		public double[] DoubleData
		{
			get
			{
				if (!FrameIsValid) return null;

				int frameSize = _frame.Width * _frame.Height;
				// Raw values are stored scaled by 2^NormalizedShift; for example, a shift of 4
				// gives a divisor of 16, so a raw 48 reads as 3.0.
				double nsDivisor = (1 << _frame.NormalizedShift);

				double[] doubleArray = new double[frameSize];
				for (int i = 0; i < frameSize; ++i)
				{
					doubleArray[i] = _frame.Data[i] / nsDivisor;
				}
				return doubleArray;
			}
		}

		public double SingleDoubleData(uint X, uint Y)
		{
			if (!FrameIsValid) return 0;
			ValidateCoordinate(X, Y);

			double nsDivisor = (1 << _frame.NormalizedShift);
			return _frame.Data[(Y * Width) + X] / nsDivisor;
		}

		public double[] CalibratedData
		{
			get
			{
				if (!FrameIsValid) return null;
				int frameSize = _frame.Width * _frame.Height;

				// When the frame is not calibrated, this array is returned with every element 0
				// rather than null.
				double[] calibratedData = new double[frameSize];
				
				if (IsFrameCalibrated)
				{
					double multiplier = _frame.Energy.PowerCalibrationMultiplier;
					for (int i = 0; i < frameSize; ++i)
					{
						calibratedData[i] = _frame.Data[i] * multiplier;
					}
				}
				return calibratedData;
			}
		}

		public double SingleCalibratedData(uint X, uint Y)
		{
			if (!FrameIsValid) return 0;
			ValidateCoordinate(X, Y);

			if (IsFrameCalibrated) return _frame.Data[(Y * Width) + X] * _frame.Energy.PowerCalibrationMultiplier;
			// An uncalibrated frame reports 0 for every pixel, the same as having no frame.
			return 0;
		}

		public bool HasData => _frame != null && _frame.HasData;
		public int Width => !FrameIsValid ? 0 : _frame.Width;
		public int Height => !FrameIsValid ? 0 : _frame.Height;
		public int OriginalBpp => !FrameIsValid ? 0 : _frame.OriginalBitsPerPixel;

		/// <summary>
		/// True if either the Ultracal step or AutoX has finished.
		/// </summary>
		public bool IsBaselineCalibrated => FrameIsValid && (_frame.Ultracaled == ProcessingStatus.Done || _frame.AutoX == ProcessingStatus.Done);

		public BaselineCalibrationStatus BaselineCalibrationStatus
		{
			get
			{
				if (!FrameIsValid) return Fenreria.Automation.BaselineCalibrationStatus.NotOn;
				// Ultracal status takes precedence, and AutoX decides the result only when
				// Ultracal is off or not done.
				switch (_frame.Ultracaled)
				{
					case ProcessingStatus.NotOn:
						return AutoXStatus;
					case ProcessingStatus.Done:
						return Fenreria.Automation.BaselineCalibrationStatus.Successful;
					case ProcessingStatus.NotDoneAutoX:
						return Fenreria.Automation.BaselineCalibrationStatus.AutoXAdjusting;
					case ProcessingStatus.NotDone:
						// NotDone with AutoX also off is treated as an inconsistent core state.
						if (AutoXStatus == Fenreria.Automation.BaselineCalibrationStatus.NotOn) throw new CoreLogicException("Invalid core state frame.Ultracal = " + ProcessingStatus.NotDone + " and frame.AutoX = " + ProcessingStatus.NotOn);
						return AutoXStatus;
					case ProcessingStatus.NotDoneSize:
						return Fenreria.Automation.BaselineCalibrationStatus.Size;
					case ProcessingStatus.NotDoneLocation:
						return Fenreria.Automation.BaselineCalibrationStatus.Location;
					case ProcessingStatus.NotDoneGain:
						return Fenreria.Automation.BaselineCalibrationStatus.Gain;
					case ProcessingStatus.NotDoneExposure:
						return Fenreria.Automation.BaselineCalibrationStatus.Exposure;
					case ProcessingStatus.NotDoneBlackLevel:
						return Fenreria.Automation.BaselineCalibrationStatus.BlackLevel;
					case ProcessingStatus.NotDoneBitsPerPixel:
						return Fenreria.Automation.BaselineCalibrationStatus.BitsPerPixel;
					case ProcessingStatus.NotDoneBinning:
						return Fenreria.Automation.BaselineCalibrationStatus.Binning;
					case ProcessingStatus.NotDoneBitEncoding:
						return Fenreria.Automation.BaselineCalibrationStatus.BitEncoding;
					case ProcessingStatus.NotDoneFrameRate:
						return Fenreria.Automation.BaselineCalibrationStatus.FrameRate;
					case ProcessingStatus.NotDoneLens:
						return Fenreria.Automation.BaselineCalibrationStatus.Lens;
				}
				// Any Ultracal value without a case above ends here.
				throw new InvalidOperationException("Unknown Ultracal status: " + _frame.Ultracaled.ToString());
			}
		}

		public int BaseLineOffset => !FrameIsValid ? 0 : _frame.SubtractionOffset;
		/// <summary>
		/// Any energy source other than NONE counts as calibrated, which gates both calibrated
		/// data accessors.
		/// </summary>
		public bool IsFrameCalibrated => FrameIsValid && _frame.Energy.Status != EnergySource.NONE;

		/// <summary>
		/// Only POWER_METER and INTERPOLATED map through; every other source reports NONE.
		/// </summary>
		public FrameCalibrationStatus Calibration
		{
			get
			{
				if (!FrameIsValid) return FrameCalibrationStatus.NONE;
				switch (_frame.Energy.Status)
				{
					case EnergySource.POWER_METER:
						return FrameCalibrationStatus.POWER_METER;
					case EnergySource.INTERPOLATED:
						return FrameCalibrationStatus.INTERPOLATED;
				}
				// NONE and any unmapped source both report NONE.
				return FrameCalibrationStatus.NONE;
			}
		}


		/// <summary>
		/// Energy maps to joules and Power to watts; any other unit base gives NONE.
		/// </summary>
		public AutomationPwrEngyUnitBase EnergyUnitsBase
		{
			get
			{
				if (!FrameIsValid) return AutomationPwrEngyUnitBase.NONE;
				switch (_frame.Energy.UnitBase)
				{
					case EvsaLix.Results.Translation.EnergyUnitBase.Energy:
						return AutomationPwrEngyUnitBase.JOULES;
					case EvsaLix.Results.Translation.EnergyUnitBase.Power:
						return AutomationPwrEngyUnitBase.WATTS;
				}
				return AutomationPwrEngyUnitBase.NONE;
			}
		}

		/// <summary>
		/// Six quantifiers are mapped; any other value gives NONE.
		/// </summary>
		public AutomationPwrEngyUnitQuantifier EnergyUnitsQuantifier
		{
			get
			{
				if (!FrameIsValid) return AutomationPwrEngyUnitQuantifier.NONE;
				switch (_frame.Energy.UnitQuantifier)
				{
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Mega:
						return AutomationPwrEngyUnitQuantifier.MEGA;
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Kilo:
						return AutomationPwrEngyUnitQuantifier.KILO;
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Micro:
						return AutomationPwrEngyUnitQuantifier.MICRO;
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Milli:
						return AutomationPwrEngyUnitQuantifier.MILLI;
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Nano:
						return AutomationPwrEngyUnitQuantifier.NANO;
					case EvsaLix.Results.Translation.EnergyUnitQuantifier.Pico:
						return AutomationPwrEngyUnitQuantifier.PICO;
				}
				return AutomationPwrEngyUnitQuantifier.NONE;
			}
		}


		/// <summary>
		/// A new GUID for each instance, fixed for its lifetime.
		/// </summary>
		public string UniqueKey { get; } = Guid.NewGuid().ToString();

		#region AutoX helper methods
		// AutoX support methods
		private BaselineCalibrationStatus AutoXStatus
		{
			get
			{
				// Reads _frame without a validity check, so it relies on its caller having checked
				// FrameIsValid first.
				switch (_frame.AutoX)
				{
					case ProcessingStatus.NotOn:
						return Fenreria.Automation.BaselineCalibrationStatus.NotOn;
					case ProcessingStatus.Done:
						return Fenreria.Automation.BaselineCalibrationStatus.Successful;
				}
				return Fenreria.Automation.BaselineCalibrationStatus.AutoXAdjusting;
			}
		}
		#endregion

		/// <summary>
		/// Guards every public accessor, because a frame can be present without data.
		/// </summary>
		private bool FrameIsValid => _frame != null && _frame.HasData;

		private void ValidateCoordinate(uint X, uint Y)
		{
			// The coordinates are unsigned, so only the upper bounds need checking.
			if (X >= Width || Y >= Height) throw new IndexOutOfRangeException("Invalid frame coordinate (" + X + ", " + Y + ")");
		}
	}

	#endregion

	#region Frame Implementation

	public class AutomationFrameCapture : AutomationFrame
	{
		public AutomationFrameCapture(ICoreLogicTrunk Trunk) : base(Trunk)
		{
		}

		/// <summary>
		/// The only difference from AutomationResultsCapture is this priority.
		/// </summary>
		public override FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;
	}

    #endregion

    #region ResultsFrame Implementation
     public class AutomationResultsCapture: AutomationFrame
     {
        public AutomationResultsCapture(ICoreLogicTrunk trunk): base(trunk)
        {}
    
        /// <summary>
        /// Same as AutomationFrameCapture except that it reports RESULT priority.
        /// </summary>
        public override FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;
    }
    #endregion
}
