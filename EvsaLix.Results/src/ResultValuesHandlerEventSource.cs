/*
 * Times and traces one result values handler for ResultEngineEventSource. Creation and Dispose
 * emit added and removed events carrying the handler name. Each Begin/End pair measures one
 * handling and writes its milliseconds to the counter "<name>-time". End expects a preceding
 * Begin, since Begin restarts the stopwatch that End reads.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Results
{
	public sealed class ResultValuesHandlerEventSource : IDisposable
	{
		private readonly ResultEngineEventSource _eventSource;
		private readonly string _handlerName;
		private readonly EventCounter _handlerTimeCounter;
		private readonly Stopwatch _handlerTimeStopwatch;

		internal ResultValuesHandlerEventSource(string handlerName, ResultEngineEventSource eventSource)
		{
			_handlerName = handlerName;
			_eventSource = eventSource;
			_handlerTimeCounter = new EventCounter(handlerName + "-time", eventSource);
			_handlerTimeStopwatch = new Stopwatch();
			eventSource.ResultValuesHandlerAdded(handlerName);
		}

		public void Dispose()
		{
			_eventSource.ResultValuesHandlerRemoved(_handlerName);
		}

		public void Begin()
		{
			_handlerTimeStopwatch.Restart();
			_eventSource.ResultValuesHandlerBegin(_handlerName);
		}

		public void End()
		{
			_handlerTimeStopwatch.Stop();
			_handlerTimeCounter.WriteMetric((float)_handlerTimeStopwatch.Elapsed.TotalMilliseconds);
			_eventSource.ResultValuesHandlerEnd(_handlerName);
		}
	}
}
