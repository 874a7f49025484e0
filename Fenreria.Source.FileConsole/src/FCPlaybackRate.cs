using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using EvsaLix.Configuration;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole
{
	/// <summary>
	/// This object tells the frame reader how quickly to request frames.
	/// </summary>
	public class FCPlaybackRate : SingletonRefObject, IPlaybackRate
	{
		private readonly ServerChangeCollection<IPlaybackRateChange> _callbacks;
		private readonly Timer _frameClock = new Timer();
		private readonly ManualResetEventSlim _manualEvent = new ManualResetEventSlim(true);
		private readonly SemaphoreSlim _timerSemaphore = new SemaphoreSlim(1);
		private bool _loopContinuously;
		private bool _throttle;
		private double _frameRate;

		public FCPlaybackRate()
		{
			_callbacks = new ServerChangeCollection<IPlaybackRateChange>();
			_loopContinuously = true;
			Manual = false;
			_throttle = false;
			_frameRate = 0.00; // Unlimited CPS
			_frameClock.Elapsed += _frameClock_Elapsed;
		}

		#region Overrides

		/// <summary>
		/// Runs on a thread-pool thread for every tick. The non-blocking Wait(0) drops a tick while
		/// the previous one is still running, so slow readers never get a queue of pending
		/// callbacks.
		/// </summary>
		private void _frameClock_Elapsed(object sender, ElapsedEventArgs e)
		{
			// do not stack requests.
			if (_timerSemaphore.Wait(0))
			{
				if (Manual)
				{
					// In manual mode each tick blocks here until Next, StartTimer or StopTimer
					// sets the event. The Reset right after makes one Set release exactly one
					// frame request.
					_manualEvent.Wait();
					_manualEvent.Reset();
				}

				_callbacks.CallAll(cb =>
				{
					var o = cb as IFrameRateChange;
					o.CurrentRateEventDue(this);
				});
				// Released only after every callback returns, so StopTimer can wait on this
				// semaphore to know no tick is still running.
				_timerSemaphore.Release();
			}
		}
        #endregion Overrides

        /// <summary>
        /// This rate in frames per second.
        /// 
        /// Throttle must be true, and FR must be greater than 0, otherwise rate will be unlimited.
        /// </summary>
        public double FrameRate
		{
			get { return _frameRate; }
			set
			{
				if (_frameRate == value)
				{
					return;
				}

				// Clamped to the range 0 to 250. Zero means unlimited, and then the clock ticks
				// every 1 ms.
				_frameRate = Math.Max(value, 0.00); // min of 0
				_frameRate = Math.Min(_frameRate, 250.00); // max of 250

				if(_throttle && _frameRate > 0.00)
				{
					// Interval is in milliseconds, so 25 fps gives 1000 / 25 = 40 ms.
					_frameClock.Interval = 1000 / _frameRate;
				}
				else
				{
					_frameClock.Interval = 1;
				}

				_callbacks.CallAll(cb =>
				{
					var o = cb as IFrameRateChange;
					o.FrameRateChanged(this);
				});
                
            }
        }

        /// <summary>
        /// List the rate options.
        /// </summary>
        /// <returns>The frame rates.</returns>
        public List<double> GetSupportedFrameRates()
        {
            throw new NotSupportedException();
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When true, the raw frame controls when to move to the next record.
        /// When false, this timer controls when to move to the next record.
        /// </summary>
        public bool Manual { get; set; }

		/// <summary>
		/// When true, the above variables will be respected.
		/// </summary>
		public bool Throttle
		{
			get { return _throttle; }
			set
			{
				if (_throttle == value)
				{
					return;
				}
				lock (_callbacks)
				{
					// Without a positive rate, or with throttling off, the clock ticks every 1 ms,
					// which drives the reader as fast as it can take frames.
					_throttle = value;
					if(_throttle && _frameRate > 0.00)
					{
						_frameClock.Interval = 1000 / _frameRate;
					}
					else
					{
						_frameClock.Interval = 1;
					}

					_callbacks.CallAll(cb =>
					{
						var o = cb as IPlaybackRateChange;
						o.UseRealTimeRateChanged(this);
					});
				}
			}
		}

		/// <summary>
		/// Continuous playback if true.
		/// </summary>
		public bool LoopContinuously
		{
			get { return _loopContinuously; }
            set
            {
                if (_loopContinuously == value)
                {
                    return;
                }

                lock (_callbacks)
				{
					_loopContinuously = value;

					_callbacks.CallAll(cb =>
					{
						var o = cb as IPlaybackRateChange;
						o.LoopContinuouslyChanged(this);
					});
				}
			}
		}

		/// <summary>
		/// Starts the display refresh timer.
		/// </summary>
		public void StartTimer()
		{
			if (_frameClock.Enabled)
			{
				// Returns early without setting the manual event, so a second start does not
				// release an extra frame.
				return; // already started
			}

			_frameClock.Start();
			if (Manual)
			{
				// Sets the event so the first manual tick is not left waiting for a Next call.
				_manualEvent.Set();
			}
		}

		/// <summary>
		/// Stops the display refresh timer.
		/// </summary>
		public void StopTimer()
		{
			if (!_frameClock.Enabled)
			{
				return; // already stopped
			}

			_frameClock.Stop();
			if (Manual)
			{
				// Setting the event releases a tick blocked in manual mode. Without it, the
				// semaphore wait below would never return.
				_manualEvent.Set();
			}
			// Blocks until any tick in progress has finished its callbacks. It is then released
			// again so later ticks can still enter.
			_timerSemaphore.Wait(); // wait for OK to leave
			_timerSemaphore.Release();
		}

		/// <summary>
		//  Display the next frame
		/// </summary>
		public void Next()
		{
			_manualEvent.Set();
		}

		#region ISupportServerChange Members
		public bool AddCallback(IServerChange callback)
		{
			lock (_callbacks)
			{
				return _callbacks.AddCallback(callback as IPlaybackRateChange);
			}
		}

		public bool RemoveCallback(IServerChange callback)
		{
			lock (_callbacks)
			{
				return _callbacks.RemoveCallback(callback as IPlaybackRateChange);
			}
		}

		/// <summary>
		/// Call all the functions in the callback interface.
		/// </summary>
		/// <param name="callback">The gui to update.</param>
		public void EventRefresh(IServerChange callback)
		{
			var baseCast = callback as IFrameRateChange;
			if(baseCast != null)
			{
				baseCast.FrameRateChanged(this);
				baseCast.SupportedFrameRatesChanged(this);
				// A live rate of 0 is sent because playback has no measured camera rate.
				baseCast.LiveFrameRateChanged(0.00);
			}
            
			if(callback is IPlaybackRateChange)
			{
				var o = callback as IPlaybackRateChange;
				o.LoopContinuouslyChanged(this);
                o.UseRealTimeRateChanged(this);
            }
		}
		#endregion ISupportServerChange Members
        #region IPersistent Members

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary retVal = new PersistentStateDictionary();
            retVal[FCPlaybackRateState.LOOP_CONTINUOUSLY.ToString()] = _loopContinuously;
            retVal[FCPlaybackRateState.THROTTLE.ToString()] = _throttle;
            retVal[FCPlaybackRateState.FRAME_RATE.ToString()] = _frameRate;
            return retVal;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each key is restored on its own. A missing or wrongly typed entry is skipped and
            // does not stop the others. Throttle is applied before FrameRate, so the interval is
            // set from the restored rate.
            try
            {
                if (nodes[FCPlaybackRateState.LOOP_CONTINUOUSLY.ToString()] != null)
                {
                    LoopContinuously = (bool)nodes[FCPlaybackRateState.LOOP_CONTINUOUSLY.ToString()];
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (nodes[FCPlaybackRateState.THROTTLE.ToString()] != null)
                {
                    Throttle = (bool)nodes[FCPlaybackRateState.THROTTLE.ToString()];
                }
            }
            catch (Exception)
            {
            }


            try
            {
                if (nodes[FCPlaybackRateState.FRAME_RATE.ToString()] != null)
                {
                    FrameRate = (double)nodes[FCPlaybackRateState.FRAME_RATE.ToString()];
                }
            }
            catch (Exception)
            {
            }

        }

        #endregion
    }
}
