namespace Fenreria.DataServer
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using EvsaLix.Diagnostics;
    using EvsaLix.Extensions;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataServer;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.RawDataSource.Config;
    using Fenreria.Shared;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;

    //__________________________________________________________________________

    /// <summary>
    /// Sponsor that reads frames from circular buffer and calls the Consumer's 
    /// ReceiveData routine with a new frame.
    /// </summary>
    public class Sponsor : SingletonRefObject
    {
        // Fields
        private static int nextID = 1;

        /// <summary>
        /// Relays camera frame-rate changes to SetClockRate, which rebuilds the subscription mask
        /// for the new rate.
        /// </summary>
        private readonly FrameRateRouter  _frameRateChangedRouter;
        private readonly IProvider        _provider;
        private readonly ReaderWriterLockSlim[] _readerWriterLocks;
        private readonly IRawFrame[]      _sharedBuffers;
        private readonly ISubscriptionRate _subscriptionRate;
        private          bool             _readFrame;
        private          ThreadPattern    _readingThreadPattern;
        private          int              _readPos;
        private          bool             _resetting;
        private          int              _usedBuffers;

        // Constructors
        /// <summary>
        /// Initializes a new instance of the Sponsor using the
        /// specified parameters. 
        /// </summary>
        /// <param name="provider">The provider assigned to this sponsor.</param>
        /// <param name="consumer">The consumer assigned to this sponsor.</param>
        /// <param name="sharedBuffers">An array of raw frames used to share data between this sponsor and its provider.</param>
        /// <param name="rwLocks">An array of ReaderWriterLocks that control read/write access to the buffers for this provider and its consumers.</param>
        public Sponsor(IProvider provider, IConsumer consumer, IRawFrame[] sharedBuffers, ReaderWriterLockSlim[] rwLocks )
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (consumer == null)
            {
                throw new ArgumentNullException("consumer");
            }

            if (sharedBuffers == null)
            {
                throw new ArgumentNullException("sharedBuffers");
            }

            if (rwLocks == null)
            {
                throw new ArgumentNullException("rwLocks");
            }

            _provider = provider;

            Consumer = consumer;
            // The rate filter is built before the frame-rate callback is registered, because
            // EventRefresh may call SetClockRate at once and that writes into it.
            _subscriptionRate = new SubscriptionRate(consumer);

            _frameRateChangedRouter = new FrameRateRouter("Sponsor");
            _frameRateChangedRouter.FrameRateChange += SetClockRate;
            (_provider.RawDataSourceTrunk as ISupportServerChange).AddCallback(_frameRateChangedRouter);
            (_provider.RawDataSourceTrunk as ISupportServerChange).EventRefresh(_frameRateChangedRouter);

            _sharedBuffers         = sharedBuffers;
            _readerWriterLocks     = rwLocks;
            // IDs come from a static counter that is not interlocked, so two sponsors built at the
            // same moment on different threads could get the same ID.
            SponsorID              = nextID++;
            _readingThreadPattern  = new ThreadPattern("Sponsor", SponsorThreadException);
            _readingThreadPattern.RunningFunction += ReadFrames;

            // One buffer is read by default, and PreReadingFrames and ReadFrames only ever index
            // below this count.
            _usedBuffers = 1;
            Consumer.SubscriptionRate = _subscriptionRate;
        }

        // Properties
        internal IAppLogger Logger { get; set; }

        public IConsumer Consumer { get; }

        /// <summary>
        /// Sets or retrieves the number of buffers the sponsor will use to read new frames.  Cannot be less than 1.
        /// </summary>
        public int UsedBuffers
        {
            set
            {
                // Only the setter takes the lock, so ReadFrames can see a new count in the middle
                // of its loop; positions past the old count must hold valid locks and buffers.
                lock( this )
                {
                    // Values below 1 are ignored rather than rejected, because ReadFrames divides
                    // by this count when it moves to the next position.
                    if( value < 1 )
                        return;
                    _usedBuffers = value;
                }
            }
            get { return _usedBuffers; }
        }

        public bool IsRunning
        {
            get { return _readingThreadPattern.IsRunning; }
        }

        public int SponsorID { get; }

        // Methods

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Stops circular buffer access and frees up all the resources. </summary>
        public void Reset()
        {
            // signal we are resetting
            _resetting = true;

            // Clearing _readFrame first ends the spin loops in ReadFrames, so the thread can stop
            // before its pattern is disposed.
            if( _provider != null && Consumer != null )
            {
                _readFrame = false;
                try
                {
                    _provider.Disconnect( Consumer, false );
                }
                catch( Exception x )
                {
                    // A disconnect failure is only logged, so the reading thread is still disposed
                    // below.
                    Logger?.Error( x, "Error disconnecting provider during reset" );
                }
            }

            // Reset can run a second time, and Dispose also disposes this pattern, so
            // ThreadPattern.Dispose has to tolerate being called more than once.
            _readingThreadPattern?.Dispose();
        }

        /// <summary>
        ///  Force the rate to be changed.  This informs the Sponsors that something has changed and they need
        ///  to update their masks
        /// </summary>
        /// <param name="sender"></param>
        public void SetClockRate( object sender )
        {
            _subscriptionRate.CameraRate = sender as IFrameRate;
        }

        /// <summary>
        /// Initiates sending or pull process. Starts a background thread
        /// through the ThreadingPattern class. This thread then call 
        /// ReadFrame to pull out raw frames to pass on to our consumer listener.</summary>
        public void StartSend()
        {
            // The start position is found before _readFrame is set, so the reading thread never
            // starts from a stale _readPos.
            PreReadingFrames();

            _readFrame = true;

            _readingThreadPattern?.Run();
        }

        /// <summary>
        /// Stops sending data to clients.</summary>
        public void StopSend()
        {
            _readFrame = false;
            _readingThreadPattern?.Pause();
        }

        protected virtual void Dispose( bool disposing )
        {
            if (disposing)
            {
                var wasCommunicationsError = false;
                try
                {
                    ((IDisposable)_subscriptionRate).Dispose();
                }
                catch( Exception x )
                {
                    // After a socket or remoting failure the remote side is taken to be gone, so
                    // the remaining remote calls are skipped and do not each block or throw.
                    wasCommunicationsError = x is System.Net.Sockets.SocketException ||
                                             x is System.Runtime.Remoting.RemotingException;
                }

                if( !wasCommunicationsError )
                {
                    try
                    {
                        (_provider.RawDataSourceTrunk as ISupportServerChange).RemoveCallback(_frameRateChangedRouter);
                    }
                    catch (Exception x)
                    {
                        wasCommunicationsError = x is System.Net.Sockets.SocketException ||
                                                 x is System.Runtime.Remoting.RemotingException;
                    }

                    if (!wasCommunicationsError)
                    {
                        try
                        {
                            Consumer.SubscriptionRate = null;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                // This runs even after a communications error, so the thread is always stopped.
                _readingThreadPattern.Dispose();
                _readingThreadPattern = null;
            }
        }

        /// <summary>
        /// Runs through the list of circular buffers to ensure that there is a buffer and that it is not out of synch with the provider, if so SkipNewData</summary>
        private void PreReadingFrames()
        {
            // make sure buffers are valid
            for( int i = 0; i < _usedBuffers; ++i )
            {
                if( _readerWriterLocks[i] == null )
                {
                    throw new ArgumentException( "No reader lock at position " + i );
                }

                if( _sharedBuffers[i] == null )
                {
                    throw new ArgumentException( "No shared buffer at position " + i );
                }
            }

            // Walk through the lock set that we will use
            for( int i = 0; i < _usedBuffers; i++ )
            {
                // The read position lands on the first buffer whose read lock cannot be taken at
                // once, which is taken to be the one the provider is writing. If every lock is
                // free, it stays on the last buffer.
                _readPos = i;
                try
                {
                    if( _readerWriterLocks[i].TryEnterReadLock( 0 ) )
                    {
                        _readerWriterLocks[i].ExitReadLock();
                    }
                    else
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// ReadFrames method that reads raw frames from the circular buffer and pass it on to the consumer listener.
        /// </summary>
        private void ReadFrames()
        {
            if( _resetting )
                throw new ResettingException();
       
            while (_readFrame)
            {
                // Each try waits at most 100 ms, so StopSend or Reset is noticed within that time
                // even while a writer holds the lock.
                if (_readerWriterLocks[_readPos].TryEnterReadLock(100)) { break; }
            }

            // The loop can end because _readFrame was cleared and not because the lock was taken,
            // so without the lock no frame is read.
            if (!_readerWriterLocks[_readPos].IsReadLockHeld)
            {
                return;
            }

            // Grab a local reference to the raw frame
            var rf = _sharedBuffers[_readPos];
            try
            {
                // Check for blank data
                if (!rf.SkipNewData && _subscriptionRate.ConsumeFrame(rf.SequenceID))
                {
                    Consumer.ReceiveData(rf);
                }

                // This lets other threads run before the lock is released.
                Thread.Sleep(0);

                // Release the lock and back off a bit to let other threads fight for the lock
                try
                {
                    // ApplicationException comes from releasing a lock this thread does not hold,
                    // so it is ignored.
                    _readerWriterLocks[_readPos].ExitReadLock();
                }
                catch (ApplicationException)
                {
                    // just eat this
                }

                while (_readFrame)
                {
                    // Goto the next position
                    _readPos = (_readPos + 1) % _usedBuffers;

                    // Walk through the lock set that we will use
                    try
                    {
                        if (_readerWriterLocks[_readPos].TryEnterReadLock(0))
                        {
                            _readerWriterLocks[_readPos].ExitReadLock();
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            catch (Exception x)
            {
                Logger?.Error( x, "Error reading next frame" );
                // The reset should not be put in the readers lock and we are not resetting yet so exit the lock
                try
                {
                    // The lock may already have been released before the exception, so a failure
                    // here is ignored.
                    _readerWriterLocks[_readPos].ExitReadLock();
                }
                catch
                {
                    // this is ok
                }

                //keep UI responsive
                Task.Run(Reset).Forget();
                Thread.Sleep(0);
            }
        }

        private void SponsorThreadException( Exception e )
        {
            // ResettingException only marks a shutdown that was asked for, so it is not reported
            // to the consumer.
            if( e is ResettingException )
                return;
            Task.Run( delegate
                {
                    Consumer.CoreErrorHandler( new Exception( "Sponsor #" + SponsorID + "'s ThreadPattern threw an Exception", e ) );
                } ).Forget();
        }
    }
}
