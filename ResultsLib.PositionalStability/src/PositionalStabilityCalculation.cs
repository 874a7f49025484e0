/*
 * Builds a running per-pixel count map and scatter statistics of the centroid positions read from
 * the dependent results centroidX and centroidY. ReceiveData keeps an accumulation frame matching
 * the incoming frame's size, and Calculate adds each new centroid to a bounded queue and to that
 * frame's counts, then writes the mean, orientation and D4σ widths into hidden results. Settings
 * arrive through a router whose four events drive reset, sample-size changes, and saving or
 * loading the whole map (frame plus points). InitializeDependentResults must run first, since it
 * binds the dependent results, the settings manager and the start/stop monitor whose status gates
 * Calculate.
 */
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ResultsLib.PositionalStability
{
	public class PositionalStabilityCalculation : Calculation, IProgrammableCalculation, IPersistent
	{
		private IResult _centroidX;
		private IResult _centroidY;
		/// <summary>
		/// Sliding window of accepted centroids, oldest first; every point in it has been counted
		/// once in _psFrame.Data.
		/// </summary>
		private Queue<Point> _psPoints = new Queue<Point>(1000);
		/// <summary>
		/// Count map with the incoming frame's size: each pixel holds how many queued centroids
		/// round to it; null until ReceiveData builds it and again after Reset.
		/// </summary>
		private IFrame _psFrame;
		private LineCollection _psLines;
		/// <summary>
		/// Largest count in _psFrame.Data, kept up to date on each increment and decrement so the
		/// whole array need not be scanned for every sample.
		/// </summary>
		private int _highestCentroidPixelPeakValue;

		/// <summary>
		/// When false, the queue is never trimmed and the window grows without limit.
		/// </summary>
		private bool _useSampleSize = true;
		private int _sampleSize = 1000;

		private readonly IResult _positionalStabilityCentroidX;
		private readonly IResult _positionalStabilityCentroidY;
		private readonly IResult _positionalStabilityCentroidMeanX;
		private readonly IResult _positionalStabilityCentroidMeanY;
		private readonly IResult _positionalStabilityOrientation;
		private readonly IResult _positionalStabilityD4SigmaX;
		private readonly IResult _positionalStabilityD4SigmaY;
		private readonly IResult _positionalStabilityD4Sigma;
		private readonly IResult _positionalStabilityFrame;
		private readonly IResult _positionalStabilitySampleCount;
		private readonly IResult _positionalStabilityPeak;

		private SourceStartStopMonitorChangeRouter _sssMonitorChangeRouter;

		private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();

		private IManageProgrammableSettings _settingsManager;

		private ISupportServerChange _sourceStartStopMonitor;
		/// <summary>
		/// Set while a saved map is replayed; makes ReceiveData rebuild the frame and makes
		/// Calculate skip.
		/// </summary>
		private bool _loadingMap;
		/// <summary>
		/// Toggles on each save event; while true, GetProgrammableSettings returns the frame and
		/// points instead of the sample-size settings.
		/// </summary>
		private bool _saveMapCalled;

		private bool _dataSourceRunning;

		/// <summary>
		/// Set by SetProgrammableSettings when the new window is larger than the queue; the next
		/// Calculate clears it and returns without adding a sample.
		/// </summary>
		private bool _settingsChangedDontRecalculate;

		public PositionalStabilityCalculation()
		{
			// Every result starts hidden with its ISO flag off; Calculate turns the flags on
			// together once the window reaches 1000 points.
			_positionalStabilityCentroidX = AddResult("PositionalStabilityCentroidX", ResultType.StatisticReadout);
			_positionalStabilityCentroidX.Hide();
			_positionalStabilityCentroidX.ISO = false;

			_positionalStabilityCentroidY = AddResult("PositionalStabilityCentroidY", ResultType.Interval);
			_positionalStabilityCentroidY.Hide();
			_positionalStabilityCentroidY.ISO = false;

			_positionalStabilityCentroidMeanX = AddResult("PositionalStabilityCentroidMeanX", ResultType.StatisticReadout);
			_positionalStabilityCentroidMeanX.Hide();
			_positionalStabilityCentroidMeanX.ISO = false;

			_positionalStabilityCentroidMeanY = AddResult("PositionalStabilityCentroidMeanY", ResultType.Interval);
			_positionalStabilityCentroidMeanY.Hide();
			_positionalStabilityCentroidMeanY.ISO = false;

			_positionalStabilityOrientation = AddResult("PositionalStabilityOrientation", ResultType.Degrees);
			_positionalStabilityOrientation.Hide();
			_positionalStabilityOrientation.ISO = false;

			_positionalStabilityD4SigmaX = AddResult("PositionalStabilityD4SigmaX", ResultType.Distance);
			_positionalStabilityD4SigmaX.Hide();
			_positionalStabilityD4SigmaX.ISO = false;

			_positionalStabilityD4SigmaY = AddResult("PositionalStabilityD4SigmaY", ResultType.Distance);
			_positionalStabilityD4SigmaY.Hide();
			_positionalStabilityD4SigmaY.ISO = false;

			_positionalStabilityD4Sigma = AddResult("PositionalStabilityD4Sigma", ResultType.Distance);
			_positionalStabilityD4Sigma.Hide();
			_positionalStabilityD4Sigma.ISO = false;

			_positionalStabilityFrame = AddResult("PositionalStabilityFrame", ResultType.Image);
			_positionalStabilityFrame.Hide();
			_positionalStabilityFrame.StatisticsSupported = false;

			_positionalStabilitySampleCount = AddResult("PositionalStabilitySampleCount", ResultType.SimpleReadout);
			_positionalStabilitySampleCount.Hide();
			_positionalStabilitySampleCount.StatisticsSupported = false;

			_positionalStabilityPeak = AddResult("PositionalStabilityPeakPixelCount", ResultType.SimpleReadout);
			_positionalStabilityPeak.Hide();
			_positionalStabilityPeak.StatisticsSupported = false;

			// The handlers are attached here, but the router only receives events after
			// InitializeDependentResults registers it with the settings manager.
			_settingsChangeRouter.PositionalStabilityReset += PositionalStabilityResetFired;
			_settingsChangeRouter.PositionalStabilitySettingsChange += PositionalStabilitySettingsChanged;
			_settingsChangeRouter.PositionalStabilitySaveMap += PositionalStabilitySaveMap;
			_settingsChangeRouter.PositionalStabilityLoadMap += PositionalStabilityLoadMap;
		}

		public override void InitializeDependentResults()
		{
			_centroidX = GetDependentResult("centroidX");
			_centroidY = GetDependentResult("centroidY");

			// Each lookup throws if the engine lacks the interface or registration fails, so a
			// half-bound calculation never runs; EventRefresh then pushes the current state into
			// the new router.
			_settingsManager = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as IManageProgrammableSettings;
			if (_settingsManager == null) throw new InvalidOperationException(Name + " calculation is unable to find the result settings");
			if (!_settingsManager.AddCallback(_settingsChangeRouter))
				throw new InvalidOperationException(Name + " calculation failed to register for settings change events");
			_settingsManager.EventRefresh(_settingsChangeRouter);

			_sourceStartStopMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.SOURCE_START_STOP_MONITOR.ToString()) as ISupportServerChange;
			if (_sourceStartStopMonitor == null)
				throw new InvalidOperationException("Statistic unable to get SourceStartStopMonitor from result engine");

			_sssMonitorChangeRouter = new SourceStartStopMonitorChangeRouter();
			_sssMonitorChangeRouter.StatusChange += _sssMonitorChangeRouter_StatusChange;
			if (!_sourceStartStopMonitor.AddCallback(_sssMonitorChangeRouter))
				throw new InvalidOperationException("Peak unable to register for SourceStartStop events");
			_sourceStartStopMonitor.EventRefresh(_sssMonitorChangeRouter);
		}

		/// <summary>
		/// Replays a saved map: builds a blank frame the size of the saved one, adds every saved
		/// point back into it, and restores the last readouts from the stored values.
		/// </summary>
		private void PositionalStabilityLoadMap(object sender)
		{
			if (!(sender is IManageProgrammableSettings settingsManager))
			{
				throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}

			IPersistentStateDictionary settings = settingsManager.GetSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY_LOAD.ToString());
			if (!(settings[PositionalStabilitySettings.PS_FRAME.ToString()] is IFrame frame))
			{
				throw new InvalidOperationException("Expecting a BSFrame in the settings, none found or the frame is null");
			}

			if (!(settings[PositionalStabilitySettings.PS_POINTS.ToString()] is Queue<Point> points))
			{
				throw new InvalidOperationException("Expecting a queue of PositionalStability points in the settings, none found or not a queue");
			}

			// With the flag set, ReceiveData always resets and builds a fresh zeroed frame, and
			// any Calculate call during the replay returns early.
			_loadingMap = true;
			lock (this)
			{
				// The saved frame supplies only the size and pixel scale; its own counts are not
				// copied.
				ReceiveData(frame, _psLines);
				int width = _psFrame.Width;
				foreach (Point p in points)
				{
					try
					{
						// A point whose index falls outside the array throws here; the catch
						// writes it to the console and the loop goes on with the next point.
						int value = ++_psFrame.Data[(int)Math.Round(p.X) + (int)Math.Round(p.Y) * width];
						if (value > _highestCentroidPixelPeakValue)
						{
							_highestCentroidPixelPeakValue = value;
						}
					}
					catch (Exception e)
					{
						Console.WriteLine(e);
					}
				}
				// The loaded queue object itself becomes the window, so later samples are added to
				// it.
				_psPoints = points;
				_positionalStabilityCentroidX.Value = (double)settings[PositionalStabilitySettings.PS_LAST_X.ToString()];
				_positionalStabilityCentroidY.Value = (double)settings[PositionalStabilitySettings.PS_LAST_Y.ToString()];
				_positionalStabilityCentroidMeanX.Value = (double)settings[PositionalStabilitySettings.PS_CENTER_X.ToString()];
				_positionalStabilityCentroidMeanY.Value = (double)settings[PositionalStabilitySettings.PS_CENTER_Y.ToString()];
				// The stored azimuth is converted from degrees to radians before it is written.
				_positionalStabilityOrientation.Value = (double)settings[PositionalStabilitySettings.PS_AZIMUTH.ToString()] * (Math.PI / 180.0);
				_positionalStabilityD4Sigma.Value = (double)settings[PositionalStabilitySettings.PS_DELTA_S.ToString()];
				_positionalStabilityD4SigmaX.Value = (double)settings[PositionalStabilitySettings.PS_DELTA_X.ToString()];
				_positionalStabilityD4SigmaY.Value = (double)settings[PositionalStabilitySettings.PS_DELTA_Y.ToString()];
				_positionalStabilityPeak.Value = _highestCentroidPixelPeakValue;
				_positionalStabilityFrame.OValue = _psFrame;
				_positionalStabilitySampleCount.Value = points.Count;
			}

			_upToDate = true;
			_loadingMap = false;
		}

		/// <summary>
		/// Calls alternate: one stores the map through AddSettings and leaves the flag set, the
		/// next only clears the flag and returns.
		/// </summary>
		private void PositionalStabilitySaveMap()
		{
			if (_saveMapCalled)
			{
				_saveMapCalled = false;
				return;
			}
			_saveMapCalled = true;

			// Because the flag is already true, GetProgrammableSettings returns the frame and
			// points for this save.
			_settingsManager.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY_SAVE.ToString(), GetProgrammableSettings());
		}

		private void PositionalStabilitySettingsChanged(object sender)
		{
			if (!(sender is IManageProgrammableSettings settingsManager))
			{
				throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");
			}

			IPersistentStateDictionary settings = settingsManager.GetSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY.ToString());

			SetProgrammableSettings(settings);

			// Overrides the value SetProgrammableSettings just assigned, so a settings event
			// always marks the results stale.
			_upToDate = false;
		}

		private void PositionalStabilityResetFired()
		{
			Reset();
		}

		/// <summary>
		/// Clears the counts, window and peak and sets _psFrame to null, so the next ReceiveData
		/// builds a new frame; the CentroidX, CentroidY and Peak ISO flags are not touched.
		/// </summary>
		private void Reset()
		{
			lock (this)
			{
				_psFrame = null;
				_highestCentroidPixelPeakValue = 0;
				_psPoints.Clear();
				ClearResultValues();
				_positionalStabilityCentroidMeanX.ISO = false;
				_positionalStabilityCentroidMeanY.ISO = false;
				_positionalStabilityOrientation.ISO = false;
				_positionalStabilityD4Sigma.ISO = false;
				_positionalStabilityD4SigmaX.ISO = false;
				_positionalStabilityD4SigmaY.ISO = false;
				_positionalStabilityFrame.ISO = false;
				_positionalStabilitySampleCount.ISO = false;
			}
		}

		public override void ReceiveData(IFrame frame, ILineCollection lines)
		{
			// The map is rebuilt whenever the size or X pixel scale changes, since pixel indices
			// from the old frame would no longer match; all collected samples are dropped then.
			if (_psFrame == null || _psFrame.Height != frame.Height || _psFrame.Width != frame.Width || _psFrame.PixelScaleXum != frame.PixelScaleXum || _loadingMap)
			{
				Reset();
				_psFrame = new Frame(frame.Width, frame.Height)
				{
					PixelScaleXum = frame.PixelScaleXum,
					PixelScaleYum = frame.PixelScaleYum,
					HasData = true,
				};
				_psLines = new LineCollection(_psFrame, null);
			}
			base.ReceiveData(frame, lines);
		}

		private void _sssMonitorChangeRouter_StatusChange(object sender)
		{
			if (!(sender is ISourceStartStopMonitor monitor))
			{
				throw new ArgumentException("Expecting and ISourceStartStop here");
			}

			// Only a Running status lets Calculate collect samples.
			_dataSourceRunning = monitor.Status == DataSourceStatus.Running;
		}

		/// <summary>
		/// Adds the current centroid, trims the window to _sampleSize, and recomputes the
		/// statistics from every point still queued.
		/// </summary>
		public override void Calculate()
		{
			lock (this)
			{
				if (_settingsChangedDontRecalculate)
				{
					_settingsChangedDontRecalculate = false;
					return;
				}
				if (_psFrame == null || _loadingMap || !_dataSourceRunning)
					return;

				var newCentroid = new Point(_centroidX.Value.Value, _centroidY.Value.Value);
				int width = _psFrame.Width;
				_psPoints.Enqueue(newCentroid);
				int sampleSize = _psPoints.Count;
				// Pixel index is row-major on rounded coordinates; e.g. centroid (10.4, 3.6) in a
				// 640-wide frame gives 10 + 4 × 640 = 2570.
				int value = ++_psFrame.Data[(int)Math.Round(newCentroid.X) + (int)Math.Round(newCentroid.Y) * width];

				if (value > _highestCentroidPixelPeakValue)
				{
					_highestCentroidPixelPeakValue = value;
				}

				// Can drop more than one point when the window was just made smaller; each dropped
				// point has its pixel count taken back off.
				while (_useSampleSize && _psPoints.Count > _sampleSize)
				{
					Point frontCentroid = _psPoints.Dequeue();
					sampleSize = _psPoints.Count;
					value = --_psFrame.Data[(int)Math.Round(frontCentroid.X) + (int)Math.Round(frontCentroid.Y) * width];

					// Decrementing the count of the dropped sample changes the peak only if that
					// pixel held the peak before the decrement (value + 1 >= peak) and no other
					// pixel still holds it. The new peak is then that pixel's new count.
					if (value + 1 >= _highestCentroidPixelPeakValue && Array.IndexOf(_psFrame.Data, value + 1) < 0)
					{
						_highestCentroidPixelPeakValue = value;
					}
				}

				// PointSum is a reference type, so the lambda adds into one shared instance and
				// returns it.
				var sums = _psPoints.Aggregate(new PointSum(), (pointSum, point) =>
				{
					pointSum.XSum += point.X;
					pointSum.YSum += point.Y;
					return pointSum;
				});

				var xAvg = sums.XSum / sampleSize;
				var yAvg = sums.YSum / sampleSize;

				double azimuth = 0;
				var d4sigmaXY = 0.0;
				var d4sigmaX = 0.0;
				var d4sigmaY = 0.0;

				if (sampleSize > 1)
				{
					// From here the divisor is n − 1, giving sample variances and covariance.
					sampleSize--;
					var deviationSums = _psPoints.Aggregate(new PointSum(), (pointSum, point) =>
					{
						pointSum.XSum += (point.X - xAvg) * (point.X - xAvg);
						pointSum.YSum += (point.Y - yAvg) * (point.Y - yAvg);
						pointSum.XYSum += (point.X - xAvg) * (point.Y - yAvg);
						return pointSum;
					});

					var xsquareAvg = deviationSums.XSum / sampleSize;
					var ysquareAvg = deviationSums.YSum / sampleSize;
					var xyAvg = deviationSums.XYSum / sampleSize;

					// Angle of the principal axis from the covariance terms, 0.5·atan(2σxy / (σx²
					// − σy²)), giving a value within ±π/4; equal variances fall back to π/2.
					azimuth = Math.Abs(xsquareAvg - ysquareAvg) > double.Epsilon ? 0.5 * Math.Atan((2 * xyAvg) / (xsquareAvg - ysquareAvg)) : (Math.PI / 2);

					// When the Y variance is larger the angle is moved by a quarter turn; e.g. σx²
					// = 1, σy² = 3, σxy = 1 gives 0.5·atan(−1) = −π/8, then +π/2 gives 3π/8.
					if (ysquareAvg - xsquareAvg > 0 && azimuth > 0)
					{
						azimuth -= Math.PI / 2;
					}
					else if (ysquareAvg - xsquareAvg > 0 && azimuth < 0)
					{
						azimuth += Math.PI / 2;
					}

					// Each centred point is rotated by the azimuth; XYSum here holds the squared
					// radius x² + y², not the cross product used above.
					var rotatedSums = _psPoints.Aggregate(new PointSum(), (pointSum, point) =>
					{
						var x = point.X - xAvg;
						var y = point.Y - yAvg;
						var newX = x * Math.Cos(azimuth) + y * Math.Sin(azimuth);
						var newY = -x * Math.Sin(azimuth) + y * Math.Cos(azimuth);
						pointSum.XSum += newX * newX;
						pointSum.YSum += newY * newY;
						pointSum.XYSum += x * x + y * y;
						return pointSum;
					});
					// Widths are 4σ along each rotated axis, and the overall width is 2√2 times
					// the RMS radius; all three stay 0 with a single sample.
					d4sigmaX = 4 * Math.Sqrt(rotatedSums.XSum / sampleSize);
					d4sigmaY = 4 * Math.Sqrt(rotatedSums.YSum / sampleSize);
					d4sigmaXY = 2 * Math.Sqrt(2) * Math.Sqrt((rotatedSums.XYSum / sampleSize));
				}

				_positionalStabilityCentroidX.Value = _centroidX.Value;
				_positionalStabilityCentroidY.Value = _centroidY.Value;
				_positionalStabilityCentroidMeanX.Value = xAvg;
				_positionalStabilityCentroidMeanY.Value = yAvg;
				// The orientation is written with the opposite sign of the rotation angle used
				// above.
				_positionalStabilityOrientation.Value = -azimuth;
				_positionalStabilityD4Sigma.Value = d4sigmaXY;
				_positionalStabilityD4SigmaX.Value = d4sigmaX;
				_positionalStabilityD4SigmaY.Value = d4sigmaY;
				_positionalStabilityFrame.OValue = _psFrame;
				_positionalStabilitySampleCount.Value = sampleSize + 1;
				_positionalStabilityPeak.Value = _highestCentroidPixelPeakValue;

				// The ISO flags follow whether the window holds 1000 or more points; they are
				// written only when that state changes, with the sample-count flag standing for
				// all of them.
				var reportingThresholdHit = sampleSize + 1 >= 1000;
				if (reportingThresholdHit != _positionalStabilitySampleCount.ISO)
				{
					_positionalStabilityCentroidMeanX.ISO = reportingThresholdHit;
					_positionalStabilityCentroidMeanY.ISO = reportingThresholdHit;
					_positionalStabilityOrientation.ISO = reportingThresholdHit;
					_positionalStabilityD4Sigma.ISO = reportingThresholdHit;
					_positionalStabilityD4SigmaX.ISO = reportingThresholdHit;
					_positionalStabilityD4SigmaY.ISO = reportingThresholdHit;
					_positionalStabilityFrame.ISO = reportingThresholdHit;
					_positionalStabilitySampleCount.ISO = reportingThresholdHit;
				}
			}
		}

		/// <summary>
		/// Applies sample-size settings; if either key is absent, it first publishes the current
		/// values so the manager holds a full set.
		/// </summary>
		public void SetProgrammableSettings(IPersistentStateDictionary nodes)
		{
			// Just because we saved a map, doesn't mean settings did not change
			if (!nodes.ContainsKey(PositionalStabilitySettings.SAMPLE_SIZE.ToString()) || !nodes.ContainsKey(PositionalStabilitySettings.USE_SAMPLE_SIZE.ToString()))
			{
				// The four handlers are detached while AddSettings runs, so any router events
				// raised by that call do not reach this object.
				_settingsChangeRouter.PositionalStabilityReset -= PositionalStabilityResetFired;
				_settingsChangeRouter.PositionalStabilitySettingsChange -= PositionalStabilitySettingsChanged;
				_settingsChangeRouter.PositionalStabilitySaveMap -= PositionalStabilitySaveMap;
				_settingsChangeRouter.PositionalStabilityLoadMap -= PositionalStabilityLoadMap;
				_settingsManager.AddSettings(ProgrammableCalculationNames.POSITIONAL_STABILITY.ToString(), GetProgrammableSettings());
				_settingsChangeRouter.PositionalStabilityReset += PositionalStabilityResetFired;
				_settingsChangeRouter.PositionalStabilitySettingsChange += PositionalStabilitySettingsChanged;
				_settingsChangeRouter.PositionalStabilitySaveMap += PositionalStabilitySaveMap;
				_settingsChangeRouter.PositionalStabilityLoadMap += PositionalStabilityLoadMap;
			}

			// The generic TryGetValue extension writes its type's default to the out value when a
			// key is absent or holds another type, so each is read into a local and a key that is
			// absent leaves the field as it was (at first _sampleSize 1000 and _useSampleSize true).
			if (nodes.TryGetValue(PositionalStabilitySettings.SAMPLE_SIZE.ToString(), out int sampleSize)) _sampleSize = sampleSize;
			if (nodes.TryGetValue(PositionalStabilitySettings.USE_SAMPLE_SIZE.ToString(), out bool useSampleSize)) _useSampleSize = useSampleSize;

			// A window larger than the queue drops nothing, so the next Calculate can be skipped;
			// e.g. a size of 1000 with 200 queued points sets it, and a size of 100 leaves it
			// false so the extra points are trimmed.
			_settingsChangedDontRecalculate = _sampleSize > _psPoints.Count;
			_upToDate = _settingsChangedDontRecalculate;
		}

		/// <summary>
		/// Returns the sample-size pair normally, or only the frame and point queue while a map
		/// save is in progress.
		/// </summary>
		public IPersistentStateDictionary GetProgrammableSettings()
		{
			IPersistentStateDictionary nodes = new PersistentStateDictionary();

			if (_saveMapCalled)
			{
				nodes[PositionalStabilitySettings.PS_FRAME.ToString()] = _psFrame;
				nodes[PositionalStabilitySettings.PS_POINTS.ToString()] = _psPoints;
				return nodes;
			}

			nodes[PositionalStabilitySettings.SAMPLE_SIZE.ToString()] = _sampleSize;
			nodes[PositionalStabilitySettings.USE_SAMPLE_SIZE.ToString()] = _useSampleSize;
			return nodes;
		}

		/// <summary>
		/// Uses the settings manager and start/stop monitor set in InitializeDependentResults, so
		/// that method must have run first.
		/// </summary>
		public override void Dispose()
		{
			_settingsChangeRouter.PositionalStabilityReset -= PositionalStabilityResetFired;
			_settingsChangeRouter.PositionalStabilitySettingsChange -= PositionalStabilitySettingsChanged;
			_settingsChangeRouter.PositionalStabilitySaveMap -= PositionalStabilitySaveMap;
			_settingsChangeRouter.PositionalStabilityLoadMap -= PositionalStabilityLoadMap;
			_settingsManager.RemoveCallback(_settingsChangeRouter);
			_sourceStartStopMonitor.RemoveCallback(_sssMonitorChangeRouter);
			base.Dispose();
		}
	}

	/// <summary>
	/// Mutable accumulator for the Aggregate folds in Calculate; the meaning of each sum depends on
	/// which fold fills it.
	/// </summary>
	internal class PointSum
	{
		public PointSum()
		{
			XSum = 0;
			YSum = 0;
			XYSum = 0;
		}

		public double XSum { get; set; }
		public double YSum { get; set; }
		public double XYSum { get; set; }
	}
}
