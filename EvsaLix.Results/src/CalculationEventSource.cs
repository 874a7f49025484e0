/*
 * Times and traces one named calculation for ResultEngineEventSource. Construction announces it as
 * added, and each Begin/End pair measures one run and posts the elapsed milliseconds to a counter
 * named after it. Dispose announces its removal. End expects a preceding Begin, because it reads
 * the stopwatch that Begin restarted.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Results
{
	public sealed class CalculationEventSource : IDisposable
	{
		private readonly string _calculationName;
		private readonly ResultEngineEventSource _eventSource;
		private readonly EventCounter _calculationTimeCounter;
		private readonly Stopwatch _calculationTimeStopWatch;

		internal CalculationEventSource(string calculationName, ResultEngineEventSource eventSource)
		{
			_calculationName = calculationName;
			_eventSource = eventSource;
			// The counter name appends "-time", so a calculation named "Mean-A" reports as
			// "Mean-A-time".
			_calculationTimeCounter = new EventCounter(calculationName + "-time", eventSource);
			_calculationTimeStopWatch = new Stopwatch();
			eventSource.CalculationAdded(calculationName);
		}

		public void Dispose()
		{
			_eventSource.CalculationRemoved(_calculationName);
		}

		public void Begin()
		{
			_calculationTimeStopWatch.Restart();
			_eventSource.CalculationStart(_calculationName);
		}

		public void End()
		{
			_calculationTimeStopWatch.Stop();
			_calculationTimeCounter.WriteMetric((float)_calculationTimeStopWatch.Elapsed.TotalMilliseconds);
			_eventSource.CalculationStop(_calculationName);
		}
	}
}
