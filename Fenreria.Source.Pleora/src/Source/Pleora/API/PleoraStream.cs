using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This is a helper class that wraps a PvDotNet.PvStream
    /// </summary>
    public sealed class PleoraStream : IPleoraStream
    {
        /// <summary>
        /// This is the private instance of the wrapped stream
        /// </summary>
        private PvStream _stream;

        /// <summary>
        /// Serial lock
        /// </summary>
        private readonly object _streamLock = new object();
        // Synchronize close with retrieve
        // ReSharper disable once InconsistentNaming
        private readonly object _stopLock = new object();

        /// <summary>
        /// Built lazily by Parameters and discarded by Close, so each opened stream gets a fresh
        /// array.
        /// </summary>
        private PleoraParameterArray _streamParameters;

        /// <summary>
        /// Opens a stream to a device via IPAddress
        /// </summary>
        /// <param name="connectionID">the connection string (raw IPAddress)</param>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult Open(string connectionID)
        {
            // SDK exceptions become a returned result, so a bad connection string comes back as a
            // failed result rather than a throw.
            return PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                lock (_streamLock)
                {
                    // An already open stream is closed first, so reopening never leaves the old
                    // stream or its parameter array behind.
                    if (IsOpen) Close();
                    _stream = PvStream.CreateAndOpen(connectionID);
                    return new PleoraResult(new PvResult(PvResultCode.OK));
                }
            });
        }

        /// <summary>
        /// Opens a stream to a device via PleoraDeviceInfo object
        /// </summary>
        /// <param name="deviceInfo">this instance gets a connection string from this device info (so the device can be cross-referenced)</param>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult Open(IPleoraDeviceInfo deviceInfo)
        {
            return Open(deviceInfo.ConnectionID);
        }

        /// <summary>
        /// Returns if the stream is open and true if it can be used
        /// </summary>
        public bool IsOpen => _stream?.IsOpen ?? false;

        /// <summary>
        /// The maximum queued buffers
        /// </summary>
        public uint QueuedBufferMaximum
        {
            get
            {
                // Returns 0 when no stream exists instead of throwing.
                lock (_streamLock)
                    return _stream?.QueuedBufferMaximum ?? 0;
            }
        }

        /// <summary>
        /// The current queued buffer count
        /// </summary>
        public uint QueuedBufferCount
        {
            get
            {
                lock (_streamLock)
                    return _stream?.QueuedBufferCount ?? 0;
            }
        }

        /// <summary>
        /// Aborting all queued buffers
        /// </summary>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult AbortQueuedBuffers()
        {
            return PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                lock (_streamLock)
                {
                    // Aborting with no open stream does nothing and still reports OK.
                    if (IsOpen)
                        _stream.AbortQueuedBuffers();
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Retrieves a buffer with the possibility for an incomplete buffer (by checking operationResult)
        /// </summary>
        /// <param name="buffer">buffer to retrieve to</param>
        /// <param name="operationResult">a result of trying to retrieve the buffer</param>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult RetrieveBuffer(ref IPleoraBuffer buffer, out IPleoraResult operationResult)
        {
            // These locals carry values out of the lambda, because out and ref parameters cannot
            // be captured.
            PvBuffer pvBuffer = null;
            var    rawOpResult = new PvResult(PvResultCode.OK);
            IPleoraResult wrappedOpResult = null;
            IPleoraBuffer wrappedPvBuffer = null;
            // Given a value up front so the out parameter is assigned even if the lambda throws.
            operationResult = new PleoraResult(rawOpResult);
            var result = PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                // retrieveResult is the result of the call itself; rawOpResult is the state of the frame
                // that came back.
                var retrieveResult = rawOpResult;
                // Takes _stopLock, not _streamLock, so a retrieve blocks Close but never blocks
                // queueing or counter reads. _stream is not null-checked here.
                lock (_stopLock)
                    retrieveResult = _stream.RetrieveBuffer(ref pvBuffer, ref rawOpResult);
                wrappedOpResult = new PleoraResult(rawOpResult);
                // Other failed frames go straight back to the queue, so the pool does not shrink.
                // Timeout, resend and aborted frames are handed to the caller, and the caller must
                // requeue them.
                if(rawOpResult.Code != PvResultCode.TIMEOUT && rawOpResult.Code != PvResultCode.PACKET_RESEND && 
                    rawOpResult.Code != PvResultCode.ERR_ABORTED && !rawOpResult.IsOK)
                    rawOpResult = _stream.QueueBuffer(pvBuffer);
                wrappedPvBuffer = new PleoraBuffer(pvBuffer);
                // An SDK exception skips the assignments above, so the caller gets a null
                // operationResult and buffer.
                return new PleoraResult(retrieveResult);
            });
            // Null if the lambda failed before its result was set.
            operationResult = wrappedOpResult;
            buffer = wrappedPvBuffer;
            return result;
        }

        /// <summary>
        /// Closes the stream
        /// </summary>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult Close()
        {
            return PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                // Shares _stopLock with RetrieveBuffer, so a close waits for a retrieve in
                // progress.
                lock (_streamLock)
                lock (_stopLock)
                {
                    _stream?.Close();
                    _stream?.Dispose();
                    _stream = null;
                    // The cached parameters are disposed along with the stream, so a later
                    // Parameters call builds new ones for the next stream.
                    _streamParameters?.Dispose();
                    _streamParameters = null;
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Queues a specified buffer
        /// </summary>
        /// <param name="buffer">the buffer to queue</param>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult QueueBuffer(IPleoraBuffer buffer)
        {
            // Only this library's buffer type can be queued, because the SDK needs the underlying
            // PvBuffer.
            if (buffer is PleoraBuffer pleoraBuffer)
            {
                return PleoraErrorHelper.ExecuteAndWrap(() =>
                {
                    lock (_streamLock)
                    {
                        // Unlike the SDK errors, this exception is not turned into a result;
                        // ExecuteAndWrap catches only PvException.
                        if (!IsOpen)
                            throw new InvalidOperationException("The stream is not open");
                        return new PleoraResult(_stream.QueueBuffer(pleoraBuffer.Buffer));
                    }
                });
            }
            // Thrown directly and never wrapped as a result.
            throw new ArgumentException("The buffer is not a PleoraBuffer", nameof(buffer));
        }

        /// <summary>
        /// Returns the stream's parameter array necessary to control this stream and device
        /// </summary>
        public IPleoraParameterArray Parameters
        {
            get
            {
                // Built once per open stream. If no stream is open, this throws
                // NullReferenceException.
                lock (_streamLock)
                    return _streamParameters ?? (_streamParameters = new PleoraParameterArray(_stream.Parameters));
            }
        }

        /// <summary>
        /// Clears the packet q
        /// </summary>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult FlushPacketQueue()
        {
            return PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                    lock (_streamLock)
                    {
                        // Only GigE Vision streams have a packet queue; for any other stream type
                        // this does nothing and still reports OK.
                        if(_stream is PvStreamGEV sGev) sGev.FlushPacketQueue();
                    }    

                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Get the wrapped stream
        /// </summary>
        public PvStream Stream => _stream;

        /// <summary>
        /// Disposes of the wrapped stream
        /// </summary>
        public void Dispose()
        {
            // Close already nulls _stream, so the two lines after it only matter if Close failed
            // before that step.
            Close();
            _stream?.Dispose();
            _stream = null;
        }
    }
}
