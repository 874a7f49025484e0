/*
 * A writer thread fills a ring of shared raw frame buffers, and each connected consumer gets a
 * Sponsor, stored in _sponsors under the consumer's unique key and given the same buffer and lock
 * arrays. Each slot has its own reader-writer lock. The writer thread holds write locks on a small
 * window of slots, writes into the oldest one, then takes the next free slot and releases the
 * oldest, so a slot is freed only after its frame is written. A subclass's Connect calls
 * PreConnect and then PostConnect, and it supplies WriteFrame and UnlockCaptureBuffer. On a frame
 * format change, the pre-change callback stops the sponsors and the writer, the change callback
 * reallocates the buffers, and the post-change callback restarts whatever was running.
 */
using System;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Collections.Generic;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Extensions;
using Fenreria.Interfaces.Events;
using EvsaLix.Diagnostics;

namespace Fenreria.DataServer
{
	// The ProviderBase class handles the thread control and buffer for distributing to sponsors.

	public abstract class ProviderBase : SingletonRefObject, IProvider, IDisposable
	{
		protected IDataServer _dataServer;
		protected IDSInfo _dataSourceInfo; // must call PreConnect to initialize these members
		protected RawDataSourceRouter _frameFormatCallback;
		/// <summary>
		/// Slot indices whose write lock the writer thread holds, oldest first; entry 0 is the slot
		/// being written.
		/// </summary>
		protected List<uint> _lockedWriterPositions;
		/// <summary>
		/// Candidate slot scanned by AquireNextWriterLock; it wraps modulo _buffersAvailable.
		/// </summary>
		protected uint _nextLockPos;
		protected DSOptions _options;
		protected ICoreLogicTrunk _rawDataSourceTrunk; // interface support changes for new design of coreLogicTrunk
		/// <summary>
		/// One lock per buffer slot, matched by index with _sharedBuffers; entries stay null until
		/// AllocateNewReaderWriterLocks runs from PostConnect.
		/// </summary>
		protected ReaderWriterLockSlim[] _readerWriterLocks;
		/// <summary>
		/// Sponsors that were running when a format change began; FrameFormatPostChanged restarts
		/// exactly these.
		/// </summary>
		private List<Sponsor> _runningSponsors;
		protected ulong _sequenceID;
		protected IRawFrame[] _sharedBuffers;
		protected ManualResetEventSlim _shutDownNotification;
		/// <summary>
		/// Guard that stops ShutDown from re-entering itself while it runs.
		/// </summary>
		private bool _shuttingDown;
		protected Dictionary<string, Sponsor> _sponsors; // source of truth for all connected sponsors of this DS	
		protected int _sponsorsRunning;
		protected string _uniqueKey; // will be the DSInfo uniquekey
		/// <summary>
		/// Whether the writer thread was running just before a format change.
		/// </summary>
		private bool _wasRunning;
		/// <summary>
		/// Slot that WritingFrames fills next; after PreWritingFrames and after each advance it
		/// equals _lockedWriterPositions[0].
		/// </summary>
		protected uint _writePos;
		protected ThreadPattern _writingThread;

        public abstract void Connect(IConsumer consumer, IDSInfo info);

		/// <summary>
		/// Called with a slot index each time the writer thread takes that slot's write lock, in
		/// PreWritingFrames and AquireNextWriterLock.
		/// </summary>
		protected abstract void UnlockCaptureBuffer(uint nextbuffer);

		/// <summary>
		/// Called on the writer thread once per loop with the frame at _writePos, while its write
		/// lock is held.
		/// </summary>
		protected abstract void WriteFrame(IRawFrame f);

		internal IAppLoggerFactory LoggerFactory { get; set; }
		internal IAppLogger Logger { get; set; }
        /// <summary>
        /// Ring size. The arrays are sized from this value in CommonConstructor, so changing it
        /// later does not resize them.
        /// </summary>
        protected int _buffersAvailable = 10;

        /// <summary>
        /// Clamped to 1..10 in PreWritingFrames, where slots 0 through this value start locked; the
        /// default 1 locks two slots.
        /// </summary>
        protected uint _minQueueSize = 1;

        protected ProviderBase()
        {
            CommonConstructor();
        }

        /// <summary>
        /// ShutDown sets this event once it has reset everything.
        /// </summary>
        protected ProviderBase(ManualResetEventSlim shutDownNotification)
        {
            CommonConstructor();
            _shutDownNotification = shutDownNotification;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public ICoreLogicTrunk RawDataSourceTrunk => _rawDataSourceTrunk;

        public virtual void StopSending(IConsumer consumer)
        {
            Sponsor stoppedSponsor = null;
            string key = string.Empty;
            int othersRunning = 0;
            try
            {
                // If reading the key throws, key stays empty, and the catch then prunes all dead
                // consumers instead of one.
                key = consumer.UniqueKey;
                lock (_sponsors)
                {
                    // Counts the running sponsors other than this consumer's and picks out its own
                    // sponsor; a sponsor is stopped only outside the lock.
                    foreach (var keyValuePair in _sponsors)
                    {
                        if (keyValuePair.Key != key && keyValuePair.Value.IsRunning)
                            othersRunning++;
                        else if (keyValuePair.Key == key)
                            stoppedSponsor = keyValuePair.Value;
                    }
                }

                // With an unknown consumer nothing is stopped, but _sponsorsRunning is still
                // updated.
                if (stoppedSponsor != null)
                {
                    stoppedSponsor.StopSend();
                    // The writer thread pauses only when no other sponsor is still running.
                    if (othersRunning == 0)
                        StopWritingFrames();
                }

                // Example: with four sponsors, two others running and this one stopped, the value
                // becomes 2.
                _sponsorsRunning = othersRunning;
            }
            catch (Exception e)
            {
                if (key != string.Empty)
                {
                    lock (_sponsors)
                    {
                        stoppedSponsor = _sponsors[key];
                        try
                        {
                            Logger?.Error(e, "Removing sponsor with id {SponsorId} due to exception", stoppedSponsor.SponsorID);
                            _sponsors.Remove(key);
                            stoppedSponsor.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Logger?.Error(ex, "An error occurred while removing sponsor with id {SponsorId}", stoppedSponsor.SponsorID);
                        }
                    }
                }
                else
                {
                    RemoveAllBadConsumers();
                }
            }
        }

        public virtual void Disconnect(IConsumer consumer,
            bool stopSendingToConsumer)
        {
            try
            {
                // Stopping first lets the writer pause before the sponsor is removed.
                if (stopSendingToConsumer)
                    StopSending(consumer);

                Sponsor removedSponsor = null;
                lock (_sponsors)
                {
                    if (_sponsors.ContainsKey(consumer.UniqueKey))
                    {
                        removedSponsor = _sponsors[consumer.UniqueKey];
                        _sponsors.Remove(consumer.UniqueKey);
                    }
                }
                // The sponsor is disposed outside the lock, once it is no longer reachable through
                // _sponsors.
                removedSponsor?.Dispose();
            }
            catch (Exception e)
            {
                Logger?.Error(e, "An error occurred while disconnecting consumer.");
            }
            finally
            {
                // Runs even on success, so every disconnect also drops sponsors whose consumers
                // have become unreachable.
                RemoveAllBadConsumers();
            }
        }

        public List<string> SubscribersList
		{
			get
			{
				string[] keys;
				List<string> returnList;
				// Keys are copied under the lock, so the returned list is a snapshot that later
				// connects and disconnects do not change.
				lock (_sponsors)
				{
					returnList = new List<string>(_sponsors.Count);
					keys = new string[_sponsors.Count];

					_sponsors.Keys.CopyTo(keys, 0);
				}

				foreach (string key in keys)
				{
					returnList.Add(key);
				}

				return returnList;
			}
		}

		public IDataServer DataServer
		{
			get => _dataServer;
            set => _dataServer = value;
        }

		public virtual IDSInfo DataSourceInfo { get => _dataSourceInfo; }

        public void ShutDown()
        {
            if (!_shuttingDown)
            {
                _shuttingDown = true;
                try
                {
                    ResetAllMembers();

                    // The Display option is written back into the info object before the reference
                    // to it is dropped.
                    if (_dataServer != null && _options == DSOptions.Display)
                        _dataSourceInfo.Options = DSOptions.Display;

                    // Waiters are signalled only after all members are reset.
                    _shutDownNotification?.Set();
                    _dataSourceInfo = null;
                }
                catch (Exception e)
                {
                    Logger?.Error(e, "An error occurred while shutting down the provider");
                }

                // The guard is cleared even after an error, so a later ShutDown runs again.
                _shuttingDown = false;
            }
        }

        public string UniqueKey
        {
            get => _uniqueKey;
            set => _uniqueKey = value;
        }

        public virtual void StartSending(IConsumer consumer)
        {
            // The writer thread is started before the sponsor, so buffers are being filled when
            // the sponsor starts reading.
            if (!_writingThread.IsRunning)
                StartWritingFrames();

            try
            {
                Sponsor sponsor;
                lock (_sponsors)
                {
                    // The indexer throws KeyNotFoundException for a consumer that never connected;
                    // the filter below swallows it, so the call does nothing.
                    sponsor = _sponsors[consumer.UniqueKey];
                }
                sponsor.StartSend();
            }
            catch (Exception e) when (e is SocketException || e is RemotingException || e is KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Compares slot 0 with the source's current frame format. If nothing but the offsets
        /// differ, it updates the existing frames in place; otherwise it releases all memory maps
        /// and builds a new frame for every slot.
        /// </summary>
        protected void AllocateNewBuffers()
        {
            // Pre:  source can be null
            // Post: buffers exist which match the current frame format
            if (RawDataSourceTrunk == null)
                throw new ProviderUnavailableException("Valid data source required in ProviderBase.AllocateNewBuffers()");

            // The as-cast yields null when the trunk returns something that is not an
            // IRawDataSource.
            IRawDataSource ids =
                RawDataSourceTrunk.GetInterfaceX(
                         RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as
                             IRawDataSource;

            if (ids == null)
                throw new ProviderUnavailableException("Valid data source required in ProviderBase.AllocateNewBuffers()");

            var currentFrame = ids.CurrentFrameFormat;

            int newWidth = currentFrame.Width;
            int newHeight = currentFrame.Height;
            DataEncoding newEncoding = currentFrame.BitEncoding;
            int newBinningX = currentFrame.BinningX;
            int newBinningY = currentFrame.BinningY;
            var newBinningType = currentFrame.BinningType;
            int newOffsetX = currentFrame.OffsetX;
            int newOffsetY = currentFrame.OffsetY;
            int newExtraBufferBytes = currentFrame.ExtraBufferBytes;

            // A null slot 0 means the first allocation; all slots are filled together, so slot 0
            // stands for the whole ring.
            if (_sharedBuffers[0] != null)
            {
                if (_sharedBuffers[0].Width == newWidth &&
                    _sharedBuffers[0].Height == newHeight &&
                    _sharedBuffers[0].BitEncoding == newEncoding &&
                    _sharedBuffers[0].BinningX == newBinningX &&
                    _sharedBuffers[0].BinningY == newBinningY &&
                    _sharedBuffers[0].BinningType == newBinningType &&
                    _sharedBuffers[0].ExtraBufferBytes == newExtraBufferBytes)
                {
                    // Offsets are left out of the comparison. Example: a 640x480 frame whose
                    // OffsetX moves from 0 to 16 keeps its buffers and only has OffsetX rewritten.
                    for (int i = 0; i < _buffersAvailable; ++i)
                    {
                        // check the offset, this might change between frames
                        _sharedBuffers[i].OffsetX = newOffsetX;
                        _sharedBuffers[i].OffsetY = newOffsetY;
                    }

                    return;
                }
                else
                {
                    // The old buffers' maps are released before the replacements are created.
                    MemoryMap.UnmapAll();
                }
            }

            for (int i = 0; i < _buffersAvailable; ++i)
            {
                // Entries are replaced inside the same array object that PostConnect handed to
                // each Sponsor, so any holder of that array sees the new frames.
                _sharedBuffers[i] = new RawFrame(newWidth, newHeight,
                                                            newEncoding,
                                                            newBinningX,
                                                            newBinningY,
                                                            newBinningType,
                                                            newExtraBufferBytes)
                {
                    OffsetX = newOffsetX,
                    OffsetY = newOffsetY
                };
            }
        }

        // locks are also changed when fire frame format change
        protected void AllocateNewReaderWriterLocks()
        {
            // if null, allocate

            for (int i = 0; i < _buffersAvailable; i++)
            {
                // Existing locks are kept, so write locks held across a format change stay valid.
                if (_readerWriterLocks[i] == null)
                    _readerWriterLocks[i] = new ReaderWriterLockSlim();
            }
        }

        /// <summary>
        /// Example with 10 slots and held slots [3,4]: slot 5 is tried; on success the list is
        /// [3,4,5], slot 3 is released, the list becomes [4,5] and _writePos becomes 4.
        /// </summary>
        protected void AquireNextWriterLock()
        {
            // The scan starts after the newest held slot.
            _nextLockPos = _lockedWriterPositions[_lockedWriterPositions.Count - 1];

            bool lockSucceed = false;
            while (!lockSucceed)
            {
                _nextLockPos++;
                // Wraps around the ring, so slot 9 is followed by slot 0.
                _nextLockPos %= (uint)_buffersAvailable;
                // Slots the writer already holds are skipped without touching their lock.
                lockSucceed = !_lockedWriterPositions.Contains(_nextLockPos);

                if (lockSucceed)
                {
                    try
                    {
                        // Zero timeout: a slot a reader is still inside is skipped instead of
                        // blocking the writer, and the scan moves on to the next slot.
                        if (_readerWriterLocks[_nextLockPos].TryEnterWriteLock(0))
                        {
                            UnlockCaptureBuffer(_nextLockPos);

                            _lockedWriterPositions.Add(_nextLockPos);

                            // The oldest slot is released only after the new one is held, so the
                            // number of held slots stays constant.
                            _readerWriterLocks[_lockedWriterPositions[0]]
                                .ExitWriteLock();
                            _lockedWriterPositions.Remove(
                                _lockedWriterPositions[0]);

                            _writePos = _lockedWriterPositions[0];
                        }
                        else
                        {
                            lockSucceed = false;
                        }
                    }
                    catch (ApplicationException)
                    {
                        // this is ok - means we already have lock
                        lockSucceed = false;
                    }
                    catch (Exception e)
                    {
                        Logger?.Error(e, "An error occurred while acquiring a writer lock. Will shutdown");

                        // Shutdown runs two seconds later on another task; the break leaves the
                        // window and _writePos unchanged.
                        Task.Delay(TimeSpan.FromSeconds(2)).ContinueWith(
                            _ =>
                            {
                                ShutDown();
                            }).Forget();
                        break; //out of here.
                    }
                }
            }
        }

        protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The null check makes repeated Dispose calls do nothing.
				if (_writingThread == null)
				{
					return;
				}
				_writingThread.Dispose();
				_writingThread = null;
			}
		}

        protected virtual void FrameFormatChanged(object sender)
        {
            // Runs between the pre-change and post-change callbacks, while sponsors and the writer
            // are stopped.
            AllocateNewBuffers();
        }

        protected virtual void FrameFormatPostChanged(object sender)
        {
            // The writer is restarted before the sponsors, so frames flow again when they resume.
            if (_wasRunning || _runningSponsors.Count > 0)
            {
                StartWritingFrames();
            }

            foreach (var sponsor in _runningSponsors)
            {
                sponsor.StartSend();
            }
        }

        protected virtual void FrameFormatPreChanged(object sender)
        {
            // With no trunk, nothing is stopped and the previous snapshot is left as it was.
            if (RawDataSourceTrunk == null)
                return;

            // A fresh snapshot is taken for each format change.
            _runningSponsors = new List<Sponsor>();
            List<Sponsor> stopSponsors = new List<Sponsor>();

            lock (_sponsors)
            {
                foreach (var value in _sponsors.Values)
                {
                    stopSponsors.Add(value);

                    if (value.IsRunning)
                        _runningSponsors.Add(value);
                }
            }

            //The sponsors are stopped outside of the lock.
            //Conceptually, we believe that it is OK to stop sponsors and then remove them all out of the lock
            //What happens is that, because we call "Display/Stop Sending" from within StopSend(), this causes
            //A call back to Disconnect() which also uses the same lock (why we need this sponser list to unlock.
            foreach (var value in stopSponsors)
            {
                value.StopSend();
            }

            // make sure they have time to finish
            Thread.Sleep(0);

            // Recorded before pausing, so FrameFormatPostChanged knows whether to resume the
            // writer.
            _wasRunning = _writingThread.IsRunning;
            StopWritingFrames();
        }

		// super class (ProviderBase) calls this method to complete connection prep which
		// is subsequently used by the remoting facilities. PostConnect concentrates virtually
		// all commonality in super sequence between subclasses
		protected virtual void PostConnect(IConsumer consumer)
		{
			string uniquekey;

			Sponsor newSponsor = null;

			// Builds the consumer's Sponsor on the shared arrays, registers it, hooks the format
			// router into the trunk, then fills the buffers and locks that the Sponsor already
			// references.
			try
			{
				uniquekey = consumer.UniqueKey;
				consumer.Provider = this;
				newSponsor = new Sponsor(this, consumer, _sharedBuffers, _readerWriterLocks)
				{
					UsedBuffers = _buffersAvailable,
					Logger = Logger
				};
			}
			catch (Exception e)
			{
                // Only socket and remoting failures are handled here; if no sponsor is registered
                // the provider shuts down, and any other exception propagates.
                if (!(e is SocketException) && !(e is RemotingException))
                    throw;

                lock (_sponsors)
				{
					if (_sponsors.Count == 0)
					{
						ShutDown();
					}
				}

				EventLog.WriteEntry("DataServer", e.Message);
				return;
			}

			// The direct cast throws if the trunk does not implement ISupportServerChange; a null
			// trunk passes as null and is skipped.
			var ids = (ISupportServerChange)RawDataSourceTrunk;
			ids?.AddCallback(_frameFormatCallback); // assumes callback was initialized

			lock (_sponsors)
			{
				// On a duplicate key the existing sponsor stays registered.
				if (!_sponsors.ContainsKey(uniquekey))
					_sponsors.Add(uniquekey, newSponsor);
			}

			// Without a trunk the sponsor is registered, but no buffers or locks are created.
			if (RawDataSourceTrunk == null)
				return;

			AllocateNewBuffers();
			AllocateNewReaderWriterLocks();
		}

		// super class (ProviderBase) calls this method to accomplish parts of connection process
		// that are common to all subclasses
		protected void PreConnect(IConsumer consumer, IDSInfo info)
		{
			if (consumer == null)
				throw new ArgumentNullException(nameof(consumer));

			if (info == null)
				throw new ArgumentNullException(nameof(info));

			// At most 32 sponsors; a 33rd connect is rejected.
			if (_sponsors.Count >= 32)
				throw new ArgumentException("Maxium number of connections to this provider exceeded.");

            // The first connect binds the provider to info.ToString(); every later connect must
            // give the same string.
            if(_uniqueKey==String.Empty)
            {
                _uniqueKey = info.ToString();
            }
            else
            {
                if (_uniqueKey != info.ToString())
                    throw new ArgumentException("This Provider is already providing for "+_uniqueKey);
            }

			_dataSourceInfo = info;
		}

		protected virtual void PreWritingFrames()
		{
			// Runs on the writer thread before its loop. Example: _minQueueSize 1 locks slots 0
			// and 1, and _writePos becomes 0.
			_lockedWriterPositions = new List<uint>();
			_minQueueSize = Math.Max(_minQueueSize, 1);
			_minQueueSize = Math.Min(_minQueueSize, 10);

			// The bound is inclusive, so _minQueueSize plus one slots are locked; EnterWriteLock
			// waits for any reader to leave.
			for (uint i = 0; i <= _minQueueSize; i++)
			{
				_readerWriterLocks[i].EnterWriteLock();
				UnlockCaptureBuffer(i);
				_lockedWriterPositions.Add(i);

			}
			_writePos = _lockedWriterPositions[0];
		}

		protected virtual void ResetAllMembers()
		{
			// stop all threads from sending, 
			StopWritingFrames();

			_writingThread?.Dispose();

			Sponsor[] currentSponsors;
			lock (_sponsors)
			{
				// Sponsors are copied under the lock and reset outside it.
				currentSponsors = new Sponsor[_sponsors.Count];
				_sponsors.Values.CopyTo(currentSponsors, 0);
			}

			foreach (var sponsor in currentSponsors)
			{
				try
				{
					if (sponsor == null)
						continue;

					sponsor.Reset();

                    sponsor.Consumer?.Reset();
				}
				catch (Exception e)
				{
                    // Socket and remoting errors are ignored per sponsor so the rest still reset;
                    // any other error skips the remaining sponsors and the unmapping.
                    if (!(e is SocketException) && !(e is RemotingException))
                        throw;
				}
			}
			// After all sponsors are reset, clear / unmap all memory maps
			MemoryMap.UnmapAll();
		}

		protected virtual void StartWritingFrames()
		{
            Logger?.Debug("Starting frame writing thread");
			_writingThread.Run();
		}

		protected virtual void StopWritingFrames()
		{
            Logger?.Debug("Stopping frame writing thread");
            // The null-conditional covers calls made after Dispose has set the thread to null.
            _writingThread?.Pause();
		}

		protected virtual void WritingFrames()
		{
			var frame = _sharedBuffers[_writePos];

			// Old metadata is cleared so it does not carry over into the new frame.
			if (frame is IRawFrameExtended extendedFrame)
				extendedFrame.ClearMetadata();

			WriteFrame(frame);

			// Advances the window; this also releases the slot just written.
			AquireNextWriterLock();

			Thread.Sleep(0);
		}

		private void CommonConstructor()
		{
            _uniqueKey = string.Empty;
			_sponsors = new Dictionary<string, Sponsor>();
			// Exceptions from the writer thread are routed to ProviderBaseThreadException.
			_writingThread = new ThreadPattern("Writing Thread", ProviderBaseThreadException);
			// Order on the thread: PreWork locks the initial window, RunningFunction writes one
			// frame per call, and PostWork releases every held lock.
			_writingThread.RunningFunction += WritingFrames;
			_writingThread.PreWork += PreWritingFrames;
			_writingThread.PostWork += PostWritingFrames;
			_sharedBuffers = new IRawFrame[_buffersAvailable];
			_readerWriterLocks = new ReaderWriterLockSlim[_buffersAvailable];
            _rawDataSourceTrunk = null;

			// These handlers are wired here but only registered with the trunk in PostConnect.
			_frameFormatCallback = new RawDataSourceRouter("ProviderBase");
			_frameFormatCallback.FrameFormatPreChange += FrameFormatPreChanged;
			_frameFormatCallback.FrameFormatChange += FrameFormatChanged;
			_frameFormatCallback.FrameFormatPostChange += FrameFormatPostChanged;
		}

		private void PostWritingFrames()
		{
			try
			{
                // Must run on the writer thread, because ReaderWriterLockSlim lets only the owning
                // thread exit a write lock.
                _lockedWriterPositions.ForEach(position =>
                {
                    _readerWriterLocks[position].ExitWriteLock();
                });

                // The list is cleared only if every lock was exited without error.
                _lockedWriterPositions.Clear();
			}
			catch (Exception e)
			{
				Logger?.Error(e, "An error occurred while cleaning up writer locks");
            }
		}

		private void ProviderBaseThreadException(Exception e)
		{
			Sponsor[] callers;
			if (_sponsors == null)
				return;

			lock (_sponsors)
			{
				callers = new Sponsor[_sponsors.Count];
				_sponsors.Values.CopyTo(callers, 0);
			}

			// Consumers are notified on a separate thread so the writer thread is not held up; a
			// failure for one consumer is logged and the rest are still notified.
			var errHandler = new Thread(() =>
            {
                foreach (var sponsor in callers)
                {
                    try
                    {
                        sponsor.Consumer.CoreErrorHandler(e);
                    }
                    catch (Exception ex)
                    {
                        Logger?.Warning(ex, "An error occurred while propagating a core error");
                    }
                }
            });

			errHandler.Start();
		}

		private void RemoveAllBadConsumers()
		{
			List<KeyValuePair<string, Sponsor>> removedSponsors;
			// Entries are copied under the lock, and each consumer is probed outside it.
			lock (_sponsors)
			{
				removedSponsors = new List<KeyValuePair<string, Sponsor>>(_sponsors.Count);
				foreach (var keyValuePair in _sponsors)
				{
					removedSponsors.Add(keyValuePair);
				}
            }

			foreach (var removedSponsor in removedSponsors)
			{
				var killThis = false;

                try // while consumer is connecting
                {
                    // A null key or an exception while reading it marks the sponsor for removal.
                    if (removedSponsor.Value.Consumer.UniqueKey == null)
                        killThis = true;
                }
                catch (Exception e) // consumer no longer there, we lost reference
                {
                    Logger?.Error(e, "Failed to obtain unique key of consumer");
                    killThis = true;
                }

                if (killThis)
                {
                    Sponsor auxRemovedSponsor;
                    lock (_sponsors)
                    {
                        Logger?.Warning("Removing sponsor with id {SponsorId} because its consumer is dead", removedSponsor.Key);
                        auxRemovedSponsor = _sponsors[removedSponsor.Key];
                        _sponsors.Remove(removedSponsor.Key);
                    }

                    if (auxRemovedSponsor != null)
                    {
                        try
                        {
                            // Disposal happens outside the lock, and a failure is only logged.
                            auxRemovedSponsor.Dispose(); // make sure everything is released
                        }
                        catch (Exception ex)
                        {
                            Logger?.Error(ex, "An error occurred while cleaning up a sponsor");
                        }
                    }
                }
            }
		}
	}
}
