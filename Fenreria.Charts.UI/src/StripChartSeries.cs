/*
 * Plots one translated result as a live strip-chart line, with each point stamped by the window's
 * shared timestamp result, and keeps the chart's Pass/Fail limit lines in step with the result in
 * both directions. Attach must run before anything else. It finds the partition manager, the
 * translated result, a statistic and the source start/stop monitor, and registers a router with
 * each. Result-change callbacks add points on the main thread, and only while the data source is
 * running. AddPoint trims the series to the window's capacity and makes the X axis follow the
 * newest point. SaveToFile and LoadFromFile exchange the points as text rows split by the current
 * culture's list separator.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Arction.Wpf.Charting.Series;
using Arction.Wpf.Charting.SeriesXY;
using EvsaLix.Extensions;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Charts;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Charts.UI.Properties;

namespace Fenreria.Charts.UI
{
	class StripChartSeries : IDisposable
	{
		#region Private and Internal Members

		private readonly Arction.Wpf.Charting.LightningChart _chart;
		private readonly ITranslatedResult _timestampResult;
		private readonly StripChartWindow _window;

		private string _displayedPartitionName = string.Empty;
		/// <summary>
		/// Set to true while code writes a limit value into a constant line, so the ValueChanged
		/// handlers do not send that value back to the translated result.
		/// </summary>
		private bool _firedFromCore;
		/// <summary>
		/// Starts as true, so results that arrive before the first status event are still plotted.
		/// </summary>
		private bool _dataSourceRunning = true;
		/// <summary>
		/// Holds the timestamp of the last added point; a result older than this makes the window
		/// reset. Reset sets it back to DateTime.MinValue.
		/// </summary>
		private DateTime _lastTimestamp;
		private ConstantLine _maxLine;
		private ConstantLine _minLine;
		private IPartition _partition;
		private PartitionsChangeRouter _partitionChangeRouter;
		private IPartitionManager _partitionManager;
		private string _partitionName;
		private ISupportServerChange _sourceStartStopMonitor;
		private SourceStartStopMonitorChangeRouter _sssMonitorChangeRouter;
		private ITranslatedResult _translatedResult;
		private TranslatedResultChangeRouter _translatedResultRouter;
		private string _uniqueKey = Guid.NewGuid().ToString();

		#endregion

		public StripChartSeries(StripChartWindow window)
		{
			_window = window;
			_chart = window._chart;
			_timestampResult = window._timestamp;
		}

		#region Properties

		public string ResultInterfaceName { get; private set; }

		public string Title => DisplayName + " (" + Units + ")";

		/// <summary>
		/// The partition prefix is empty for "Full Frame" and "name - " otherwise. For example,
		/// partition "Left" and result "Speed" give "Left - Speed", and Title then adds the units,
		/// as in "Left - Speed (mm)".
		/// </summary>
		public string DisplayName => _displayedPartitionName + _translatedResult?.DisplayName;

		public string Units => _translatedResult?.Units;

		public string ValueFormat => _translatedResult?.Format;

		public PointLineSeries ChartSeries { get; private set; }

		private IStatistic Stat { get; set; }

		public string PartitionName
		{
			get => _partitionName;
			set
			{
				// Needs _partitionManager, so it only works once Attach has set it. If
				// GetPartition returns null, _partition becomes null but _partitionName keeps its
				// earlier value.
				if (value == _partitionName)
					return;

				_partition = _partitionManager.GetPartition(value);
				if (_partition != null)
					_partitionName = _partitionManager.NameOf(_partition);

				_displayedPartitionName = _partitionName == "Full Frame" 
					? string.Empty 
					: _partitionName + " - ";

				// The window is told about the change each time the name changes, so it can
				// refresh any labels built from DisplayName.
				_window.SeriesDisplayNameChanged(this);
			}
		}

		#endregion

		#region Public Methods

		public void Dispose()
		{
			RemoveCallbacks();
		}

		public void AddPoint(DateTime timestamp, double value)
		{
			// Worked out before the new point is added. It is true when there are at least two
			// points and the X axis no longer covers the first or the last one. For example, with
			// points at X 0..10 and the axis at 2..10, Minimum 2 > 0, so the axis is left alone.
			var shiftWindow = ChartSeries.PointCount > 1 &&
				((_chart.ViewXY.XAxes[0].Minimum > ChartSeries.Points[0].X) ||
					(_chart.ViewXY.XAxes[0].Maximum < ChartSeries.Points[ChartSeries.PointCount - 1].X));

			var x = _chart.ViewXY.XAxes[0].DateTimeToAxisValue(timestamp);

			ChartSeries.AddPoints(new[] { new Arction.Wpf.Charting.SeriesPoint(x, value) }, false);

			// Trimming comes before the range is set, so the visible range starts at the first
			// point that is kept.
			ValidatePointCount();
			if (!shiftWindow)
			{
				// Makes the X axis span from the oldest kept point to the new one, then refits the
				// Y axis to the data.
				_chart.ViewXY.XAxes[0].SetRange(ChartSeries.Points[0].X, x);
				_chart.ViewXY.YAxes[0].Fit(15, out _, false, true);
			}

			_lastTimestamp = timestamp;
		}

		public async Task Attach(ISupportInterfaceX resultEngine, ISupportInterfaceX translator, string partitionName, string resultName,
			string masterStatName)
		{
			// Drops routers left from an earlier Attach, so the old sources stop calling this
			// series.
			RemoveCallbacks();

			// Any InvalidOperationException thrown here comes out of the await to the caller of
			// Attach.
			await Task.Run(() =>
			{
				_partitionManager = resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as
					IPartitionManager;
				if (_partitionManager == null)
					throw new InvalidOperationException("FloatingResult is unable to find the PartitionManager");
				// Goes through the PartitionName setter, which needs _partitionManager set on the
				// line above.
				PartitionName = partitionName;

				_partitionChangeRouter = new PartitionsChangeRouter();
				_partitionChangeRouter.PartitionNameChange += _partitionChangeRouter_PartitionNameChange;
				_partitionChangeRouter.NumPartitionsChange += _partitionChangeRouter_NumPartitionsChange;
				if (!_partitionManager.AddCallback(_partitionChangeRouter))
					throw new InvalidOperationException("Failed to add partitionChangeRouter as Callback to partitionManager");
				_partitionManager.EventRefresh(_partitionChangeRouter);

				// For example, resultName "Speed" with no partition found ends in
				// ".Speed.FULL_FRAME", because GetPartitionID falls back to the nameof text.
				ResultInterfaceName = ResultTranslatorInterfaces.RESULT + "." + resultName + "." + GetPartitionID();
				_translatedResult = translator.GetInterfaceX(ResultInterfaceName) as ITranslatedResult;
				if (_translatedResult == null)
					throw new InvalidOperationException("StripChartWindow failed to get translated result for " +
						ResultInterfaceName);
				_translatedResultRouter = new TranslatedResultChangeRouter();
				_translatedResultRouter.DisplayNameChange += _translatedResultRouter_DisplayNameChange;
				_translatedResultRouter.UnitsChange += _translatedResultRouter_UnitsChange;
				_translatedResultRouter.ResultChange += _translatedResultRouter_ResultChange;
				_translatedResultRouter.FormatChange += _translatedResultRouter_FormatChange;
				_translatedResultRouter.PassFailMinChange += _translatedResultRouter_PassFailMinChange;
				_translatedResultRouter.PassFailMaxChange += _translatedResultRouter_PassFailMaxChange;

				// LoadFromFile feeds this statistic the replayed values and turns it off while it
				// does so.
				Stat = _translatedResult.Result.NewStatistic(masterStatName);
				if (Stat == null)
					throw new InvalidOperationException("Series failed to get statistic named " + masterStatName);
			});

			// The chart series is built between the two background steps, on the thread that
			// called Attach.
			var series = new PointLineSeries(_chart.ViewXY, _chart.ViewXY.XAxes[0], _chart.ViewXY.YAxes[0])
			{
				LineStyle =
				{
					Color = System.Windows.Media.Colors.Green
				},
				AllowUserInteraction = false
			};
			ChartSeries = series;
			_chart.ViewXY.PointLineSeries.Add(ChartSeries);

			await Task.Run(() =>
			{
				// The router is registered only after ChartSeries exists, because the result,
				// units and display-name handlers all use ChartSeries. The two direct calls that
				// follow draw the limit lines for the current limits.
				_translatedResult.AddCallback(_translatedResultRouter);
				_translatedResultRouter_PassFailMinChange(_translatedResult.PassFailMin);
				_translatedResultRouter_PassFailMaxChange(_translatedResult.PassFailMax);

				_sourceStartStopMonitor =
					resultEngine.GetInterfaceX(ResultEngineInterfaces.SOURCE_START_STOP_MONITOR.ToString()) as ISupportServerChange;
				if (_sourceStartStopMonitor == null)
					throw new InvalidOperationException("Statistic unable to get SourceStartStopMonitor from result engine");
				_sssMonitorChangeRouter = new SourceStartStopMonitorChangeRouter();
				_sssMonitorChangeRouter.StatusChange += _sssMonitorChangeRouter_StatusChange;
				if (!_sourceStartStopMonitor.AddCallback(_sssMonitorChangeRouter))
					throw new InvalidOperationException("Peak unable to register for SourceStartStop events");
				_sourceStartStopMonitor.EventRefresh(_sssMonitorChangeRouter);
			});
		}

		/// <summary>
		/// Each pass deletes the points whose X is below the second point's X, which is normally
		/// just the oldest point. When the oldest X is repeated, that delete removes nothing, so
		/// the inner scan finds the next larger X and deletes below it. For example, with X values
		/// 5,5,5,7 and capacity 3, the first delete does nothing, the index stops at 3, and
		/// deleting below 7 leaves one point.
		/// </summary>
		public void ValidatePointCount()
		{
			while (ChartSeries.PointCount > _window.Capacity)
			{
				var minPoint = ChartSeries.Points[1].X;
				var currentPointCount = ChartSeries.PointCount;

				ChartSeries.DeletePointsBeforeX(minPoint);

				if (ChartSeries.PointCount == currentPointCount)
				{
					var index = 1;
					// If all remaining points share one X, no larger X exists and nothing is deleted.
					while (index < ChartSeries.PointCount && ChartSeries.Points[index].X == minPoint)
						index++;

					if (index < ChartSeries.PointCount)
						ChartSeries.DeletePointsBeforeX(ChartSeries.Points[index].X);
				}

				// If neither delete removed a point, the loop stops here instead of repeating
				// forever.
				if(ChartSeries.PointCount == currentPointCount)
					return;
			}
		}

		/// <summary>
		/// Returns NoData when the file is empty or has no row with two or more fields. Returns
		/// InvalidNameOrUnits when no header column equals "DisplayName Units". Returns Success
		/// once any row has been plotted.
		/// </summary>
		internal LoadSeriesDataResult LoadFromFile(string filename)
		{
			var result = LoadSeriesDataResult.NoData;
			var fileReader = new StreamReader(filename);
			try
			{
			var line = fileReader.ReadLine();
			var listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			if (line != null)
			{
				var resultIndex = GetHeaderIndex(DisplayName, Units, line, listSeparator);
				if (resultIndex == -1)
				{
					fileReader.Close();
					return LoadSeriesDataResult.InvalidNameOrUnits;
				}

				// The statistic is disabled during the load so replayed values are not mixed with
				// live updates; it is re-enabled once the load ends.
				Stat.Enabled = false;
				// BeginUpdate and EndUpdate group all the replayed points into one chart update.
				// The finally block turns the statistic back on even when a row fails to parse.
				_chart.BeginUpdate();
				try
				{
				line = fileReader.ReadLine();
				while (line != null)
				{
					var strArray = line.Split(listSeparator.ToCharArray());

					if (strArray.Length > 1)
					{
						string date = strArray[0];
						string time = strArray[1];
						string val = strArray[resultIndex];
						double parsedValue;

						if (val.Contains("e"))
							parsedValue = double.Parse(val);
						else
							parsedValue = double.Parse(val);

						// Column 0 holds the date and column 1 the time, read with the current
						// culture, which matches the format SaveToFile writes.
						var timestamp = DateTime.Parse(time + " " + date,
							Thread.CurrentThread.CurrentCulture);
						// The statistic gets the value after the translator's TranslateToBase,
						// while the chart plots the value as it appears in the file.
						Stat.NextValue(_translatedResult.Translator.TranslateToBase(parsedValue));
						AddPoint(timestamp, parsedValue);

						result = LoadSeriesDataResult.Success;
					}

					line = fileReader.ReadLine();
				}
				}
				finally
				{
				_chart.EndUpdate();
				Stat.Enabled = true;
				}
			}

			return result;
			}
			finally
			{
			fileReader.Close();
			}
		}

		/// <summary>
		/// Setting the timestamp to MinValue means the next result is never seen as going back in
		/// time.
		/// </summary>
		internal void Reset()
		{
			ChartSeries.Clear();
			_lastTimestamp = DateTime.MinValue;
		}

		internal void SaveToFile(string filename)
		{
			var timeFormat = GetTimeFormat();
			var listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			var txtOut = new StreamWriter(filename);
			// The last header column is "DisplayName Units", which is the exact text
			// GetHeaderIndex looks for when the file is loaded.
			txtOut.WriteLine("Date" + listSeparator + Resources.time + listSeparator + DisplayName + " " + Units);

			for (var index = 0; index < ChartSeries.PointCount; index++)
			{
				var point = ChartSeries.Points[index];
				var time = _chart.ViewXY.XAxes[0].AxisValueToDateTime(point.X);
				txtOut.WriteLine(time.ToShortDateString() + listSeparator + time.ToString(timeFormat) + listSeparator
				                 + point.Y.ToString());
			}
			txtOut.Close();
		}

		#endregion // Public Methods

		#region Private Methods

		/// <summary>
		/// A user dragging the max line writes the new value to the translated result. Changes made
		/// by code are ignored through _firedFromCore.
		/// </summary>
		private void _maxLine_ValueChanged(object o, ValueChangedEventArgs valueChangedEventArgs)
		{
			if (_firedFromCore)
				return;
			_translatedResult.PassFailMax = valueChangedEventArgs.NewValue;
			valueChangedEventArgs.CancelRendering = true;
		}

		private void _minLine_ValueChanged(object o, ValueChangedEventArgs valueChangedEventArgs)
		{
			if (_firedFromCore)
				return;
			_translatedResult.PassFailMin = valueChangedEventArgs.NewValue;
			valueChangedEventArgs.CancelRendering = true;
		}

		/// <summary>
		/// Only a series bound to a partition is checked. The series removes itself from the window
		/// when its partition name is no longer listed.
		/// </summary>
		private void _partitionChangeRouter_NumPartitionsChange(object sender)
		{
			if (_partition == null)
				return;

			if (!(sender as IPartitionManager).GetPartitionNames().Contains(_partitionName))
				_window.RemoveStripChartSeries(this);
		}

		/// <summary>
		/// Picks up a rename of the bound partition by reading its current name from the manager.
		/// </summary>
		private void _partitionChangeRouter_PartitionNameChange(object sender)
		{
			if (_partition == null)
				return;
			PartitionName = (sender as IPartitionManager).NameOf(_partition);
		}

		/// <summary>
		/// ResultChange reads this flag and drops results while the source is not running.
		/// </summary>
		private void _sssMonitorChangeRouter_StatusChange(object sender)
		{
			var monitor = sender as ISourceStartStopMonitor;
			if (monitor == null)
				throw new ArgumentException("Expecting and ISourceStartStopMonitor here");
			_dataSourceRunning = monitor.Status == Interfaces.DataSourceManager.DataSourceStatus.Running;
		}

		private void _translatedResultRouter_DisplayNameChange(string str)
		{
			_window.SeriesDisplayNameChanged(this);
			// These callbacks can run off the UI thread, since Attach calls the limit handlers
			// from inside Task.Run, so chart changes are sent to the dispatcher.
			Application.Current.Dispatcher.BeginInvoke(
				(ThreadStart) (() =>
				{
					ChartSeries.Title.Text = Title;
				}),
				System.Windows.Threading.DispatcherPriority.Send);
		}

		private void _translatedResultRouter_FormatChange(string str)
		{
			_window.SeriesFormatChanged(this);
		}

		/// <summary>
		/// A null limit removes the max line if there is one. A value creates the line on first use
		/// and then moves it. BeginUpdate is matched by EndUpdate on every path, including the
		/// early return.
		/// </summary>
		private void _translatedResultRouter_PassFailMaxChange(double? dbl)
		{
			Application.Current.Dispatcher.BeginInvoke(
				(ThreadStart) (() =>
				{
					_chart.BeginUpdate();
					if (!dbl.HasValue)
					{
						if (_maxLine == null)
						{
							_chart.EndUpdate();
							return;
						}
						_chart.ViewXY.ConstantLines.Remove(_maxLine);
						_maxLine = null;
					}
					else
					{
						if (_maxLine == null)
						{
							_maxLine = CreateConstantLine();
							_maxLine.Title.Text = "Pass/Fail Max";
							_maxLine.LineStyle.Color = Colors.Red;
							_maxLine.ValueChanged += _maxLine_ValueChanged;
						}
						_firedFromCore = true;
						_maxLine.Value = (double) dbl;
						_firedFromCore = false;
					}
					_chart.EndUpdate();
				}),
				System.Windows.Threading.DispatcherPriority.Send);
		}

		private void _translatedResultRouter_PassFailMinChange(double? dbl)
		{
			Application.Current.Dispatcher.BeginInvoke(
				(ThreadStart) (() =>
				{
					_chart.BeginUpdate();
					if (!dbl.HasValue)
					{
						if (_minLine == null)
						{
							_chart.EndUpdate();
							return;
						}
						_chart.ViewXY.ConstantLines.Remove(_minLine);
						_minLine = null;
					}
					else
					{
						if (_minLine == null)
						{
							_minLine = CreateConstantLine();
							_minLine.Title.Text = "Pass/Fail Min";
							_minLine.LineStyle.Color = Colors.Blue;
							_minLine.ValueChanged += _minLine_ValueChanged;
						}
						_firedFromCore = true;
						_minLine.Value = (double) dbl;
						_firedFromCore = false;
					}
					_chart.EndUpdate();
				}),
				System.Windows.Threading.DispatcherPriority.Send);
		}

		/// <summary>
		/// A result is skipped when the source is stopped, when the value is null, or when there is
		/// no timestamp yet.
		/// </summary>
		private void _translatedResultRouter_ResultChange(double? dbl)
		{
			if (_dataSourceRunning == false)
				return;

			if (dbl == null)
				return;

			if (_timestampResult.Value == null)
				return;

			var value = (double)dbl;
			// The timestamp result's value holds DateTime binary data stored as a double, and it
			// is turned back into a DateTime here.
			DateTime timestamp = DateTime.FromBinary((long)(_timestampResult.Value.Value));
			// A timestamp earlier than the last one makes the whole window reset before the point
			// is added.
			if (timestamp < _lastTimestamp)
				_window.Reset(true);

			UserInterfaceTask.OnMain.Invoke(() =>
			{
				_chart.BeginUpdate();

				AddPoint(timestamp, value);

				_chart.EndUpdate();
			});
		}

		private void _translatedResultRouter_UnitsChange(string str)
		{
			_window.SeriesUnitsChanged(this);
			Application.Current.Dispatcher.BeginInvoke(
				(ThreadStart) (() =>
				{
					ChartSeries.Title.Text = Title;
				}),
				System.Windows.Threading.DispatcherPriority.Send);
		}

		/// <summary>
		/// The new line is added to the chart's ConstantLines here, which is why the limit handlers
		/// remove it from that list when the limit becomes null.
		/// </summary>
		private ConstantLine CreateConstantLine()
		{
			var cl = new ConstantLine(_chart.ViewXY, _chart.ViewXY.XAxes[0], _chart.ViewXY.YAxes[0]);
			cl.Title.Visible = true;
			cl.Title.Color = Colors.Black;
			cl.Behind = false;
			cl.LineStyle.Width = 2;
			cl.AllowUserInteraction = true;
			_chart.ViewXY.ConstantLines.Add(cl);
			return cl;
		}

		/// <summary>
		/// Returns the first column whose text exactly matches the name, a space and the units,
		/// with a case-sensitive match. Returns -1 when no column matches.
		/// </summary>
		private int GetHeaderIndex(string resultName, string units, string header, string listSeparator)
		{
			var split = header.Split(listSeparator.ToCharArray());
			for (var index = 0; index < split.Length; index++)
			{
				if (split[index].Equals(resultName + " " + units))
					return index;
			}
			return -1;
		}

		/// <summary>
		/// With no partition, the ID is the literal text "FULL_FRAME".
		/// </summary>
		private string GetPartitionID()
		{
			if (_partition == null)
				return nameof(MasterFrameName.FULL_FRAME);
			return _partitionManager.IDOf(_partition);
		}

		/// <summary>
		/// For example, with ":" as the time separator this gives "HH:mm:ss.fff", so the saved
		/// times keep their milliseconds.
		/// </summary>
		private string GetTimeFormat()
		{
			var seperator = DateTimeFormatInfo.CurrentInfo.TimeSeparator;
			return "HH" + seperator + "mm" + seperator + "ss.fff";
		}

		/// <summary>
		/// Each call is skipped when its source is null, so this also runs before Attach has set
		/// any of them.
		/// </summary>
		private void RemoveCallbacks()
		{
			_partitionManager?.RemoveCallback(_partitionChangeRouter);
			_translatedResult?.RemoveCallback(_translatedResultRouter);
			_sourceStartStopMonitor?.RemoveCallback(_sssMonitorChangeRouter);
		}

		#endregion // Private Methods
	}
}
