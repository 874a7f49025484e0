using System.ComponentModel;
using System.Diagnostics;

namespace Fenreria.Shared
{
    /// <summary>
	/// A high-perfomance timer used to time code execution.
	/// </summary>
	public class HiPerfTimer
    {
        // Stopwatch reads the same performance counter (QueryPerformanceCounter on Windows) and has a
        // clock of its own where Kernel32 isn't there (Mono).
        private static bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            lpPerformanceCount = Stopwatch.GetTimestamp();
            return true;
        }

        private static bool QueryPerformanceFrequency(out long lpFrequency)
        {
            lpFrequency = Stopwatch.Frequency;
            return true;
        }

        private long _startTime, _stopTime;
        private long _lapTime;
        private long _freq;

        // Constructor
        public HiPerfTimer()
        {
            _startTime = 0;
            _stopTime = 0;
            _freq = 0;

            // Construction fails when the performance counter frequency is not available, so every
            // instance has a nonzero frequency.
            if (QueryPerformanceFrequency(out _freq) == false)
            {
                // high-performance counter not supported
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Starts the timer and returns the current counter value
        /// </summary>
        /// <returns></returns>
        public long Start()
        {
            // Start also resets the lap reference, so the first Lap measures from Start.
            QueryPerformanceCounter(out _startTime);

            return _lapTime = _startTime;
        }

        /// <summary>
        /// Stops the timer and returns the current counter value
        /// </summary>
        /// <returns></returns>
        public long Stop()
        {
            QueryPerformanceCounter(out _stopTime);
            return _stopTime;
        }

        /// <summary>
        /// Returns the duration of the timer (in seconds)
        /// </summary>
        public double Duration
        {
            // Counter ticks divided by ticks per second; e.g. 5000000 ticks at 10000000 Hz is 0.5
            // s. Valid only after Start and Stop.
            get { return (double)(_stopTime - _startTime) / (double)_freq; }
        }

        /// <summary>
        /// Gets the elapsed time since the timer was called
        /// </summary>
        /// <returns></returns>
        public double Elapsed
        {
            get
            {
                long endTime;
                QueryPerformanceCounter(out endTime);

                return (double)(endTime - _startTime) / (double)_freq;
            }
        }

        /// <summary>
        /// Gets the elapsed time since the timer or the last call to Lap.
        /// </summary>
        /// <returns></returns>
        public double Lap
        {
            get
            {
                long endTime;
                QueryPerformanceCounter(out endTime);

                // Lap moves its reference to now, so consecutive reads give back-to-back
                // intervals.
                double result = (double)(endTime - _lapTime) / (double)_freq;

                _lapTime = endTime;
                return result;
            }
        }

        /// <summary>
        /// Get the performance counter frequency
        /// </summary>
        public long Frequency
        {
            get
            {
                // Update the trequency
                QueryPerformanceFrequency(out _freq);
                return _freq;
            }
        }
    }
}
