/*
 * Defines the result engine's event source. It has start/stop events for processing, result
 * delivery, calculations and result-value handlers, plus event counters for their durations. The
 * engine-level pairs time themselves with one stopwatch each. Per-calculation and per-handler
 * timing lives in the CalculationEventSource and ResultValuesHandlerEventSource objects this class
 * creates and whose events it writes. Timers and counters run whether or not a listener is
 * enabled; only WriteEvent is skipped when none is.
 */
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading.Tasks;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
	[EventSource(Name = "EvsaLix.Results.ResultEngine")]
	public class ResultEngineEventSource : EventSource
	{
		/// <summary>
		/// Shared instance for the process; the counters below are registered against whichever
		/// instance constructs them.
		/// </summary>
		public static ResultEngineEventSource Log { get; } = new ResultEngineEventSource();

		private readonly EventCounter _processingTimeCounter;
		private readonly Stopwatch _processingTimer;
		private readonly EventCounter _resultPropagationTimeCounter;
		private readonly Stopwatch _resultPropagationTimer;

		/// <summary>
		/// The self-describing format lets listeners decode payloads without a separate manifest.
		/// </summary>
		public ResultEngineEventSource()
			: base(EventSourceSettings.EtwSelfDescribingEventFormat)
		{
			_processingTimeCounter = new EventCounter("processing-time", this);
			_processingTimer = new Stopwatch();
			_resultPropagationTimeCounter = new EventCounter("send-results-time", this);
			_resultPropagationTimer = new Stopwatch();
		}


		/// <summary>
		/// Names the source after the calculation's runtime type and aperture. For example, type
		/// Mean with aperture value "A" gives "Mean-A" and the counter "Mean-A-time".
		/// </summary>
		public CalculationEventSource NewCalculationSource(IResultCalculation calculation, ApertureName apertureName)
		{
			return new CalculationEventSource(calculation.GetType().Name + "-" + apertureName.Value, this);
		}

		/// <summary>
		/// Unwraps isolator and initializer wrappers recursively so timing is attributed to the
		/// innermost handler. An isolator around an initializer around a FooHandler yields a source
		/// named "FooHandler".
		/// </summary>
		public ResultValuesHandlerEventSource NewHandlerSource(IResultValuesHandler handler)
		{
			return handler switch
			{
				ResultValuesHandlerIsolator isolator => NewHandlerSource(isolator._handler),
				ResultValuesHandlerInitializer initializer => NewHandlerSource(initializer._handler),
				_ => new ResultValuesHandlerEventSource(handler.GetType().Name, this)
			};
		}


		/// <summary>
		/// Restarts the processing timer on every call, so a second ProcessingBegin before
		/// ProcessingEnd starts the timing over, since both share one stopwatch.
		/// </summary>
		[Event(1, Message = "Starting processed data handling", Task = Task.HandleProcessedData, Level = EventLevel.Informational,
			Keywords = Keywords.Engine, Opcode = EventOpcode.Start)]
		public void ProcessingBegin()
		{
			_processingTimer.Restart();
			if (IsEnabled())
				WriteEvent(1);
		}

		/// <summary>
		/// Records the milliseconds since the last ProcessingBegin; the counter aggregates these
		/// values per reporting interval.
		/// </summary>
		[Event(2, Message = "Processed data handled", Task = Task.HandleProcessedData, Level = EventLevel.Informational,
			Keywords = Keywords.Engine, Opcode = EventOpcode.Stop)]
		public void ProcessingEnd()
		{
			_processingTimer.Stop();
			_processingTimeCounter.WriteMetric((float)_processingTimer.Elapsed.TotalMilliseconds);
			if (IsEnabled())
				WriteEvent(2);
		}

		/// <summary>
		/// Delivery events carry both the Engine and Delivery keywords, so a listener enabled for
		/// either one receives them.
		/// </summary>
		[Event(3, Message = "Sending calculated results", Task = Task.HandleProcessedData, Level = EventLevel.Informational,
			Keywords = Keywords.Engine | Keywords.Delivery, Opcode = EventOpcode.Start)]
		public void SendResultsBegin()
		{
			_resultPropagationTimer.Restart();
			if (IsEnabled())
				WriteEvent(3);
		}

		[Event(4, Message = "Results sent", Task = Task.HandleProcessedData, Level = EventLevel.Informational, Keywords = Keywords.Engine | Keywords.Delivery,
			Opcode = EventOpcode.Stop)]
		public void SendResultsStop()
		{
			_resultPropagationTimer.Stop();
			_resultPropagationTimeCounter.WriteMetric((float)_resultPropagationTimer.Elapsed.TotalMilliseconds);
			if (IsEnabled())
				WriteEvent(4);
		}

		/// <summary>
		/// IDs here are not in numeric order; each WriteEvent call must pass the same ID as its own
		/// Event attribute.
		/// </summary>
		[Event(11, Message = "Added calculation", Task = Task.HandleResultValues, Level = EventLevel.Informational, Keywords = Keywords.Handler)]
		unsafe internal void CalculationAdded(string calculation)
		{
			if (IsEnabled())
				WriteEvent(11, calculation);
		}

		[Event(12, Message = "Removed calculation", Task = Task.HandleResultValues, Level = EventLevel.Informational, Keywords = Keywords.Handler)]
		unsafe internal void CalculationRemoved(string calculation)
		{
			if (IsEnabled())
				WriteEvent(12, calculation);
		}

		/// <summary>
		/// Start and stop carry the calculation name as payload, letting a listener pair them per
		/// calculation.
		/// </summary>
		[Event(5, Message = "Starting calculation", Task = Task.Calculate, Level = EventLevel.Informational,
			Keywords = Keywords.Calculation, Opcode = EventOpcode.Start)]
		unsafe internal void CalculationStart(string calculationName)
		{
			if (IsEnabled())
				WriteEvent(5, calculationName);
		}

		[Event(6, Message = "Calculation complete", Task = Task.Calculate, Level = EventLevel.Informational,
			Keywords = Keywords.Calculation, Opcode = EventOpcode.Stop)]
		unsafe internal void CalculationStop(string calculationName)
		{
			if (IsEnabled())
				WriteEvent(6, calculationName);
		}

		/// <summary>
		/// Handler events 7 to 10 mirror the calculation events. Added and removed come from
		/// creating and disposing a ResultValuesHandlerEventSource, and begin and end wrap each
		/// handling.
		/// </summary>
		[Event(9, Message = "Added result values handler", Task = Task.HandleResultValues, Level = EventLevel.Informational, Keywords = Keywords.Handler)]
		unsafe internal void ResultValuesHandlerAdded(string handler)
		{
			if (IsEnabled())
				WriteEvent(9, handler);
		}

		[Event(7, Message = "Handling result values", Task = Task.HandleResultValues, Level = EventLevel.Informational,
			Keywords = Keywords.Handler, Opcode = EventOpcode.Start)]
		unsafe internal void ResultValuesHandlerBegin(string handler)
		{
			if (IsEnabled())
				WriteEvent(7, handler);
		}

		[Event(8, Message = "Result values handled", Task = Task.HandleResultValues, Level = EventLevel.Informational,
			Keywords = Keywords.Handler, Opcode = EventOpcode.Stop)]
		unsafe internal void ResultValuesHandlerEnd(string handler)
		{
			if (IsEnabled())
				WriteEvent(8, handler);
		}

		[Event(10, Message = "Removed result values handler", Task = Task.HandleResultValues, Level = EventLevel.Informational, Keywords = Keywords.Handler)]
		unsafe internal void ResultValuesHandlerRemoved(string handler)
		{
			if (IsEnabled())
				WriteEvent(10, handler);
		}

		/// <summary>
		/// Each keyword is a distinct bit, so keywords can be OR-combined as the delivery events
		/// do.
		/// </summary>
		public static class Keywords
		{
			public const EventKeywords Engine = (EventKeywords)1;
			public const EventKeywords Calculation = (EventKeywords)2;
			public const EventKeywords Delivery = (EventKeywords)4;
			public const EventKeywords Handler = (EventKeywords)8;
		}

		/// <summary>
		/// Groups the events into the three activities named by the Event attributes above.
		/// </summary>
		public static class Task
		{
			public const global::System.Diagnostics.Tracing.EventTask HandleProcessedData = (global::System.Diagnostics.Tracing.EventTask)1;
			public const global::System.Diagnostics.Tracing.EventTask Calculate = (global::System.Diagnostics.Tracing.EventTask)2;
			public const global::System.Diagnostics.Tracing.EventTask HandleResultValues = (global::System.Diagnostics.Tracing.EventTask)4;
		}
	}
}
