/*
 * Decides which frames from a camera-rate stream a consumer should take, so that it receives a
 * requested number of frames per number of seconds. SetRate and the CameraRate setter store the
 * requested and camera rates as whole-number fractions. InitMask then brings both to a common time
 * base and builds a mask of the cycle positions to keep, and the constructor also has it rebuilt
 * on source start, stop and frame-format events. ConsumeFrame is called with each frame's sequence
 * ID, accepts or rejects it, and uses the mask to compute the next expected ID. In burst mode the
 * mask is not used: a timer clears a counter each window, and up to the requested frame count is
 * accepted in each window.
 */
namespace Fenreria.DataServer
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Remoting;
    using System.Timers;
    using EvsaLix.Configuration;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataServer;
    using Fenreria.Interfaces.DataSourceManager;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.Interfaces.RawDataSource.Config;
    using Fenreria.Remoting;
    using Fenreria.Shared;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;

    //__________________________________________________________________________
    public enum SubscriptionRateState
    {
        /// <summary>
        /// The member names are used through ToString as keys in GetState and SetState, so renaming
        /// one changes the persisted key and a stored value under the old name falls back to its
        /// default.
        /// </summary>
        FRAMES = 0,
        SECONDS,
        BURST
    }

    /// <summary>
    /// Represents the subscription rate. This is the rate a consumer is reading
    /// frames from a producer.
    /// </summary>
    public class SubscriptionRate : SingletonRefObject, ISubscriptionRate, ISupportServerChange, IDisposable, IPersistent
    {
        public SubscriptionRate( IConsumer consumer )
        {
            // With a null consumer no routers are registered, so the mask is rebuilt only through
            // SetRate or CameraRate, and Dispose skips the removals because _startStop stays null.
            if( consumer != null )
            {
                _startStop = consumer as ISourceStartStop;
                _sourceStartRouter = new SourceStartStopChangeRouter();
                // Reset puts the rates back to their unreduced values, so a start, stop or frame
                // format change builds the mask again rather than only resetting.
                _sourceStartRouter.SourceStatusChange += sender => InitMask();
                // A failed registration throws out of the constructor before the frame-format
                // registration below is attempted.
                if( !_startStop.AddCallback( _sourceStartRouter ) )
                {
                    throw new System.Exception( "SubscriptionRate unable to register for SourceStatusChange Events" );
                }

                _rawDataSourceRouter = new RawDataSourceRouter("SubscriptionRate");
                _rawDataSourceRouter.FrameFormatChange += sender => InitMask();
                // The interface is kept so that Dispose can remove the same router from it.
                _frameFormatChangeCallback = ( consumer.RawDataSourceTrunk.GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ) as ISupportServerChange );
                if( !( consumer.RawDataSourceTrunk.GetInterfaceX( RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString() ) as ISupportServerChange ).AddCallback( _rawDataSourceRouter ) )
                {
                    throw new System.Exception( "SubscriptionRate unable to register for FrameFormatChange Events" );
                }
            }
            _callbackImp = new ServerChangeCollection<ISubscriptionRateChange>();
            // The timer runs only in burst mode, where ConsumeFrame starts it and SetBurst sets
            // its period.
            _timer.Elapsed += _timer_Elapsed;
        }

        private void _timer_Elapsed( object sender, ElapsedEventArgs e )
        {
            // Opens a new burst window, so ConsumeFrame accepts frames again until _numConsumed
            // reaches _origFrames.
            _numConsumed = 0;
        }

        //__________________________________________________________________________

        void Reset( object sender )
        {
            _expectedID = 1;
            // Clearing this makes the next ConsumeFrame take its ID as the new offset, so mask
            // positions are counted again from that frame.
            _firstConsumed = false;
            _desiredWholeNumFrames = _origFrames;
            _desiredWholeNumSeconds = _origSeconds;
            // _adjCamFrames is the reduced camera count from SetWholeCamRate, so restoring it
            // undoes the scaling NormalizeTime applied on the previous InitMask.
            _camWholeNumFrames = _adjCamFrames;
            SetBurst();
        }

        bool SetBurst()
        {
            if( !_isBurst )
                return false;
            // The interval is in milliseconds, so a burst of 10 frames per 2 seconds gives a 2000
            // ms window.
            _timer.Interval = 1000 * _origSeconds;
            return true;            
        }

        /// <summary>
        /// Sets the camera rate as a whole number of frames per whole number of seconds.
        /// </summary>
        void SetWholeCamRate( double rate )
        {
            // At most four decimal places are kept, so the seconds denominator never exceeds
            // 10000, and any remaining fraction is rounded below.
            int count = 4;
            _camWholeNumSeconds = 1;

            // For 12.5 the loop runs once and gives 125 over 10 seconds; the GCF of 5 then reduces
            // this to 25 frames per 2 seconds.
            while( ( rate - (uint)rate ) > 0 && count > 0 )
            {
                rate *= 10;
                _camWholeNumSeconds *= 10;
                count--;
            }

            double val = rate - (uint)rate;
            // Rounds half up before the uint cast truncates, so a leftover fraction of 0.5 or more
            // becomes one more whole frame.
            if( val >= 0.5 )
            {
                rate++;
            }
            var gcf = GCF( (uint)rate, _camWholeNumSeconds );
            _camWholeNumFrames = ((uint)rate) / gcf;
            _camWholeNumSeconds /= gcf;
            _adjCamFrames = _camWholeNumFrames;
        }

        void ReduceFraction( ref uint a, ref uint b )
        {
            // A pair containing a zero is left unchanged, so 0 frames over 5 seconds keeps its 5
            // instead of becoming 0 over 1.
            if( a == 0 || b == 0 )
                return;
            var gcf = GCF( a, b );
            a = a / gcf;
            b = b / gcf;
        }

        uint GCF( uint a, uint b )
        {
            // Euclid's algorithm by remainders: for 125 and 10, a becomes 5 and then b becomes 0,
            // so 5 is returned. Two zeros return 0.
            while( a != 0 && b != 0 )
            {
                if( a > b )
                {
                    a %= b;
                }
                else
                {
                    b %= a;
                }
            }
            if( a == 0 )
                return b;
            return a;
        }

        void InitMask()
        {
            _mask.Clear();
            _expectedID = 1;
            // Reset restores the unreduced requested rate and the reduced camera rate, so each
            // rebuild reduces and normalizes from the same inputs.
            Reset( null );

            // Burst mode keeps its timer running and returns below with an empty mask, because
            // ConsumeFrame counts frames per window instead.
            if( !_isBurst )
            {
                if( _timer.Enabled )
                {
                    _timer.Stop();
                }
                ReduceFraction( ref _desiredWholeNumFrames, ref _desiredWholeNumSeconds );
                // After this both frame counts refer to the same time span, and the mask is built
                // from their ratio alone.
                NormalizeTime();
            }
            if( SetBurst() )
            {
                StatusEvent( subScriptionRateStatus.VALID );
                return;
            }
            else
            {
                // The mask is still built in the exceeding case, and with more desired than camera
                // frames every position gets set.
                if( _desiredWholeNumFrames > _camWholeNumFrames )
                {
                    StatusEvent( subScriptionRateStatus.EXCEEDS_CAM_RATE );
                }
                else
                {
                    StatusEvent( subScriptionRateStatus.VALID );
                }
            }

            // Spreads _desiredWholeNumFrames kept positions evenly over 1 to _camWholeNumFrames
            // with an integer error term, as in line drawing, and always keeps position 1. For 2
            // of 3 the error starts at 0, so position 2 is set and position 3 is not, giving [1,
            // 2]. For 1 of 3 the result is [1].
            _mask.Add( 1 );
            var slope = (int)_desiredWholeNumFrames - 1;
            var yIntercept = 1 - (int)_camWholeNumFrames;
            var intVal = (2 * slope) + yIntercept;
            var incVal = 2 * (slope + yIntercept);
            var inc = 2 * slope;
            double X = 1;
            bool bit = true;
            int position = 1;
            // do a for the full size of the mask and always bit1 will be included
            while( X < _camWholeNumFrames )
            {
                // get next bit value, circularly
                if( intVal >= 0 )
                {
                    bit = true;
                    intVal += incVal;
                }
                else
                {
                    intVal += inc;
                    bit = false;
                }
                X++;
                // position advances together with X, so each position from 2 to _camWholeNumFrames
                // is tested once.
                if( ++position <= _camWholeNumFrames )
                {
                    if( bit )
                        _mask.Add( (uint)position );
                }
            }

            // if n is included, mark the end of the cycle with 0
            if( _mask.Contains( _camWholeNumFrames ) )
            {
                // SetExpectedID reduces the last position modulo the camera count to 0, so this
                // marker is what it matches there; 3 of 3 gives [1, 2, 3, 0].
                _mask.Add( 0 );
            }
        }

        void NormalizeTime()
        {
            // With no seconds or no camera rate there is no common span, and scaling would zero
            // the camera count.
            if( _desiredWholeNumSeconds == 0 || _camWholeNumFrames == 0 )
                return;

            if( _camWholeNumSeconds != _desiredWholeNumSeconds )
            {
                // Cross-multiplying gives both counts the same span. Camera 25 per 2 seconds and
                // desired 5 per 1 second become 25 and 10, and the GCF of 5 leaves 2 of every 5
                // frames.
                _camWholeNumFrames = _camWholeNumFrames * _desiredWholeNumSeconds;
                _desiredWholeNumFrames = _desiredWholeNumFrames * _camWholeNumSeconds;

                var gcf = GCF( _desiredWholeNumFrames, _camWholeNumFrames );
                _desiredWholeNumFrames /= gcf;
                _camWholeNumFrames /= gcf;
            }
        }

        /// <summary>
        /// All consumers must add themselves to our callback if for no other reason that future modifications may
        /// drive the rate up and need to call consumers back
        /// </summary>        
        void StatusEvent( subScriptionRateStatus status )
        {
            // Only a change of status notifies, so repeated VALID results from ConsumeFrame send
            // nothing.
            if( _status == status )
                return;
            _status = status;
            lock( _callbackImp )
            {
                _callbackImp.CallAll( cb => cb.SubscriptionRateValidChanged( this ) );
            }
        }

        void SetExpectedID( ulong currentSequenceID )
        {
            if( _isBurst )
                return;
            // With zero desired frames, the frame after the current one is always expected.
            if( _desiredWholeNumFrames == 0 )
            {
                _expectedID = currentSequenceID + 1;
                return;
            }
            // Without seconds, the frame count acts as a stride: with 3 and an expected ID of 1,
            // consuming ID 1 moves the expectation to 4.
            if( _desiredWholeNumSeconds == 0 )
            {
                while( _expectedID <= currentSequenceID )
                {
                    _expectedID += _desiredWholeNumFrames;
                }
                return;
            }
            if( _camWholeNumFrames == 0 )
            {
                _expectedID = currentSequenceID + 1;
                return;
            }
            //modulate to the cam mask
            var normal = ( currentSequenceID - _offset ) % _camWholeNumFrames;
            // normal is this frame's cycle position, from 1 to _camWholeNumFrames - 1, or 0 for
            // the last position.
            var i = _mask.IndexOf( normal );
            if( i == -1 )
            {
                // A frame was skipped, so this one falls between mask positions. The last position
                // before it counts as read; a 0 marks the end of the cycle, after every position.
                i = _mask.Count - 1;
                // For mask [1] with 3 camera frames and normal 2, the search stops at index 0, so
                // the step is taken from position 1.
                while( normal != 0 && ( _mask[i] == 0 || _mask[i] > normal ) )
                {
                    i--;
                }
            }
            // which our index to the next mask bit
            i++;
            ulong inc = 0;
            if( i == _mask.Count )
            {
                // Past the end of the mask, the next expected frame is the first kept position of
                // the next cycle.
                if( _mask[i - 1] == 0 )
                {
                    // we reads our last value and 0 means that the cycle start of the next sequence
                    inc = _mask[0];
                }
                else
                {
                    // The distance to the cycle end plus the first position: mask [1, 2] with 3
                    // camera frames and normal 2 gives 1 + 1 = 2.
                    inc = ( _camWholeNumFrames - normal ) % _camWholeNumFrames + _mask[0];
                }
            }
            else
            {
                // Within a cycle the step is the gap to the next kept position, so mask [1, 2]
                // with normal 1 gives 1.
                inc = _mask[i];
                inc -= normal;
            }
            _expectedID = currentSequenceID + inc;
        }

        //__________________________________________________________________________implement ISupportServerChange
        public bool AddCallback( IServerChange callback )
        {
            // A callback that is not an ISubscriptionRateChange is passed on as null.
            return _callbackImp.AddCallback( callback as ISubscriptionRateChange );
        }

        public bool RemoveCallback( IServerChange callback )
        {
            return _callbackImp.RemoveCallback( callback as ISubscriptionRateChange );
        }

        public void EventRefresh( IServerChange callback )
        {
            // Sends both notifications to this one callback right away, so a new listener starts
            // from the current state.
            var cb = callback as ISubscriptionRateChange;
            if( cb != null )
            {
                cb.SubscriptionRateValidChanged( this );
                cb.SubscriptionRateChanged( this );
            }
        }

        /// <summary>
        /// Set the new subscription rate. This results in a SubscriptionRateChangedEvent.
        /// </summary>
        /// <param name="frames">A n number of frames updated.</param>
        /// <param name="seconds">The number of seconds.</param>
        /// <param name="isBurst">true of the provided rate is a burst.</param>
        public void SetRate( uint frames, uint seconds, bool isBurst )
        {
            _isBurst = isBurst;
            _desiredWholeNumFrames = frames;
            _origFrames = frames;
            // A burst needs a nonzero window length for SetBurst, so zero seconds overrides the
            // burst flag.
            if( seconds == 0 )
                _isBurst = false;
            _desiredWholeNumSeconds = seconds;
            _origSeconds = seconds;
            // Listeners learn of the new rate before InitMask rebuilds the mask and possibly
            // raises a status change.
            _callbackImp.CallAll( cb => cb.SubscriptionRateChanged( this ) );
            InitMask();
        }

        /// <summary>
        /// Converts a real subscription rate to a integer scalar rate.
        /// </summary>
        public IFrameRate CameraRate { set {
                                            // value must be non-null, since its FrameRate is read
                                            // directly.
                                            SetWholeCamRate( value.FrameRate ); InitMask();
           } }

        public bool ConsumeFrame( ulong sequenceID )
        {
            var result = false;
            if( !_firstConsumed )
            {
                // The offset makes the first consumed frame position 1, and setting _expectedID to
                // it makes that frame accepted.
                _offset = sequenceID - 1;
                _firstConsumed = true;
                _expectedID = sequenceID;
            }
            if( _isBurst )
            {
                if( !_timer.Enabled )
                {
                    _timer.Start();
                }
                // The counter grows on rejected frames too, and acceptance resumes only after the
                // timer clears it.
                result = _numConsumed++ < _origFrames;
            }
            else
            {
                if( sequenceID == _expectedID )
                {
                    StatusEvent( subScriptionRateStatus.VALID );
                    result = true;
                }
                // A higher ID means the expected frame never arrived, but the frame is still taken
                // and the next expectation is computed from it. A lower ID is dropped.
                if( sequenceID > _expectedID )
                {
                    StatusEvent( subScriptionRateStatus.SEQ_ID_ALIAS );
                    result = true;
                }
                if( result )
                {
                    SetExpectedID( sequenceID );
                }
            }

            return result;
        }


        /// <summary>
        /// The current status of this subscription rate.
        /// </summary>
        public subScriptionRateStatus Status { get { return _status; } }

        //__________________________________________________________________________ implemnent IDisposable
        public void Dispose()
        {
            // The burst timer is released, and both routers that the constructor registered are
            // removed, so neither keeps this object alive.
            _timer.Dispose();
            if( _startStop != null )
            {
                _frameFormatChangeCallback.RemoveCallback( _rawDataSourceRouter );
                _startStop.RemoveCallback( _sourceStartRouter );
            }
        }
        //__________________________________________________________________________ implemnent IPersistent

        public uint Frames { get { return _origFrames; } }

        public uint Seconds { get { return _origSeconds; } }

        public bool Burst { get { return _isBurst; } }


        public IPersistentStateDictionary GetState()
        {
            var result = new PersistentStateDictionary();
            // Only the requested rate is stored, while the camera rate arrives again through
            // CameraRate.
            result.Add( SubscriptionRateState.FRAMES.ToString(), _origFrames );
            result.Add( SubscriptionRateState.SECONDS.ToString(), _origSeconds );
            result.Add( SubscriptionRateState.BURST.ToString(), _isBurst );
            return result;
        }

        public void SetState( IPersistentStateDictionary nodes )
        {
            // Missing keys or null nodes give 0, 0 and false, and SetRate with 0 seconds also
            // forces non-burst mode.
            uint frames = 0, seconds = 0;
            bool burst = false;

            if( nodes != null )
            {
                if( nodes.ContainsKey( SubscriptionRateState.FRAMES.ToString() ) )
                {
                    // Unboxing needs exactly a boxed uint, and a value stored as another numeric
                    // type throws InvalidCastException.
                    frames = (uint)nodes[SubscriptionRateState.FRAMES.ToString()];
                }
                if( nodes.ContainsKey( SubscriptionRateState.SECONDS.ToString() ) )
                {
                    seconds = (uint)nodes[SubscriptionRateState.SECONDS.ToString()];
                }
                if( nodes.ContainsKey( SubscriptionRateState.BURST.ToString() ) )
                {
                    burst = (bool)nodes[SubscriptionRateState.BURST.ToString()];
                }
            }
            SetRate( frames, seconds, burst );
        }

        //__________________________________________________________________________ Data members
        private uint _origFrames, _desiredWholeNumFrames, _camWholeNumFrames, _adjCamFrames;
        /// <summary>
        /// _camWholeNumSeconds starts at 1, so the camera rate counts whole frames per second until
        /// SetWholeCamRate runs.
        /// </summary>
        private uint _origSeconds, _desiredWholeNumSeconds, _camWholeNumSeconds = 1;
        private ulong _offset, _expectedID = 1;
        /// <summary>
        /// Kept cycle positions in ascending order, ending with 0 when the last position is kept.
        /// It stays empty in burst mode.
        /// </summary>
        private IList<ulong> _mask = new List<ulong>();
        private bool _isBurst, _firstConsumed;
        private subScriptionRateStatus _status;
        private ISourceStartStop _startStop;
        private ServerChangeCollection<ISubscriptionRateChange> _callbackImp;
        private SourceStartStopChangeRouter _sourceStartRouter;
        private RawDataSourceRouter _rawDataSourceRouter;
        private ISupportServerChange _frameFormatChangeCallback;
        private System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Frames seen in the current burst window, cleared by the timer.
        /// </summary>
        private uint _numConsumed;
    }

    //__________________________________________________________________________
}
